using System;
using System.Text.RegularExpressions;

namespace Starfish.Arm.Service
{
    /// <summary>
    /// Where the monitor is ("host" or "host:port") and the thumbprint its certificate must have.
    /// </summary>
    public class ArmSettings
    {
        public string Server { get; set; }

        public string ExpectedServerThumbprint { get; set; }

        public bool Validate(out string error)
        {
            error = null;
            if (string.IsNullOrEmpty(GetServerName()) || Uri.CheckHostName(GetServerName()) == UriHostNameType.Unknown)
            {
                error = $"Server '{Server}' is not a valid host name";
            }
            else if (Server.Contains(":") && GetServerPort() == null)
            {
                error = $"Server '{Server}' has no valid port";
            }
            else if (!Regex.IsMatch(ExpectedServerThumbprint ?? "", "^[0-9A-Fa-f]{40}$"))
            {
                error = $"Thumbprint '{ExpectedServerThumbprint}' is not 40 hexadecimal digits";
            }

            return error == null;
        }

        public string GetServerName()
        {
            return Server?.Split(':')[0];
        }

        /// <summary>
        /// The port after the colon, or null when there is none (the monitor's known port is meant).
        /// </summary>
        public int? GetServerPort()
        {
            var parts = Server?.Split(':');
            if (parts?.Length == 2 && int.TryParse(parts[1], out var port) && port > 0 && port <= 65535)
            {
                return port;
            }

            return null;
        }
    }
}
