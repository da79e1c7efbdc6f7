/*
 * One file the file-modified probe watches, known only by its name.
 */
namespace Starfish.Common.Probes.FileIsModified
{
    public class FileToWatchProbe
    {
        public string Name { get; set; }
    }
}
