/*
 * Collects a status, content type and body, then writes them as an HTTP/1.0 response.
 */
using System.IO;
using System.Text;

namespace Starfish.Communication.Http
{
  public class HttpResponse
  {
    string _statusCode;
    string _contentType;
    string _body;

    public void Write(Stream stream)
    {
      var streamWriter = new StreamWriter(stream);
      streamWriter.Write("HTTP/1.0 {0}\r\n", _statusCode);

      // Headers are sent only with a body; Content-Length counts UTF-8 bytes, so "é" counts as 2.
      if (_body != null)
      {
        streamWriter.Write("Content-Type: {0}\r\n", _contentType);
        streamWriter.Write("Content-Length: {0}\r\n", Encoding.UTF8.GetByteCount(_body));
      }
      streamWriter.Write("\r\n");

      if (_body != null)
      {
        streamWriter.Write(_body);
      }
      streamWriter.Flush();
    }

    public void Html(string body)
    {
      _statusCode = "200 OK";
      _contentType = "text/html";
      _body = body;
    }

    /// <summary>
    /// Only the status changes; any body and content type set earlier by Html stay in place.
    /// </summary>
    public void NotFound()
    {
      _statusCode = "404 Not Found";
    }

    public void BadRequest()
    {
      _statusCode = "400 Bad Request";
    }
  }
}
