/*
 * Runs a real TeltarioServer and TeltarioClient over TLS on a loopback port. The tests check the
 * handshake, trust by certificate thumbprint, messages in both directions, refusal cases, session
 * teardown and the plain-browser fallback. The fixture generates the certificates once per class.
 * Each test instance picks a free port and records stop actions, and Dispose runs them with
 * clients first because StartClient inserts at the front of the list. Events are pushed into
 * BlockingCollections and read with Take, which throws TimeoutException after fifteen seconds, so
 * a missing event fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Starfish.Common;
using Starfish.Common.CertificateGeneration;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.Url;
using Starfish.Common.Probes.WindowsService;
using Starfish.Communication;
using Starfish.Communication.Messages;
using Xunit;

namespace Starfish.Tests.Communication
{
    /// <summary>
    /// Creates three self-signed certificates once as temp .pfx files and loads them with an empty
    /// password. OtherArm is a second arm certificate whose thumbprint matches neither running
    /// side.
    /// </summary>
    public class Certificates
    {
        public readonly X509Certificate2 Monitor = Make(g => g.GenerateSelfSignedMonitorCertificate);
        public readonly X509Certificate2 Arm = Make(g => g.GenerateSelfSignedArmCertificate);
        public readonly X509Certificate2 OtherArm = Make(g => g.GenerateSelfSignedArmCertificate);

        /// <summary>
        /// Takes a selector that returns one generator method, calls that method with a fresh temp
        /// path, and loads the file it wrote.
        /// </summary>
        private static X509Certificate2 Make(Func<StarfishCertificateGenerator, Func<string, string>> generate)
        {
            var file = TestEnvironment.TempFile(".pfx");
            generate(new StarfishCertificateGenerator())(file);
            return new X509Certificate2(file, "");
        }
    }

    public class TeltarioTests : IClassFixture<Certificates>, IDisposable
    {
        /// <summary>
        /// Upper bound for every event wait in Take.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);
        private readonly Certificates _certificates;
        private readonly List<Action> _stops = new List<Action>();
        /// <summary>
        /// xUnit builds one instance per test, so every test gets its own port.
        /// </summary>
        private readonly int _port = FreePort();

        public TeltarioTests(Certificates certificates)
        {
            _certificates = certificates;
            // As the monitor's ConfigureTeltarioProtocol sets them.
            TeltarioContext.Settings = new JsonSerializerSettings
            {
                Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly),
                TypeNameHandling = TypeNameHandling.Objects,
                Formatting = Formatting.None
            };
        }

        public void Dispose()
        {
            _stops.ForEach(stop => stop());
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port. The port is read and then released so
        /// the server can bind it.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// configure runs before Start, so trusts and event handlers are in place before any
        /// connection arrives.
        /// </summary>
        private TeltarioServer StartServer(Action<TeltarioServer> configure = null)
        {
            var server = new TeltarioServer(_port, _certificates.Monitor);
            configure?.Invoke(server);
            server.Start();
            _stops.Add(server.Stop);
            return server;
        }

        /// <summary>
        /// By default the client uses the arm certificate and trusts the monitor thumbprint.
        /// Passing another expected thumbprint makes the client reject the server.
        /// </summary>
        private TeltarioClient StartClient(X509Certificate2 certificate = null, string expectedServerThumbprint = null, Action<TeltarioClient> configure = null)
        {
            var client = new TeltarioClient("127.0.0.1", _port, certificate ?? _certificates.Arm);
            client.SetTrust(expectedServerThumbprint ?? _certificates.Monitor.Thumbprint);
            configure?.Invoke(client);
            client.Start();
            // Clients go to the front of the list and servers to the end, so Dispose stops clients
            // before servers.
            _stops.Insert(0, client.Stop);
            return client;
        }

        private static T Take<T>(BlockingCollection<T> queue) => queue.TryTake(out var item, Wait) ? item : throw new TimeoutException();

        [Fact]
        public void Connects_HandshakeNamesEachSide_ServerListsClient()
        {
            var serverSide = new BlockingCollection<SessionInfo>();
            var clientSide = new BlockingCollection<SessionInfo>();
            var server = StartServer(s =>
            {
                // The trusted thumbprint is given in lower case while the assertions use the
                // certificate's own case, so the trust check is expected to ignore case.
                s.SetTrusts(new List<string> {_certificates.Arm.Thumbprint.ToLowerInvariant()});
                s.SessionConnected += serverSide.Add;
            });
            var client = StartClient(configure: c => c.SessionConnected += clientSide.Add);

            var arm = Take(serverSide);
            var monitor = Take(clientSide);

            Assert.Equal(_certificates.Arm.Thumbprint, arm.Thumbprint);
            // Both sides run on this machine, so each is expected to report the local FQDN as the
            // other side's machine name.
            Assert.Equal(MachineInfo.GetFqdn(), arm.MachineName);
            Assert.Equal(_certificates.Monitor.Thumbprint, monitor.Thumbprint);
            Assert.Equal(MachineInfo.GetFqdn(), monitor.MachineName);
            Assert.Equal(new[] {_certificates.Arm.Thumbprint}, server.GetClients().Select(x => x.Thumbprint));
            Assert.True(server.IsConnected(_certificates.Arm.Thumbprint));
            Assert.True(client.IsConnected);
        }

        [Fact]
        public void Messages_GoBothWays_AsSent()
        {
            var atServer = new BlockingCollection<TeltarioMessage>();
            var atClient = new BlockingCollection<TeltarioMessage>();
            var connected = new BlockingCollection<SessionInfo>();
            var server = StartServer(s =>
            {
                s.SessionConnected += connected.Add;
                s.MessageReceived += (remote, message) => atServer.Add(message);
            });
            var client = StartClient(configure: c => c.MessageReceived += (remote, message) => atClient.Add(message));
            // Waiting for the session gives the server the client's thumbprint, which Send needs
            // as its address.
            var thumbprint = Take(connected).Thumbprint;

            var pack = new ProbeConfigurationPack();
            pack.List.Add(new DriveProbeConfiguration {Enabled = true});
            pack.List.Add(new EventLogProbeConfiguration {Sources = {new EventLogProbeSource {Log = "Application", Source = "Starfish"}}});
            pack.List.Add(new UrlProbeConfiguration {Enabled = true, Urls = {new UrlToTest {Address = "http://localhost/", Interval = TimeSpan.FromMinutes(5)}}});
            var configuration = new JsonMessage {MessageType = StarfishMessageType.MonitorProbeConfigurationMessage.Name};
            configuration.SetValue(pack);
            server.Send(thumbprint, configuration);

            var received = (JsonMessage)Take(atClient);
            Assert.Equal(StarfishMessageType.MonitorProbeConfigurationMessage, new StarfishMessageType(received.MessageType));
            // Comparing the serialized forms checks every field and, through $type, the concrete
            // type of each configuration.
            Assert.Equal(JsonConvert.SerializeObject(pack, TeltarioContext.Settings), JsonConvert.SerializeObject(received.GetValue<ProbeConfigurationPack>(), TeltarioContext.Settings));

            var drive = new DriveMessage {Name = "/", Total = 1000, Free = 50};
            var probe = new JsonMessage {MessageType = StarfishMessageType.ArmProbeMessage.Name};
            probe.SetValue(drive);
            client.Send(probe);
            // This payload holds CR LF CR LF and a 255 byte, checking that binary data, including
            // a header-terminator sequence, arrives unchanged.
            var data = new DataMessage {MessageType = StarfishMessageType.MonitorUpdateArmMessage.Name, Data = new byte[] {0, 1, 2, 13, 10, 13, 10, 255}};
            data.Headers["Version"] = "1.2.3.4";
            data.Headers["Executable"] = "Starfish.Arm.Service.exe";
            client.Send(data);

            var driveBack = (DriveMessage)((JsonMessage)Take(atServer)).GetValue<ProbeMessage>();
            // 50 free out of 1000 gives 95 percent full.
            Assert.Equal(new object[] {drive.Name, drive.Total, drive.Free, drive.Created, 95}, new object[] {driveBack.Name, driveBack.Total, driveBack.Free, driveBack.Created, driveBack.PercentFull()});
            var dataBack = (DataMessage)Take(atServer);
            Assert.Equal(data.MessageType, dataBack.MessageType);
            Assert.Equal(data.Data, dataBack.Data);
            // The received message's header lookup ignores case: "version" finds the value set as
            // "Version".
            Assert.Equal("1.2.3.4", dataBack.Headers["version"]);
            Assert.Equal("Starfish.Arm.Service.exe", dataBack.Headers["Executable"]);
        }

        [Theory]
        [InlineData("wrong server thumbprint")]
        [InlineData("client not trusted")]
        [InlineData("session refused")]
        [InlineData("thumbprint already connected")]
        public void Refused_NoSession(string reason)
        {
            var serverSide = new BlockingCollection<SessionInfo>();
            var clientSide = new BlockingCollection<SessionInfo>();
            var server = StartServer(s =>
            {
                if (reason == "client not trusted") s.SetTrusts(new List<string> {_certificates.OtherArm.Thumbprint});
                // The handler refuses exactly the arm certificate, so TLS succeeds but the session
                // is denied.
                if (reason == "session refused") s.CanSessionConnect += args => args.CanConnect = args.Remote.Thumbprint != _certificates.Arm.Thumbprint;
                s.SessionConnected += serverSide.Add;
            });
            // A first client with the same arm certificate connects and is awaited, so the second
            // client duplicates a connected thumbprint.
            if (reason == "thumbprint already connected")
            {
                StartClient();
                Take(serverSide);
            }

            StartClient(expectedServerThumbprint: reason == "wrong server thumbprint" ? _certificates.OtherArm.Thumbprint : null,
                configure: c => c.SessionConnected += clientSide.Add);

            // Waits three seconds for a client-side session that must not arrive. The server side
            // is then checked without waiting.
            Assert.False(clientSide.TryTake(out _, TimeSpan.FromSeconds(3)));
            Assert.False(serverSide.TryTake(out _));
            // Only in the duplicate case is the first client still listed, so the count is 1 there
            // and 0 otherwise.
            Assert.Equal(reason == "thumbprint already connected" ? 1 : 0, server.GetClients().Count);
        }

        /// <summary>
        /// A TLS peer that presents no client certificate is treated as a browser. The handler
        /// answers only "/", so another path gets 404 and a request line without a path gets 400.
        /// </summary>
        [Theory]
        [InlineData("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n", "HTTP/1.0 200 OK", "Browser page.")]
        [InlineData("GET /other HTTP/1.1\r\n\r\n", "HTTP/1.0 404 Not Found", null)]
        [InlineData("GET\r\n\r\n", "HTTP/1.0 400 Bad Request", null)]
        public void PeerWithoutCertificate_IsBrowser(string request, string status, string body)
        {
            StartServer(s => s.BrowserRequest += (browserRequest, response) =>
            {
                if (browserRequest.FileName == "/") response.Html("Browser page.");
            });

            using (var tcp = new TcpClient("127.0.0.1", _port))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
            {
                ssl.AuthenticateAsClient("127.0.0.1");
                // ReadToEnd returns only when the server closes the connection, so the server is
                // expected to close after one reply.
                var response = Http(ssl, request);
                Assert.StartsWith(status + "\r\n", response);
                if (body != null) Assert.EndsWith("\r\n\r\n" + body, response);
            }
        }

        [Theory]
        [InlineData("server stops")]
        [InlineData("client stops")]
        [InlineData("server disconnects")]
        public void SessionEnds_BothSidesSeeIt(string how)
        {
            var serverSide = new BlockingCollection<SessionInfo>();
            var clientSide = new BlockingCollection<SessionInfo>();
            var serverGone = new BlockingCollection<SessionInfo>();
            var clientGone = new BlockingCollection<SessionInfo>();
            var server = StartServer(s =>
            {
                s.SessionConnected += serverSide.Add;
                s.SessionDisconnected += serverGone.Add;
            });
            var client = StartClient(configure: c =>
            {
                c.SessionConnected += clientSide.Add;
                c.SessionDisconnected += clientGone.Add;
            });
            Take(serverSide);
            Take(clientSide);

            // Each way of ending must raise SessionDisconnected on both sides, each naming the
            // other side's thumbprint, and must leave the server's client list empty.
            if (how == "server stops") server.Stop();
            if (how == "client stops") client.Stop();
            if (how == "server disconnects") server.Disconnect(_certificates.Arm.Thumbprint);

            Assert.Equal(_certificates.Arm.Thumbprint, Take(serverGone).Thumbprint);
            Assert.Equal(_certificates.Monitor.Thumbprint, Take(clientGone).Thumbprint);
            Assert.Empty(server.GetClients());
            Assert.False(client.IsConnected);
        }

        [Fact]
        public void SimpleHttpServer_AnswersStatus()
        {
            // Listens on the same test port without TLS. Start takes a function that produces the
            // status text.
            var http = new SimpleHttpServer(_port);
            http.Start(() => "Arm is connected.");
            _stops.Add(http.Stop);

            using (var tcp = new TcpClient("127.0.0.1", _port))
            {
                var response = Http(tcp.GetStream(), "GET / HTTP/1.0\r\n\r\n");
                Assert.StartsWith("HTTP/1.0 200 OK\r\n", response);
                Assert.EndsWith("\r\n\r\nArm is connected.", response);
            }
        }

        /// <summary>
        /// Writes the raw request and reads until the peer closes. The StreamReader is not
        /// disposed, so the caller's using blocks close the stream.
        /// </summary>
        private static string Http(Stream stream, string request)
        {
            var bytes = Encoding.ASCII.GetBytes(request);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            return new StreamReader(stream).ReadToEnd();
        }
    }
}
