using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Starfish.Common.Infrastructure;

namespace Starfish.Communication.Endpoints
{
  /// <summary>
  /// The client side of a TLS connection: presents the client certificate and takes only the server
  /// with the expected thumbprint.
  /// </summary>
  public class ServerConnection
  {
    private readonly X509Certificate2 _clientCertificate;
    private string _expectedServerThumbprint;

    public ServerConnection(X509Certificate2 clientCertificate)
    {
      _clientCertificate = clientCertificate;
    }

    public void SetTrust(string expectedServerThumbprint)
    {
      _expectedServerThumbprint = expectedServerThumbprint;
    }

    public Stream Connect(string server, int port)
    {
      var socket = new TcpClient(server, port).Client;
      SocketExtensions.SetTcpKeepAlive(socket, TimeSpan.FromMinutes(1), TimeSpan.FromSeconds(10));
      var stream = new SslStream(new NetworkStream(socket, true), false, ValidateServer, (s, host, local, remote, issuers) => _clientCertificate);
      try
      {
        stream.AuthenticateAsClient(server, new X509CertificateCollection {_clientCertificate}, SslProtocols.Tls12, false);
      }
      catch
      {
        stream.Dispose();
        throw;
      }
      return stream;
    }

    private bool ValidateServer(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
    {
      // Certificates are self-signed: the server is known by its thumbprint, not by a chain or name.
      return certificate != null && CaseInsensitive.AreEqual(new X509Certificate2(certificate).Thumbprint, _expectedServerThumbprint);
    }
  }
}
