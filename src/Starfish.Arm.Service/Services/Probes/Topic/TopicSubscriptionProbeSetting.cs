/*
 * Keeps the time each topic, keyed by full name, was last tested, which TopicSubscriptionProbe
 * uses for throttling. The constructor ensures a new instance starts with an empty, non-null
 * dictionary.
 */
using System;
using Starfish.Common.Infrastructure;

namespace Starfish.Arm.Service.Services.Probes.Topic
{
    public class TopicSubscriptionProbeSetting
    {
        public SafeDictionary<string, DateTime?> LastCheck { get; set; }

        public TopicSubscriptionProbeSetting()
        {
            LastCheck = new SafeDictionary<string, DateTime?>();
        }
    }
}
