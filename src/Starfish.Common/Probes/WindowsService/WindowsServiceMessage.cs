/*
 * A Windows service probe reading: the state of each reported service, starting with none.
 */
using System.Collections.Generic;

namespace Starfish.Common.Probes.WindowsService
{
    public class WindowsServiceMessage : ProbeMessage
    {
        public List<WindowsServiceInfo> Services { get; set; } = new List<WindowsServiceInfo>();
    }
}
