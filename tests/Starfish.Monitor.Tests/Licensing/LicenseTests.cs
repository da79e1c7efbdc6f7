/*
 * Covers licence loading. LicenseService refuses a licence when its assembly carries no public
 * key, so the bus never raises ValidLicense. LicenseValidator, given a newly made RSA key, rejects
 * text that is not licence XML, XML lacking fields, and a complete licence whose signature does
 * not verify. Each rejection returns no License and a message.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Starfish.Licensing;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Licensing;
using Xunit;

namespace Starfish.Monitor.Tests.Licensing
{
    public class LicenseTests
    {
        /// <summary>
        /// A licence with every field filled in but a signature not made with the test's key.
        /// </summary>
        private const string Unsigned = "<License><Id>9c1f3f53-4bd4-4cb4-9d1b-0ad4a0d6a3f1</Id><Product>Starfish Monitor</Product>" +
                                        "<Owner>Pat</Owner><ArmLimit>50</ArmLimit><Issued>2020-01-01</Issued>" +
                                        "<UpdatesUntil>2999-01-01</UpdatesUntil><Signature>AAAA</Signature></License>";

        [Fact]
        public void The_unsigned_monitor_takes_no_licence_so_no_arm_limit_is_raised()
        {
            var bus = new InfoBus();
            License raised = null;
            // Records any licence the bus raises, so null afterwards shows none was.
            bus.ValidLicense += x => raised = x;

            // ThrowsAny accepts any exception type; the message pins down which failure occurred.
            var error = Assert.ThrowsAny<Exception>(() => new LicenseService(bus).Load(Unsigned));
            Assert.Equal("No public key in assembly.", error.Message);
            Assert.Null(raised);
        }

        [Theory]
        [InlineData("not xml", "License is malformed")]
        [InlineData("<License><Id>x</Id></License>", "License is malformed")]
        [InlineData(Unsigned, "License signature is invalid")]
        public void A_licence_that_is_malformed_or_not_signed_with_the_key_is_refused(string xml, string message)
        {
            // A new 1024-bit key each run, so no fixed test data can have been signed with it.
            using (var key = new RSACryptoServiceProvider(1024))
            {
                var result = new LicenseValidator("Starfish Monitor", DateTime.UtcNow, key, new List<Guid>()).LoadAndCheck(xml);

                Assert.False(result.IsValid);
                Assert.Null(result.License);
                // StartsWith lets the message carry details after its fixed beginning.
                Assert.StartsWith(message, result.Message);
            }
        }
    }
}
