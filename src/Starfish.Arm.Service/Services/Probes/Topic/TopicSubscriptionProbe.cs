using System;
using System.Collections.Generic;
using Starfish.Arm.Service.Services.Bus;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Common.Probes.TopicSubscription;
using Microsoft.ServiceBus;

namespace Starfish.Arm.Service.Services.Probes.Topic
{
    public class TopicSubscriptionProbe : Probe<TopicSubscriptionProbeConfiguration>
    {
        protected override IEnumerable<ProbeMessage> CheckInternal(ProbeSettings settings)
        {
            foreach (var toTest in Configuration.Topics)
            {
                var lastCheck = settings.TopicSubscription.LastCheck[toTest.FullName];
                if ((Clock.UtcNow - (lastCheck ?? DateTime.MinValue)) <= toTest.Interval)
                {
                    continue;
                }

                yield return Test(toTest);

                settings.TopicSubscription.LastCheck[toTest.FullName] = Clock.UtcNow;
            }
        }

        private static TopicSubscriptionMessage Test(TopicSubscriptionToTest q)
        {
            var topic = new TopicSubscriptionMessage {
                ConnectionString = q.ConnectionString,
                Subscription = q.Subscription,
                Topic = q.Topic
            };

            try
            {
                var namespaceManager = NamespaceManager.CreateFromConnectionString(q.ConnectionString);
                var result = namespaceManager.GetSubscription(q.Topic, q.Subscription);
                var deadLetterCount = result.MessageCountDetails.DeadLetterMessageCount;

                topic.DeadLetterCount = deadLetterCount;
            }
            catch (Exception e)
            {
                topic.ErrorMessage = e.Message;
            }

            return topic;
        }
    }
}
