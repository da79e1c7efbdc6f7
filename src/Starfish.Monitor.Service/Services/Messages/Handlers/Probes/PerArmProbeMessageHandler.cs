/*
 * Fans each probe message out to every registered handler and collects their signals into one
 * list. It also hands each alarm configuration in a pack to every handler.
 */
using System.Collections.Generic;
using Starfish.Common.Probes;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
	internal class PerArmProbeMessageHandler
	{
		private readonly IEnumerable<IProbeMessageHandler> _handlers;

		public PerArmProbeMessageHandler(IEnumerable<IProbeMessageHandler> handlers)
		{
			_handlers = handlers;
		}

		public List<Signal> Handle(string thumbprint, ProbeMessage message)
		{
			var signals = new List<Signal>();
			foreach (var handler in _handlers)
			{
				// AddRange fully enumerates each handler's lazy result, which is when per-handler
				// counters advance.
				signals.AddRange(handler.Handle(thumbprint, message));
			}
			return signals;
		}

		public void Apply(AlarmConfigurationPack alarmConfiguration)
		{
			// Every configuration goes to every handler, so the number of calls is configurations
			// times handlers.
			foreach (var configuration in alarmConfiguration.List)
			{
				foreach (var handler in _handlers)
				{
					handler.Handle(configuration);
				}
			}
		}
	}
}
