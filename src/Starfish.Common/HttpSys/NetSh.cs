using Starfish.Common.Shell;

namespace Starfish.Common.HttpSys
{
    /// <summary>
    /// Binds certificates to ports of the HTTP server through netsh.
    /// </summary>
    public class NetSh
    {
        public ShellResponse AddSslCert(int port, string thumbprint, string appId)
        {
            return ShellCommand.Run("netsh", $"http add sslcert ipport=0.0.0.0:{port} certhash={thumbprint} appid={{{appId}}}");
        }

        public ShellResponse DeleteSslCert(int port)
        {
            return ShellCommand.Run("netsh", $"http delete sslcert ipport=0.0.0.0:{port}");
        }
    }
}
