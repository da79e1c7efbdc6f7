/*
 * A pair of log name and source that the event log probe watches.
 */
namespace Starfish.Common.Probes.SystemEventLog
{
    public class EventLogProbeSource
    {
        public string Log { get; set; }
        public string Source { get; set; }
    }
}
