/*
 * Hashes and checks passwords with PBKDF2 through Rfc2898DeriveBytes. GenerateHashValue creates a
 * random salt and returns it with the derived key and iteration count as a HashedPassword. Verify
 * re-derives a key from a candidate password using that stored salt and count, then compares the
 * bytes. HashedPassword can also be rebuilt from hex strings.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;
using Starfish.Common.Infrastructure;

namespace Starfish.Monitor.Service.Web.Authentication
{
    public class HashedPassword
    {
        public byte[] Salt { get; private set; }
        public byte[] Hash { get; private set; }
        public int IterationCount { get; }
        public string SaltHex
        {
            get => new Hex().To(Salt);
            set => Salt = Hex.From(value);
        }
        public string HashHex
        {
            get => new Hex().To(Hash);
            set => Hash = Hex.From(value);
        }

        public HashedPassword(byte[] salt, byte[] hash, int iterationCount)
        {
            Salt = salt;
            Hash = hash;
            IterationCount = iterationCount;
        }

        public HashedPassword(string saltHex, string hashHex, int iterationCount)
        {
            SaltHex = saltHex;
            HashHex = hashHex;
            IterationCount = iterationCount;
        }
    }

    public class PasswordHasher
    {
        public static int DefaultDerivedKeyLength = 24; // In bytes, not bits! This uses PBKDF#2 algorithm, which needs the "desired bit length / 8". We use 24 (bytes) = 192 bits.
        /// <summary>
        /// Read once when the class initializes, so changing DefaultDerivedKeyLength later does not
        /// change this value.
        /// </summary>
        public static int DefaultSaltLength = DefaultDerivedKeyLength;
        public static int DefaultIterationCount = 20000;

        private readonly int _derivedKeyLength;

        public PasswordHasher(int derivedKeyLength)
        {
            _derivedKeyLength = derivedKeyLength;
        }

        public HashedPassword GenerateHashValue(string password, int saltLength, int iterationCount)
        {
            Argument.IsNotNullNorEmpty(() => password);

            // http://en.wikipedia.org/wiki/PBKDF2
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? "", saltLength, iterationCount))
            {
                var hash = pbkdf2.GetBytes(_derivedKeyLength);
                // pbkdf2.Salt is the random salt of saltLength bytes that the constructor
                // generated. It must be stored with the hash, or Verify cannot reproduce the key.
                return new HashedPassword(pbkdf2.Salt, hash, iterationCount);
            }
        }

        public bool Verify(HashedPassword expected, string password)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, expected.Salt, expected.IterationCount))
            {
                // The key length must match the one used when hashing. A hasher built with 32
                // checked against a 24-byte stored hash makes AreEqual return false for every
                // password.
                var hash = pbkdf2.GetBytes(_derivedKeyLength);
                return AreEqual(expected.Hash, hash);
            }
        }

        // Compares every byte so that the time taken does not depend on where the arrays differ.
        private static bool AreEqual(byte[] expected, byte[] actual)
        {
            if (expected.Length != actual.Length)
                return false;

            int difference = 0;
            for (int i = 0; i < expected.Length; i++)
            {
                // XOR is zero only for equal bytes, e.g. 0x5A ^ 0x5B = 0x01, and OR keeps any set
                // bit, so one differing byte makes the result nonzero.
                difference |= expected[i] ^ actual[i];
            }

            return difference == 0;
        }
    }
}
