/*
 * Stores an alarm raised for one monitored machine, keyed by machine thumbprint plus alarm key
 * name, with its type, UTC creation time, short and long text and an optional raw payload.
 * StronglyTypedKey packs Key and Type into an AlarmKey and unpacks it again, so the rest of the
 * code can work with AlarmKey while the database stores two columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.DB.Infrastructure;

namespace Starfish.Monitor.Service.Entities
{
	public class Alarm
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Required]
		[Index("IX_MachineThumbprintAndKey", 1)]
		public string MachineThumbprint { get; set; }

		[Required]
		[Index("IX_MachineThumbprintAndKey", 2)]
		public string Key { get; set; }

		public AlarmType Type { get; set; }

		public string Source { get; set; }

		/// <summary>
		/// This property is not stored. Each get builds a fresh AlarmKey from the Key and Type
		/// columns, and each set writes both columns.
		/// </summary>
		[NotMapped]
		public AlarmKey StronglyTypedKey
		{
			get { return new AlarmKey(Key, Type); }
			set
			{
				Key = value.Name;
				Type = value.AlarmType;
			}
		}

		[Required]
		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime Created { get; set; }

		[Required]
		public string Short { get; set; }

		[Required]
		public string Message { get; set; }

		[Column(TypeName = "ntext")]
		[MaxLength]
		public string Raw { get; set; }

		public bool NeedsRawComparison { get; set; }

		[Required]
		public AlarmStatus Status { get; set; }

		[ForeignKey("MachineThumbprint")]
		public Arm Arm { get; set; }

		Alarm()
		{
			Status = AlarmStatus.Open;
		}

		public Alarm(string machineThumbprint, AlarmKey key)
			: this()
		{
			MachineThumbprint = machineThumbprint;
			StronglyTypedKey = key;
			Status = AlarmStatus.Open;
			Created = Clock.UtcNow;
		}

		/// <summary>
		/// Falls back in order from Message to Short to an empty string. For example, with Message
		/// null and Short "Disk low" it returns "Disk low".
		/// </summary>
		public string GetLongOrShort()
		{
			return Message ?? Short ?? "";
		}
	}
}
