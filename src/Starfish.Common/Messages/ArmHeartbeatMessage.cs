/*
 * The heartbeat an arm sends, naming its machine by fully qualified name.
 */
namespace Starfish.Common.Messages
{
    public class ArmHeartbeatMessage
    {
        public string MachineName { get; set; } = MachineInfo.GetFqdn();
    }
}
