/*
 * Table-driven checks of ArmSettings: Validate accepts a host with an optional port plus a
 * 40-digit hexadecimal thumbprint and otherwise reports the first problem found. GetServerName and
 * GetServerPort split Server at the port.
 */
using Starfish.Arm.Service;
using Xunit;

namespace Starfish.Arm.Tests
{
    public class ArmSettingsTests
    {
        /// <summary>
        /// Forty hexadecimal digits in upper case. The second case passes the same digits in lower
        /// case, which also validates.
        /// </summary>
        private const string THUMBPRINT = "C20AF7EB3A5F91F1CBD1AFD0C0AB5E49AC0AF324";

        /// <summary>
        /// Rejected cases: an empty server, a host with a space, a port that is not a number, port
        /// 70000 (above 65535), a six-digit thumbprint, and a null thumbprint, which the message
        /// shows as ''.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1:44444", THUMBPRINT, null)]
        [InlineData("monitor.example", "c20af7eb3a5f91f1cbd1afd0c0ab5e49ac0af324", null)]
        [InlineData("", THUMBPRINT, "Server '' is not a valid host name")]
        [InlineData("bad host:44444", THUMBPRINT, "Server 'bad host:44444' is not a valid host name")]
        [InlineData("127.0.0.1:port", THUMBPRINT, "Server '127.0.0.1:port' has no valid port")]
        [InlineData("127.0.0.1:70000", THUMBPRINT, "Server '127.0.0.1:70000' has no valid port")]
        [InlineData("127.0.0.1", "C20AF7", "Thumbprint 'C20AF7' is not 40 hexadecimal digits")]
        [InlineData("127.0.0.1", null, "Thumbprint '' is not 40 hexadecimal digits")]
        public void Validate_TakesAHostWithAnOptionalPortAndAThumbprint(string server, string thumbprint, string expectedError)
        {
            var settings = new ArmSettings {Server = server, ExpectedServerThumbprint = thumbprint};

            // Validate returns true exactly when no error is expected, and the error it gives out
            // is null on success.
            Assert.Equal(expectedError == null, settings.Validate(out var error));
            Assert.Equal(expectedError, error);
        }

        /// <summary>
        /// A server without a port yields the whole string as its name and a null port.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1:45000", "127.0.0.1", 45000)]
        [InlineData("monitor.example", "monitor.example", null)]
        public void ServerIsSplitIntoNameAndPort(string server, string name, int? port)
        {
            var settings = new ArmSettings {Server = server};

            Assert.Equal(name, settings.GetServerName());
            Assert.Equal(port, settings.GetServerPort());
        }
    }
}
