/*
 * Turns each arm heartbeat message into a heartbeat broadcast on the bus, tagged with the sending
 * arm's thumbprint and machine name.
 */
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Messages;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service.Services.Bus;

namespace Starfish.Monitor.Service.Services.Messages.Handlers
{
  internal class ArmHeartbeatMessageHandler : ITeltarioMessageHandler
  {
    private readonly IInfoBus _bus;

    public ArmHeartbeatMessageHandler(IInfoBus bus)
    {
      _bus = bus;
    }
    public void Handle(string thumbprint, TeltarioMessage teltarioMessage)
    {
      var message = TeltarioMessageHelper.ParseJsonOrNull<ArmHeartbeatMessage>(teltarioMessage, StarfishMessageType.ArmHeartbeatMessage);
      // A null result means the message was of another type, so it is ignored here.
      if (message != null) _bus.BroadcastHeartbeatReceived(thumbprint, message.MachineName);
    }
  }
}
