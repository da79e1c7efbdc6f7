/*
 * Base of the probe settings, holding only whether that probe is enabled.
 */
namespace Starfish.Common.Probes
{
    public abstract class ProbeConfiguration
    {
        public bool Enabled { get; set; }
    }
}
