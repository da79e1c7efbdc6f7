/*
 * Process probe settings, with nothing beyond the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.Process
{
    public class ProcessProbeConfiguration : ProbeConfiguration
    {
    }
}
