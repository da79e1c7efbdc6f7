/*
 * For each file listed in the probe's configuration, reports whether it exists and when it was
 * last written. It yields one message per file, in configuration order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Common.Probes;
using Starfish.Common.Probes.FileIsModified;

namespace Starfish.Arm.Service.Services.Probes.FileIsModified
{
    public class FileIsModifiedProbe : Probe<FileIsModifiedProbeConfiguration>
    {
        protected override IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings)
        {
            foreach (var file in Configuration.Files)
            {
                var fileInfo = new FileInfo(file.Name);
                // For a missing file, LastWriteTime returns a fixed placeholder instead of
                // throwing, so a consumer must check Exists before trusting LastModified.
                yield return new FileIsModifiedMessage {
                    Name = file.Name,
                    Exists = fileInfo.Exists,
                    LastModified = new DateTimeOffset(fileInfo.LastWriteTime)
                };
            }
        }
    }
}
