/*
 * Contract for objects that each receive every incoming message and act only on their own types.
 */
using Starfish.Communication.Messages;

namespace Starfish.Arm.Service.Services.Messages.Handlers
{
    public interface ITeltarioMessageHandler
    {
        void Handle(TeltarioMessage message);
    }
}
