using System;
using System.IO;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// The folders of a service, named after it, under the machine's common application data.
    /// </summary>
    public class CommonFolders
    {
        public CommonFolders(string name)
        {
            AppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), name);
        }

        public string AppData { get; private set; }

        public void MakeSureAppDataExists()
        {
            Directory.CreateDirectory(AppData);
        }

        public void ThrowIfAppDataDoesntExists()
        {
            if (!Directory.Exists(AppData))
            {
                throw new DirectoryNotFoundException("Folder '" + AppData + "' does not exist.");
            }
        }
    }
}
