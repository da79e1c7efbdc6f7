/*
 * Identifies an alarm by a text name plus an AlarmType. It provides one predefined key for each
 * kind of check and for the ARM connection and version states.
 */
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Entities
{
	public class AlarmKey : BasicConstant
	{
		public AlarmType AlarmType { get; private set; }

		public AlarmKey(string name, AlarmType type)
			: base(name)
		{
			AlarmType = type;
		}

		/// <summary>
		/// Derives a sub-key with the same type by joining the names with a dash. For example,
		/// DriveLow.Named("C") gives the name "drive-low-C" with type DriveLow, so several alarms
		/// of one type on a machine can have distinct keys.
		/// </summary>
		public AlarmKey Named(string name)
		{
			return new AlarmKey(Name + "-" + name, AlarmType);
		}

		/// <summary>
		/// These are shared instances; Named leaves them unchanged because it always returns a new
		/// key.
		/// </summary>
		public static AlarmKey ProcessorHigh = new AlarmKey("processor-high", AlarmType.ProcessorHigh);
		public static AlarmKey MemoryLow = new AlarmKey("memory-low", AlarmType.MemoryLow);
		public static AlarmKey DriveLow = new AlarmKey("drive-low", AlarmType.DriveLow);
		public static AlarmKey EventLogError = new AlarmKey("event-log-error", AlarmType.EventLogError);
		public static AlarmKey ServiceStopped = new AlarmKey("service-stopped", AlarmType.ServiceStopped);
		public static AlarmKey ProcessNotRunning = new AlarmKey("process-not-runnning", AlarmType.ProcessNotRunning);
		public static AlarmKey ScheduledTaskNotRun = new AlarmKey("scheduled-task-not-run", AlarmType.ScheduledTaskNotRun);
		public static AlarmKey FileIsModified = new AlarmKey("file-is-modified", AlarmType.FileIsModified);
		public static AlarmKey UrlStatus = new AlarmKey("url-status", AlarmType.UrlStatus);
		public static AlarmKey TopicSubscription = new AlarmKey("topic-subscription", AlarmType.TopicSubscription);
		public static AlarmKey ArmDisconnected = new AlarmKey("arm-disconnected", AlarmType.ArmDisconnected);
		public static AlarmKey ArmOutdated = new AlarmKey("arm-outdated", AlarmType.ArmOutdated);
	}
}
