/*
 * Handles a TeltarioMessage together with a thumbprint string.
 */
using Starfish.Communication.Messages;

namespace Starfish.Monitor.Service.Services.Messages.Handlers
{
    public interface ITeltarioMessageHandler
    {
        void Handle(string thumbprint, TeltarioMessage message);
    }
}
