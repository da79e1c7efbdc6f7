/*
 * Creates the monitor's self-signed server certificate at the configured file path and reports its
 * thumbprint. It makes sure the app data folder exists first and never overwrites an existing
 * certificate file.
 */
using System.IO;

using Starfish.Common.CertificateGeneration;
using Starfish.Common.CommandLine;
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.CommandLine
{
    public class CreateMonitorCertificateCommand : CommandBase
    {
        private readonly MonitorConfiguration _configuration;

        public CreateMonitorCertificateCommand(MonitorConfiguration configuration) : base("CreateCertificate")
        {
            _configuration = configuration;
        }

        public override CommandResult Execute(string[] args)
        {
            // Runs before the existence check, so the target folder is present when the generator
            // writes the file.
            _configuration.Folders.MakeSureAppDataExists();

            var filename = _configuration.ServerCertificateFile;
            // An existing file gives a warning rather than a failure, and no new certificate is
            // generated.
            if (File.Exists(filename))
            {
                return CommandResult.WarningFileAlreadyExists(filename);
            }

            var generator = new StarfishCertificateGenerator();
            
            var thumbprint = generator.GenerateSelfSignedMonitorCertificate(filename);
            return CommandResult.Success("Thumbprint = " + thumbprint);
        }
    }
}
