namespace Starfish.Communication
{
  /// <summary>
  /// The peer of a session: its certificate thumbprint, and its machine name once the handshake gave it.
  /// </summary>
  public class SessionInfo
  {
    public string Thumbprint { get; private set; }
    public string MachineName { get; set; }

    public SessionInfo(string thumbprint)
    {
      Thumbprint = thumbprint;
    }

    public override string ToString()
    {
      return $"{MachineName} ({Thumbprint})";
    }
  }
}
