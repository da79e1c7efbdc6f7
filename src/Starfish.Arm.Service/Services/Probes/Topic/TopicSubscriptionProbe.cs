/*
 * Reports the dead-letter count of configured Service Bus topic subscriptions, testing each at
 * most once per its own interval. Last-check times are kept per topic full name in the shared
 * ProbeSettings, so the throttle carries over between checks. Connection and lookup errors are
 * written into the message instead of being thrown, so one failing subscription does not stop the
 * others.
 */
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
                // A null entry counts as never checked. With a 5-minute interval, a topic checked
                // 3 minutes ago is skipped, and one checked 6 minutes ago is tested again.
                if ((Clock.UtcNow - (lastCheck ?? DateTime.MinValue)) <= toTest.Interval)
                {
                    continue;
                }

                yield return Test(toTest);

                // This runs only when the caller asks for the next item after the yield, so the
                // time is recorded only if enumeration continues past this message.
                settings.TopicSubscription.LastCheck[toTest.FullName] = Clock.UtcNow;
            }
        }

        private static TopicSubscriptionMessage Test(TopicSubscriptionToTest toTest)
        {
            var message = new TopicSubscriptionMessage {
                ConnectionString = toTest.ConnectionString,
                Subscription = toTest.Subscription,
                Topic = toTest.Topic
            };

            try
            {
                // A NamespaceManager is created for each test, from that topic's own connection
                // string.
                var namespaceManager = NamespaceManager.CreateFromConnectionString(toTest.ConnectionString);
                var subscription = namespaceManager.GetSubscription(toTest.Topic, toTest.Subscription);

                message.DeadLetterCount = subscription.MessageCountDetails.DeadLetterMessageCount;
            }
            catch (Exception e)
            {
                message.ErrorMessage = e.Message;
            }

            return message;
        }
    }
}
