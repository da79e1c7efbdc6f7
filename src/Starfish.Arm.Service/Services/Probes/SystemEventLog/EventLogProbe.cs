/*
 * Gathers Error-level entries that the configured sources wrote into Windows event logs since the
 * previous check. Sources are grouped by log. For each existing log, the reader is positioned at
 * the newest event older than the stored last-check time and filtered up to the current time. Once
 * all logs are read, the last-check time moves to that same instant, so the shared ProbeSettings
 * carries the resume point from one check to the next. Check also advances that point while the
 * probe is disabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Common.Probes.SystemEventLog;

namespace Starfish.Arm.Service.Services.Probes.SystemEventLog
{
    internal class EventLogProbe : Probe<EventLogProbeConfiguration>
    {
        public override List<ProbeMessage> Check(ProbeSettings settings)
        {
            // Only an explicit false counts; with no configuration yet, the time is left alone.
            // Advancing it while disabled means that, once re-enabled, reading starts from now
            // rather than from events that piled up in the meantime.
            if (Configuration?.Enabled == false)
            {
                settings.EventLog.LastCheck = Clock.UtcNow;
            }

            return base.Check(settings);
        }

        protected override IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings)
        {
            var events = new List<ProbeMessage>();
            var groupByLog = GroupByLog();
            // Captured once, so the query's upper bound and the stored resume point are the same
            // instant.
            var currentTimeUtc = Clock.UtcNow;
            var lastRunnedTimeUtc = settings.EventLog.LastCheck;

            foreach (var logContent in groupByLog)
            {
                var logName = logContent.Key;
                var sources = logContent.Value;
                if (!EventLog.Exists(logName))
                {
                    continue;
                }

                // The bookmark is null when the log holds no event older than the last check.
                using (var logReader = CreateReader(FindLatestEventBefore(logName, lastRunnedTimeUtc), 
                                                                    currentTimeUtc, 
                                                                    StandardEventLevel.Error,
                                                                    logName,
                                                                    sources))
                {
                    // ReadAll is lazy, so AddRange must enumerate it here, while the reader is
                    // still open.
                    events.AddRange(ReadAll(logReader));
                }
            }

            // Set only after every log has been read; an exception above leaves the old resume
            // point in place.
            settings.EventLog.LastCheck = currentTimeUtc;

            return events;
        }

        /// <summary>
        /// Maps each log name to the sources configured for it. For example, (System, A),
        /// (Application, B), (System, C) gives System → [A, C] and Application → [B]. Every list
        /// holds at least one source, so CreateReader never builds an empty "or" group.
        /// </summary>
        private Dictionary<string, List<string>> GroupByLog()
        {
            var forLogs = new Dictionary<string, List<string>>();
            foreach (var source in Configuration.Sources)
            {
                if (!forLogs.ContainsKey(source.Log))
                {
                    forLogs.Add(source.Log, new List<string> {
                        source.Source
                    });
                }
                else
                {
                    forLogs[source.Log].Add(source.Source);
                }
            }

            return forLogs;
        }

        private EventLogReader CreateReader(EventBookmark start, DateTime end, StandardEventLevel level, string log, List<string> sources)
        {
            var query = $"*[System/Level = {(int)level} and System/TimeCreated/@SystemTime <= '{end.ToUniversalTime().ToString("o")}' and ({string.Join(" or ", sources.ConvertAll(x => $"System/Provider/@Name = '{x}'"))})]";
            return new EventLogReader(new EventLogQuery(log, PathType.LogName, query), start);
        }

        /// <summary>
        /// Each record is disposed once its message has been yielded. TimeCreated must be set,
        /// since .Value is read directly.
        /// </summary>
        private IEnumerable<EventLogMessage> ReadAll(EventLogReader reader)
        {
            EventRecord eventInstance;
            while ((eventInstance = reader.ReadEvent()) != null)
            {
                using (eventInstance)
                {
                    yield return new EventLogMessage {
                        EntryCreated = eventInstance.TimeCreated.Value,
                        Log = eventInstance.LogName,
                        Source = eventInstance.ProviderName,
                        Message = eventInstance.FormatDescription()
                    };
                }
            }
        }

        /// <summary>
        /// Reverse direction makes the first event returned the newest one strictly before the
        /// given time. Its bookmark marks where reading resumes, and null is returned when no such
        /// event exists.
        /// </summary>
        private static EventBookmark FindLatestEventBefore(string log, DateTime dateTime)
        {
            var timestampQueryPart = $"*[System/TimeCreated/@SystemTime < '{dateTime.ToUniversalTime().ToString("o")}']";
            var query = new EventLogQuery(log, PathType.LogName, timestampQueryPart) {
                ReverseDirection = true
            };

            using (var reader = new EventLogReader(query))
            {
                using (var found = reader.ReadEvent())
                {
                    return found?.Bookmark;
                }
            }
        }
    }
}
