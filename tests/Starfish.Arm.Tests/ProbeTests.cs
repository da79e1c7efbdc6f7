/*
 * Exercises the arm's probes and probe runner. A file probe reports nothing until it holds an
 * enabled configuration. A topic-subscription probe's schedule survives a save and reload of its
 * settings file. A runner connected to a loopback test server keeps sending heartbeats but stops
 * sending probe messages once its configuration is set to null. The runner test relies on
 * TestMonitor for certificates, the port and the record of what the server received.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Starfish.Arm.Service;
using Starfish.Arm.Service.Services.Probes;
using Starfish.Arm.Service.Services.Probes.FileIsModified;
using Starfish.Arm.Service.Services.Probes.Topic;
using Starfish.Common;
using Starfish.Common.Messages;
using Starfish.Common.Probes;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Communication;
using Xunit;

namespace Starfish.Arm.Tests
{
    public class ProbeTests
    {
        [Fact]
        public void Probe_ReadsOnlyWithAnEnabledConfiguration_AndReportsAMissingFile()
        {
            var probe = new FileIsModifiedProbe();
            var configuration = new FileIsModifiedProbeConfiguration {Files = {new FileToWatchProbe {Name = "/no/such/file.txt"}}};
            // Before Handle is called the probe holds no configuration, so a check returns an
            // empty list.
            Assert.Empty(probe.Check(new ProbeSettings()));

            probe.Handle(configuration);
            // The configuration is now stored, but Enabled is still false by default, so the check
            // stays empty.
            Assert.Empty(probe.Check(new ProbeSettings()));

            // The probe keeps the object it was handed, so setting Enabled here takes effect
            // without another Handle call.
            configuration.Enabled = true;
            var message = (FileIsModifiedMessage) Assert.Single(probe.Check(new ProbeSettings()));
            Assert.Equal("/no/such/file.txt", message.Name);
            // A missing path is still reported, as a message with Exists false, rather than
            // skipped or thrown.
            Assert.False(message.Exists);
        }

        /// <summary>
        /// With a zero interval both passes check the subscription, giving two messages. With 3600
        /// seconds the second pass finds the time saved by the first and skips, giving one.
        /// </summary>
        [Theory]
        [InlineData(0, 2)]
        [InlineData(3600, 1)]
        public void TopicProbe_ChecksASubscriptionOncePerInterval_AcrossRestarts(int intervalSeconds, int expected)
        {
            // A unique temp file, so runs share no saved settings; the first LoadFromDisk must
            // cope with the file not existing yet.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            var service = new ProbeSettingsService(new ArmConfiguration {ProbeSettingsFile = file});
            var messages = 0;
            for (var start = 0; start < 2; start++)
            {
                // A new probe on each pass stands for a restart: only the settings file carries
                // state from the first pass to the second.
                var probe = new TopicSubscriptionProbe();
                probe.Handle(new TopicSubscriptionProbeConfiguration {Enabled = true, Topics = {new TopicSubscriptionToTest {
                    // The connection string is not valid, yet a zero interval still yields a
                    // message per pass, so a failed check still counts as a message.
                    ConnectionString = "not a connection string", Topic = "t", Subscription = "s", Interval = TimeSpan.FromSeconds(intervalSeconds)}}});
                var settings = service.LoadFromDisk();
                messages += probe.Check(settings).Count;
                // Saving after the check is what lets the next pass see when this one ran.
                service.SaveToDisk(settings);
            }

            File.Delete(file);
            Assert.Equal(expected, messages);
        }

        [Fact]
        public void Runner_AfterTheConfigurationIsCleared_SendsHeartbeatsWithoutProbeMessages()
        {
            using (var monitor = new TestMonitor())
            {
                // The arm certificate file is loaded with an empty password, and its thumbprint is
                // not needed here.
                var client = new TeltarioClient("127.0.0.1", monitor.Port, new X509Certificate2(monitor.ArmCertificate(out _), ""));
                // The client is given the monitor certificate's thumbprint so it accepts this
                // server.
                client.SetTrust(monitor.Thumbprint);
                client.Start();
                var settings = new ProbeSettingsService(new ArmConfiguration {ProbeSettingsFile = Path.Combine(monitor.Folder, "ProbeSettings.json")});
                // A 200 ms cycle keeps checks and heartbeats frequent enough for the waits below.
                var runner = new ProbeRunner(client, new IProbe[] {new FileIsModifiedProbe()}, settings, TimeSpan.FromMilliseconds(200));
                runner.Start();
                Assert.True(TestMonitor.WaitFor(() => client.IsConnected));

                var pack = new ProbeConfigurationPack();
                // The monitor's folder exists, so the probe has a real path to report on.
                pack.List.Add(new FileIsModifiedProbeConfiguration {Enabled = true, Files = {new FileToWatchProbe {Name = monitor.Folder}}});
                runner.UpdateConfiguration(pack);
                Assert.True(TestMonitor.WaitFor(() => ProbeMessages(monitor) > 0));
                // Null clears the configuration; the half-second sleep lets a check already in
                // flight arrive before probe messages are counted.
                runner.UpdateConfiguration(null);
                Thread.Sleep(500);
                var probeMessages = ProbeMessages(monitor);
                var heartbeats = Heartbeats(monitor);
                // More than three new heartbeats show the runner is still cycling after the clear.
                Assert.True(TestMonitor.WaitFor(() => Heartbeats(monitor) > heartbeats + 3));

                runner.Stop();
                client.Stop();
                // No probe message arrived after the count was taken, although the runner kept
                // running.
                Assert.Equal(probeMessages, ProbeMessages(monitor));
            }
        }

        /// <summary>
        /// Values takes the same lock as the server's receive handler, so counting can run while
        /// messages arrive.
        /// </summary>
        private static int ProbeMessages(TestMonitor monitor) => monitor.Values<ProbeMessage>(StarfishMessageType.ArmProbeMessage).Count;

        private static int Heartbeats(TestMonitor monitor) => monitor.Values<ArmHeartbeatMessage>(StarfishMessageType.ArmHeartbeatMessage).Count;
    }
}
