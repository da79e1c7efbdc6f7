/*
 * Checks that ProbeConfigurationFactory turns an alarm configuration pack into a probe
 * configuration pack of the same length and order. Each probe class is named after its alarm class
 * and carries the same Enabled flag. Event log sources, watched files, URLs and topic
 * subscriptions are copied across. An alarm configuration of the bare base type makes Create
 * throw.
 */
using System;
using System.Linq;
using Starfish.Common.Probes.FileIsModified;
using Starfish.Common.Probes.SystemEventLog;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Common.Probes.Url;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;
using Starfish.Monitor.Service.Entities.Configurations.EventLog;
using Starfish.Monitor.Service.Entities.Configurations.FileIsModified;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;
using Starfish.Monitor.Service.Entities.Configurations.Url;
using Xunit;

namespace Starfish.Monitor.Tests.Entities
{
    public class ProbeConfigurationFactoryTests
    {
        [Fact]
        public void Each_alarm_configuration_becomes_the_probe_configuration_of_its_kind_in_order()
        {
            // The default pack holds one configuration of each kind, so Single can pick each one
            // out for editing.
            var pack = new AlarmConfigurationFactory().CreateDefault(Label.CreateDefault());
            var eventLog = (EventLogConfiguration)pack.List.Single(x => x is EventLogConfiguration);
            eventLog.Sources.Add(new EventLogSource { Log = "Application", Source = "App" });
            ((FileIsModifiedConfiguration)pack.List.Single(x => x is FileIsModifiedConfiguration)).Files
                .Add(new FileToWatchIfModified { Name = @"C:\data\in.csv", IntervalTime = TimeSpan.FromHours(2) });
            ((UrlConfiguration)pack.List.Single(x => x is UrlConfiguration)).Urls
                .Add(new Url { Address = "http://localhost/", IgnoreSslErrors = true, IntervalTime = TimeSpan.FromMinutes(5) });
            ((TopicSubscriptionConfiguration)pack.List.Single(x => x is TopicSubscriptionConfiguration)).Topics
                .Add(new TopicSubscription { ConnectionString = "cs", Topic = "t", Subscription = "s", Interval = "00:10:00" });

            var probes = new ProbeConfigurationFactory().Create(pack).List;

            Assert.Equal(pack.List.Count, probes.Count);
            for (var i = 0; i < probes.Count; i++)
            {
                // For example EventLogConfiguration loses Configuration to give EventLog, and
                // EventLogProbeConfiguration starts with it; comparing by index checks order as
                // well as kind.
                Assert.StartsWith(pack.List[i].GetType().Name.Replace("Configuration", ""), probes[i].GetType().Name);
                Assert.Equal(pack.List[i].Enabled, probes[i].Enabled);
            }

            var source = probes.OfType<EventLogProbeConfiguration>().Single().Sources.Single();
            Assert.Equal(("Application", "App"), (source.Log, source.Source));
            Assert.Equal(@"C:\data\in.csv", probes.OfType<FileIsModifiedProbeConfiguration>().Single().Files.Single().Name);
            var url = probes.OfType<UrlProbeConfiguration>().Single().Urls.Single();
            // IntervalTime on the alarm side becomes Interval on the probe side.
            Assert.Equal(("http://localhost/", true, TimeSpan.FromMinutes(5)), (url.Address, url.IgnoreSslErrors, url.Interval));
            // FullName joins connection string, topic and subscription with slashes: cs, t and s
            // give cs/t/s.
            Assert.Equal("cs/t/s", probes.OfType<TopicSubscriptionProbeConfiguration>().Single().Topics.Single().FullName);
        }

        [Fact]
        public void An_unknown_kind_fails_the_pack()
        {
            // The base class itself is not one of the known kinds.
            var pack = new AlarmConfigurationPack { List = { new AlarmConfiguration() } };

            // Assert.Throws demands the exact Exception type, not a subclass.
            Assert.Throws<Exception>(() => new ProbeConfigurationFactory().Create(pack));
        }
    }
}
