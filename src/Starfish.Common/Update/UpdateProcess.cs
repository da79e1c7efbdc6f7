using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Starfish.Common.Update
{
    /// <summary>
    /// Installs a new version of a program: its package is unpacked into a folder named after the
    /// version, beside the folder of the running program, and the new executable installs itself.
    /// </summary>
    public class UpdateProcess
    {
        private readonly string _executable;
        private readonly string _folder;

        public UpdateProcess(string version, string executable)
        {
            _executable = executable;
            var current = Path.GetDirectoryName(typeof(UpdateProcess).Assembly.Location);
            _folder = Path.Combine(Path.GetDirectoryName(current), version);
        }

        public void Unzip(Stream stream)
        {
            using (var zip = new ZipArchive(stream))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.Combine(_folder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (entry.Name.Length > 0)
                    {
                        entry.ExtractToFile(target, true);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the new executable's -Install, which stops the running service, points it at the
        /// new executable and starts it. Does not wait: stopping the service ends this process.
        /// </summary>
        public void Update()
        {
            Process.Start(new ProcessStartInfo(Path.Combine(_folder, _executable), "-Install") {
                UseShellExecute = false,
                WorkingDirectory = _folder
            });
        }
    }
}
