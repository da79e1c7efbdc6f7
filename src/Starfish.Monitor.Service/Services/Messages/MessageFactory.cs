/*
 * Builds two kinds of outgoing monitor messages: an update message that carries a whole file's
 * bytes with version and executable headers, and a JSON message that carries a probe configuration
 * pack.
 */
using System.IO;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Communication.Messages;

namespace Starfish.Monitor.Service.Services.Messages
{
    public class MessageFactory
    {
        public static DataMessage CreateUpdateMessage(string fileName)
        {
            var message = new DataMessage
            {
                MessageType = StarfishMessageType.MonitorUpdateArmMessage.Name, 
                Data = File.ReadAllBytes(fileName)
            };
            // Stamps the monitor's own version number, the same value ArmOutdated compares arm
            // versions against.
            message.Headers["Version"] = MachineInfo.GetVersionNumber();
            message.Headers["Executable"] = "Starfish.Arm.Service.exe";
            return message;
        }

        public static JsonMessage CreateConfigurationMessage(ProbeConfigurationPack pack)
        {
            var message = new JsonMessage
            {
                MessageType = StarfishMessageType.MonitorProbeConfigurationMessage.ToString()
            };
            message.SetValue(pack);
            return message;
        }
    }
}
