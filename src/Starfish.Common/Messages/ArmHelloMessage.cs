namespace Starfish.Common.Messages
{
    /// <summary>
    /// The first message of an arm in a session, made with this machine's name and version.
    /// </summary>
    public class ArmHelloMessage
    {
        public string MachineName { get; set; } = MachineInfo.GetFqdn();
        public string Version { get; set; } = MachineInfo.GetVersionNumber();
    }
}
