/*
 * Event log alarm configuration, displayed as "Event Log", whose sources start as an empty list so
 * callers can add to it directly.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Entities.Configurations.EventLog
{
    public class EventLogConfiguration : AlarmConfiguration
    {
        public List<EventLogSource> Sources { get; set; }
        public override string Name => "Event Log";

        public EventLogConfiguration()
        {
            Sources = new List<EventLogSource>();
        }
    }
}
