/*
 * Processor probe settings, holding only the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.Processor
{
    public class ProcessorProbeConfiguration : ProbeConfiguration
    {
    }
}
