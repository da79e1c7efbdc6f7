/*
 * Carries the result of a check, which turns an alarm on or off for one machine and key. An active
 * signal can be turned into a new open Alarm that carries its text and raw data.
 */
using System;

namespace Starfish.Monitor.Service.Entities
{
	public class Signal
	{
		public bool Activate { get; set; }
		public string MachineThumbprint { get; private set; }
		public AlarmKey Key { get; private set; }
		public string Source { get; set; }
		public string Short { get; set; }
		public string Message { get; set; }
		public string Raw { get; set; }
		public bool NeedsRawComparison { get; set; }

		public Signal(string machineThumbprint, AlarmKey key)
		{
			MachineThumbprint = machineThumbprint;
			Key = key;
			Activate = true;
		}

		public static Signal Off(string machineThumbprint, AlarmKey key)
		{
			return new Signal(machineThumbprint, key)
			       {
					   Activate = false
			       };
		}

		/// <summary>
		/// Sets both Message and Short to the same text and returns this signal so that calls can
		/// be chained.
		/// </summary>
		public Signal WithMessage(string message)
		{
			Message = message;
			Short = message;
			return this;
		}

		/// <summary>
		/// Created is set to DateTime.UtcNow here, which replaces the Clock.UtcNow value that the
		/// Alarm constructor stored.
		/// </summary>
		public Alarm Create()
		{
			return new Alarm(MachineThumbprint, Key)
			       {
				       Created = DateTime.UtcNow,
				       Status = AlarmStatus.Open,
				       Source = Source,
				       Short = Short,
				       Message = Message,
				       Raw = Raw,
				       NeedsRawComparison = NeedsRawComparison
			       };
		}
	}
}
