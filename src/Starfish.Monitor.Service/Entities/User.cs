/*
 * Stored user account with an email, a role, a notification flag and a salted, iterated password
 * hash kept in three columns. SetPassword and VerifyPassword both use PasswordHasher with its
 * default derived key length.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Starfish.Common.Infrastructure;
using Starfish.Monitor.Service.Web.Authentication;

namespace Starfish.Monitor.Service.Entities
{
	public class User
	{
		[Key]
		[DatabaseGenerated(DatabaseGeneratedOption.Identity)]
		public int Id { get; set; }

		[Index("IX_Email", IsUnique = true)]
		public string Email { get; set; }

		public string Name { get; set; }

		[Required]
		public string Role { get; set; }

		[Required]
		public bool SendNotifications { get; set; }

		[Required]
		public string Salt { get; set; }

		[Required]
		public string Hash { get; set; }

		[Required]
		public int IterationCount { get; set; }

		/// <summary>
		/// This property is not stored. The get rebuilds a HashedPassword from Salt, Hash and
		/// IterationCount, and the set splits one back into those three columns.
		/// </summary>
		[NotMapped]
		public HashedPassword HashedPassword
		{
			get { return new HashedPassword(Salt, Hash, IterationCount); }
			set
			{
				Salt = value.SaltHex;
				Hash = value.HashHex;
				IterationCount = value.IterationCount;
			}
		}

		public User()
		{
			Role = AvailableRole.User;
			SendNotifications = true;
		}

		/// <summary>
		/// Hashes the password with the default salt length and iteration count and overwrites all
		/// three password columns.
		/// </summary>
		public void SetPassword(string password)
		{
			int iterationCount = PasswordHasher.DefaultIterationCount;
			int saltLength = PasswordHasher.DefaultSaltLength;
			var hasher = new PasswordHasher(PasswordHasher.DefaultDerivedKeyLength);

			HashedPassword = hasher.GenerateHashValue(password, saltLength, iterationCount);
		}

		public bool VerifyPassword(string password)
		{
			var hasher = new PasswordHasher(PasswordHasher.DefaultDerivedKeyLength);
			return hasher.Verify(HashedPassword, password);
		}

		/// <summary>
		/// Returns false with a message at the first check that fails. The checks run in this
		/// order: the email must be one word containing "@", a password must be set (non-empty Salt
		/// and Hash and a nonzero IterationCount), and the role must be one word.
		/// </summary>
		public bool Validate(out string error)
		{
			error = null;
			if (!Email.IsOneWord() || !Email.Contains("@"))
			{
				error = "Email is invalid.";
				return false;
			}

			if (string.IsNullOrEmpty(Salt)
				|| string.IsNullOrEmpty(Hash)
				|| IterationCount == 0)
			{
				error = "Password has not been set.";
				return false;
			}

			if (!Role.IsOneWord())
			{
				error = "Role is invalid.";
				return false;
			}

			return true;
		}
	}
}
