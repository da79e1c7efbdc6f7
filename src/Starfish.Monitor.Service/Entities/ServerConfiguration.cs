namespace Starfish.Monitor.Service.Entities
{
	public class ServerConfiguration : Configuration
	{
		/// <summary>
		/// When set, only arms already stored may connect.
		/// </summary>
		public bool IsLocked { get; set; }
	}
}
