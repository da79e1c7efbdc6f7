/*
 * Creates this service's client certificate from the command line, and does so only once. It first
 * makes sure the app-data folder exists. If the certificate file is already present, it warns and
 * stops; otherwise it generates a self-signed certificate at that path and reports its thumbprint.
 */
using System.IO;
using Starfish.Common.CertificateGeneration;
using Starfish.Common.CommandLine;

namespace Starfish.Arm.Service.CommandLine
{
    public class CreateArmCertificateCommand : CommandBase
    {
        private readonly ArmConfiguration _configuration;

        public CreateArmCertificateCommand(ArmConfiguration configuration) : base("CreateCertificate")
        {
            _configuration = configuration;
        }

        public override CommandResult Execute(string[] args)
        {
            _configuration.Folders.MakeSureAppDataExists();
            var certificateFile = _configuration.ClientCertificateFile;
            // An existing certificate is never overwritten, so running the command again only
            // produces a warning.
            if (File.Exists(certificateFile))
            {
                return CommandResult.WarningFileAlreadyExists(certificateFile);
            }

            var gen = new StarfishCertificateGenerator();
            var thumb = gen.GenerateSelfSignedArmCertificate(certificateFile);

            return CommandResult.Success("Thumbprint = " + thumb);
        }
    }
}
