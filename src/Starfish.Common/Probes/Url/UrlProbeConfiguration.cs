using System.Collections.Generic;

namespace Starfish.Common.Probes.Url
{
    public class UrlProbeConfiguration : ProbeConfiguration
    {
        /// <summary>
        /// Starts empty, so a configuration without Urls holds no addresses.
        /// </summary>
        public List<UrlToTest> Urls { get; set; } = new List<UrlToTest>();
    }
}
