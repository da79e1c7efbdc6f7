using System.Net;
using System.Net.NetworkInformation;

namespace Starfish.Common
{
    public static class MachineInfo
    {
        /// <summary>
        /// The fully qualified name of this machine, or its host name where it has no domain.
        /// </summary>
        public static string GetFqdn()
        {
            var domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            var host = Dns.GetHostName();

            if (string.IsNullOrEmpty(domain) || host.EndsWith("." + domain))
            {
                return host;
            }

            return host + "." + domain;
        }

        /// <summary>
        /// The version of this shared library, so that an arm and a monitor of one build agree.
        /// </summary>
        public static string GetVersionNumber()
        {
            return typeof(MachineInfo).Assembly.GetName().Version.ToString();
        }

        public static string GetDisplayVersion()
        {
            return "Starfish " + GetVersionNumber();
        }
    }
}
