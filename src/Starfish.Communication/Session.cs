/*
 * Wraps one connected stream as a Teltario session. Handshake exchanges protocol and machine-name
 * headers, then ReceiveAll loops, reading messages into a callback until cancelled, while Send
 * writes messages from other threads. Locking on the instance keeps Send, Handshake and Dispose
 * from interleaving writes or using a disposed stream; the receive loop reads without the lock.
 * Cancel only signals the token, which ends ReceiveAll while it waits for data.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Starfish.Common;
using Starfish.Communication.IO;
using Starfish.Communication.Messages;

namespace Starfish.Communication
{
  class Session : IDisposable
  {
    static readonly ILog _log = LogManager.GetLogger(typeof(Session));
    private Stream _stream;
    readonly TeltarioReader _reader;
    readonly TeltarioWriter _writer;
    public SessionInfo Remote { get; }

    readonly CancellationTokenSource _cancel = new CancellationTokenSource();

    public Session(Stream stream, string thumbprint)
    {
      _stream = stream;
      _reader = new TeltarioReader(stream);
      _writer = new TeltarioWriter(stream);
      Remote = new SessionInfo(thumbprint);
    }

    public void Send(TeltarioMessage message)
    {
      lock (this)
      {
        // A null stream marks a disposed session; Dispose sets it under the same lock.
        if (_stream == null)
        {
          throw new ObjectDisposedException($"{Remote}: Session disposed.");
        }
        _log.DebugFormat("Message to {0}: {1}.", Remote.MachineName, message.Print());
        _writer.Write(message);
      }
    }

    public void ReceiveAll(Action<SessionInfo, TeltarioMessage> received)
    {
      _log.Info($"{Remote}: ReceiveAll...");

      while (true)
      {
        try
        {
          var message = _reader.ReadMessage(_cancel.Token);
          _log.DebugFormat("Message from {0}: {1}.", Remote, message.Print());
          received(Remote, message);
        }
        catch (OperationCanceledException)
        {
          // Only cancellation ends the loop quietly; any other read or framing error propagates to
          // the caller, which then ends the session.
          _log.Info($"{Remote}: ReceiveAll canceled.");
          break;
        }
      }
    }

    public void Dispose()
    {
      lock (this)
      {
        _log.Info($"{Remote}: Disposing...");

        _stream?.Dispose();
        _stream = null;

        _log.Info($"{Remote}: Disposed.");
      }
    }

    public HeaderList Handshake()
    {
      lock (this)
      {
        _log.Info($"{Remote}: Handshaking...");

        if (_stream == null)
        {
          throw new ObjectDisposedException($"{Remote.Thumbprint}: Session disposed.");
        }

        var versionMachine = new HeaderList
        {
          new Header("Protocol", "Teltario-1.0"),
          new Header("Machine-Name", MachineInfo.GetFqdn())
        };
        _writer.Write(versionMachine);

        versionMachine = _reader.ReadHeaders(_cancel.Token);
        // Records the peer's advertised name, which later log lines use.
        Remote.MachineName = versionMachine["Machine-Name"];
        _log.Info($"{Remote}: Handshake finished.");

        return versionMachine;
      }
    }

    public void Cancel()
    {
      _log.Info($"{Remote}: Session cancel.");
      _cancel.Cancel();
    }
  }
}
