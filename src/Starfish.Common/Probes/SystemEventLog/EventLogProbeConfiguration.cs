/*
 * Event log probe settings: the log and source pairs to watch, starting with none.
 */
using System.Collections.Generic;

namespace Starfish.Common.Probes.SystemEventLog
{
    public class EventLogProbeConfiguration : ProbeConfiguration
    {
        public List<EventLogProbeSource> Sources { get; set; } = new List<EventLogProbeSource>();
    }
}
