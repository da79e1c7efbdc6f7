using System.Collections.Generic;
using Starfish.Common.Infrastructure;

namespace Starfish.Common.Probes.ScheduledTask
{
    public class ScheduledTaskMessage : ProbeMessage
    {
        public List<ScheduledTaskInfo> Tasks { get; set; } = new List<ScheduledTaskInfo>();

        /// <summary>
        /// The task of that name, ignoring case, or null.
        /// </summary>
        public ScheduledTaskInfo FindByName(string name)
        {
            return Tasks.Find(x => CaseInsensitive.AreEqual(x.Name, name));
        }
    }
}
