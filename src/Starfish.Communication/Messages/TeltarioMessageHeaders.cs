/*
 * Typed view over a HeaderList for the content-type, content-length and message-type headers that
 * frame a Teltario message.
 */
using System.Globalization;

namespace Starfish.Communication.Messages
{
  public class TeltarioMessageHeaders
  {
    public HeaderList Headers { get; private set; }

    public TeltarioContentType ContentType
    {
      get { return new TeltarioContentType(Headers["content-type"]); }
      set { Headers["content-type"] = value.Name; }
    }

    public int ContentLength
    {
      // Invariant culture keeps the number format the same on every machine; int.Parse throws on a
      // value that is not an integer.
      get { return int.Parse(Headers["content-length"], CultureInfo.InvariantCulture); }
      set { Headers["content-length"] = value.ToString(CultureInfo.InvariantCulture); }
    }

    public string MessageType
    {
      get { return Headers["message-type"]; }
      set { Headers["message-type"] = value; }
    }

    public TeltarioMessageHeaders(HeaderList headers)
    {
      Headers = headers;
    }

    public TeltarioMessageHeaders() : this(new HeaderList())
    { }
  }
}
