/*
 * Starts the monitor's servers in-process against a test database, in the service's startup order,
 * and lets tests run arms against them. The constructor builds the container and points the
 * configuration at the test database and a generated certificate. It then sets up the protocol
 * through a non-public method, initializes the database, resolves the servers, lets the caller
 * change the data, broadcasts the alarm configurations, and only then starts the servers. Dispose
 * stops the arms before the servers, then disposes the container and the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Autofac;
using Starfish.Common;
using Starfish.Common.CertificateGeneration;
using Starfish.Communication;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Alarms;
using Starfish.Monitor.Service.Services.Arms;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Messages;
using Starfish.Monitor.Service.Services.Notifications;

namespace Starfish.Monitor.Tests.Services
{
    /// <summary>
    /// The monitor's servers as MonitorService.OnStart starts them behind the Mail.dll licence check: the container
    /// from the Bootstrapper (pointed at a test database and a certificate made as -CreateCertificate makes it), the
    /// Teltario settings of ConfigureTeltarioProtocol, DatabaseInitializer, the alarm configurations broadcast as
    /// FirstRead does, then the servers.
    /// </summary>
    public sealed class MonitorServers : IDisposable
    {
        /// <summary>Certificates take long to make under emulation: the monitor's (0) and three arms' (1 to 3), made once.</summary>
        internal static readonly Lazy<string>[] Certificates = Enumerable.Range(0, 4).Select(i => new Lazy<string>(() =>
        {
            // Each certificate goes to its own randomly named file in the temp folder; Lazy makes
            // it at most once per process, on first use.
            var file = Path.Combine(Path.GetTempPath(), "starfish-" + Guid.NewGuid().ToString("N") + ".pfx");
            var generator = new StarfishCertificateGenerator();
            if (i == 0) generator.GenerateSelfSignedMonitorCertificate(file);
            else generator.GenerateSelfSignedArmCertificate(file);
            return file;
        })).ToArray();

        public readonly IContainer Container;
        public readonly TestDatabase Database = new TestDatabase();
        public readonly MonitorConfiguration Configuration;
        public readonly MessageServer MessageServer;
        private readonly NotificationServer _notificationServer;
        public readonly ArmStatusServer ArmStatusServer;
        private readonly List<TestArm> _arms = new List<TestArm>();

        public MonitorServers(Action<StarfishDbContext> prepare = null)
        {
            // The Bootstrapper configures the static mapper, which the service does once per process.
            AutoMapper.Mapper.Reset();
            Container = Bootstrapper.Initialize();
            Configuration = Container.Resolve<MonitorConfiguration>();
            // Both paths are set before LoadServerCertificate and DatabaseInitializer read the
            // configuration.
            Configuration.DataBaseFile = Database.Configuration.DataBaseFile;
            Configuration.ServerCertificateFile = Certificates[0].Value;
            Configuration.LoadServerCertificate();
            // The method is non-public, so it is called by reflection; if it is renamed, GetMethod
            // returns null and the Invoke call throws.
            typeof(BeforeServiceStartup).GetMethod("ConfigureTeltarioProtocol", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Container.Resolve<BeforeServiceStartup>(), null);
            // Runs before prepare, so prepare finds the stored rows, such as the
            // ServerConfiguration that ArmTrafficTests edits.
            new DatabaseInitializer(Container.Resolve<IContextFactory>(), Configuration).Initialize();

            MessageServer = Container.Resolve<MessageServer>();
            _notificationServer = Container.Resolve<NotificationServer>();
            ArmStatusServer = Container.Resolve<ArmStatusServer>();
            // Resolved but not kept, as no later call on it is needed here.
            Container.Resolve<AlarmServer>();

            using (var c = Open())
            {
                // The caller's changes are saved before the broadcast and the start, so the
                // servers see them from the first.
                prepare?.Invoke(c);
                c.SaveChanges();
            }
            BroadcastConfiguration();

            MessageServer.Start();
            _notificationServer.Start();
            ArmStatusServer.Start();
        }

        public IInfoBus Bus => Container.Resolve<IInfoBus>();

        public StarfishDbContext Open() => Database.Open();

        /// <summary>As FirstRead and the configuration API broadcast the stored alarm configurations.</summary>
        public void BroadcastConfiguration()
        {
            using (var c = Open())
            {
                // Labels are loaded with the configurations while the context is open, and
                // CreatePack builds the pack from that list.
                Bus.BroadcastAlarmConfigurationChanged(new AlarmConfigurationFactory().CreatePack(c.AlarmConfigurations.Include(x => x.Labels).ToList()));
            }
        }

        public Arm FindArm(string thumbprint)
        {
            using (var c = Open())
            {
                // Labels are loaded now because the context is disposed when this returns; the
                // result is null if no arm has the thumbprint.
                return c.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == thumbprint);
            }
        }

        /// <summary>An arm with the n-th test certificate (1 to 3), started.</summary>
        public TestArm Arm(int n)
        {
            // The arm trusts the monitor certificate by its thumbprint and is kept so Dispose can
            // stop it.
            var arm = new TestArm(Certificates[n].Value, Configuration.ServerCertificate.Thumbprint);
            _arms.Add(arm);
            return arm;
        }

        /// <summary>
        /// Polls every 200 ms until the deadline, then checks once more. It returns false rather
        /// than throwing, so callers assert on the result.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 180)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(200))
            {
                if (condition()) return true;
            }
            return condition();
        }

        public void Dispose()
        {
            // Arms stop first, while the servers they talk to are still running.
            _arms.ForEach(x => x.Stop());
            MessageServer.Stop();
            _notificationServer.Stop();
            ArmStatusServer.Stop();
            Container.Dispose();
            Database.Dispose();
        }
    }

    /// <summary>An arm's side: a Teltario client with an arm certificate connecting to the monitor, keeping what it receives.</summary>
    public sealed class TestArm
    {
        public readonly TeltarioClient Client;
        public readonly string Thumbprint;
        public readonly List<TeltarioMessage> Received = new List<TeltarioMessage>();
        private bool _stopped;

        public TestArm(string certificateFile, string monitorThumbprint)
        {
            // The generated files have an empty password; the key set is persisted.
            var certificate = new X509Certificate2(certificateFile, "", X509KeyStorageFlags.PersistKeySet);
            Thumbprint = certificate.Thumbprint;
            Client = new TeltarioClient("127.0.0.1", KnownPorts.StarfishMonitorTeltarioEndpoint, certificate);
            Client.SetTrust(monitorThumbprint);
            // Messages are added from the client's event, so the list is locked here and in
            // Values.
            Client.MessageReceived += (x, m) => { lock (Received) Received.Add(m); };
            Client.Start();
        }

        public void Send(StarfishMessageType type, object value)
        {
            var message = new JsonMessage { MessageType = type.Name };
            message.SetValue(value);
            Client.Send(message);
        }

        public List<T> Values<T>(StarfishMessageType type)
        {
            // Keeps the JSON messages of the given type, reads each value as T, and returns a new
            // list built under the lock.
            lock (Received) return Received.OfType<JsonMessage>().Where(x => x.MessageType == type.Name).Select(x => x.GetValue<T>()).ToList();
        }

        public void Stop()
        {
            // _stopped lets Stop be called more than once, since Dispose stops every arm,
            // including those a test already stopped.
            if (!_stopped) Client.Stop();
            _stopped = true;
        }
    }
}
