/*
 * Keeps the service current by fetching a small JSON document that names the latest release and
 * comparing that name with the running version. When the two differ, it downloads that release's
 * archive and hands it to UpdateProcess to unpack and install.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Starfish.Common;
using Starfish.Common.Update;

namespace Starfish.Monitor.Service.Services.Updates
{
    /// <summary>
    /// Deserialization target for the version document; only its Version property is read.
    /// </summary>
    public class LatestVersion
    {
        public string Version { get; set; }
    }

    public class UpdateService : IUpdateService
    {
        const string _latestVersionUrl = "https://downloads.example/download/latest.json";
        const string _monitorPattern = "https://downloads.example/download/{0}/Starfish.Monitor.Service.zip";
        
        public string GetCurrentVersionNumber()
            => MachineInfo.GetVersionNumber();

        public string GetLatestVersion()
        {
            using (var client = new WebClient())
            {
                var body = client.DownloadString(_latestVersionUrl);
                var version = JsonConvert.DeserializeObject<LatestVersion>(body);
                return version.Version;
            }
        }

        public void UpdateToLatestVersion()
        {
            var latestVersionNumber = GetLatestVersion();
            // This is plain string inequality, not an ordering: if the published version is
            // "2.0.0" while "2.0.1" runs, they differ and Update still runs.
            if (latestVersionNumber != GetCurrentVersionNumber())
                Update(latestVersionNumber);
        }

        public void Update(string version)
        {
            byte[] zip;
            using (var client = new WebClient())
                zip = client.DownloadData(string.Format(_monitorPattern, version));

            var updateProcess = new UpdateProcess(version, "Starfish.Monitor.Service.exe");
            updateProcess.Unzip(new MemoryStream(zip));
            updateProcess.Update();
        }
    }
}
