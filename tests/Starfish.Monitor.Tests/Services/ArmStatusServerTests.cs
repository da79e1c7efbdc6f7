/*
 * Calls ArmStatusServer's checks one by one on a single arm held in memory and records what they
 * put on the bus. No second dependency is given, so no database takes part.
 */
using System;
using System.Collections.Generic;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Arms;
using Starfish.Monitor.Service.Services.Bus;
using Xunit;

namespace Starfish.Monitor.Tests.Services
{
    public class ArmStatusServerTests
    {
        /// <summary>
        /// Builds an arm whose times are minutes before now; a null heartbeat or disconnect time
        /// means none was recorded.
        /// </summary>
        private static Arm Arm(bool connected, int connectedAgo, int? heartbeatAgo, int? disconnectedAgo) => new Arm
        {
            Thumbprint = "T",
            MachineName = "web1",
            IsConnected = connected,
            LastConnected = Ago(connectedAgo).Value,
            LastHeartbeat = Ago(heartbeatAgo),
            LastDisconnected = Ago(disconnectedAgo)
        };

        private static DateTime? Ago(int? minutes) => minutes == null ? (DateTime?)null : DateTime.UtcNow.AddMinutes(-minutes.Value);

        /// <summary>
        /// Times are minutes ago. Results, in the order Check raises them: x a disconnect request, +/- the
        /// arm-disconnected alarm on or off.
        /// </summary>
        [Theory]
        [InlineData(true, 10, 1, null, "-")]
        [InlineData(true, 10, 4, null, "")]
        [InlineData(true, 10, 6, null, "x+")]
        [InlineData(true, 10, null, null, "x+")]
        [InlineData(true, 1, null, null, "")]
        [InlineData(false, 10, 1, 6, "x+")]
        [InlineData(false, 10, 6, 6, "+")]
        [InlineData(false, 10, 1, 1, "")]
        [InlineData(false, 10, null, null, "+")]
        public void Arm_silent_for_over_five_minutes_is_disconnected_and_alarmed(bool connected, int connectedAgo, int? heartbeatAgo, int? disconnectedAgo, string expected)
        {
            // For a connected arm, a heartbeat 1 minute ago turns the alarm off and one 4 minutes
            // ago does nothing. A heartbeat 6 minutes ago, or none after 10 minutes connected,
            // brings a disconnect request and the alarm, while an arm connected only 1 minute is
            // left alone. A disconnected arm gets the alarm when its disconnect is 6 minutes old
            // or unrecorded, plus a disconnect request if a heartbeat came after the disconnect.
            var bus = new InfoBus();
            var results = new List<string>();
            bus.Signal += x => results.Add(x.Activate ? "+" : "-");
            bus.DisconnectArmRequest += x => results.Add("x");
            var server = new ArmStatusServer(bus, null);
            var arm = Arm(connected, connectedAgo, heartbeatAgo, disconnectedAgo);

            // The five checks run in a fixed order, which is the order of the expected strings.
            server.NoteCurrentTime();
            server.ArmDisconnectedSendsHeartbeat_ShouldDisconnect(arm);
            server.ArmConnectedSendsNoHeartbeat_ShouldDisconnect(arm);
            server.ArmDisconnected(arm);
            server.ArmSendsNoHeartbeat(arm);
            server.ArmSendsHeartbeat(arm);

            Assert.Equal(expected, string.Concat(results));
        }
    }
}
