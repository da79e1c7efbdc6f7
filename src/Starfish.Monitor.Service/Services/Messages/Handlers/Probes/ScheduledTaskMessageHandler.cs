/*
 * Decides for each configured scheduled task whether it ran within its expected daily window,
 * using the last run time reported by the arm. It raises an alarm when a task is found not to have
 * run and clears it when it has, emitting only when that result changes for the task.
 */
using System;
using System.Collections.Generic;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes.ScheduledTask;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class ScheduledTaskMessageHandler : BaseProbeMessageHandler<ScheduledTaskMessage, ScheduledTaskConfiguration>
  {
    private readonly SafeDictionary<string, bool?> _previous = new SafeDictionary<string, bool?>();

    protected override IEnumerable<Signal> Handle(string thumbprint, ScheduledTaskMessage message)
    {
      foreach (var task in Configuration.Tasks)
      {
        var taskName = task.Name;
        // A task missing from the message leaves no run time, which HasRun handles as never having
        // run.
        var scheduledTaskRun = message.FindByName(taskName);
        var hasRun = HasRun(task.ExpectedStartTime, task.ExpectedFinishTime, scheduledTaskRun?.LastRunTime, message.Created);
        if (hasRun != _previous[taskName])
        {
          if (hasRun)
          {
            yield return Signal.Off(thumbprint, AlarmKey.ScheduledTaskNotRun.Named(taskName));
          }
          else
          {
            yield return new Signal(thumbprint, AlarmKey.ScheduledTaskNotRun.Named(taskName))
            {
              Source = taskName,
              Short = "'" + taskName + "' was not executed.",
              Message = "Scheduled Task '" + taskName + "'" + task.Description.InParenthesis() + " was not executed."
            };
          }
          // Stored only on a change; when the result matches, the stored value already equals it.
          _previous[taskName] = hasRun;
        }
      }
    }

    protected override void SetNewConfiguration(ScheduledTaskConfiguration configuration)
    {
      base.SetNewConfiguration(configuration);
      // Clearing means each task re-emits its current state under the new settings.
      _previous.Clear();
    }

    /// <summary>
    /// Instants are compared as DateTimeOffset, while the window is built from midnight in the
    /// offset of now.
    /// </summary>
    public static bool HasRun(TimeSpan expectedStartTime, TimeSpan expectedFinishTime, DateTimeOffset? lastExecution, DateTimeOffset now)
    {
      // True while today's window has not yet closed.
      var beforeFinishTime = now.TimeOfDay < expectedFinishTime;

      // With no run on record, the task counts as run until today's finish time passes, so no
      // alarm fires before the window can close.
      if (!lastExecution.HasValue)
        return beforeFinishTime;

      var midnightToday = new DateTimeOffset(now.Date, now.Offset);
      var start = midnightToday + expectedStartTime;
      var finish = midnightToday + expectedFinishTime;

      var ranToday = InRange(lastExecution.Value, start, finish);
      // While today's window is still open, a run within yesterday's window also counts. Example:
      // window 02:00–04:00, now 03:00, last run yesterday 02:30 gives true; at 05:00 the same run
      // gives false.
      if (!ranToday && beforeFinishTime)
      {
        start = start.AddDays(-1);
        finish = finish.AddDays(-1);
        return InRange(lastExecution.Value, start, finish);
      }

      return ranToday;
    }

    private static bool InRange(DateTimeOffset time, DateTimeOffset start, DateTimeOffset end)
    {
      // Both ends of the window are inclusive.
      return time >= start && time <= end;
    }
  }
}
