/*
 * Stores SMTP server settings for outgoing mail and is exported to TypeScript. A new instance
 * defaults to SSL on, TLS off and authentication required.
 */
using System.ComponentModel.DataAnnotations;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Entities
{
	[ExportToTypeScript]
	public class SmtpConfiguration : Configuration
	{
		[Required]
		public string Server { get; set; }

		public int? Port { get; set; }

		[Required]
		public bool UseSsl { get; set; }

		[Required]
		public bool UseTls { get; set; }

		[Required]
		public bool RequiresAuthentication { get; set; }

		public string User { get; set; }
		public string Password { get; set; }

		[Required]
		public string FromAddress { get; set; }

		public SmtpConfiguration()
		{
			UseSsl = true;
			UseTls = false;
			RequiresAuthentication = true;
		}

		/// <summary>
		/// An explicit Port wins. Otherwise the result is 465 when UseSsl is true and 587 when it
		/// is false, so a fresh configuration with no port yields 465.
		/// </summary>
		public int GetPort()
		{
			return Port ?? DefaultPort();
		}

		int DefaultPort()
		{
			if (!UseSsl)
				return 587;

			return 465;
		}
	}
}
