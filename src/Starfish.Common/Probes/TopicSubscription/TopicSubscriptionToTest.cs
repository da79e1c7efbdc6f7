/*
 * One subscription to test and how often. FullName joins the connection string, topic and
 * subscription with '/', in the same way as TopicSubscriptionMessage.FullName.
 */
using System;

namespace Starfish.Common.Probes.TopicSubscription
{
    public class TopicSubscriptionToTest
    {
        public string ConnectionString { get; set; }
        public string Topic { get; set; }
        public string Subscription { get; set; }
        public TimeSpan Interval { get; set; }

        public string FullName => ConnectionString + @"/" + Topic + @"/" + Subscription;
    }
}
