/*
 * Scheduled task alarm configuration, displayed as "Scheduled Task", whose task list starts empty
 * so entries can be added without a null check.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Entities.Configurations.ScheduledTask
{
    public class ScheduledTaskConfiguration : AlarmConfiguration
    {
        public List<ScheduledTask> Tasks { get; set; }
        public override string Name => "Scheduled Task";

        public ScheduledTaskConfiguration()
        {
            Tasks = new List<ScheduledTask>();
        }
    }
}
