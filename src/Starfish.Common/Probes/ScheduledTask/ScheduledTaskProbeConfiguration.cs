/*
 * Scheduled task probe settings, with only the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.ScheduledTask
{
    public class ScheduledTaskProbeConfiguration : ProbeConfiguration
    {
    }
}
