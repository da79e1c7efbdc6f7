/*
 * Relative static web root, resolved against the process's current directory.
 */
namespace Starfish.Monitor.Service.Web.Infrastructure
{
    public static class SelfHostingSettings
    {
        public static string StaticFilesFolder = @".\app\";
    }
}
