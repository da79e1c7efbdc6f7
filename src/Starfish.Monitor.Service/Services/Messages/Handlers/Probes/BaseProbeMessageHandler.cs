/*
 * Base for probe handlers that each deal with one probe message type and one alarm configuration
 * type. A handler is given alarm configurations of any type and keeps only the type it owns;
 * messages of other types, or arriving before a configuration or while it is disabled, yield no
 * signals.
 */
using System.Collections.Generic;
using Starfish.Common.Probes;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
  internal abstract class BaseProbeMessageHandler<TMessage, TConfiguration> : IProbeMessageHandler where TMessage : ProbeMessage where TConfiguration : AlarmConfiguration
  {
    public TConfiguration Configuration { get; private set; }

    public List<Signal> Handle(string thumbprint, ProbeMessage message)
    {
      // Returns an empty list when the message is not this handler's type, no configuration of its
      // type has arrived, or it is disabled.
      if (message is TMessage && Configuration != null && Configuration.Enabled)
      {
        // Copying into a list runs the derived iterator at once, so any state it updates changes
        // during this call and not later.
        return new List<Signal>(Handle(thumbprint, (TMessage)message));
      }

      return new List<Signal>();
    }

    /// <summary>
    /// Ignoring configurations of other types lets a caller offer every configuration to every
    /// handler.
    /// </summary>
    public void Handle(AlarmConfiguration configuration)
    {
      if (configuration is TConfiguration)
      {
        SetNewConfiguration((TConfiguration)configuration);
      }
    }

    protected virtual void SetNewConfiguration(TConfiguration configuration)
    {
      Configuration = configuration;
    }

    /// <summary>
    /// Derived handlers put their per-message rules here; Configuration is non-null and enabled
    /// whenever this is called.
    /// </summary>
    protected abstract IEnumerable<Signal> Handle(string thumbprint, TMessage message);
  }
}
