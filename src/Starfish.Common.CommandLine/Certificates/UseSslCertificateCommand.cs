/*
 * Binds a certificate to a fixed port in HTTP.sys for the configured application ID. The single
 * argument, or the default file name, is first tried as a file path; if no such file exists, it is
 * taken as a thumbprint and looked up in the local machine's personal store. Any binding already
 * on the port is deleted before the new one is added. A failed add returns the netsh output.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common.HttpSys;
using Starfish.Common.Shell;

namespace Starfish.Common.CommandLine.Certificates
{
    public class UseSslCertificateCommand : CommandBase
    {
        private readonly string _defaultCertificateFileName;
        private readonly int _port;
        private readonly string _appId;

        public UseSslCertificateCommand(string defaultCertificateFileName, int port, string appId)
            : base("UseSslCertificate", "[CertificatePath|CertificateThumbprint]")
        {
            _defaultCertificateFileName = defaultCertificateFileName;
            _port = port;
            _appId = appId;
        }

        public override CommandResult Execute(string[] args)
        {
            // Index 0 is the command name, so a length of 1 uses the default and 2 uses the given
            // path or thumbprint.
            if (args.Length != 1 && args.Length != 2)
            {
                return CommandResult.IncorrectSyntax();
            }

            var certificatePathOrThumbprint = FirstOrDefault(args, _defaultCertificateFileName);

            X509Certificate2 certificate;

            if (File.Exists(certificatePathOrThumbprint))
            {
                // Only the thumbprint is passed to netsh below, so the file itself is not imported
                // here; InstallCertificate does that.
                certificate = new X509Certificate2(certificatePathOrThumbprint, "");
            }
            else
            {
                certificate = FindInStore(certificatePathOrThumbprint);
                if (certificate == null)
                {
                    return CommandResult.Failure("Neither file nor certificate with specified thumbprint '" +
                                                 certificatePathOrThumbprint + "' found.");
                }
            }

            var netsh = new NetSh();

            // Clears any existing binding on the port first, so the add below does not collide
            // with it.
            netsh.DeleteSslCert(_port);

            var response = netsh.AddSslCert(_port, certificate.Thumbprint, _appId);

            return response.Success
                ? CommandResult.Success()
                : CommandResult.Failure("'netsh http add sslcert' command failed: " + response.Output);
        }

        /// <summary>
        /// Returns the first certificate in the local machine's personal store whose thumbprint
        /// equals the argument, or null when there is none.
        /// </summary>
        private X509Certificate2 FindInStore(string certThumbPrint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);

            // The validity filter is off, so expired or untrusted certificates are found too.
            var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, certThumbPrint, false);
            store.Close();

            return certificates.Count == 0 ? null : certificates[0];
        }
    }
}
