/*
 * Kinds of alarm the monitor tells apart, from resource thresholds to arm connectivity; the enum
 * carries ExportToTypeScript.
 */
using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Entities
{
    [ExportToTypeScript]
    public enum AlarmType
    {
        ProcessorHigh,
        MemoryLow,
        DriveLow,
        EventLogError,
        ServiceStopped,
        ProcessNotRunning,
        ScheduledTaskNotRun,
        FileIsModified,
        UrlStatus,
        TopicSubscription,
        ArmDisconnected,
        ArmOutdated
    }
}
