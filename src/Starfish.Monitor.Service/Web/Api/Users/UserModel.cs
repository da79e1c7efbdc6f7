using Starfish.Monitor.Service.TypeScriptGeneration;

namespace Starfish.Monitor.Service.Web.Api.Users
{
    /// <summary>
    /// A user as listed; mapped from User, without the password hash.
    /// </summary>
    [ExportToTypeScript]
    public class UserModel
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
    }

    /// <summary>
    /// A user's editable details; mapped both ways with User.
    /// </summary>
    [ExportToTypeScript]
    public class UserDetailsModel
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Name { get; set; }
        public string Role { get; set; }
        public bool SendNotifications { get; set; }
    }
}
