/*
 * Carries a connecting peer's info and a CanConnect veto flag, which starts as true.
 */
namespace Starfish.Communication
{
  public class CanSessionConnectArgs
  {
    public SessionInfo Remote { get; private set; }
    public bool CanConnect { get; set; }

    public CanSessionConnectArgs(SessionInfo remote)
    {
      Remote = remote;
      CanConnect = true;
    }
  }
}
