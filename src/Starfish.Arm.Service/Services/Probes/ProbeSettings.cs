using Starfish.Arm.Service.Services.Probes.SystemEventLog;
using Starfish.Arm.Service.Services.Probes.Topic;

namespace Starfish.Arm.Service.Services.Probes
{
    /// <summary>
    /// What the probes remember between rounds and restarts: when they last looked.
    /// </summary>
    public class ProbeSettings
    {
        public EventLogProbeSetting EventLog { get; set; } = new EventLogProbeSetting();

        public TopicSubscriptionProbeSetting TopicSubscription { get; set; } = new TopicSubscriptionProbeSetting();
    }
}
