/*
 * Database record for a monitored machine's agent, keyed by its unique thumbprint, which
 * Alarm.MachineThumbprint refers to. It holds connection state, UTC timestamps and the labels the
 * agent belongs to.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.DB.Infrastructure;

namespace Starfish.Monitor.Service.Entities
{
	/// <summary>
	///   An ARM represents an agent on a local monitored machine.
	/// </summary>
	[Table("Arms")]
	public class Arm
	{
		[Key]
		[Required]
		[Index("IX_Thumbprint", IsUnique = true)]
		public string Thumbprint { get; set; }

		public string MachineName { get; set; }
		public string MachineVersion { get; set; }
		public bool IsConnected { get; set; }

		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime LastConnected { get; set; }

		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime? LastHeartbeat { get; set; }

		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime? LastDisconnected { get; set; }

		public List<Label> Labels { get; set; }

		/// <summary>
		/// Starts with an empty label list and with LastConnected set to the current clock time.
		/// LastHeartbeat and LastDisconnected stay null until they are set.
		/// </summary>
		public Arm()
		{
			Labels = new List<Label>();
			LastConnected = Clock.UtcNow;
		}
	}
}
