/*
 * Runs a live monitor from outside and checks the database it writes. One shared fixture starts
 * the monitor with every alarm configuration enabled and a few watched items added, then connects
 * one arm and sends its hello. Each test then acts as that arm, as a browser, or as the status
 * server, and polls the database until notification and alarm rows reach the expected state. The
 * fixture and its database persist across the class, so the probe tests count notifications
 * relative to a "before" value. The Notifications and Alarms helpers open a new context on each
 * call, so every poll sees freshly saved rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Starfish.Common;
using Starfish.Common.Messages;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.Memory;
using Starfish.Common.Probes.Process;
using Starfish.Common.Probes.Processor;
using Starfish.Common.Probes.ScheduledTask;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Common.Probes.Url;
using Starfish.Common.Probes.WindowsService;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Services.Arms;
using Starfish.Monitor.Service.Services.Messages;
using Xunit;
using static Starfish.Monitor.Tests.Services.MonitorServers;

namespace Starfish.Monitor.Tests.Services
{
    /// <summary>The monitor with every alarm configuration enabled and one arm connected, shared by the cases.</summary>
    public sealed class MonitorWithArm : IDisposable
    {
        /// <summary>
        /// Adds one watched item to each of five configurations, and these names reappear in the
        /// theory's alarm keys. Single() throws unless exactly one configuration of that type
        /// exists.
        /// </summary>
        public readonly MonitorServers Monitor = new MonitorServers(c =>
        {
            foreach (var x in c.AlarmConfigurations) x.Enabled = true;
            c.AlarmConfigurations.OfType<ProcessConfiguration>().Single().ExpectedToRun.Add(new ProcessName { Name = "worker" });
            // The 02:00–03:00 window is what the scheduled-task case tests against: a last run at
            // Noon minus 9.5 hours is 02:30, inside the window.
            c.AlarmConfigurations.OfType<ScheduledTaskConfiguration>().Single().Tasks.Add(new ScheduledTask { Name = "Backup", ExpectedStart = "02:00:00", ExpectedFinish = "03:00:00" });
            // With a one-hour interval, a file last modified two hours before Noon is stale, and
            // one modified ten minutes before is not.
            c.AlarmConfigurations.OfType<FileIsModifiedConfiguration>().Single().Files.Add(new FileToWatchIfModified { Name = @"C:\in.txt", Interval = "01:00:00" });
            c.AlarmConfigurations.OfType<UrlConfiguration>().Single().Urls.Add(new Url { Address = "http://a/", ExpectedResponseCode = 200, Interval = "00:01:00" });
            c.AlarmConfigurations.OfType<TopicSubscriptionConfiguration>().Single().Topics.Add(new TopicSubscription { ConnectionString = "sb", Topic = "t", Subscription = "s", Interval = "00:01:00" });
        });

        public readonly TestArm Arm;

        /// <summary>
        /// The arm is first confirmed connected, then it sends its hello. The constructor then
        /// waits until the arm has received exactly one message, so tests start against an arm that
        /// has been greeted.
        /// </summary>
        public MonitorWithArm()
        {
            Arm = Monitor.Arm(1);
            WaitFor(() => Arm.Client.IsConnected);
            Arm.Send(StarfishMessageType.ArmHelloMessage, new ArmHelloMessage());
            WaitFor(() => Arm.Received.Count == 1);
        }

        /// <summary>
        /// xUnit disposes a class fixture once, after every test in the class has run.
        /// </summary>
        public void Dispose() => Monitor.Dispose();
    }

    /// <summary>
    /// The trait lets a runner include or exclude these tests by category.
    /// </summary>
    [Trait("Category", "Database")]
    public class RunningMonitorTests : IClassFixture<MonitorWithArm>
    {
        /// <summary>
        /// Today's noon in UTC. Message times are built relative to it, so the cases give the same
        /// result at any hour of the day.
        /// </summary>
        private static readonly DateTimeOffset Noon = new DateTimeOffset(DateTime.UtcNow.Date.AddHours(12), TimeSpan.Zero);
        private readonly MonitorWithArm _fixture;

        public RunningMonitorTests(MonitorWithArm fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Browser_gets_the_activity_page()
        {
            // The validation callback accepts any server certificate, because the endpoint serves
            // a test certificate.
            using (var tcp = new TcpClient("127.0.0.1", KnownPorts.StarfishMonitorTeltarioEndpoint))
            using (var ssl = new SslStream(tcp.GetStream(), false, (s, c, ch, e) => true))
            {
                ssl.AuthenticateAsClient("127.0.0.1");
                var request = Encoding.ASCII.GetBytes("GET / HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
                ssl.Write(request, 0, request.Length);
                // ReadToEnd returns only once the server closes the stream. Note that the request
                // is sent as HTTP/1.1, while the assertion expects an HTTP/1.0 status line.
                var response = new StreamReader(ssl).ReadToEnd();

                Assert.StartsWith("HTTP/1.0 200 OK", response);
                Assert.EndsWith("Starfish.Monitor is active, and accepting incoming messages.", response);
            }
        }

        /// <summary>The request that api/arm/update broadcasts: the package beside the monitor's executable, where its service runs.</summary>
        [Fact]
        public void Update_request_sends_the_arm_package_to_the_arm()
        {
            var folder = Path.GetDirectoryName(typeof(MessageServer).Assembly.Location);
            // This changes the process-wide current directory. Later tests in the process see it,
            // and the assembly runs them one at a time.
            Environment.CurrentDirectory = folder;
            _fixture.Monitor.Bus.BroadcastUpdateArmRequest(_fixture.Arm.Thumbprint);

            // Here WaitFor's result is asserted, whereas the fixture constructor ignores it.
            Assert.True(WaitFor(() => _fixture.Arm.Received.OfType<DataMessage>().Any()));
            var update = _fixture.Arm.Received.OfType<DataMessage>().Single();
            Assert.Equal(StarfishMessageType.MonitorUpdateArmMessage.Name, update.MessageType);
            Assert.Equal(MachineInfo.GetVersionNumber(), update.Headers["Version"]);
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "Starfish.Arm.Service.zip")), update.Data);
            // The Executable header must name an entry inside the sent package.
            using (var zip = new ZipArchive(new MemoryStream(update.Data)))
                Assert.Contains(zip.Entries, x => x.FullName == update.Headers["Executable"]);
        }

        /// <summary>Check as the server's thread runs it (stopped here, so that only the test runs it), on a stored arm.</summary>
        [Fact]
        public void Status_check_raises_and_clears_the_disconnected_and_outdated_alarms()
        {
            var server = _fixture.Monitor.ArmStatusServer;
            var check = typeof(ArmStatusServer).GetMethod("Check", BindingFlags.NonPublic | BindingFlags.Instance);
            // Private Check is invoked through reflection, and only after Stop.
            server.Stop();
            using (var c = _fixture.Monitor.Open())
            {
                // The stored arm is marked connected, was last connected ten minutes ago, has no
                // heartbeat and has an old version, so the first Check raises both alarms.
                c.Arms.Add(new Arm { Thumbprint = "OLD", MachineName = "old-arm", MachineVersion = "0.0.0.1", IsConnected = true, LastConnected = DateTime.UtcNow.AddMinutes(-10) });
                c.SaveChanges();
            }

            server.NoteCurrentTime();
            check.Invoke(server, null);
            Assert.Equal(new[] { "arm-disconnected", "arm-outdated" }, Alarms("OLD", "arm-"));
            // One notification per raised alarm, matched on the machine name in the subject.
            Assert.Equal(2, Notifications("old-arm"));

            using (var c = _fixture.Monitor.Open())
            {
                var arm = c.Arms.Single(x => x.Thumbprint == "OLD");
                // A current version and a fresh heartbeat remove both causes. The second Check
                // then clears both alarms and sends one notification for each, bringing the total
                // from 2 to 4.
                arm.MachineVersion = MachineInfo.GetVersionNumber();
                arm.LastHeartbeat = DateTime.UtcNow;
                c.SaveChanges();
            }
            check.Invoke(server, null);
            Assert.Empty(Alarms("OLD", "arm-"));
            Assert.Equal(4, Notifications("old-arm"));
        }

        /// <summary>
        /// Repeats the same message instance n times.
        /// </summary>
        private static IEnumerable<ProbeMessage> Times(int n, ProbeMessage message) => Enumerable.Repeat(message, n);

        /// <summary>
        /// Builds a report with one automatic service, W3SVC, running or stopped.
        /// </summary>
        private static WindowsServiceMessage Service(bool running) => new WindowsServiceMessage
        {
            Services = { new WindowsServiceInfo { Name = "W3SVC", DisplayName = "Web", IsAutomatic = true, IsRunning = running } }
        };

        /// <summary>
        /// Each key is the alarm key the monitor is expected to open. Item1 holds the messages that
        /// raise the alarm and Item2 those that clear it. For example, 5 free out of 100 on drive
        /// C: raises the alarm and 50 free clears it. Processor and memory readings are sent five
        /// at a time, and a stopped service is reported five times but cleared by a single running
        /// report.
        /// </summary>
        [Theory]
        [InlineData("drive-low-C:")]
        [InlineData("processor-high")]
        [InlineData("memory-low")]
        [InlineData("service-stopped-W3SVC")]
        [InlineData("process-not-runnning-worker")]
        [InlineData("scheduled-task-not-run-Backup")]
        [InlineData(@"file-is-modified-C:\in.txt")]
        [InlineData("url-status-http://a/")]
        [InlineData("topic-subscription-sb/t/s")]
        public void Probe_messages_open_an_alarm_and_close_it_each_with_a_notification(string key)
        {
            var messages = new Dictionary<string, Tuple<IEnumerable<ProbeMessage>, IEnumerable<ProbeMessage>>>
            {
                ["drive-low-C:"] = Tuple.Create(Times(1, new DriveMessage { Name = "C:", Total = 100, Free = 5 }), Times(1, new DriveMessage { Name = "C:", Total = 100, Free = 50 })),
                ["processor-high"] = Tuple.Create(Times(5, new ProcessorMessage { Percent = 95 }), Times(5, new ProcessorMessage { Percent = 5 })),
                ["memory-low"] = Tuple.Create(Times(5, new MemoryMessage { Total = 100, Free = 5 }), Times(5, new MemoryMessage { Total = 100, Free = 95 })),
                ["service-stopped-W3SVC"] = Tuple.Create(Times(5, Service(false)), Times(1, Service(true))),
                ["process-not-runnning-worker"] = Tuple.Create(Times(1, new ProcessMessage { Processes = { "other" } }), Times(1, new ProcessMessage { Processes = { "worker" } })),
                ["scheduled-task-not-run-Backup"] = Tuple.Create(Times(1, new ScheduledTaskMessage { Created = Noon }),
                    Times(1, new ScheduledTaskMessage { Created = Noon, Tasks = { new ScheduledTaskInfo { Name = "Backup", LastRunTime = Noon.AddHours(-9.5) } } })),
                [@"file-is-modified-C:\in.txt"] = Tuple.Create(Times(1, new FileIsModifiedMessage { Name = @"C:\in.txt", Created = Noon, LastModified = Noon.AddHours(-2), Exists = true }),
                    Times(1, new FileIsModifiedMessage { Name = @"C:\in.txt", Created = Noon, LastModified = Noon.AddMinutes(-10), Exists = true })),
                ["url-status-http://a/"] = Tuple.Create(Times(1, new UrlMessage { Address = "http://a/", ErrorMessage = "refused" }), Times(1, new UrlMessage { Address = "http://a/", ResponseCode = 200 })),
                ["topic-subscription-sb/t/s"] = Tuple.Create(Times(1, new TopicSubscriptionMessage { ConnectionString = "sb", Topic = "t", Subscription = "s", DeadLetterCount = 2 }),
                    Times(1, new TopicSubscriptionMessage { ConnectionString = "sb", Topic = "t", Subscription = "s" }))
            }[key];
            // The count is taken before sending, because earlier tests in this class have already
            // added notifications.
            var before = Notifications();
            _fixture.Arm.Send(StarfishMessageType.ArmHeartbeatMessage, new ArmHeartbeatMessage());

            foreach (var x in messages.Item1) _fixture.Arm.Send(StarfishMessageType.ArmProbeMessage, x);
            // Waits for exactly one new notification, then checks that only this key's alarm is
            // open for the arm.
            Assert.True(WaitFor(() => Notifications() == before + 1));
            Assert.Equal(new[] { key }, Alarms(_fixture.Arm.Thumbprint, key));

            foreach (var x in messages.Item2) _fixture.Arm.Send(StarfishMessageType.ArmProbeMessage, x);
            Assert.True(WaitFor(() => Notifications() == before + 2));
            // Clearing adds a second notification and removes the alarm row.
            Assert.Empty(Alarms(_fixture.Arm.Thumbprint, key));
        }

        [Fact]
        public void Event_log_errors_with_similar_texts_are_folded_into_one_alarm()
        {
            var before = Notifications();
            // Two texts differ only in the drive letter and the third is unrelated. Two
            // notifications and two alarms with the same key are expected, so the two disk texts
            // share one alarm.
            foreach (var text in new[] { "Disk C is full", "Disk D is full", "Service crashed unexpectedly" })
            {
                _fixture.Arm.Send(StarfishMessageType.ArmProbeMessage, new EventLogMessage { Log = "Application", Source = "App", Message = text, EntryCreated = DateTime.Now });
            }

            Assert.True(WaitFor(() => Notifications() == before + 2));
            // Alarms keeps duplicate keys, which is what lets this assertion count two.
            Assert.Equal(new[] { "event-log-error-App", "event-log-error-App" }, Alarms(_fixture.Arm.Thumbprint, "event-log"));
        }

        /// <summary>
        /// With machine null every notification is counted; otherwise only those whose subject
        /// contains the machine name.
        /// </summary>
        private int Notifications(string machine = null)
        {
            using (var c = _fixture.Monitor.Open()) return c.Notifications.Count(x => machine == null || x.Subject.Contains(machine));
        }

        private List<string> Alarms(string thumbprint, string keyStart)
        {
            using (var c = _fixture.Monitor.Open())
            {
                // Sorting makes the list comparison independent of the order in which rows were
                // stored.
                return c.Alarms.Where(x => x.MachineThumbprint == thumbprint && x.Key.StartsWith(keyStart)).Select(x => x.Key).OrderBy(x => x).ToList();
            }
        }
    }
}
