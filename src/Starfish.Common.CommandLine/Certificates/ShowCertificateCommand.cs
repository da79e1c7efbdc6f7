/*
 * Prints the thumbprint of the certificate file fixed at construction, or reports FailureNoFile
 * when that file is absent; the arguments are ignored.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Starfish.Common.CommandLine.Certificates
{
    public class ShowCertificateCommand : CommandBase
    {
        private readonly string _fileName;

        public ShowCertificateCommand(string fileName) : base("ShowCertificate")
        {
            _fileName = fileName;
        }

        public override CommandResult Execute(string[] args)
        {
            if (!File.Exists(_fileName))
            {
                return CommandResult.FailureNoFile(_fileName);
            }

            // Loaded with no password, so the file must open without one or the constructor
            // throws.
            return CommandResult.Success("Thumbprint = " + new X509Certificate2(_fileName).Thumbprint);
        }
    }
}
