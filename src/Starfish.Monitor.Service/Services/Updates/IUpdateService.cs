/*
 * Reports the current and latest versions and updates to the latest version.
 */
namespace Starfish.Monitor.Service.Services.Updates
{
    public interface IUpdateService
    {
        string GetCurrentVersionNumber();
        string GetLatestVersion();
        void UpdateToLatestVersion();
    }
}
