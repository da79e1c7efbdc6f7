/*
 * Reads framed messages from a stream through its own buffer. Each frame is a header block of
 * CRLF-terminated lines ending with an empty line, followed by exactly Content-Length body bytes,
 * which the factory-built message parses by content type. _position and _count mark the unread
 * part of _buffer, shared by ReadLine and ReadBytes, so bytes read past one message stay for the
 * next. Every refill also waits on the cancellation token, so a blocked read can be abandoned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Starfish.Communication.Messages;

namespace Starfish.Communication.IO
{
  class TeltarioReader
  {
    int _position;
    int _count;
    private readonly Stream _stream;
    readonly byte[] _buffer = new byte[32 * 1024];

    public TeltarioReader(Stream stream)
    {
      _stream = stream;
    }

    public TeltarioReader(Stream stream, int bufferSize)
    {
      _stream = stream;
      _buffer = new byte[bufferSize];
    }

    public TeltarioMessage ReadMessage(CancellationToken cancel)
    {
      var headers = new TeltarioMessageHeaders(ReadHeaders(cancel));

      var message = new MessageFactory().Create(headers.ContentType);
      message.MessageType = headers.MessageType;
      message.Headers = headers.Headers;
      var content = ReadBytes(headers.ContentLength, cancel);
      message.Process(content);

      return message;
    }

    public HeaderList ReadHeaders(CancellationToken cancel)
    {
      string line;
      var headers = new List<Header>();
      while ((line = ReadLine(cancel)) != "")
      {
        headers.Add(Header.Parse(line));
      }

      return new HeaderList(headers);
    }

    internal byte[] ReadBytes(int count, CancellationToken cancel)
    {
      if (count < 0)
      {
        throw new InvalidDataException($"Invalid content length {count}.");
      }
      MemoryStream byteStream = new MemoryStream();
      while (count > 0)
      {
        // Refills only when the buffer is exhausted; a count of zero skips the loop and returns an
        // empty array.
        if (_position == _count)
        {
          ReadNextBlock(cancel);
        }
        var blockavailable = _count - _position;
        var toread = count > blockavailable ? blockavailable : count;
        byteStream.Write(_buffer, _position, toread);
        count -= toread;
        _position += toread;
      }

      return byteStream.ToArray();
    }

    internal string ReadLine(CancellationToken cancel)
    {
      MemoryStream stream = new MemoryStream();
      int second = -1;

      while (true)
      {
        if (_position == _count)
        {
          ReadNextBlock(cancel);
        }
        int first = second;
        second = _buffer[_position++];
        stream.WriteByte((byte)second);

        // Only a CR followed by LF ends a line, and those two bytes are then dropped: "a:b\r\n"
        // yields "a:b", and an empty line yields "".
        if (first == 13 && second == 10)
        {
          stream.SetLength(stream.Length - 2);
          break;
        }
      }

      return Encoding.UTF8.GetString(stream.ToArray());
    }

    private void ReadNextBlock(CancellationToken cancel)
    {
      var readResult = _stream.BeginRead(_buffer, 0, _buffer.Length, null, null);

      // Index 0 is the cancel handle, so cancellation throws OperationCanceledException, which
      // Session.ReceiveAll treats as a normal stop.
      if (WaitHandle.WaitAny(new[] {cancel.WaitHandle, readResult.AsyncWaitHandle}) == 0)
      {
        throw new OperationCanceledException(cancel);
      }

      _count = _stream.EndRead(readResult);
      if (_count == 0)
      {
        throw new Exception("End of stream reached.");
      }
      _position = 0;
    }
  }
}
