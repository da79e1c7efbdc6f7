using System.IO;
using Starfish.Communication.Messages;

namespace Starfish.Communication.IO
{
  /// <summary>
  /// Makes the empty message for a content type read from the headers.
  /// </summary>
  class MessageFactory
  {
    public TeltarioMessage Create(TeltarioContentType contentType)
    {
      if (contentType == TeltarioContentType.Json)
      {
        return new JsonMessage();
      }
      if (contentType == TeltarioContentType.Data)
      {
        return new DataMessage();
      }
      throw new InvalidDataException($"Unknown content type '{contentType}'.");
    }
  }
}
