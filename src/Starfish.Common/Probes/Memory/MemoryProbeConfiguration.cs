/*
 * Memory probe settings, holding only the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.Memory
{
    public class MemoryProbeConfiguration : ProbeConfiguration
    {
    }
}
