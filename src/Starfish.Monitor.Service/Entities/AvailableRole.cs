/*
 * Holds the two role names, Admin and User, as static string fields.
 */
namespace Starfish.Monitor.Service.Entities
{
	static class AvailableRole
	{
		public static string Admin = "Admin";
		public static string User = "User";
	}
}
