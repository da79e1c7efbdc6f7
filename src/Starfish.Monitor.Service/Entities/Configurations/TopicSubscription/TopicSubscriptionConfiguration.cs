/*
 * Topic subscription alarm configuration, displayed as "Topic Subscription", whose subscription
 * list starts empty for callers to fill.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Entities.Configurations.TopicSubscription
{
    public class TopicSubscriptionConfiguration : AlarmConfiguration
    {
        public List<TopicSubscription> Topics { get; set; }

        public override string Name => "Topic Subscription";

        public TopicSubscriptionConfiguration()
        {
            Topics = new List<TopicSubscription>();
        }
    }
}
