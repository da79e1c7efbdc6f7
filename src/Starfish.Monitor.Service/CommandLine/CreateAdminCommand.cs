/*
 * Adds an admin user from the command line. It checks the argument count and prepares the
 * database. It then builds an Admin-role User, validates it, and inserts it only if no stored user
 * has the same normalized email.
 */
using System.Linq;

using Starfish.Common.CommandLine;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;

namespace Starfish.Monitor.Service.CommandLine
{
    internal class CreateAdminCommand : CommandBase
    {
        private readonly MonitorConfiguration _configuration;
        private readonly ContextFactory _cf;

        public CreateAdminCommand(MonitorConfiguration configuration) : base("CreateAdmin",
            "pat@example.com Password")
        {
            _configuration = configuration;
            _cf = new ContextFactory(configuration);
        }

        public override CommandResult Execute(string[] args)
        {
            // Exactly three entries are required: the email is read from index 1 and the password
            // from index 2, so index 0 is not used here.
            if (args.Length != 3)
            {
                return CommandResult.IncorrectSyntax();
            }

            // Runs before the lookup and insert below, which rely on the database this prepares.
            new DatabaseInitializer(_cf, _configuration).Initialize();

            var admin = new User
            {
                Email = args[1].ToLowerInvariant().Trim(),
                Role = AvailableRole.Admin
            };
            admin.SetPassword(args[2]);

            string errorMessage;
            if (!admin.Validate(out errorMessage))
            {
                return CommandResult.Failure(errorMessage);
            }

            using (var context = _cf.GetContext())
            {
                // SingleOrDefault throws if more than one row already has this email.
                var existing = context.Users.SingleOrDefault(x => x.Email == admin.Email);
                if (existing != null)
                {
                    return CommandResult.Failure("User '" + admin.Email + "' already present in the database.");
                }

                context.Users.Add(admin);
                context.SaveChanges();
            }

            return CommandResult.Success();
        }
    }
}
