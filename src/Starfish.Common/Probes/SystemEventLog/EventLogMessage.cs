using System;

namespace Starfish.Common.Probes.SystemEventLog
{
    /// <summary>
    /// An error entry of a watched event log source.
    /// </summary>
    public class EventLogMessage : ProbeMessage
    {
        public DateTime EntryCreated { get; set; }
        public string Log { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }
}
