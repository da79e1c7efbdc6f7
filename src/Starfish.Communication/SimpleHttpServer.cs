/*
 * Serves a status page over plain HTTP. Start gives the endpoint a handler that answers GET / with
 * the text from the status callback, and runs each accepted socket on a thread-pool worker. Stop
 * shuts the endpoint down.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using log4net;
using Starfish.Communication.Endpoints;
using Starfish.Communication.Http;

namespace Starfish.Communication
{
  /// <summary>
  /// Plain HTTP on a port: GET / answers the status text, any other path is not found.
  /// </summary>
  public class SimpleHttpServer
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(SimpleHttpServer));

    private readonly ServerEndpoint _endpoint;

    public SimpleHttpServer(int port)
    {
      _endpoint = new ServerEndpoint(port);
    }

    public void Start(Func<string> status)
    {
      var module = new HttpModule((request, response) =>
        {
          if (request.Verb == "GET" && request.FileName == "/")
          {
            // The callback runs again for every request, so the page always shows the status at
            // that moment.
            response.Html(status());
          }
        });
      _endpoint.Accept(socket => ThreadPool.QueueUserWorkItem(_ =>
        {
          try
          {
            // The true argument makes the stream own the socket, so disposing the stream also
            // closes the connection.
            using (var stream = new NetworkStream(socket, true))
            {
              module.Process(stream);
            }
          }
          catch (Exception ex)
          {
            // A failed connection is only logged, because an exception escaping a thread-pool work
            // item would end the process.
            _log.Warn(ex.Message);
          }
        }));
    }

    public void Stop()
    {
      _endpoint.Shutdown();
    }
  }
}
