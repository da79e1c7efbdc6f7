/*
 * Accepts connections on a port, wraps each through ClientConnection with the server certificate
 * and trust list, and serves it on its own worker thread. Connections identified as browsers get a
 * single HTTP exchange through BrowserRequest. Others become sessions keyed by client thumbprint;
 * each may be vetoed through CanSessionConnect, then handshakes, raises SessionConnected and
 * passes messages to MessageReceived until cancelled or broken. SessionList lets Send, Disconnect
 * and IsConnected reach a session from any thread, and Stop closes the listener, cancels every
 * session and waits for or aborts the workers.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;
using Starfish.Common;
using Starfish.Communication.Endpoints;
using Starfish.Communication.Http;
using Starfish.Communication.Messages;

namespace Starfish.Communication
{
  public class TeltarioServer
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(TeltarioServer));

    readonly ServerEndpoint _endpoint;
    private readonly X509Certificate _serverCertificate;
    private List<string> _trusts;

    public event Action<CanSessionConnectArgs> CanSessionConnect;
    public event Action<SessionInfo> SessionConnected;
    public event Action<SessionInfo> SessionDisconnected;
    public event Action<SessionInfo, TeltarioMessage> MessageReceived;
    public event Action<HttpRequest, HttpResponse> BrowserRequest;

    readonly SessionList _sessions = new SessionList();
    readonly WorkerPool _workers = new WorkerPool();

    public TeltarioServer(int port, X509Certificate serverCertificate)
    {
      _endpoint = new ServerEndpoint(port);
      _serverCertificate = serverCertificate;
    }

    private void NewConnection(System.Net.Sockets.Socket socket)
    {
      _log.Info("New connection...");
      var thread = new Thread(() =>
        {
          var clientConnection = new ClientConnection(_serverCertificate);
          // The trust list is read when each connection starts, so SetTrusts affects only later
          // connections.
          clientConnection.SetTrust(_trusts);
          try
          {
            using (var stream = clientConnection.CreateStream(socket))
            {
              if (clientConnection.IsBrowser)
              {
                var module = new HttpModule(OnBrowserRequest);
                module.Process(stream);
              }
              else
              {
                // using disposes the session even when the veto rejects it, closing the connection
                // without a handshake.
                using (var session = new Session(stream, clientConnection.Thumbprint))
                {
                  // Add throws DuplicateThumbprintException for an already connected thumbprint;
                  // the catch below logs it and the connection closes.
                  if (_sessions.Add(session, OnCanSessionConnect))
                  {
                    try
                    {
                      session.Handshake();
                      OnSessionConnected(session.Remote);
                      session.ReceiveAll(OnMessageReceived);
                    }
                    finally
                    {
                      // Removed before the disconnected event, so handlers no longer reach the
                      // session through IsConnected or Send.
                      _sessions.Remove(session);
                      OnSessionDisconnected(session.Remote);
                    }
                  }
                }
              }
            }
          }
          catch (Exception ex)
          {
            _log.Warn(ex.Message);
          }
          finally
          {
            // Runs on every exit path, so the pool holds only running connection threads.
            _workers.RemoveWorker(Thread.CurrentThread);
            _log.Info("Connection closed.");
          }
        });

      // Registered before Start so the thread's own RemoveWorker cannot run before it is added.
      _workers.AddWorker(thread);
      thread.Start();
    }

    public void Start()
    {
      if (_serverCertificate == null)
      {
        throw new ArgumentException("ServerCertificate must be specified.");
      }

      _endpoint.Accept(NewConnection);
    }

    public void SetTrusts(List<string> trusts)
    {
      _trusts = trusts;
    }

    public void Stop()
    {
      _log.Info("Stopping...");
      _endpoint.Shutdown();
      // Shutting the endpoint first stops new sessions appearing; cancelling then lets each
      // ReceiveAll return so workers can exit within the pool's wait.
      _sessions.CancelAll();
      _workers.WaitOrAbortAll();
      _log.Info("Stopped.");
    }

    public List<SessionInfo> GetClients()
    {
      return _sessions.GetInfos();
    }

    public bool IsConnected(string thumbprint)
    {
      // A null lookup result means no registered session for that thumbprint.
      return _sessions[thumbprint] != null;
    }

    public void Send(string recipient, TeltarioMessage message)
    {
      var session = _sessions[recipient];
      if (session == null)
      {
        throw new Exception("Already disconnected.");
      }

      session.Send(message);
    }

    private void OnCanSessionConnect(CanSessionConnectArgs args)
    {
      if (CanSessionConnect != null)
      {
        try
        {
          CanSessionConnect(args);
        }
        catch (Exception ex)
        {
          _log.Error("Teltario can session connect processing error.", ex);
          // A throwing handler denies the connection; with no handler, CanConnect stays true and
          // the peer is accepted.
          args.CanConnect = false;
        }
      }
    }

    private void OnSessionConnected(SessionInfo remote)
    {
      try
      {
        SessionConnected?.Invoke(remote);
      }
      catch (Exception ex)
      {
        _log.Error("Teltario session connected processing error.", ex);
      }
    }

    private void OnSessionDisconnected(SessionInfo remote)
    {
      try
      {
        SessionDisconnected?.Invoke(remote);
      }
      catch (Exception ex)
      {
        _log.Error("Teltario session disconnected processing error.", ex);
      }
    }

    private void OnMessageReceived(SessionInfo remote, TeltarioMessage message)
    {
      try
      {
        MessageReceived?.Invoke(remote, message);
      }
      catch (Exception ex)
      {
        _log.Error("Teltario message processing error.", ex);
      }
    }

    private void OnBrowserRequest(HttpRequest request, HttpResponse response)
    {
      try
      {
        BrowserRequest?.Invoke(request, response);
      }
      catch (Exception ex)
      {
        _log.Error("Browser request processing error.", ex);
      }
    }

    public void Disconnect(string thumbprint)
    {
      // Only signals cancellation; the worker thread then removes the session and raises
      // SessionDisconnected.
      _sessions[thumbprint]?.Cancel();
    }
  }
}
