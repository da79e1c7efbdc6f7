using System.Collections.Generic;

namespace Starfish.Common.Probes
{
    /// <summary>
    /// The probe configurations the monitor sends an arm, one per alarm configuration.
    /// </summary>
    public class ProbeConfigurationPack
    {
        public List<ProbeConfiguration> List { get; set; } = new List<ProbeConfiguration>();
    }
}
