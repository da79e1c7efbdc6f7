namespace Starfish.Communication.Messages
{
  /// <summary>
  /// A message holding bytes, e.g. an update package.
  /// </summary>
  public class DataMessage : TeltarioMessage
  {
    public byte[] Data { get; set; }
    public override TeltarioContentType ContentType => TeltarioContentType.Data;

    public override byte[] GetContent() => Data ?? new byte[0];

    public override void Process(byte[] content)
    {
      Data = content;
    }
  }
}
