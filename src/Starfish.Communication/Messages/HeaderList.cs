using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Starfish.Communication.Messages
{
  /// <summary>
  /// Headers in their order; the indexer finds a header by key, ignoring case.
  /// </summary>
  public class HeaderList : IEnumerable<Header>
  {
    private readonly List<Header> _headers;

    public HeaderList() : this(new List<Header>())
    { }

    public HeaderList(List<Header> headers)
    {
      _headers = headers;
    }

    /// <summary>
    /// Value of the first header with the key, or null. Setting replaces that header or adds one.
    /// </summary>
    public string this[string key]
    {
      get { return _headers.Find(x => x.NormalizedKey == Header.NormalizeKey(key))?.Value; }
      set
      {
        var index = _headers.FindIndex(x => x.NormalizedKey == Header.NormalizeKey(key));
        if (index < 0)
        {
          _headers.Add(new Header(key, value));
        }
        else
        {
          _headers[index] = new Header(_headers[index].Key, value);
        }
      }
    }

    public void Add(Header header)
    {
      _headers.Add(header);
    }

    /// <summary>
    /// Header lines, each ending with CRLF, then the empty line that ends a header block.
    /// </summary>
    public string RenderWithEmptyLine()
    {
      var writer = new StringBuilder();
      _headers.ForEach(x => x.Render(writer));
      return writer.Append("\r\n").ToString();
    }

    public IEnumerator<Header> GetEnumerator() => _headers.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
