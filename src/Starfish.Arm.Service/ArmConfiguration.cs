using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Starfish.Common.CommandLine;
using Starfish.Common.Infrastructure;

namespace Starfish.Arm.Service
{
    /// <summary>
    /// Holds paths and settings derived from the service name; registered as a single instance so
    /// the loaded settings and certificate are seen by every consumer.
    /// </summary>
    public class ArmConfiguration
    {
        public ArmConfiguration()
        {
            Description = new ServiceDescription(Assembly.GetEntryAssembly()?.Location, "Starfish.Arm", "Starfish arm service");
            Folders = new CommonFolders(Description.Name);

            ClientCertificateFile = Path.Combine(Folders.AppData, "Starfish.Arm.pfx");
            SettingsFile = Path.Combine(Folders.AppData, "Settings.json");
            ProbeSettingsFile = Path.Combine(Folders.AppData, "ProbeSettings.json");
        }

        public ServiceDescription Description { get; private set; }

        public CommonFolders Folders { get; private set; }

        public X509Certificate2 ClientCertificate { get; private set; }

        public ArmSettings Settings { get; set; }

        public string ClientCertificateFile { get; set; }

        public string SettingsFile { get; set; }

        public string ProbeSettingsFile { get; set; }

        public void LoadClientCertificate()
        {
            // The certificate file has an empty password, as CreateCertificate makes it.
            ClientCertificate = new X509Certificate2(ClientCertificateFile, "", X509KeyStorageFlags.PersistKeySet);
        }

        public void LoadSettings()
        {
            Settings = JsonConvert.DeserializeObject<ArmSettings>(File.ReadAllText(SettingsFile));
        }

        public void SaveSettings()
        {
            File.WriteAllText(SettingsFile, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }
}
