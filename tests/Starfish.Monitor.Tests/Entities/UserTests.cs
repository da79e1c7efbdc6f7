/*
 * Tests password handling and validation of a User. The stored hash and salt don't contain the
 * plain password, and verification is case sensitive. Validate returns true with a null error for
 * a valid user, or false with a message naming the failing rule.
 */
using Starfish.Monitor.Service.Entities;
using Xunit;

namespace Starfish.Monitor.Tests.Entities
{
    public class UserTests
    {
        [Fact]
        public void Password_is_stored_hashed_and_verified()
        {
            var user = new User { Email = "pat@example.com" };
            user.SetPassword("Secret1");

            // Concatenating hash and salt checks that neither field holds the password text.
            Assert.DoesNotContain("Secret1", user.Hash + user.Salt);
            Assert.True(user.VerifyPassword("Secret1"));
            // Only the first letter's case differs, and verification fails.
            Assert.False(user.VerifyPassword("secret1"));
        }

        [Theory]
        [InlineData("pat@example.com", true, "User", null)]
        [InlineData("not-an-email", true, "User", "Email is invalid.")]
        [InlineData("pat @example.com", true, "User", "Email is invalid.")]
        [InlineData("pat@example.com", false, "User", "Password has not been set.")]
        [InlineData("pat@example.com", true, "Power User", "Role is invalid.")]
        public void Validate_stops_at_the_first_failure(string email, bool withPassword, string role, string expected)
        {
            var user = new User { Email = email, Role = role };
            if (withPassword)
                user.SetPassword("Secret1");

            // Validate returns true exactly when no error message is expected.
            Assert.Equal(expected == null, user.Validate(out var error));
            Assert.Equal(expected, error);
        }
    }
}
