/*
 * Topic subscription probe settings: the subscriptions to test, starting as an empty list.
 */
using System.Collections.Generic;

namespace Starfish.Common.Probes.TopicSubscription
{
    public class TopicSubscriptionProbeConfiguration : ProbeConfiguration
    {
        public List<TopicSubscriptionToTest> Topics { get; set; } = new List<TopicSubscriptionToTest>();
    }
}
