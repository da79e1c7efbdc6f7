/*
 * Checks configured topic subscriptions reported by an arm and raises one alarm per subscription
 * for a connection error or a non-empty dead-letter queue, clearing it otherwise. Every message
 * for a configured subscription yields exactly one signal, and subscriptions that are not
 * configured are ignored.
 */
using System.Collections.Generic;
using Starfish.Common.Probes.TopicSubscription;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.TopicSubscription;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal class TopicMessageHandler : BaseProbeMessageHandler<TopicSubscriptionMessage, TopicSubscriptionConfiguration>
  {
    protected override IEnumerable<Signal> Handle(string thumbprint, TopicSubscriptionMessage message)
    {
      // Matched on the full name; the same name is used for the alarm key below.
      var topicSubscription = Configuration.Topics.Find(x => x.FullName == message.FullName);
      if (topicSubscription != null)
      {
        // A connection error takes precedence over the dead-letter count.
        if (!string.IsNullOrEmpty(message.ErrorMessage))
        {
          yield return new Signal(thumbprint, AlarmKey.TopicSubscription.Named(message.FullName))
          {
            Short = "Unable to connect to '" + message.Topic + "/" + message.Subscription + "'.",
            Source = message.Topic + "/" + message.Subscription,
            Message = "Unable to connect to '" + message.Topic + "/" + message.Subscription + "': '" + message.ErrorMessage + "'."
          };
        }
        else if (message.DeadLetterCount > 0)
        {
          // Uses the same alarm key as the error case, so both conditions set, and are cleared by,
          // the same alarm.
          yield return new Signal(thumbprint, AlarmKey.TopicSubscription.Named(message.FullName))
          {
            Short = "'" + message.Topic + "/" + message.Subscription + "' has a non-empty dead-letter.",
            Source = message.Topic + "/" + message.Subscription,
            Message = string.Format("'{0}/{1}' has a non-empty dead-letter: {2} message(s).", message.Topic, message.Subscription, message.DeadLetterCount)
          };
        }
        else
        {
          // Reached when there is no error and the dead-letter count is zero or less.
          yield return Signal.Off(thumbprint, AlarmKey.TopicSubscription.Named(message.FullName));
        }
      }
    }
  }
}
