/*
 * Removes the HTTP.sys SSL binding for a port fixed at construction, through NetSh; the
 * command-line arguments are ignored.
 */
using Starfish.Common.HttpSys;

namespace Starfish.Common.CommandLine.Certificates
{
    public class DeleteSslCertificateCommand : CommandBase
    {
        private readonly int _port;

        public DeleteSslCertificateCommand(int port) : base("DeleteSslCertificate")
        { 
            _port = port;                
        }

        public override CommandResult Execute(string[] args)
        {
            var netsh = new NetSh();
            // Success is reported whenever this call returns; an exception thrown here is turned
            // into a failure by CommandLineRunner.Process instead.
            netsh.DeleteSslCert(_port);

            return CommandResult.Success();
        }
    }
}
