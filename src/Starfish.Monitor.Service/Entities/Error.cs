/*
 * Stored error record with a generated Id, a required message, optional details and a UTC creation
 * time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Starfish.Monitor.Service.DB.Infrastructure;

namespace Starfish.Monitor.Service.Entities
{
	public class Error
	{
		[Key]
		[Required]
		[Index("IX_Id", IsUnique = true)]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Required]
		[DateTimeKind(DateTimeKind.Utc)]
		public DateTime Created { get; set; }

		[Required]
		public string Message { get; set; }

		public string Details { get; set; }

		/// <summary>
		/// The creation time comes from DateTime.UtcNow directly rather than from Clock.
		/// </summary>
		public Error()
		{
			Created = DateTime.UtcNow;
		}
	}
}
