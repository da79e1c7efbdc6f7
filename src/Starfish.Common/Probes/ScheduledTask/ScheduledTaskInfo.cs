using System;

namespace Starfish.Common.Probes.ScheduledTask
{
    public class ScheduledTaskInfo
    {
        public string Name { get; set; }
        /// <summary>
        /// Null when the task never ran.
        /// </summary>
        public DateTimeOffset? LastRunTime { get; set; }
    }
}
