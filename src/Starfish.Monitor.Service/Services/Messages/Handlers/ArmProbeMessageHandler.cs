/*
 * Routes probe messages from arms to a per-arm set of probe handlers and broadcasts the signals
 * they produce. Bus events keep that set current: an arm change resolves a fresh handler set for
 * that arm from the container and gives it the alarm configuration for the arm's labels. An alarm
 * configuration change re-applies the new configuration to every known arm's handler set. All
 * three paths take the same lock, so configuration is never swapped while a message is being
 * evaluated.
 */
using System.Collections.Generic;
using Autofac;
using Starfish.Common;
using Starfish.Common.Infrastructure;
using Starfish.Common.Probes;
using Starfish.Communication.Messages;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes;

namespace Starfish.Monitor.Service.Services.Messages.Handlers
{
  public class ArmProbeMessageHandler : ITeltarioMessageHandler
  {
    private readonly IInfoBus _bus;
    private readonly IComponentContext _ioc;
    /// <summary>
    /// Starts empty so an arm that changes before any alarm configuration arrives still gets
    /// something to apply.
    /// </summary>
    private AlarmConfigurationPack _configuration = new AlarmConfigurationPack();
    /// <summary>
    /// Keyed by arm thumbprint; holds an entry only for arms seen in an arm change.
    /// </summary>
    private SafeDictionary<string, PerArmProbeMessageHandler> _handlers = new SafeDictionary<string, PerArmProbeMessageHandler>();
    /// <summary>
    /// Kept alongside the handlers so that a configuration change can find each arm's labels again.
    /// </summary>
    private List<Arm> _arms = new List<Arm>();

    public ArmProbeMessageHandler(IInfoBus bus, IComponentContext ioc)
    {
      _bus = bus;
      _ioc = ioc;
      bus.AlarmConfigurationChanged += HandleAlarmConfigurationChanged;
      bus.ArmChanged += HandleArmChanged;
    }

    public void Handle(string thumbprint, TeltarioMessage teltarioMessage)
    {
      var message = TeltarioMessageHelper.ParseJsonOrNull<ProbeMessage>(teltarioMessage, StarfishMessageType.ArmProbeMessage);
      if (message != null)
      {
        // The handler entry for this thumbprint is added when the arm is first reported as changed;
        // until then its messages are skipped. The lock keeps a configuration change from resetting
        // the handlers while they work.
        List<Signal> signals;
        lock (this)
        {
          // The per-arm handler produces its signals fully inside the lock, and they are broadcast
          // after it is released.
          signals = _handlers[thumbprint]?.Handle(thumbprint, message) ?? new List<Signal>();
        }
        foreach (var signal in signals)
        {
          _bus.BroadcastSignal(signal);
        }
      }
    }
    private void HandleArmChanged(Arm arm)
    {
      lock (this)
      {
        // A handler set taken from the container replaces any earlier set for the same thumbprint.
        var messageHandlers = _ioc.Resolve<PerArmProbeMessageHandler>();
        messageHandlers.Apply(_configuration.ForLabels(arm.Labels));
        // New collections are built and then swapped in, so the previous instances are never
        // modified in place.
        var arms = new List<Arm>(_arms);
        arms.RemoveAll(x => x.Thumbprint == arm.Thumbprint);
        arms.Add(arm);
        var perArmProbeMessageHandlers = new SafeDictionary<string, PerArmProbeMessageHandler>(_handlers);
        perArmProbeMessageHandlers[arm.Thumbprint] = messageHandlers;
        _arms = arms;
        _handlers = perArmProbeMessageHandlers;
      }
    }
    private void HandleAlarmConfigurationChanged(AlarmConfigurationPack pack)
    {
      lock (this)
      {
        _configuration = pack;
        UpdateArmHandlers();
      }
    }

    private void UpdateArmHandlers()
    {
      foreach (var arm in _arms)
      {
        // Every arm in the list has an entry, because HandleArmChanged adds the arm and its
        // handler together.
        _handlers[arm.Thumbprint].Apply(_configuration.ForLabels(arm.Labels));
      }
    }
  }
}
