/*
 * Windows service probe settings, with only the inherited Enabled flag.
 */
namespace Starfish.Common.Probes.WindowsService
{
    public class WindowsServiceProbeConfiguration : ProbeConfiguration
    {
    }
}
