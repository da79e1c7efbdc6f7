/*
 * File-modified probe settings: the files to watch, starting as an empty list.
 */
using System.Collections.Generic;

namespace Starfish.Common.Probes.FileIsModified
{
    public class FileIsModifiedProbeConfiguration : ProbeConfiguration
    {
        public List<FileToWatchProbe> Files { get; set; } = new List<FileToWatchProbe>();
    }
}
