// Stand-in for WindowsAzure.ServiceBus (not served): the subscription description and its message
// counts that Microsoft.ServiceBus's NamespaceManager.GetSubscription answers.
namespace Microsoft.ServiceBus
{
    public class SubscriptionDescription
    {
        public SubscriptionDescription(MessageCountDetails messageCountDetails)
        {
            MessageCountDetails = messageCountDetails;
        }

        public MessageCountDetails MessageCountDetails { get; private set; }
    }

    public class MessageCountDetails
    {
        public MessageCountDetails(long deadLetterMessageCount)
        {
            DeadLetterMessageCount = deadLetterMessageCount;
        }

        public long DeadLetterMessageCount { get; private set; }
    }
}
