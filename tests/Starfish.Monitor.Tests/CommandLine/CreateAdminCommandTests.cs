/*
 * Runs the CreateAdmin command against a throwaway database from TestDatabase. A first run on a
 * database that was never initialized succeeds: it stores one user with a normalised email, the
 * Admin role and a hashed password, and creates one label. Repeating the command for the same
 * address, or passing a bad email or too few arguments, fails with a fixed message.
 */
using System.Linq;
using Starfish.Common.CommandLine;
using Starfish.Monitor.Service.CommandLine;
using Xunit;

namespace Starfish.Monitor.Tests.CommandLine
{
    /// <summary>
    /// The Category trait marks tests that need a database, so a run can select or skip them.
    /// </summary>
    [Trait("Category", "Database")]
    public class CreateAdminCommandTests
    {
        [Fact]
        public void CreateAdmin_initializes_the_database_and_stores_the_admin_once()
        {
            using (var db = new TestDatabase())
            {
                var command = new CreateAdminCommand(db.Configuration);

                // The leading space and capitals in the email are removed before storing, as the
                // asserts below show.
                var result = command.Execute(new[] { "CreateAdmin", " Pat@Example.com", "Secret1" });

                Assert.Equal(CommandStatus.Success, result.Status);
                using (var c = db.Open())
                {
                    var admin = c.Users.Single();
                    Assert.Equal(("pat@example.com", "Admin"), (admin.Email, admin.Role));
                    Assert.NotEqual("Secret1", admin.Hash);
                    Assert.True(admin.VerifyPassword("Secret1"));
                    // The database was not initialized beforehand, so this single label comes from
                    // initialization done by the command.
                    Assert.Single(c.Labels);
                }

                // The same address in lower case counts as already present, so the duplicate check
                // compares normalised emails.
                var again = command.Execute(new[] { "CreateAdmin", "pat@example.com", "Other1" });

                Assert.Equal(CommandStatus.Failure, again.Status);
                Assert.Equal("User 'pat@example.com' already present in the database.", again.Message);
            }
        }

        [Theory]
        [InlineData("Email is invalid.", "CreateAdmin", "not-an-email", "Secret1")]
        [InlineData("Incorrect syntax", "CreateAdmin", "pat@example.com")]
        public void CreateAdmin_refuses_bad_input_and_stores_no_user(string message, params string[] args)
        {
            using (var db = new TestDatabase())
            {
                var result = new CreateAdminCommand(db.Configuration).Execute(args);

                Assert.Equal((CommandStatus.Failure, message), (result.Status, result.Message));
                // The two-argument case is rejected as bad syntax; only the three-argument case is
                // followed by a check that no user was stored.
                if (args.Length == 3)
                    using (var c = db.Open())
                        Assert.Empty(c.Users);
            }
        }
    }
}
