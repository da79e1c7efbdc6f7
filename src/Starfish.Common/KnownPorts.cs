namespace Starfish.Common
{
    /// <summary>
    /// The TCP ports that the monitor and the arms listen on.
    /// </summary>
    public static class KnownPorts
    {
        public const int StarfishMonitorUI = 44080;
        public const int StarfishMonitorUIOverSSL = 44443;
        public const int StarfishMonitorTeltarioEndpoint = 44444;
        public const int StarfishArmUI = 44081;
    }
}
