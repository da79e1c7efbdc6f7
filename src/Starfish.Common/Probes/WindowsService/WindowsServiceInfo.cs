namespace Starfish.Common.Probes.WindowsService
{
    public class WindowsServiceInfo
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public bool IsRunning { get; set; }
        /// <summary>
        /// Whether the startup type is automatic.
        /// </summary>
        public bool IsAutomatic { get; set; }
    }
}
