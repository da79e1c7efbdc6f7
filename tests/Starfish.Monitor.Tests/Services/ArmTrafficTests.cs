/*
 * Runs test arms over the network against MonitorServers and checks the stored arm and the
 * messages the arm received. The first test follows one arm through its first connection, its
 * hello, a configuration change for its system label, a heartbeat and its stop. The second test
 * checks that a third arm is refused when the monitor is locked and the arm is unknown, or when
 * two arms are already connected. Arms connect on their own threads, so every step polls with
 * WaitFor.
 */
using System.Linq;
using Starfish.Common;
using Starfish.Common.Messages;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Drive;
using Xunit;
using static Starfish.Monitor.Tests.Services.MonitorServers;

namespace Starfish.Monitor.Tests.Services
{
    [Trait("Category", "Database")]
    public class ArmTrafficTests
    {
        [Fact]
        public void Arm_is_stored_gets_the_configuration_of_its_labels_and_is_marked_by_hello_heartbeat_and_stop()
        {
            using (var monitor = new MonitorServers())
            {
                var arm = monitor.Arm(1);
                Assert.True(WaitFor(() => monitor.FindArm(arm.Thumbprint)?.IsConnected == true));
                var stored = monitor.FindArm(arm.Thumbprint);
                // Labels are written as name:IsSystem and sorted: the default label plus a system
                // label named by the machine's FQDN.
                Assert.Equal(new[] { "Default:False", MachineInfo.GetFqdn() + ":True" },
                    stored.Labels.Select(x => x.Name + ":" + x.IsSystem).OrderBy(x => x));
                // The version is stored only once the hello arrives.
                Assert.Null(stored.MachineVersion);

                arm.Send(StarfishMessageType.ArmHelloMessage, new ArmHelloMessage());
                // Values returns every pack received so far, so the hello gives the first pack and
                // the later rebroadcast the second.
                Assert.True(WaitFor(() => arm.Values<ProbeConfigurationPack>(StarfishMessageType.MonitorProbeConfigurationMessage).Count == 1));
                Assert.Equal(MachineInfo.GetVersionNumber(), monitor.FindArm(arm.Thumbprint).MachineVersion);
                var pack = arm.Values<ProbeConfigurationPack>(StarfishMessageType.MonitorProbeConfigurationMessage)[0];
                // Under the default configuration the drive probe is on and the event log probe is
                // off.
                Assert.True(pack.List.OfType<DriveProbeConfiguration>().Single().Enabled);
                Assert.False(pack.List.OfType<EventLogProbeConfiguration>().Single().Enabled);

                // A configuration of the arm's system label takes the place of the default one.
                using (var c = monitor.Open())
                {
                    var system = c.Labels.Single(x => x.IsSystem);
                    c.AlarmConfigurations.Add(new DriveConfiguration { Enabled = false, Labels = { system } });
                    c.SaveChanges();
                }
                // Re-reads the stored configurations and puts them on the bus, after which the
                // connected arm gets a new pack.
                monitor.BroadcastConfiguration();
                Assert.True(WaitFor(() => arm.Values<ProbeConfigurationPack>(StarfishMessageType.MonitorProbeConfigurationMessage).Count == 2));
                pack = arm.Values<ProbeConfigurationPack>(StarfishMessageType.MonitorProbeConfigurationMessage)[1];
                Assert.False(pack.List.OfType<DriveProbeConfiguration>().Single().Enabled);

                arm.Send(StarfishMessageType.ArmHeartbeatMessage, new ArmHeartbeatMessage());
                Assert.True(WaitFor(() => monitor.FindArm(arm.Thumbprint).LastHeartbeat != null));

                arm.Stop();
                Assert.True(WaitFor(() => !monitor.FindArm(arm.Thumbprint).IsConnected));
                Assert.NotNull(monitor.FindArm(arm.Thumbprint).LastDisconnected);
            }
        }

        /// <summary>The arm is refused when its first try is over, that is when it tries again.</summary>
        [Theory]
        [InlineData(true, 0)]
        [InlineData(false, 2)]
        public void Arm_is_refused_when_unknown_to_a_locked_monitor_or_over_the_limit_of_two(bool locked, int others)
        {
            using (var monitor = new MonitorServers(c => c.Configurations.OfType<ServerConfiguration>().Single().IsLocked = locked))
            {
                for (var i = 1; i <= others; i++)
                {
                    var other = monitor.Arm(i);
                    Assert.True(WaitFor(() => other.Client.IsConnected));
                }
                var tries = 0;
                // Attempts are counted only from here, so the arms connected above do not count. A
                // second attempt means the first was refused.
                monitor.Bus.CanArmConnect += x => tries++;

                var arm = monitor.Arm(3);

                Assert.True(WaitFor(() => arm.Client.IsConnected || tries > 1));
                Assert.False(arm.Client.IsConnected);
                using (var c = monitor.Open())
                {
                    // The refused arm is not stored as connected.
                    Assert.Equal(others, c.Arms.Count(x => x.IsConnected));
                }
            }
        }
    }
}
