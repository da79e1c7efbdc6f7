/*
 * Parses the header block of an HTTP request and keeps only the verb and path from the request
 * line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Starfish.Communication.Http
{
  public class HttpRequest
  {
    public string Verb { get; set; }

    /// <summary>
    /// file URL
    /// </summary>
    public string FileName { get; private set; }

    HttpRequest(List<string> lines)
    {
      var first = lines.FirstOrDefault();
      if (!string.IsNullOrEmpty(first))
      {
        // "GET /index.html HTTP/1.0" gives Verb GET and FileName /index.html; a line with fewer
        // than three parts leaves both null, and HttpModule then answers 400.
        var parts = first.Split(new char[] {' '}, 3);
        if (parts.Length == 3)
        {
          Verb = parts[0];
          FileName = parts[1];
        }
      }
    }

    public static HttpRequest Read(Stream stream)
    {
      var lines = new List<string>();
      var reader = new StreamReader(stream);
      while (true)
      {
        var line = reader.ReadLine();
        // A blank line ends the headers; end of stream (null) also stops the loop.
        if (string.IsNullOrEmpty(line)) break;
        lines.Add(line);
      }

      return new HttpRequest(lines);
    }
  }
}
