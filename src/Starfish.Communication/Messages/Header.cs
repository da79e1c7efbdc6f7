/*
 * Models one "Key: Value" header line. It parses the line from text, renders it back, and keeps a
 * trimmed lowercase key for comparison.
 */
using System;
using System.Text;

namespace Starfish.Communication.Messages
{
  [Serializable]
  public class Header
  {
    /// <summary>
    /// Normalized header key to lowercase and trimmed.
    /// </summary>
    public string NormalizedKey { get; private set; }
    /// <summary>
    /// Non-normalized header key.
    /// </summary>
    public string Key { get; private set; }
    public string Value { get; private set; }

    /// <summary>
    /// NormalizedKey is derived once here: " Content-Type " keeps its spaces in Key but becomes
    /// "content-type".
    /// </summary>
    private Header(string key)
    {
      Key = key;
      NormalizedKey = NormalizeKey(Key);
    }

    /// <param name="valueWithoutSpace">Value without first space.</param>
    public Header(string key, string valueWithoutSpace) : this(key)
    {
      Value = valueWithoutSpace;
    }

    public static string RemoveFirstWhiteSpace(string value)
    {
      if (value.Length > 0 && value[0] == ' ')
      {
        return value.Substring(1);
      }

      return value;
    }

    /// <summary>
    /// Parse header from string.
    /// </summary>
    /// <param name="raw">Header line string.</param>
    /// <returns>Header object.</returns>
    public static Header Parse(string raw)
    {
      Header result;
      // Splits on the first colon only, so "Host: a:80" gives key "Host" and value "a:80" after
      // one leading space is removed.
      var keyvalue = raw.Split(new[] {':'}, 2);
      if (keyvalue.Length == 2)
      {
        result = new Header(keyvalue[0], RemoveFirstWhiteSpace(keyvalue[1]));
      }
      else
      {
        // A line without a colon becomes a key with an empty value rather than an error.
        result = new Header(raw, "");
      }

      return result;
    }

    public override string ToString()
    {
      return String.Format("{0}: {1}", Key, Value);
    }

    public void Render(StringBuilder writer)
    {
      // Uses CRLF endings, the terminator TeltarioReader.ReadLine expects.
      writer.AppendFormat("{0}: {1}\r\n", Key, Value);
    }

    public static string NormalizeKey(string key)
    {
      return key.Trim().ToLowerInvariant();
    }
  }
}
