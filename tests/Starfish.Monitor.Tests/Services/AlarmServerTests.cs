/*
 * Checks the sentence comparison used for raw-text alarms, and checks AlarmServer's handling of
 * signals. The database test sends signals through the bus the server was given. After each batch
 * it reads which alarms are open and how many notifications are stored. The steps show one alarm
 * per arm and key, ignored signals for an unknown arm or a key with no open alarm, a notification
 * for each opening and closing, closing on request, and one alarm per differing raw text.
 */
using System.Linq;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Alarms;
using Starfish.Monitor.Service.Services.Alarms.Similarity.v1;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Notifications;
using Xunit;

namespace Starfish.Monitor.Tests.Services
{
    public class AlarmServerTests
    {
        /// <summary>
        /// In the first row two of three words match, and 2/3 is over 0.6. The trailing period
        /// alone makes the fourth row count as different.
        /// </summary>
        [Theory]
        [InlineData("disk c full", "disk d full", true)]
        [InlineData("Timeout while connecting to the database server", "Timeout while connecting to database server DB2", true)]
        [InlineData("Disk is full", "Service crashed unexpectedly", false)]
        [InlineData("disk full.", "disk full", false)]
        [InlineData("the a of", "", true)]
        public void Sentences_are_almost_the_same_over_six_tenths_of_shared_words(string a, string b, bool expected)
        {
            Assert.Equal(expected, SentenceSimilarity.AreAlmostSame(a, b));
        }

        [Fact]
        [Trait("Category", "Database")]
        public void Alarm_opens_once_per_arm_and_key_and_closes_each_time_with_a_notification()
        {
            using (var db = new TestDatabase().Initialize())
            {
                using (var c = db.Open())
                {
                    c.Arms.Add(new Arm { Thumbprint = "A", MachineName = "web1", Labels = { c.LabelRepository.FindDefault() } });
                    c.SaveChanges();
                }
                var bus = new InfoBus();
                // The server is not kept; it takes part only through the bus it was given.
                new AlarmServer(db.Factory, bus, new NotificationBuilder());
                var drive = new Signal("A", AlarmKey.DriveLow).WithMessage("Drive low.");

                // Broadcasts the signals in order, then returns the open alarm keys and the
                // notification count. For example, two identical drive signals give "drive-low/1".
                string Run(params Signal[] signals)
                {
                    signals.ToList().ForEach(bus.BroadcastSignal);
                    using (var c = db.Open()) return string.Join(" ", c.Alarms.Select(x => x.Key)) + "/" + c.Notifications.Count();
                }

                Assert.Equal("drive-low/1", Run(drive, drive));
                Assert.Equal("drive-low/1", Run(new Signal("U", AlarmKey.MemoryLow).WithMessage("Unknown arm."), Signal.Off("A", AlarmKey.MemoryLow)));
                // The first off closes the alarm and adds the second notification; the repeated
                // off finds nothing open.
                Assert.Equal("/2", Run(Signal.Off("A", AlarmKey.DriveLow), Signal.Off("A", AlarmKey.DriveLow)));
                Assert.Equal("drive-low/3", Run(drive));
                using (var c = db.Open()) bus.BroadcastCloseAlarmRequest(c.Alarms.Single().Id);
                Assert.Equal("/4", Run());
                // Texts compared raw open an alarm each when they differ; the off signal closes them all.
                var texts = new[] { "Disk C is full", "Service crashed" }.Select(x => new Signal("A", AlarmKey.DriveLow) { Raw = x, NeedsRawComparison = true }.WithMessage(x));
                Assert.Equal("drive-low drive-low/6", Run(texts.ToArray()));
                Assert.Equal("/8", Run(Signal.Off("A", AlarmKey.DriveLow)));
            }
        }
    }
}
