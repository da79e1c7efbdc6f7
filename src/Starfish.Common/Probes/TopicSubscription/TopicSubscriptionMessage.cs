namespace Starfish.Common.Probes.TopicSubscription
{
    public class TopicSubscriptionMessage : ProbeMessage
    {
        public string ConnectionString { get; set; }
        public string Topic { get; set; }
        public string Subscription { get; set; }
        public long DeadLetterCount { get; set; }
        /// <summary>
        /// Set when the subscription could not be read.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Connection string, topic and subscription, as the monitor names a watched subscription.
        /// </summary>
        public string FullName => ConnectionString + @"/" + Topic + @"/" + Subscription;
    }
}
