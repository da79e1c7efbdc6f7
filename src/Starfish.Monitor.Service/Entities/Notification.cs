using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Starfish.Monitor.Service.Entities
{
	/// <summary>
	/// A rendered e-mail waiting to be sent; NotificationServer deletes it once sent.
	/// </summary>
	public class Notification
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Required]
		public string Subject { get; set; }

		[Column(TypeName = "ntext")]
		[MaxLength]
		public string Text { get; set; }

		[Column(TypeName = "ntext")]
		[MaxLength]
		public string Html { get; set; }
	}
}
