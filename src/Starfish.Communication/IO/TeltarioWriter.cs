/*
 * Writes Teltario frames as header lines, then an empty line, then the body, flushing after each
 * write.
 */
using System.IO;
using System.Text;
using Starfish.Communication.Messages;

namespace Starfish.Communication.IO
{
  class TeltarioWriter
  {
    private readonly Stream _stream;

    public TeltarioWriter(Stream stream)
    {
      _stream = stream;
    }

    public void Write(TeltarioMessage message)
    {
      // Content is built first so Content-Length can be set to its exact byte count.
      var content = message.GetContent();
      var messageHeaders = new TeltarioMessageHeaders(message.Headers)
      {
        MessageType = message.MessageType,
        ContentType = message.ContentType,
        ContentLength = content.Length
      };

      var headersBytes = Encoding.UTF8.GetBytes(messageHeaders.Headers.RenderWithEmptyLine());
      _stream.Write(headersBytes, 0, headersBytes.Length);
      _stream.Write(content, 0, content.Length);
      _stream.Flush();
    }

    /// <summary>
    /// Writes a bare header block with no body, as the handshake uses.
    /// </summary>
    public void Write(HeaderList headers)
    {
      byte[] buffer = Encoding.UTF8.GetBytes(headers.RenderWithEmptyLine());
      _stream.Write(buffer, 0, buffer.Length);
      _stream.Flush();
    }
  }
}
