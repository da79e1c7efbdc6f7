/*
 * Runs NotificationServer against a fake SMTP server and a seeded test database, then checks what
 * reached the server and what was left in the database. The database holds an SMTP configuration
 * with authentication on, a user left with the default SendNotifications, a user with it turned
 * off, and one stored notification. The test polls until the notification row is gone, stops the
 * server, and compares the mailed messages, the SMTP commands and the error rows with each case.
 */
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Notifications;
using Xunit;

namespace Starfish.Monitor.Tests.Notifications
{
    [Trait("Category", "Database")]
    public class NotificationMailingTests
    {
        /// <summary>
        /// In every case the notification is deleted. A rejected RCPT or AUTH command means no
        /// message is mailed and exactly one error row holds that text.
        /// </summary>
        [Theory]
        [InlineData(null, 1, null)]
        [InlineData("RCPT", 0, "Sending message to 'ann@example.com' failed.")]
        [InlineData("AUTH", 0, "Authentication failed. Verify that 'User', 'Password' and 'Requires authentication' options are set correctly.")]
        public void Stored_notifications_are_mailed_to_opted_in_users_then_deleted(string reject, int mailed, string error)
        {
            using (var server = new FakeSmtpServer(reject))
            using (var db = new TestDatabase().Initialize())
            {
                using (var c = db.Open())
                {
                    c.Configurations.Add(NotificationServerTests.Config(server.Port, auth: true));
                    c.Users.Add(new User { Email = "ann@example.com", Salt = "00", Hash = "00", IterationCount = 1 });
                    c.Users.Add(new User { Email = "bob@example.com", SendNotifications = false, Salt = "00", Hash = "00", IterationCount = 1 });
                    c.Notifications.Add(new Notification { Subject = "Alarm on web1", Text = "text body", Html = "<p>html body</p>" });
                    c.SaveChanges();
                }

                var notifications = new NotificationServer(new InfoBus(), db.Factory);
                notifications.Start();
                var watch = Stopwatch.StartNew();
                // Each poll opens a new context so the table is read afresh. Polling every 200 ms
                // gives up at 120 s, after which Assert.Empty fails if the row is still there.
                bool Pending()
                {
                    using (var c = db.Open()) return c.Notifications.Any();
                }
                while (Pending() && watch.Elapsed.TotalSeconds < 120) Thread.Sleep(200);
                notifications.Stop();

                using (var c = db.Open())
                {
                    Assert.Empty(c.Notifications);
                    // SingleOrDefault gives null when no error was stored and throws if there were
                    // two.
                    Assert.Equal(error, c.Errors.Select(x => x.Message).SingleOrDefault());
                }
                Assert.Equal(mailed, server.Messages.Count);
                Assert.DoesNotContain(server.Commands, x => x.Contains("bob@example.com"));
                if (mailed == 1)
                {
                    Assert.Contains("RCPT TO:<ann@example.com>", server.Commands);
                    Assert.Contains("Subject: Alarm on web1", server.Messages[0]);
                    Assert.Contains("html body", server.Messages[0]);
                }
            }
        }
    }
}
