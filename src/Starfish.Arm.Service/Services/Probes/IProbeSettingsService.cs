/*
 * Loads and saves the probes' shared ProbeSettings on disk.
 */
namespace Starfish.Arm.Service.Services.Probes
{
    public interface IProbeSettingsService
    {
        ProbeSettings LoadFromDisk();
        void SaveToDisk(ProbeSettings settings);
    }
}
