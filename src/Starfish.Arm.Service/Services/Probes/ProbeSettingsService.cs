/*
 * Reads and writes ProbeSettings as indented JSON at the path given by the shared
 * ArmConfiguration.
 */
using System.IO;
using Newtonsoft.Json;

namespace Starfish.Arm.Service.Services.Probes
{
    /// <summary>
    /// Keeps the probe settings in a JSON file in the arm's application data.
    /// </summary>
    public class ProbeSettingsService : IProbeSettingsService
    {
        private readonly ArmConfiguration _config;

        public ProbeSettingsService(ArmConfiguration config)
        {
            _config = config;
        }

        public ProbeSettings LoadFromDisk()
        {
            if (!File.Exists(_config.ProbeSettingsFile))
            {
                // Having no file yet, as on first run, gives default settings whose EventLog and
                // TopicSubscription parts start out empty.
                return new ProbeSettings();
            }

            return JsonConvert.DeserializeObject<ProbeSettings>(File.ReadAllText(_config.ProbeSettingsFile));
        }

        public void SaveToDisk(ProbeSettings settings)
        {
            // Writes the whole file again on each save, replacing the previous contents.
            File.WriteAllText(_config.ProbeSettingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }
    }
}
