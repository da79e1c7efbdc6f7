/*
 * Gives message handlers a single way to pick out their own message type and read its JSON body,
 * returning null for any other type.
 */
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Communication.Messages;

namespace Starfish.Monitor.Service.Services.Messages.Handlers
{
  internal class TeltarioMessageHelper
  {
    public static T ParseJsonOrNull<T>(TeltarioMessage teltarioMessage, StarfishMessageType type) where T : class
    {
      // On a match the message is cast to JsonMessage, so a matching type that is not a
      // JsonMessage throws InvalidCastException.
      if (new StarfishMessageType(teltarioMessage.MessageType) == type)
        return ((JsonMessage)teltarioMessage).GetValue<T>();

      return null;
    }
  }
}
