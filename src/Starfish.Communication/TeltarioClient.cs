/*
 * Keeps one outgoing connection to a server alive on a background thread. Start runs a loop that
 * connects, handshakes, raises SessionConnected, passes received messages to MessageReceived and
 * raises SessionDisconnected when the session ends, then retries every five seconds until Stop.
 * Send works only while IsConnected is set and goes through the current Session; Stop cancels both
 * the retry loop and the active session, then waits for the thread. SetTrust takes effect on the
 * next attempt, since each attempt reads the expected thumbprint anew.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using log4net;
using Starfish.Common.Infrastructure;
using Starfish.Communication.Endpoints;
using Starfish.Communication.Http;
using Starfish.Communication.Messages;

namespace Starfish.Communication
{
  public class TeltarioClient
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(TeltarioClient));

    private readonly string _server;
    private readonly int _port;
    private readonly X509Certificate2 _clientCertificate;
    private string _expectedServerThumbprint;
    private Thread _receiveThread;
    private Session _session;
    private CancellationTokenSource _cancel;

    public bool IsConnected { get; private set; }

    public event Action<SessionInfo> SessionConnected;
    public event Action<SessionInfo> SessionDisconnected;
    public event Action<SessionInfo, TeltarioMessage> MessageReceived;

    public TeltarioClient(string server, int port, X509Certificate2 clientCertificate)
    {
      Argument.IsNotNull(() => clientCertificate);
      Argument.IsNotNullNorEmpty(() => server);
      _server = server;
      _port = port;
      _clientCertificate = clientCertificate;
    }
    
    public void Start()
    {
      _cancel = new CancellationTokenSource();
      _receiveThread = new Thread(() =>
        {
          // Each pass is one connection attempt; after it ends or fails, the loop waits five
          // seconds, and stops at once when Stop cancels.
          do
          {
            try
            {
              var connection = new ServerConnection(_clientCertificate);
              connection.SetTrust(_expectedServerThumbprint);
              using (Stream stream = connection.Connect(_server, _port))
              {
                // The session's identity is the expected server thumbprint set through SetTrust.
                var session = new Session(stream, _expectedServerThumbprint);
                try
                {
                  // Publishing the session before checking cancellation means Stop either finds it
                  // and cancels it, or the check here sees the cancel request and exits.
                  _session = session;
                  if (_cancel.IsCancellationRequested)
                  {
                    // Returning ends the thread; the finally blocks and using still dispose the
                    // session and stream.
                    return;
                  }
                  session.Handshake();
                  try
                  {
                    IsConnected = true;
                    OnSessionConnected(session.Remote);
                    session.ReceiveAll(OnMessageReceived);
                  }
                  finally
                  {
                    // Cleared before the event so handlers see the client as disconnected.
                    IsConnected = false;
                    OnSessionDisconnected(session.Remote);
                  }
                }
                finally
                {
                  _session = null;
                  session.Dispose();
                }
              }
            }
            catch (Exception ex)
            {
              _log.Warn(ex.Message);
            }
          } while (!_cancel.Token.WaitHandle.WaitOne(TimeSpan.FromSeconds(5)));
        });
      _receiveThread.Start();
    }

    public void Stop()
    {
      _log.Info("Stopping...");
      _cancel.Cancel();
      _session?.Cancel();
      // Gives the thread 20 seconds to finish before aborting it.
      if (!_receiveThread.Join(TimeSpan.FromSeconds(20)))
      {
        _log.Warn("Aborting thread...");
        _receiveThread.Abort();
      }
      _log.Info("Stopped.");
    }

    public void Send(TeltarioMessage message)
    {
      // IsConnected is true only between the handshake and the end of ReceiveAll.
      ThrowIfDisconnected();

      // The field is read once: the receive thread clears it when the session ends.
      var session = _session ?? throw new Exception("Disconnected.");
      session.Send(message);
    }

    private void ThrowIfDisconnected()
    {
      if (!IsConnected)
      {
        throw new Exception("Disconnected.");
      }
    }

    private void OnSessionConnected(SessionInfo remote)
    {
      try
      {
        // Handler exceptions are logged so they cannot end the receive thread.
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
        _log.Error("TeltarioClient.SessionDisconnected processing error.", ex);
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
        _log.Error("TeltarioClient.MessageReceived processing error.", ex);
      }
    }

    public void SetTrust(string expectedServerThumbprint)
    {
      _expectedServerThumbprint = expectedServerThumbprint;
    }
  }
}
