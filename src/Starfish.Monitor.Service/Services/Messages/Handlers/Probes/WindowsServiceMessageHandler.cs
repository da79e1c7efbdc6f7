/*
 * Raises an alarm for each automatic Windows service that is not running and clears it when the
 * service runs again. Each service name has its own counter, and a signal goes out only when that
 * counter's MarkEvent or Reset returns true. The counters are dropped when a new configuration is
 * applied.
 */
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.WindowsService;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes.Utils;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class WindowsServiceMessageHandler : BaseProbeMessageHandler<WindowsServiceMessage, WindowsServiceConfiguration>
  {
    private readonly SafeDictionary<string, Counter> _counters = new SafeDictionary<string, Counter>();

    protected override IEnumerable<Signal> Handle(string thumbprint, WindowsServiceMessage message)
    {
      foreach (WindowsServiceInfo windowsService in message.Services)
      {
        if (Configuration.IsIgnored(windowsService.Name))
        {
          // Ignored services are treated as running, so they never alarm and go down the reset
          // path instead.
          windowsService.IsRunning = true;
        }
        if (!_counters.ContainsKey(windowsService.Name))
        {
          // The counter is created on first sight of a service name with an argument of 5.
          _counters[windowsService.Name] = new Counter(5);
        }
        var counter = _counters[windowsService.Name];

        // Only automatic services count; a stopped manual or disabled service never raises this
        // alarm.
        var mustAlert = windowsService.IsAutomatic && !windowsService.IsRunning;
        // A stopped service marks an event and a running one resets; either call decides whether a
        // signal is emitted.
        if (mustAlert ? counter.MarkEvent() : counter.Reset())
        {
          if (mustAlert)
          {
            yield return new Signal(thumbprint, AlarmKey.ServiceStopped.Named(windowsService.Name))
            {
              Source = windowsService.DisplayName,
              Short = "'" + windowsService.DisplayName + "' is not running.",
              Message = "Windows Service '" + windowsService.DisplayName + "' ('" + windowsService.Name + "') is not running, even though its startup type is set to automatic."
            };
          }
          else
          {
            yield return Signal.Off(thumbprint, AlarmKey.ServiceStopped.Named(windowsService.Name));
          }
        }
      }
    }

    protected override void SetNewConfiguration(WindowsServiceConfiguration configuration)
    {
      base.SetNewConfiguration(configuration);
      // Dropping the counters starts every service's count over under the new configuration.
      _counters.Clear();
    }
  }
}
