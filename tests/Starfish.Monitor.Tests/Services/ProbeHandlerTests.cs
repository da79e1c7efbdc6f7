/*
 * Tests the probe message handlers of one arm without a server or database. It uses a
 * PerArmProbeMessageHandler holding every handler and a pack with a single configuration. Run
 * feeds messages in order and writes each result as a character, so each row states the whole
 * sequence of signals. Most tests follow one probe: when its alarm goes on, when it goes off, and
 * that a repeated state gives no signal. The remaining tests call
 * ScheduledTaskMessageHandler.HasRun directly, resolve ArmProbeMessageHandler from the service's
 * container, and check Counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autofac;
using Starfish.Common;
using Starfish.Common.Probes;
using Starfish.Common.Probes.Drive;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.Memory;
using Starfish.Common.Probes.Process;
using Starfish.Common.Probes.Processor;
using Starfish.Common.Probes.ScheduledTask;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Common.Probes.Url;
using Starfish.Common.Probes.WindowsService;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.Drive;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.Memory;
using Starfish.Monitor.Service.Entities.Configurations.Process;
using Starfish.Monitor.Service.Entities.Configurations.Processor;
using Starfish.Monitor.Service.Entities.Configurations.ScheduledTask;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Starfish.Monitor.Service.Entities.Configurations.WindowsService;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Messages.Handlers;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes.Utils;
using Xunit;

namespace Starfish.Monitor.Tests.Services
{
    /// <summary>
    /// The probe handlers of an arm fed messages directly, with a configuration in memory (every message goes to every
    /// handler). A run is written one character per message: '.' no signal, '+' an alarm, '-' an off signal, 'C' the
    /// configuration applied again.
    /// </summary>
    public class ProbeHandlerTests
    {
        /// <summary>
        /// A fixed instant serves both as the message creation time and as now, so the time-based
        /// rows do not depend on the clock.
        /// </summary>
        private static readonly DateTimeOffset Noon = new DateTimeOffset(2024, 5, 10, 12, 0, 0, TimeSpan.Zero);

        /// <summary>
        /// Applies the pack once, then handles each message for an arm named "arm"; a null message
        /// applies the same pack again. A message can give several signals, one character each, and
        /// signals, when given, collects them all.
        /// </summary>
        private static string Run(AlarmConfiguration configuration, IEnumerable<ProbeMessage> messages, List<Signal> signals = null)
        {
            var handler = new PerArmProbeMessageHandler(new IProbeMessageHandler[]
            {
                new DriveMessageHandler(), new ProcessorMessageHandler(), new MemoryMessageHandler(), new WindowsServiceMessageHandler(),
                new ProcessMessageHandler(), new ScheduledTaskMessageHandler(), new FileIsModifiedMessageHandler(), new UrlMessageHandler(),
                new TopicMessageHandler(), new EventLogMessageHandler()
            });
            var pack = new AlarmConfigurationPack { List = { configuration } };
            handler.Apply(pack);
            return string.Concat(messages.Select(m =>
            {
                if (m == null)
                {
                    handler.Apply(pack);
                    return "C";
                }
                var result = handler.Handle("arm", m);
                signals?.AddRange(result);
                return result.Count == 0 ? "." : string.Concat(result.Select(s => s.Activate ? "+" : "-"));
            }));
        }

        /// <summary>
        /// The threshold is the share used: 11 of 100 free is 89% and turns the alarm off, while 10
        /// free is 90% and turns it on. A disabled configuration gives no signal even for a full
        /// drive.
        /// </summary>
        [Theory]
        [InlineData(true, 100, 11, "-")]
        [InlineData(true, 100, 10, "+")]
        [InlineData(true, 1000, 1, "+")]
        [InlineData(false, 100, 0, ".")]
        public void Drive_alarm_is_on_from_the_threshold(bool enabled, long total, long free, string expected)
        {
            var signals = new List<Signal>();

            Assert.Equal(expected, Run(new DriveConfiguration { Enabled = enabled, DriveThreshold = 90 },
                new[] { new DriveMessage { Name = "C:", Total = total, Free = free } }, signals));
            Assert.All(signals, x => Assert.Equal("drive-low-C:", x.Key.Name));
            Assert.All(signals.Where(x => x.Activate), x => Assert.Equal("Drive 'C:' is over 90% full.", x.Short));
        }

        /// <summary>
        /// The alarm comes on the fifth reading in a row at or past the threshold, and goes off on
        /// the fifth reading below it. In the second row the 10 breaks the run of 95, so five
        /// readings of 90 are needed. Readings below the threshold at the start give nothing,
        /// unlike the drive.
        /// </summary>
        [Theory]
        [InlineData("processor", "95,95,95,95,95,95,10,10,10,10,10", "....+.....-")]
        [InlineData("processor", "95,95,95,95,10,90,90,90,90,90", ".........+")]
        [InlineData("memory", "95,95,95,95,95,95,10,10,10,10,10", "....+.....-")]
        public void Processor_and_memory_alarms_change_after_five_readings_in_a_row(string probe, string readings, string expected)
        {
            var percents = readings.Split(',').Select(int.Parse).ToList();
            var signals = new List<Signal>();

            var run = probe == "processor"
                ? Run(new ProcessorConfiguration { Enabled = true, ProcessorThreshold = 90 }, percents.Select(x => new ProcessorMessage { Percent = x }), signals)
                : Run(new MemoryConfiguration { Enabled = true, MemoryThreshold = 90 }, percents.Select(x => new MemoryMessage { Total = 200, Free = 200 - 2 * x }), signals);

            Assert.Equal(expected, run);
            Assert.All(signals, x => Assert.Equal(probe == "processor" ? "processor-high" : "memory-low", x.Key.Name));
        }

        /// <summary>Service states: S automatic and stopped, R running, M manual and stopped, I ignored and stopped.</summary>
        [Theory]
        [InlineData("SSSSSRSSSS", "....+-....")]
        [InlineData("RR", "-.")]
        [InlineData("SSSCSSSS", "...C....")]
        [InlineData("M", "-")]
        [InlineData("I", "-")]
        public void Stopped_automatic_service_alarms_after_five_reports_and_clears_when_running(string states, string expected)
        {
            // Five stopped reports turn the alarm on. A running report clears it at once and
            // restarts the count, and applying the configuration again also restarts it. A manual
            // service, or one matching the ignored pattern Spool*, reports off.
            var signals = new List<Signal>();
            var configuration = new WindowsServiceConfiguration { Enabled = true, Ignored = { new WindowsServiceName("Spool*", "") } };

            Assert.Equal(expected, Run(configuration, states.Select(x => x == 'C' ? null : new WindowsServiceMessage
            {
                Services = { new WindowsServiceInfo { Name = x == 'I' ? "Spooler" : "W3SVC", DisplayName = "Web", IsAutomatic = x != 'M', IsRunning = x == 'R' } }
            }), signals));
            // Every signal names the one service in the row.
            Assert.All(signals, x => Assert.Equal(states == "I" ? "service-stopped-Spooler" : "service-stopped-W3SVC", x.Key.Name));
        }

        /// <summary>Reports: R the process runs, N it does not.</summary>
        [Theory]
        [InlineData("NRRN", "+-.+")]
        [InlineData("RNNCN", "-+.C+")]
        public void Process_alarm_follows_changes_of_a_listed_process(string reports, string expected)
        {
            // Signals follow changes only: "NRRN" goes on, off, stays, then on. WORKER matches
            // worker regardless of case, and after the configuration is applied again a missing
            // process turns the alarm on anew.
            var signals = new List<Signal>();
            var configuration = new ProcessConfiguration { Enabled = true, ExpectedToRun = { new ProcessName { Name = "worker", Description = "queue" } } };

            Assert.Equal(expected, Run(configuration, reports.Select(x => x == 'C' ? null : new ProcessMessage
            {
                Processes = x == 'R' ? new List<string> { "other", "WORKER" } : new List<string> { "other" }
            }), signals));
            Assert.Equal("Process 'worker' (queue) is not running.", signals.First(x => x.Activate).Message);
            Assert.All(signals, x => Assert.Equal("process-not-runnning-worker", x.Key.Name));
        }

        [Theory]
        [InlineData("12:00", "2024-05-10 02:30", true)]
        [InlineData("12:00", "2024-05-10 03:30", false)]
        [InlineData("02:30", "2024-05-09 02:10", true)]
        [InlineData("04:00", "2024-05-09 02:10", false)]
        [InlineData("01:00", null, true)]
        [InlineData("04:00", null, false)]
        public void Scheduled_task_has_run_within_todays_window_or_yesterdays_before_todays_finish(string now, string lastRun, bool expected)
        {
            // Now is Noon's day at the given time, and the window runs from 02:00 to 03:00. At
            // 12:00 a run at 02:30 that day counts, but one at 03:30 does not. The day before's
            // 02:10 run counts at 02:30, before today's finish, but not at 04:00. With no run at
            // all, only 01:00, before today's window, passes.
            var at = new DateTimeOffset(Noon.Date + TimeSpan.Parse(now), TimeSpan.Zero);
            var last = lastRun == null ? (DateTimeOffset?)null : new DateTimeOffset(DateTime.Parse(lastRun), TimeSpan.Zero);

            Assert.Equal(expected, ScheduledTaskMessageHandler.HasRun(TimeSpan.FromHours(2), TimeSpan.FromHours(3), last, at));
        }

        [Fact]
        public void Scheduled_task_alarm_follows_changes_of_whether_it_ran()
        {
            var configuration = new ScheduledTaskConfiguration { Enabled = true, Tasks = { new ScheduledTask { Name = "Backup", ExpectedStart = "02:00:00", ExpectedFinish = "03:00:00" } } };
            // The run 9.5 h before noon falls at 02:30, inside the window, and the task name
            // matches in another case. The first message lists no task and turns the alarm on.
            var ran = new ScheduledTaskMessage { Created = Noon, Tasks = { new ScheduledTaskInfo { Name = "backup", LastRunTime = Noon.AddHours(-9.5) } } };

            Assert.Equal("+-.", Run(configuration, new[] { new ScheduledTaskMessage { Created = Noon }, ran, ran }));
        }

        /// <summary>Reports: M modified within the hour, O modified before it, X missing, U a file not watched.</summary>
        [Theory]
        [InlineData("XMMO", "+-.+")]
        [InlineData("OCOU", "+C+.")]
        public void File_alarm_follows_changes_of_whether_it_was_modified_in_its_interval(string reports, string expected)
        {
            // Messages are made at Noon with a one-hour interval, so a file modified 50 minutes
            // before is fresh and one modified 70 minutes before is not. The path matches in
            // another case, and a missing file alarms just as an old one does.
            var configuration = new FileIsModifiedConfiguration { Enabled = true, Files = { new FileToWatchIfModified { Name = @"C:\data\in.txt", Interval = "01:00:00" } } };

            Assert.Equal(expected, Run(configuration, reports.Select(x => x == 'C' ? null : new FileIsModifiedMessage
            {
                Name = x == 'U' ? @"C:\other.txt" : @"c:\DATA\in.txt",
                Created = Noon,
                Exists = x != 'X',
                LastModified = Noon.AddMinutes(x == 'M' ? -50 : -70)
            })));
        }

        [Theory]
        [InlineData("http://a/", 200, "all fine", null, "-", null)]
        [InlineData("http://a/", 0, null, "refused", "+", "Unable to connect to 'http://a/'.")]
        [InlineData("http://a/", 500, "all fine", null, "+", "'http://a/' response code is 500, expected was 200.")]
        [InlineData("http://a/", 200, "failure", null, "+", "'http://a/' response doesn't contain 'FINE'.")]
        [InlineData("http://b/", 500, null, "refused", ".", null)]
        public void Url_alarm_is_on_for_an_error_a_wrong_code_or_a_missing_text(string address, int code, string response, string error, string expected, string text)
        {
            var signals = new List<Signal>();
            var configuration = new UrlConfiguration { Enabled = true, Urls = { new Url { Address = "http://a/", ExpectedResponseCode = 200, ExpectedResponse = "FINE" } } };

            Assert.Equal(expected, Run(configuration, new[] { new UrlMessage { Address = address, ResponseCode = code, Response = response, ErrorMessage = error } }, signals));
            Assert.Equal(text, signals.SingleOrDefault(x => x.Activate)?.Short);
        }

        [Theory]
        [InlineData("t", 0, null, "-")]
        [InlineData("t", 3, null, "+")]
        [InlineData("t", 0, "unauthorized", "+")]
        [InlineData("other", 3, null, ".")]
        public void Topic_alarm_is_on_for_an_error_or_dead_letters(string topic, long deadLetters, string error, string expected)
        {
            // Zero dead letters and no error turn the alarm off, while dead letters or an error
            // turn it on. A message for another topic matches no configuration.
            var configuration = new TopicSubscriptionConfiguration { Enabled = true, Topics = { new TopicSubscription { ConnectionString = "Endpoint=sb://x/", Topic = "t", Subscription = "s", Interval = "00:01:00" } } };

            Assert.Equal(expected, Run(configuration, new[]
            {
                new TopicSubscriptionMessage { ConnectionString = "Endpoint=sb://x/", Topic = topic, Subscription = "s", DeadLetterCount = deadLetters, ErrorMessage = error }
            }));
        }

        [Fact]
        public void Event_log_error_is_an_alarm_compared_by_its_text()
        {
            var signals = new List<Signal>();

            // The same error twice gives two activating signals. They carry the text as Raw with
            // NeedsRawComparison, so the alarm server compares them by text.
            Assert.Equal("++", Run(new EventLogConfiguration { Enabled = true }, Enumerable.Repeat(new EventLogMessage { Log = "Application", Source = "App", Message = "Disk full" }, 2), signals));
            Assert.All(signals, x => Assert.True(x.NeedsRawComparison && x.Raw == "Disk full" && x.Key.Name == "event-log-error-App"));
        }

        /// <summary>The arm's handler sets as the service's container makes them, the messages in the Teltario settings of ConfigureTeltarioProtocol.</summary>
        [Fact]
        public void Arm_messages_are_skipped_until_the_arm_is_known_and_checked_once_its_configuration_arrives()
        {
            // The handlers come from the service's module, without a database; the protocol setup
            // is again called by reflection.
            var builder = new ContainerBuilder();
            builder.RegisterModule<MonitorServiceModule>();
            using (var container = builder.Build())
            {
                typeof(BeforeServiceStartup).GetMethod("ConfigureTeltarioProtocol", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(container.Resolve<BeforeServiceStartup>(), null);
                var bus = container.Resolve<IInfoBus>();
                var handler = container.Resolve<IEnumerable<ITeltarioMessageHandler>>().OfType<ArmProbeMessageHandler>().Single();
                var signals = new List<string>();
                bus.Signal += x => signals.Add(x.Key.Name);
                var drive = new JsonMessage { MessageType = StarfishMessageType.ArmProbeMessage.Name };
                drive.SetValue(new DriveMessage { Name = "C:", Total = 100, Free = 5 });
                var label = Label.CreateDefault();

                // The first message arrives before the arm is known and the second before any
                // configuration covers its label. Only the third, with 5 of 100 free, gives the
                // signal.
                handler.Handle("A", drive);
                bus.BroadcastArmChanged(new Arm { Thumbprint = "A", Labels = { label } });
                handler.Handle("A", drive);
                bus.BroadcastAlarmConfigurationChanged(new AlarmConfigurationPack { List = { new DriveConfiguration { Enabled = true, DriveThreshold = 90, Labels = { label } } } });
                handler.Handle("A", drive);

                Assert.Equal(new[] { "drive-low-C:" }, signals);
            }
        }

        /// <summary>Marks: E MarkEvent, N MarkNoEvent, R Reset; results T or F.</summary>
        [Theory]
        [InlineData("EEEE", "FFTF")]
        [InlineData("EENEEE", "FFFFFT")]
        [InlineData("NNNN", "FFTF")]
        [InlineData("EEENNN", "FFTFFT")]
        [InlineData("RRN", "TFF")]
        [InlineData("EEERE", "FFTTF")]
        public void Counter_fires_once_when_a_run_reaches_its_count(string marks, string expected)
        {
            // With a count of 3, a run of three marks of the same kind fires once, and a mark of
            // the other kind starts a new run, as "EEENNN" shows. Reset starts over; per the rows,
            // it returns true on a fresh counter or right after a firing, and false when repeated.
            var counter = new Counter(3);

            Assert.Equal(expected, string.Concat(marks.Select(x => (x == 'E' ? counter.MarkEvent() : x == 'N' ? counter.MarkNoEvent() : counter.Reset()) ? "T" : "F")));
        }
    }
}
