/*
 * Drive probe settings, with nothing beyond the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.Drive
{
    public class DriveProbeConfiguration : ProbeConfiguration
    {
    }
}
