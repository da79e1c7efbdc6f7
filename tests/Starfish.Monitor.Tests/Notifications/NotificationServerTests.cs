/*
 * Calls NotificationServer.Test once per SMTP configuration and checks that the result message
 * starts with the step that failed, or with "Success." when none did. Config builds the loopback
 * configuration without SSL that NotificationMailingTests reuses.
 */
using System.Net;
using System.Net.Sockets;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Notifications;
using Xunit;

namespace Starfish.Monitor.Tests.Notifications
{
    public class NotificationServerTests
    {
        internal static SmtpConfiguration Config(int port, bool auth = false, bool tls = false)
        {
            return new SmtpConfiguration
            {
                Server = "127.0.0.1", Port = port, UseSsl = false, UseTls = tls,
                RequiresAuthentication = auth, User = "user", Password = "secret", FromAddress = "starfish@example.com"
            };
        }

        /// <summary>
        /// The STARTTLS row rejects no command, so asking for TLS is enough to fail.
        /// </summary>
        [Theory]
        [InlineData(null, true, false, "Success.")]
        [InlineData("MAIL FROM", false, false, "MAIL FROM failed.")]
        [InlineData("AUTH", true, false, "Authentication failed.")]
        [InlineData(null, false, true, "Using STARTTLS failed.")]
        public void Test_reports_the_step_that_failed(string reject, bool auth, bool tls, string expected)
        {
            using (var server = new FakeSmtpServer(reject))
            {
                var result = NotificationServer.Test(Config(server.Port, auth, tls));

                Assert.StartsWith(expected, result.Message);
                // IsSuccess must be true in the success row and false in every other row.
                Assert.Equal(expected == "Success.", result.IsSuccess);
            }
        }

        [Fact]
        public void Test_fails_to_connect_when_nothing_listens()
        {
            // Port 0 makes the system pick a free port. Stopping the listener at once leaves that
            // port with nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var result = NotificationServer.Test(Config(port));

            Assert.False(result.IsSuccess);
            Assert.StartsWith("Unable to connect to SMTP server.", result.Message);
        }
    }
}
