/*
 * Formats a message for log lines as the type plus the JSON text, the type plus the data byte
 * count such as "Ping: 512", or the type alone.
 */
using Starfish.Common.Infrastructure;

namespace Starfish.Communication.Messages
{
  public static class TeltarioMessageExtensions
  {
    public static string Print(this TeltarioMessage message)
    {
      if (message.ContentType == TeltarioContentType.Json)
      {
        return message.MessageType + ": " + ((JsonMessage)message).Json;
      }
      if (message.ContentType == TeltarioContentType.Data)
      {
        return $"{message.MessageType}: {((DataMessage)message).Data.Length}";
      }
      return message.MessageType;
    }
  }
}
