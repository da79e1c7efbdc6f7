using System;
using Starfish.Common.Shell;

namespace Starfish.Common.Firewall
{
    /// <summary>
    /// Opens the inbound TCP ports of a Starfish service in the firewall, under a rule named after it.
    /// </summary>
    public class FirewallConfigurator
    {
        public bool OpenPortsForStarfishMonitorService(string ruleName)
        {
            return OpenPorts(ruleName, $"{KnownPorts.StarfishMonitorUI},{KnownPorts.StarfishMonitorUIOverSSL},{KnownPorts.StarfishMonitorTeltarioEndpoint}");
        }

        public bool OpenPortsForStarfishArmService(string ruleName)
        {
            return OpenPorts(ruleName, KnownPorts.StarfishArmUI.ToString());
        }

        /// <summary>
        /// False when a rule of that name already exists; throws when the rule cannot be added.
        /// </summary>
        private static bool OpenPorts(string ruleName, string ports)
        {
            if (ShellCommand.Run("netsh", $"advfirewall firewall show rule name=\"{ruleName}\"").Success)
            {
                return false;
            }

            var response = ShellCommand.Run("netsh", $"advfirewall firewall add rule name=\"{ruleName}\" dir=in action=allow protocol=TCP localport={ports}");
            if (!response.Success)
            {
                throw new InvalidOperationException("'netsh advfirewall firewall add rule' command failed: " + response.Output);
            }

            return true;
        }
    }
}
