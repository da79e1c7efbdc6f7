/*
 * Collects the name and last run time of every scheduled task on the machine into a single
 * message. A task whose details cannot be read is logged and left out, so it does not fail the
 * whole check. Last run times arrive as plain DateTime values and are stamped with the offset of
 * the message's own creation time.
 */
using System;
using System.Collections.Generic;
using log4net;
using Microsoft.Win32.TaskScheduler;
using Task = Microsoft.Win32.TaskScheduler.Task;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Common.Probes;
using Starfish.Common.Probes.ScheduledTask;

namespace Starfish.Arm.Service.Services.Probes.ScheduledTask
{
    public class ScheduledTaskProbe : Probe<ScheduledTaskProbeConfiguration>
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ScheduledTaskProbe));

        protected override IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings)
        {
            var result = new ScheduledTaskMessage();
            foreach (Task task in TaskService.Instance.AllTasks)
            {
                try
                {
                    // Exceptions are caught per task, so an unreadable task costs only its own
                    // entry.
                    result.Tasks.Add(new ScheduledTaskInfo() {Name = task.Name, LastRunTime = GetLastRunTime(task.LastRunTime, result.Created.Offset)});
                }
                catch (Exception e)
                {
                    _log.Error(e);
                }
            }

            yield return result;
        }

        /// <summary>
        /// DateTime.MinValue marks a task that has never run and becomes null. Any other time keeps
        /// its clock value and gains the offset: 09:00 with +02:00 gives 09:00+02:00, which is
        /// 07:00 UTC.
        /// </summary>
        private static DateTimeOffset? GetLastRunTime(DateTime localUndefined, TimeSpan offset)
        {
            if (localUndefined == DateTime.MinValue)
            {
                return null;
            }

            return new DateTimeOffset(localUndefined, offset);
        }
    }
}
