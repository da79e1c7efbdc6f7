/*
 * Applies a self-update pushed by the monitor, and acts only on update messages. It reads the
 * target version and executable name from the message headers and unpacks the binary payload, read
 * from memory, as an archive. Then it runs the update on the same UpdateProcess instance.
 */
using System.IO;
using Starfish.Communication.Messages;
using Starfish.Common;
using Starfish.Common.Update;

namespace Starfish.Arm.Service.Services.Messages.Handlers
{
    public class MonitorUpdateArmMessageHandler : ITeltarioMessageHandler
    {
        public void Handle(TeltarioMessage teltarioMessage)
        {
            if (new StarfishMessageType(teltarioMessage.MessageType) == StarfishMessageType.MonitorUpdateArmMessage)
            {
                var data = (DataMessage) teltarioMessage;
                var version = data.Headers["Version"];
                var executable = data.Headers["Executable"];

                var process = new UpdateProcess(version, executable);
                process.Unzip(new MemoryStream(data.Data));
                process.Update();
            }
        }
    }
}
