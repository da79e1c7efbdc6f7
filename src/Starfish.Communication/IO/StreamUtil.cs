/*
 * Blocking helpers that read an exact count of bytes, a single byte, or everything left in a
 * stream, and turn short reads into exceptions where a fixed size is required.
 */
using System;
using System.IO;

namespace Starfish.Communication.IO
{
  class StreamUtil
  {
    /// <summary>
    /// Fills buffer from offset 0 in a loop, since Read may return fewer bytes than asked; when
    /// Read yields 0 at end of stream it returns early with the partial count.
    /// </summary>
    public static long ReadBytes(byte[] buffer, Stream stream, long count)
    {
      int bytesRead = 0;
      while (bytesRead < count)
      {
        int result;
        try
        {
          result = stream.Read(buffer, bytesRead, (int)(count - bytesRead));
        }
        catch (Exception ex)
        {
          // Wraps the read failure and reports how many bytes had arrived before it.
          throw new Exception($"Tried to read {count} bytes, only {bytesRead} received.", ex);
        }
        bytesRead += result;

        if (result == 0)
        {
          return bytesRead;
        }
      }

      return bytesRead;
    }

    public static byte[] ReadBytesExact(Stream stream, long count)
    {
      var buffer = new byte[count];
      var read = ReadBytes(buffer, stream, count);
      if (read != count)
      {
        throw new Exception($"Tried to read {count} bytes, only {read} received.");
      }

      return buffer;
    }

    public static byte ReadByte(Stream stream)
    {
      int result;
      try
      {
        result = stream.ReadByte();
      }
      catch (Exception ex)
      {
        throw new Exception("Tried to read 1 byte, 0 received.", ex);
      }
      // ReadByte returns -1 at end of stream.
      if (result == -1)
      {
        throw new Exception("Tried to read 1 byte, 0 received.");
      }

      return (byte)result;
    }

    public static byte[] ReadToEnd(Stream stream)
    {
      byte[] buffer = new byte[16 * 1024];
      using (var ms = new MemoryStream())
      {
        int read;
        while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
          ms.Write(buffer, 0, read);
        }
        return ms.ToArray();
      }
    }
  }
}
