/*
 * Imports a certificate file, with its private key, into the local machine's personal store. The
 * path comes from the command line, with a default file name fixed at construction passed as the
 * fallback. A missing file yields FailureNoFile, and on success the new thumbprint is reported.
 */
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Starfish.Common.CommandLine.Certificates
{
    public class InstallCertificateCommand : CommandBase
    {
        private readonly string _defaultCertificateFileName;

        public InstallCertificateCommand(string defaultCertificateFileName)
            : base("InstallCertificate", "[CertificatePath]")
        {
            _defaultCertificateFileName = defaultCertificateFileName;
        }

        public override CommandResult Execute(string[] args)
        {
            // Index 0 still holds the command name, because CommandLineRunner passes the whole
            // array, so a length of 1 means no path was given and 2 means one was.
            if (args.Length != 1 && args.Length != 2)
            {
                return CommandResult.IncorrectSyntax();
            }

            var filename = FirstOrDefault(args, _defaultCertificateFileName);

            if (!File.Exists(filename))
            {
                return CommandResult.FailureNoFile(filename);
            }

            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);

            try
            {
                // Loaded with an empty password; MachineKeySet and PersistKeySet keep the private
                // key in the machine key store after this object is gone, and Exportable allows it
                // to be exported later.
                var certificate = new X509Certificate2(filename, "",  X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);
                store.Add(certificate);

                return CommandResult.Success("Certificate Thumbprint = " + certificate.Thumbprint + " installed.");
            }
            finally
            {
                // Runs even when loading or adding throws, so the store is closed before the
                // exception reaches the runner.
                store.Close();
            }
        }
    }
}
