/*
 * Reports the total size and free space of local drives. On every check it lists the machine's
 * drives and skips any of another type or not ready. It yields one message per remaining drive,
 * produced lazily as the caller enumerates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;

namespace Starfish.Arm.Service.Services.Probes.Drive
{
    internal class DriveProbe : Probe<DriveProbeConfiguration>
    {
        /// <summary>
        /// Network, optical and unknown drive types are left out.
        /// </summary>
        private readonly DriveType[] _toCheck = {DriveType.Fixed, DriveType.Ram, DriveType.Removable};

        protected override IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings)
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                // Reading TotalSize on a drive that is not ready throws, so readiness is checked
                // first.
                if (_toCheck.Contains(drive.DriveType) == false || !drive.IsReady)
                {
                    continue;
                }

                yield return new DriveMessage {
                    Name = drive.Name,
                    Total = drive.TotalSize,
                    Free = drive.TotalFreeSpace
                };
            }
        }
    }
}
