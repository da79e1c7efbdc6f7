/*
 * Turns each arm hello message into a broadcast on the bus carrying the arm's thumbprint, machine
 * name and reported version.
 */
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Messages;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service.Services.Bus;

namespace Starfish.Monitor.Service.Services.Messages.Handlers
{
  public class ArmHelloMessageHandler : ITeltarioMessageHandler
  {
    private readonly IInfoBus _bus;

    public ArmHelloMessageHandler(IInfoBus bus)
    {
      _bus = bus;
    }
    public void Handle(string thumbprint, TeltarioMessage teltarioMessage)
    {
      var message = TeltarioMessageHelper.ParseJsonOrNull<ArmHelloMessage>(teltarioMessage, StarfishMessageType.ArmHelloMessage);
      // A null result means another message type; every handler sees every message, so only the
      // matching type is acted on.
      if (message != null) _bus.BroadcastHelloReceived(thumbprint, message.MachineName, message.Version);
    }
  }
}
