/*
 * Checks how the database context behaves on save and under concurrent use. SaveChanges cuts long
 * alarm texts to 2000 characters, and dates come back as UTC. One context can remove rows while
 * enumerating them as a second context writes another table. SetAllArmsToDisconnected clears the
 * connected flag on every arm, stamping a new disconnect time only where none is set or it is
 * older than the last connect.
 */
using System;
using System.Linq;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Xunit;

namespace Starfish.Monitor.Tests.DB
{
    [Trait("Category", "Database")]
    public class StarfishDbContextTests
    {
        [Fact]
        public void Saving_trims_alarm_texts_to_2000_characters()
        {
            using (var db = new TestDatabase().Initialize())
            {
                // A 2500-character message; Short is not set here, yet it comes back 2000 long.
                var alarm = new Signal("AB12", AlarmKey.DriveLow).WithMessage(new string('x', 2500)).Create();
                using (var c = db.Open())
                {
                    c.Arms.Add(new Arm { Thumbprint = "AB12" });
                    c.Alarms.Add(alarm);
                    // The trim happens during SaveChanges on the tracked entity itself.
                    c.SaveChanges();
                }

                // The in-memory alarm was changed by the save, not only the stored row.
                Assert.Equal(2000, alarm.Message.Length);
                using (var c = db.Open())
                {
                    var stored = c.Alarms.Single();
                    Assert.Equal((2000, 2000), (stored.Short.Length, stored.Message.Length));
                    // Dates read from the database must come back with DateTimeKind.Utc.
                    Assert.Equal(DateTimeKind.Utc, stored.Created.Kind);
                }
            }
        }

        [Fact]
        public void A_context_removes_notifications_while_enumerating_them_as_another_stores_a_heartbeat()
        {
            // A fixed value, so the read-back can be compared exactly.
            var heartbeat = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            using (var db = new TestDatabase().Initialize())
            {
                using (var c = db.Open())
                {
                    c.Arms.Add(new Arm { Thumbprint = "AB12" });
                    c.Notifications.Add(new Notification { Subject = "first" });
                    c.Notifications.Add(new Notification { Subject = "second" });
                    c.SaveChanges();
                }

                // As NotificationServer.SendAll, while an arm's heartbeat is stored between its saves.
                using (var c = db.Open())
                {
                    // Removes and saves inside an open enumeration of the same set; both rows must
                    // still be gone afterwards.
                    foreach (var notification in c.Notifications)
                    {
                        c.Notifications.Remove(notification);
                        c.SaveChanges();
                        // A second context writes the arm between the first context's saves, while
                        // its enumeration is still open.
                        using (var other = db.Open())
                        {
                            other.Arms.Single().LastHeartbeat = heartbeat;
                            other.SaveChanges();
                        }
                    }
                }

                using (var c = db.Open())
                {
                    Assert.Empty(c.Notifications);
                    // The other context's write survived the first context's later saves.
                    Assert.Equal(heartbeat, c.Arms.Single().LastHeartbeat);
                }
            }
        }

        [Fact]
        public void Startup_marks_every_arm_disconnected_stamping_only_missing_or_stale_disconnect_times()
        {
            var connected = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            var disconnected = connected.AddHours(1);
            using (var db = new TestDatabase().Initialize())
            {
                using (var c = db.Open())
                {
                    // Connected with no disconnect time, so a time must be stamped.
                    c.Arms.Add(new Arm { Thumbprint = "never", IsConnected = true, LastConnected = connected });
                    // Already disconnected after its last connect, so its time must stay as it is.
                    c.Arms.Add(new Arm { Thumbprint = "after", LastConnected = connected, LastDisconnected = disconnected });
                    // Its disconnect time is an hour before its last connect, so it is outdated
                    // and must be restamped.
                    c.Arms.Add(new Arm { Thumbprint = "stale", IsConnected = true, LastConnected = disconnected.AddHours(1), LastDisconnected = disconnected });
                    c.SaveChanges();
                }

                // One second of slack, so a stamp taken during the call counts as later despite
                // clock resolution.
                var before = DateTime.UtcNow.AddSeconds(-1);
                using (var c = db.Open())
                    DbMaintenance.SetAllArmsToDisconnected(c);

                using (var c = db.Open())
                {
                    var arms = c.Arms.ToDictionary(x => x.Thumbprint);
                    Assert.All(arms.Values, x => Assert.False(x.IsConnected));
                    Assert.Equal(disconnected, arms["after"].LastDisconnected);
                    Assert.True(arms["never"].LastDisconnected > before);
                    Assert.True(arms["stale"].LastDisconnected > before);
                }
            }
        }
    }
}
