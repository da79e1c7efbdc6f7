/*
 * Deletes the application data folder derived from the service name, together with everything in
 * it.
 */
using System.IO;
using Starfish.Common.Infrastructure;

namespace Starfish.Common.CommandLine
{
    public class RemoveAppDataFolderCommand : CommandBase
    {
        private readonly CommonFolders _folders;

        public RemoveAppDataFolderCommand(ServiceDescription description) : base("RemoveAppDataFolder")
        {
            _folders = new CommonFolders(description.Name);
        }

        public override CommandResult Execute(string[] args)
        {
            // A missing folder is not an error, so running this twice still succeeds.
            if (Directory.Exists(_folders.AppData))
            {
                // Passing true makes the delete recursive; without it, a non-empty folder would
                // throw.
                Directory.Delete(_folders.AppData, true);
            }

            return CommandResult.Success();
        }
    }
}
