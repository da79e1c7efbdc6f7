/*
 * Named constants for the message kinds that arm and monitor exchange. Each one passes its name
 * string to the BasicConstant base.
 */
using Starfish.Common.Infrastructure;

namespace Starfish.Common
{
    /// <summary>
    /// The message types that arm and monitor exchange over Teltario.
    /// </summary>
    public class StarfishMessageType : BasicConstant
    {
        /// <summary>
        /// Each constant's name string is the same as its field name.
        /// </summary>
        public static readonly StarfishMessageType ArmHelloMessage = new StarfishMessageType("ArmHelloMessage");
        public static readonly StarfishMessageType ArmHeartbeatMessage = new StarfishMessageType("ArmHeartbeatMessage");
        public static readonly StarfishMessageType ArmProbeMessage = new StarfishMessageType("ArmProbeMessage");
        public static readonly StarfishMessageType MonitorProbeConfigurationMessage = new StarfishMessageType("MonitorProbeConfigurationMessage");
        public static readonly StarfishMessageType MonitorUpdateArmMessage = new StarfishMessageType("MonitorUpdateArmMessage");

        /// <summary>
        /// The constructor is public, so other instances can be made beyond these five.
        /// </summary>
        public StarfishMessageType(string name) : base(name)
        {
        }
    }
}
