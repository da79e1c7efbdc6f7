/*
 * Picks the monitor's probe-configuration messages out of the incoming stream and publishes their
 * content on the info bus, ignoring every other message type. Messages of this type must arrive as
 * JSON messages, because the payload is cast to JsonMessage and deserialized to a
 * ProbeConfigurationPack.
 */
using Starfish.Arm.Service.Services.Bus;
using Starfish.Communication.Messages;
using Starfish.Common;
using Starfish.Common.Probes;

namespace Starfish.Arm.Service.Services.Messages.Handlers
{
    public class MonitorProbeConfigMessageHandler : ITeltarioMessageHandler
    {
        private readonly IInfoBus _bus;

        public MonitorProbeConfigMessageHandler(IInfoBus bus)
        {
            _bus = bus;
        }

        public void Handle(TeltarioMessage teltarioMessage)
        {
            if (new StarfishMessageType(teltarioMessage.MessageType) == StarfishMessageType.MonitorProbeConfigurationMessage)
            {
                _bus.OnConfigurationUpdate(((JsonMessage) teltarioMessage).GetValue<ProbeConfigurationPack>());
            }
        }
    }
}
