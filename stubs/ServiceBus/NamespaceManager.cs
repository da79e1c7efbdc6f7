// Stand-in for Microsoft.ServiceBus.NamespaceManager (WindowsAzure.ServiceBus, not served): reads a
// subscription's counts through Azure.Messaging.ServiceBus.Administration.
using Azure.Messaging.ServiceBus.Administration;

namespace Microsoft.ServiceBus
{
    public class NamespaceManager
    {
        private readonly ServiceBusAdministrationClient _client;

        private NamespaceManager(string connectionString)
        {
            _client = new ServiceBusAdministrationClient(connectionString);
        }

        public static NamespaceManager CreateFromConnectionString(string connectionString)
        {
            return new NamespaceManager(connectionString);
        }

        public SubscriptionDescription GetSubscription(string topicPath, string name)
        {
            var properties = _client.GetSubscriptionRuntimePropertiesAsync(topicPath, name).GetAwaiter().GetResult().Value;
            // This passes only the dead-letter count; the real call returns all of the
            // subscription's counts and settings.
            return new SubscriptionDescription(new MessageCountDetails(properties.DeadLetterMessageCount));
        }
    }
}
