/*
 * Runs the arm service in-process against a TestMonitor, with the container built as
 * Bootstrapper.Initialize builds it and the client certificate, settings and probe settings files
 * moved into the monitor's folder. Each test first calls Start, which saves settings naming the
 * monitor's port and an expected server thumbprint and then invokes the non-public OnStart by
 * reflection. Results are read from the messages the monitor received, from the status page on the
 * arm UI port and from files the service writes. The update test puts a stubs bin folder first on
 * PATH, so the sc calls go to the stubs, which keep their state under the folder named by
 * STARFISH_STUBS_STATE. Dispose stops the service only if a test left it running, then disposes
 * the container and the monitor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using Starfish.Arm.Service;
using Starfish.Arm.Service.Services.Probes;
using Starfish.Common;
using Starfish.Common.Messages;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Communication.Messages;
using Xunit;

namespace Starfish.Arm.Tests
{
    /// <summary>
    /// The arm's service as Program joins it, started and stopped as the service host does, against
    /// a test monitor.
    /// </summary>
    public class ArmServiceTests : IDisposable
    {
        /// <summary>
        /// Initialized ahead of the constructor body, so the monitor's folder and certificate are
        /// ready when the constructor moves the arm's files into that folder.
        /// </summary>
        private readonly TestMonitor _monitor = new TestMonitor();
        private readonly IContainer _container = Bootstrapper.Initialize();
        private readonly ArmConfiguration _config;
        private readonly ArmService _arm;
        /// <summary>
        /// Records whether OnStop is still owed. The first test stops the service itself, and
        /// Dispose must not stop it a second time.
        /// </summary>
        private bool _started;

        public ArmServiceTests()
        {
            _config = _container.Resolve<ArmConfiguration>();
            // The arm's client certificate file comes from the test monitor. The second output of
            // ArmCertificate is not needed here.
            _config.ClientCertificateFile = _monitor.ArmCertificate(out _);
            _config.SettingsFile = Path.Combine(_monitor.Folder, "Settings.json");
            _config.ProbeSettingsFile = Path.Combine(_monitor.Folder, "ProbeSettings.json");
            // The cast is needed because Call looks up OnStart and OnStop on ArmService itself.
            _arm = (ArmService) _container.Resolve<IWindowsService>();
        }

        [Fact]
        public void Run_SaysHelloAndSendsHeartbeatAndTheMessagesOfEachProbe()
        {
            // Starting with the monitor's own thumbprint lets the arm accept the server and
            // connect.
            Start(_monitor.Thumbprint);
            Assert.True(TestMonitor.WaitFor(() => _monitor.Values<ArmHelloMessage>(StarfishMessageType.ArmHelloMessage).Any()));
            // Single also asserts that the arm said hello exactly once.
            var hello = _monitor.Values<ArmHelloMessage>(StarfishMessageType.ArmHelloMessage).Single();
            Assert.Equal(MachineInfo.GetFqdn(), hello.MachineName);
            Assert.Equal(MachineInfo.GetVersionNumber(), hello.Version);
            Assert.Equal("Arm is connected.", Status());

            var file = Path.Combine(_monitor.Folder, "watched.txt");
            File.WriteAllText(file, "touched");
            // Watches two files: one just written and one never created. The messages then report
            // Exists as true for the first and false for the second.
            _monitor.Configure(
                new DriveProbeConfiguration {Enabled = true},
                new FileIsModifiedProbeConfiguration {Enabled = true, Files = {new FileToWatchProbe {Name = file}, new FileToWatchProbe {Name = file + ".gone"}}},
                new EventLogProbeConfiguration {Enabled = true, Sources = {new EventLogProbeSource {Log = "Application", Source = "Starfish"}}},
                new TopicSubscriptionProbeConfiguration {Enabled = true, Topics = {new TopicSubscriptionToTest {
                    // Nothing at this endpoint answers as a Service Bus namespace, so the check
                    // reports an error message. With a one-hour interval, only one check falls
                    // within the test, which is why LastCheck holds a single entry below.
                    ConnectionString = "Endpoint=sb://127.0.0.1/;SharedAccessKeyName=test;SharedAccessKey=test", Topic = "t", Subscription = "s", Interval = TimeSpan.FromHours(1)}}});

            // The arm writes the probe settings file once it has the configuration. This wait uses
            // the longer limit of 90.
            Assert.True(TestMonitor.WaitFor(() => File.Exists(_config.ProbeSettingsFile), 90));
            // Waits for the topic subscription message and then reads all probe messages at once,
            // expecting the other probes' messages to be there by then.
            Assert.True(TestMonitor.WaitFor(() => _monitor.Values<ProbeMessage>(StarfishMessageType.ArmProbeMessage).OfType<TopicSubscriptionMessage>().Any()));
            var probes = _monitor.Values<ProbeMessage>(StarfishMessageType.ArmProbeMessage);
            Assert.NotEmpty(_monitor.Values<ArmHeartbeatMessage>(StarfishMessageType.ArmHeartbeatMessage));
            Assert.Contains(probes.OfType<DriveMessage>(), x => x.Total > 0 && x.Free <= x.Total);
            Assert.True(probes.OfType<FileIsModifiedMessage>().Single(x => x.Name == file).Exists);
            Assert.False(probes.OfType<FileIsModifiedMessage>().Single(x => x.Name == file + ".gone").Exists);
            Assert.NotEmpty(probes.OfType<TopicSubscriptionMessage>().Single().ErrorMessage);
            // A fresh ProbeSettingsService reads the file from disk, which shows that the time of
            // the check was saved, not only kept in memory.
            Assert.Single(new ProbeSettingsService(_config).LoadFromDisk().TopicSubscription.LastCheck);

            Stop();
            // After OnStop nothing serves the status page, so the download fails with a
            // WebException.
            Assert.Throws<WebException>(() => Status());
        }

        [Fact]
        public void Run_WithAnotherExpectedServerThumbprint_DoesNotConnect()
        {
            // Forty 'A's make a well-formed thumbprint (40 hexadecimal digits, as ArmSettingsTests
            // requires) that is not the monitor's. The settings therefore pass validation, but the
            // connection is refused.
            Start(new string('A', 40));
            // A connection that must not happen cannot be waited for, so the test waits a fixed
            // three seconds before checking.
            Thread.Sleep(3000);

            Assert.Null(_monitor.Arm);
            Assert.Equal("Arm is not connected.", Status());
        }

        [Fact]
        public void Update_UnpacksTheNewVersionAndReinstallsTheServiceFromIt()
        {
            var baseDirectory = Path.GetDirectoryName(typeof(ArmService).Assembly.Location);
            // The new version's folder is a sibling of the test output folder: for a base of
            // /x/bin/Debug, it is /x/bin/99.0.0.0.
            var folder = Path.Combine(Path.GetDirectoryName(baseDirectory), "99.0.0.0");
            var state = Path.Combine(_monitor.Folder, "state");
            Environment.SetEnvironmentVariable("STARFISH_STUBS_STATE", state);
            // These process-wide variables are inherited by the processes the service starts, so
            // its sc calls reach the stub.
            Environment.SetEnvironmentVariable("PATH", StubsBin(baseDirectory) + ":" + Environment.GetEnvironmentVariable("PATH"));
            Start(_monitor.Thumbprint);
            // The monitor needs a connected arm to address the update message to.
            Assert.True(TestMonitor.WaitFor(() => _monitor.Arm != null));

            var zip = new MemoryStream();
            // The archive must be disposed before ToArray is called, since disposing it writes the
            // zip's central directory. leaveOpen keeps the MemoryStream usable afterwards. Only
            // the top-level files of the folder are packed.
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(baseDirectory))
                {
                    archive.CreateEntryFromFile(file, Path.GetFileName(file));
                }
            }

            var message = new DataMessage {MessageType = StarfishMessageType.MonitorUpdateArmMessage.Name, Data = zip.ToArray()};
            // Version names the folder the package is unpacked into, and Executable names the file
            // inside it that the service is reinstalled to run.
            message.Headers["Version"] = "99.0.0.0";
            message.Headers["Executable"] = "Starfish.Arm.Service.exe";
            _monitor.Server.Send(_monitor.Arm, message);

            // The sc stub records the binary path given to the service under the state folder.
            var binPath = Path.Combine(state, "services", "Starfish.Arm", "binpath");
            try
            {
                Assert.True(TestMonitor.WaitFor(() => File.Exists(binPath), 60));
                // The recorded path starts with the quoted path of the executable in the new
                // version's folder.
                Assert.StartsWith($"\"{Path.Combine(folder, "Starfish.Arm.Service.exe")}\"", File.ReadAllText(binPath));
                Assert.True(File.Exists(Path.Combine(folder, "Starfish.Arm.Service.exe")));
            }
            finally
            {
                // The service started from the new folder is stopped only once its start has ended.
                var log = Path.Combine(folder, "logs", "Starfish.Arm.log");
                // The result of this wait is ignored, so the cleanup below runs even if neither
                // line appears in the log.
                TestMonitor.WaitFor(() => File.Exists(log) && Regex.IsMatch(File.ReadAllText(log), "Service started|FATAL"), 60);
                // sc is resolved through PATH, so with the stubs first, these calls also go to the
                // stub.
                Process.Start("sc", "stop Starfish.Arm").WaitForExit();
                Process.Start("sc", "delete Starfish.Arm").WaitForExit();
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Walks up from the given folder until one holds stubs/bin/sc. If no ancestor has it,
        /// GetDirectoryName of the root gives null and Path.Combine then throws.
        /// </summary>
        private static string StubsBin(string directory)
        {
            while (!File.Exists(Path.Combine(directory, "stubs", "bin", "sc")))
            {
                directory = Path.GetDirectoryName(directory);
            }

            return Path.Combine(directory, "stubs", "bin");
        }

        private void Start(string expectedServerThumbprint)
        {
            // Overwrites the settings each time, so each test chooses the thumbprint the arm
            // expects. They are saved to disk before OnStart, which receives an empty argument
            // array.
            _config.Settings = new ArmSettings {Server = "127.0.0.1:" + _monitor.Port, ExpectedServerThumbprint = expectedServerThumbprint};
            _config.SaveSettings();
            Call("OnStart", new object[] {new string[0]});
            _started = true;
        }

        private void Stop()
        {
            Call("OnStop");
            _started = false;
        }

        private void Call(string method, params object[] args)
        {
            // OnStart and OnStop are non-public instance methods, hence these binding flags. An
            // exception thrown inside them arrives wrapped in a TargetInvocationException.
            typeof(ArmService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_arm, args);
        }

        /// <summary>
        /// Returns the text of the arm's status page, such as "Arm is connected.", from the fixed
        /// UI port.
        /// </summary>
        private static string Status()
        {
            using (var client = new WebClient())
            {
                return client.DownloadString($"http://127.0.0.1:{KnownPorts.StarfishArmUI}/");
            }
        }

        /// <summary>
        /// Stops the service before disposing the container and the monitor it was talking to.
        /// </summary>
        public void Dispose()
        {
            if (_started)
            {
                Stop();
            }

            _container.Dispose();
            _monitor.Dispose();
        }
    }
}
