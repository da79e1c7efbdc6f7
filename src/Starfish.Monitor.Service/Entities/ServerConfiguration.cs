namespace Starfish.Monitor.Service.Entities
{
	public class ServerConfiguration : Configuration
	{
		/// <summary>
		/// Only declares the flag. Nothing shown reads it.
		/// </summary>
		public bool IsLocked { get; set; }
	}
}
