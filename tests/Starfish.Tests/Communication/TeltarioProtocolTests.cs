/*
 * Unit-tests parts of the Teltario wire format: header parsing, the case-insensitive HeaderList, a
 * writer-to-reader round trip through a MemoryStream, and refusal of bad content headers. It also
 * tests JSON type-name handling for probe messages. The JSON test assigns the process-wide
 * TeltarioContext.Settings, which TeltarioTests also assigns, so its value at any moment depends
 * on which test ran last.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Communication;
using Starfish.Communication.IO;
using Starfish.Communication.Messages;
using Xunit;

namespace Starfish.Tests.Communication
{
    public class TeltarioProtocolTests
    {
        [Theory]
        [InlineData("Message-Type: ArmHelloMessage", "Message-Type", "ArmHelloMessage")]
        [InlineData("Version:1.0", "Version", "1.0")]
        [InlineData("Key:  two spaces: and colon", "Key", " two spaces: and colon")]
        [InlineData("NoColon", "NoColon", "")]
        public void Header_Parse(string raw, string key, string value)
        {
            var header = Header.Parse(raw);

            // NormalizedKey is expected to be the trimmed, lower-cased key.
            Assert.Equal(new[] {key, value, key.Trim().ToLowerInvariant()}, new[] {header.Key, header.Value, header.NormalizedKey});
        }

        [Fact]
        public void HeaderList_FindsIgnoringCase_ReplacesOrAdds_Renders()
        {
            var headers = new HeaderList {new Header("Protocol", "Teltario-1.0"), new Header("Machine-Name", "arm")};

            // Assigning an existing key in another case replaces its value in place and keeps the
            // original spelling and position. An unknown key is appended at the end.
            headers["machine-name"] = "other";
            headers["Version"] = "2";

            Assert.Equal("other", headers["MACHINE-NAME"]);
            Assert.Null(headers["missing"]);
            // Each header renders as "Key: value" plus CRLF, and an empty line ends the block.
            Assert.Equal("Protocol: Teltario-1.0\r\nMachine-Name: other\r\nVersion: 2\r\n\r\n", headers.RenderWithEmptyLine());
        }

        [Fact]
        public void Reader_ReadsWhatWriterWrote()
        {
            var stream = new MemoryStream();
            // The payload begins with CRLFCRLF, which is the header terminator, so the reader has
            // to take the body length from content-length rather than scanning for a blank line.
            var data = new DataMessage {MessageType = "Update", Data = Encoding.ASCII.GetBytes("\r\n\r\nzip")};
            new TeltarioWriter(stream).Write(data);
            stream.Position = 0;

            var read = (DataMessage)new TeltarioReader(stream, 4).ReadMessage(CancellationToken.None);

            Assert.Equal(new[] {"Update", "\r\n\r\nzip"}, new[] {read.MessageType, Encoding.ASCII.GetString(read.Data)});
        }

        /// <summary>
        /// A negative length or a non-JSON content type is expected to raise InvalidDataException.
        /// A non-numeric length surfaces as a FormatException from parsing.
        /// </summary>
        [Theory]
        [InlineData("application/json", "-1", typeof(InvalidDataException))]
        [InlineData("application/json", "x", typeof(FormatException))]
        [InlineData("text/plain", "0", typeof(InvalidDataException))]
        public void Reader_RefusesBadHeaders(string contentType, string contentLength, Type exception)
        {
            var text = $"content-type: {contentType}\r\nmessage-type: ArmHelloMessage\r\ncontent-length: {contentLength}\r\n\r\n" + "{}";
            var reader = new TeltarioReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));

            Assert.Throws(exception, () => reader.ReadMessage(CancellationToken.None));
        }

        [Fact]
        public void MonitorSettings_CarryEveryProbeKind_AsItsOwnType()
        {
            TeltarioContext.Settings = new JsonSerializerSettings
            {
                Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly),
                TypeNameHandling = TypeNameHandling.Objects
            };
            var pack = new ProbeConfigurationPack();
            // Creates one instance of every ProbeConfiguration subclass found. The count check of
            // 10 fails whenever a probe kind is added or removed.
            pack.List.AddRange(typeof(ProbeConfiguration).FindSubclasses().Select(x => (ProbeConfiguration)Activator.CreateInstance(x)));
            var message = new JsonMessage();
            message.SetValue(pack);

            Assert.Equal(10, pack.List.Count);
            // The round trip must keep each element's concrete type, which
            // TypeNameHandling.Objects preserves by writing "$type".
            Assert.Equal(pack.List.Select(x => x.GetType()), message.GetValue<ProbeConfigurationPack>().List.Select(x => x.GetType()));
            foreach (var type in typeof(ProbeMessage).FindSubclasses())
            {
                message.SetValue(Activator.CreateInstance(type));
                Assert.IsType(type, message.GetValue<ProbeMessage>());
            }
            Assert.Equal(10, typeof(ProbeMessage).FindSubclasses().Count);
            // The written $type is the full type name without an assembly part, and GetTypeByName
            // resolves that name back within the probe assembly.
            Assert.Contains("\"$type\":\"Starfish.Common.Probes.ProbeConfigurationPack\"", JsonConvert.SerializeObject(pack, TeltarioContext.Settings));
            Assert.Equal(typeof(ProbeConfigurationPack), typeof(ProbeMessage).Assembly.GetTypeByName("Starfish.Common.Probes.ProbeConfigurationPack"));
        }

        [Fact]
        public void MonitorSettings_RefuseTypesOfOtherAssemblies()
        {
            var settings = new JsonSerializerSettings {Binder = new TypeNameSerializationBinder(typeof(ProbeMessage).Assembly), TypeNameHandling = TypeNameHandling.Objects};

            // The binder resolves only types from the probe assembly, so a $type naming a
            // framework type throws instead of creating that object.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<object>("{\"$type\":\"System.IO.FileInfo\"}", settings));
        }
    }
}
