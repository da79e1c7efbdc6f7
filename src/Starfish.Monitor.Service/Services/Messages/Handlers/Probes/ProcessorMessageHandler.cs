/*
 * Converts processor probe readings into ProcessorHigh alarm signals. Five consecutive readings at
 * or above the configured threshold raise the alarm, and five below it clear the alarm. The
 * iterator runs only when enumerated.
 */
using System.Collections.Generic;
using Starfish.Common.Probes.Processor;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Entities.Configurations.Processor;
using Starfish.Monitor.Service.Services.Messages.Handlers.Probes.Utils;

namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes
{
	internal class ProcessorMessageHandler : BaseProbeMessageHandler<ProcessorMessage, ProcessorConfiguration>
	{
		/// <summary>
		/// The counter keeps its run state between messages for the lifetime of this handler.
		/// </summary>
		private readonly Counter _counter = new Counter(5);

		protected override IEnumerable<Signal> Handle(string thumbprint, ProcessorMessage message)
		{
			var threshold = Configuration.ProcessorThreshold;

			// With threshold 90, the fifth consecutive reading of 90 or more emits one signal.
			// Later high readings return false until a low reading resets the run.
			if (message.Percent >= threshold && _counter.MarkEvent())
			{
				yield return new Signal(thumbprint, AlarmKey.ProcessorHigh)
				{
					Short = $"Processor is over {threshold}%.",
					Message = $"Processor usage is over {threshold}%. Currently at {message.Percent}%."
				};
			}

			// A single reading below threshold zeroes the high run. The clearing signal comes only
			// after five low readings in a row.
			if (message.Percent < threshold && _counter.MarkNoEvent())
			{
				yield return Signal.Off(thumbprint, AlarmKey.ProcessorHigh);
			}
		}
	}
}
