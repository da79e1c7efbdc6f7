namespace Starfish.Common
{
    /// <summary>
    /// A service that can also run in a console window.
    /// </summary>
    public interface IWindowsService
    {
        void AsConsole(string[] args);
    }
}
