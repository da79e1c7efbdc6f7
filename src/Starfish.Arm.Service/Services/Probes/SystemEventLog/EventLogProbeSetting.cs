/*
 * Holds the time up to which the event log probe has already read.
 */
using System;

namespace Starfish.Arm.Service.Services.Probes.SystemEventLog
{
    public class EventLogProbeSetting
    {
        public DateTime LastCheck { get; set; }
    }
}
