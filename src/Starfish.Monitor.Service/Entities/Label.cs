/*
 * Named group that links arms to alarm configurations and is flagged as the default group, a
 * system group, or neither.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Starfish.Monitor.Service.Entities.Configurations;

namespace Starfish.Monitor.Service.Entities
{
	/// <summary>
	///   A Label is a grouped set of machines and configuration.
	/// </summary>
	public class Label
	{
		[Key]
		[Required]
		[Index("IX_Id", IsUnique = true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Required]
		public string Name { get; set; }

		public bool IsDefault { get; set; }
		public bool IsSystem { get; set; }

		public List<Arm> Arms { get; set; }
		public List<AlarmConfiguration> Configurations { get; set; }

		/// <summary>
		/// Neither factory initializes Arms or Configurations, so both lists stay null on a new
		/// label until they are assigned.
		/// </summary>
		public static Label CreateSystem(string name)
		{
			return new Label
				   {
						Name = name,
						IsSystem = true
				   };
		}

		public static Label CreateDefault()
		{
			return new Label
				   {
						Name = "Default",
						IsDefault = true
				   };
		}

		/// <summary>
		/// Returns an empty string instead of null when Name is unset.
		/// </summary>
		public override string ToString()
		{
			return Name ?? "";
		}
	}
}
