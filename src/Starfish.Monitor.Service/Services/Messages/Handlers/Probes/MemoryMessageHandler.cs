/*
 * Turns memory probe readings into alarm on and off signals with hysteresis. Five consecutive
 * readings at or above the configured threshold activate the MemoryLow alarm, and five consecutive
 * readings below it deactivate the alarm. Signals are yielded lazily, so the counter only advances
 * when the result is enumerated.
 */
using System.Collections.Generic;
using Starfish.Common.Probes.Memory;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Memory;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes.Utils;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
	internal class MemoryMessageHandler : BaseProbeMessageHandler<MemoryMessage, MemoryConfiguration>
	{
		/// <summary>
		/// A shared run counter with a limit of five that persists across messages.
		/// </summary>
		private readonly Counter _counter = new Counter(5);

		protected override IEnumerable<Signal> Handle(string thumbprint, MemoryMessage message)
		{
			var threshold = Configuration.MemoryThreshold;

			// With threshold 80 and readings 85, 90, 82, 81, 88, only the fifth reading yields a
			// signal. A sixth high reading returns false, so the alarm is not re-signalled. Any
			// low reading restarts the run.
			if (message.Percent() >= threshold && _counter.MarkEvent())
			{
				yield return new Signal(thumbprint, AlarmKey.MemoryLow)
				{
					Short = $"Memory is over {threshold}%.",
					Message = $"Memory usage is over {threshold}%. Currently at {message.Percent()}%."
				};
			}

			// At most one branch fires per reading because the two conditions are exact opposites.
			// From the initial state, the fifth low reading emits an Off signal even if no alarm
			// was raised.
			if (message.Percent() < threshold && _counter.MarkNoEvent())
			{
				yield return Signal.Off(thumbprint, AlarmKey.MemoryLow);
			}
		}
	}
}
