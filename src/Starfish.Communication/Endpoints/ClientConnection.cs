using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common.Infrastructure;

namespace Starfish.Communication.Endpoints
{
  /// <summary>
  /// The server side of a TLS connection: asks the peer for its certificate and, when trusts are set,
  /// takes only the trusted thumbprints. A peer without a certificate is a browser.
  /// </summary>
  public class ClientConnection
  {
    private readonly X509Certificate _serverCertificate;
    private List<string> _trusts;

    public bool IsBrowser { get; private set; }
    public string Thumbprint { get; private set; }

    public ClientConnection(X509Certificate serverCertificate)
    {
      _serverCertificate = serverCertificate;
    }

    /// <param name="trusts">Thumbprints of the clients taken; null takes every client.</param>
    public void SetTrust(List<string> trusts)
    {
      _trusts = trusts;
    }

    public Stream CreateStream(Socket socket)
    {
      var stream = new SslStream(new NetworkStream(socket, true), false, ValidateClient);
      try
      {
        stream.AuthenticateAsServer(_serverCertificate, true, SslProtocols.Tls12, false);
      }
      catch
      {
        stream.Dispose();
        throw;
      }
      IsBrowser = stream.RemoteCertificate == null;
      Thumbprint = IsBrowser ? null : new X509Certificate2(stream.RemoteCertificate).Thumbprint;
      return stream;
    }

    private bool ValidateClient(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      // Certificates are self-signed: a client is known by its thumbprint, not by a chain.
      return certificate == null || _trusts == null ||
             _trusts.Exists(x => CaseInsensitive.AreEqual(x, new X509Certificate2(certificate).Thumbprint));
    }
  }
}
