using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using log4net;

namespace Starfish.Communication.Endpoints
{
  /// <summary>
  /// Listens on a TCP port of every interface and hands each accepted socket on.
  /// </summary>
  public class ServerEndpoint
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(ServerEndpoint));

    private readonly TcpListener _listener;
    private Thread _thread;

    public ServerEndpoint(int port)
    {
      _listener = new TcpListener(IPAddress.Any, port);
    }

    /// <summary>
    /// Starts listening; a thread of its own accepts connections until <see cref="Shutdown"/>.
    /// </summary>
    public void Accept(Action<Socket> newConnection)
    {
      _listener.Start();
      _thread = new Thread(() =>
        {
          try
          {
            while (true)
            {
              var socket = _listener.AcceptSocket();
              SocketExtensions.SetTcpKeepAlive(socket, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(10));
              newConnection(socket);
            }
          }
          catch (Exception ex)
          {
            _log.Info($"Accepting ended: {ex.Message}");
          }
        }) {IsBackground = true};
      _thread.Start();
    }

    public void Shutdown()
    {
      _listener.Stop();
      _thread?.Join(TimeSpan.FromSeconds(10));
    }
  }
}
