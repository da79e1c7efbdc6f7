/*
 * Provides a disposable loopback server for arm tests. The constructor makes a temp folder, writes
 * a monitor certificate there, picks a port, sets the global JSON serializer settings and starts
 * the server. The server's events record the connecting arm's thumbprint and every received
 * message. Tests connect a client with ArmCertificate, push configurations with Configure once an
 * arm has connected, read results through Values and poll with WaitFor. Dispose stops the server
 * and deletes the folder with both certificates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Newtonsoft.Json;
using Starfish.Common;
using Starfish.Common.CertificateGeneration;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Communication;
using Starfish.Communication.Messages;

namespace Starfish.Arm.Tests
{
    /// <summary>
    /// A Teltario server on a free loopback port with a certificate made as the monitor's
    /// -CreateCertificate makes it; it keeps what arms send.
    /// </summary>
    public class TestMonitor : IDisposable
    {
        /// <summary>
        /// Unique per instance so tests don't share files; Dispose deletes it recursively.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "arm-tests-" + Guid.NewGuid().ToString("N"));
        public readonly string Thumbprint;
        public readonly int Port;
        public readonly TeltarioServer Server;
        public readonly List<TeltarioMessage> Received = new List<TeltarioMessage>();
        /// <summary>
        /// Set by the SessionConnected handler; Configure sends to it, so it is only useful after
        /// an arm has connected.
        /// </summary>
        public string Arm;

        public TestMonitor()
        {
            Directory.CreateDirectory(Folder);
            var file = Path.Combine(Folder, "monitor.pfx");
            Thumbprint = new StarfishCertificateGenerator().GenerateSelfSignedMonitorCertificate(file);
            // Port 0 lets the OS pick a free port, which is read back and released for the server
            // to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();

            // Static settings shared across the process: object type names are written and
            // resolved through a binder over the assembly holding ProbeMessage, so message values
            // of derived types can be read back.
            TeltarioContext.Settings = new JsonSerializerSettings {
                Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly),
                TypeNameHandling = TypeNameHandling.Objects
            };
            // PersistKeySet keeps the imported private key in the key store instead of removing it
            // when the certificate object is released.
            Server = new TeltarioServer(Port, new X509Certificate2(file, "", X509KeyStorageFlags.PersistKeySet));
            Server.SessionConnected += x => Arm = x.Thumbprint;
            // The handler runs on server threads, so additions lock Received, as Values does.
            Server.MessageReceived += (x, m) => { lock (Received) Received.Add(m); };
            Server.Start();
        }

        /// <summary>
        /// Writes a new arm certificate into the folder and returns its path; each call overwrites
        /// the same file.
        /// </summary>
        public string ArmCertificate(out string thumbprint)
        {
            var file = Path.Combine(Folder, "arm.pfx");
            thumbprint = new StarfishCertificateGenerator().GenerateSelfSignedArmCertificate(file);
            return file;
        }

        public void Configure(params ProbeConfiguration[] configurations)
        {
            var pack = new ProbeConfigurationPack();
            pack.List.AddRange(configurations);
            // The message type name goes in MessageType and the pack becomes the serialized value.
            var message = new JsonMessage {MessageType = StarfishMessageType.MonitorProbeConfigurationMessage.Name};
            message.SetValue(pack);
            Server.Send(Arm, message);
        }

        /// <summary>
        /// The values of the JSON messages of a type received so far.
        /// </summary>
        public List<T> Values<T>(StarfishMessageType type)
        {
            lock (Received)
            {
                // Every message of the given type is cast to JsonMessage before its value is read.
                return Received.Where(x => x.MessageType == type.Name).Select(x => ((JsonMessage) x).GetValue<T>()).ToList();
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            // Polls every 100 ms until the deadline; the check after the loop gives the condition
            // one last chance when the final sleep crosses the deadline.
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(100))
            {
                if (condition())
                {
                    return true;
                }
            }

            return condition();
        }

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
