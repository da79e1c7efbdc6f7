/*
 * Checks configured URLs reported by an arm and raises one alarm per address for a connection
 * error, an unexpected response code or a response lacking the expected text. The checks are tried
 * in that order and the first to fail wins; if none fails, the alarm is cleared. Each message for
 * a configured address yields exactly one signal.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.Url;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Url;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class UrlMessageHandler : BaseProbeMessageHandler<UrlMessage, UrlConfiguration>
  {
    protected override IEnumerable<Signal> Handle(string thumbprint, UrlMessage message)
    {
      // Addresses that are not configured are ignored and produce no signal.
      var url = Configuration.Urls.Find(x => x.Address == message.Address);
      if (url != null)
      {
        if (!string.IsNullOrEmpty(message.ErrorMessage))
        {
          yield return new Signal(thumbprint, AlarmKey.UrlStatus.Named(message.Address))
          {
            Short = "Unable to connect to '" + message.Address + "'.",
            Source = message.Address,
            Message = "Unable to connect to '" + message.Address + "': '" + message.ErrorMessage + "'."
          };
        }
        else
        {
          // The response code is checked only when the configuration enables code matching.
          if (url.IsResponseCodeMatch && message.ResponseCode != url.ExpectedResponseCode)
          {
            // A code mismatch is reported even if the body would also fail its check, since only
            // the first failing check is reported.
            yield return new Signal(thumbprint, AlarmKey.UrlStatus.Named(message.Address))
            {
              Short = $"'{message.Address}' response code is {message.ResponseCode}, expected was {url.ExpectedResponseCode}.",
              Source = message.Address,
              Message = $"'{message.Address}' response code is {message.ResponseCode}, expected was {url.ExpectedResponseCode}."
            };
          }
          else if (url.IsResponseMatch && !CaseInsensitive.Contains(message.Response, url.ExpectedResponse))
          {
            // The body check is case-insensitive and attaches the full response as raw data.
            yield return new Signal(thumbprint, AlarmKey.UrlStatus.Named(message.Address))
            {
              Short = "'" + message.Address + "' response doesn't contain '" + url.ExpectedResponse + "'.",
              Source = message.Address,
              Message = "'" + message.Address + "' response doesn't contain '" + url.ExpectedResponse + "'.",
              Raw = message.Response
            };
          }
          else
          {
            yield return Signal.Off(thumbprint, AlarmKey.UrlStatus.Named(message.Address));
          }
        }
      }
    }
  }
}
