/*
 * Answers one plain HTTP request on a stream. It parses the request, passes it with a response to
 * the supplied callback, then writes the response back and closes the stream.
 */
using System;
using System.IO;
using log4net;
using Starfish.Common.Infrastructure;

namespace Starfish.Communication.Http
{
  public class HttpModule
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(HttpModule));

    private readonly Action<HttpRequest, HttpResponse> _action;

    public HttpModule(Action<HttpRequest, HttpResponse> action)
    {
      Argument.IsNotNull(() => action);
      _action = action;
    }

    public void Process(Stream stream)
    {
      var request = HttpRequest.Read(stream);
      _log.Info($"HTTP '{request.Verb}' request for '{request.FileName}'");
      var response = new HttpResponse();

      // 404 is the default, so a callback that leaves the response untouched yields Not Found.
      response.NotFound();
      if (string.IsNullOrEmpty(request.Verb) || string.IsNullOrEmpty(request.FileName))
      {
        response.BadRequest();
      }
      else
      {
        _action(request, response);
      }

      response.Write(stream);
      stream.Close();
    }
  }
}
