namespace Starfish.Communication.Messages
{
  /// <summary>
  /// A message of a session: headers, a message type, and content of its content type.
  /// </summary>
  public abstract class TeltarioMessage
  {
    public string MessageType { get; set; }
    public HeaderList Headers { get; set; } = new HeaderList();
    public abstract TeltarioContentType ContentType { get; }

    public abstract byte[] GetContent();

    /// <summary>
    /// Takes the content read from the stream.
    /// </summary>
    public abstract void Process(byte[] content);
  }
}
