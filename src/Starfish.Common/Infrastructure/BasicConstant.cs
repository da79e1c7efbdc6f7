/*
 * Equality, hashing and the comparison operators all use the Name string alone, compared
 * ordinally.
 */
namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// A named constant; two constants are equal when their names are.
    /// </summary>
    public class BasicConstant
    {
        public string Name { get; private set; }

        public BasicConstant(string name)
        {
            Name = name;
        }

        public override string ToString() => Name;

        public override bool Equals(object obj) => obj is BasicConstant other && other.Name == Name;

        /// <summary>
        /// Two constants with null names are equal, and both hash to 0, which keeps hashing
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode() => Name?.GetHashCode() ?? 0;

        /// <summary>
        /// object.Equals covers nulls: two null constants are equal, and null compared with a
        /// constant is not.
        /// </summary>
        public static bool operator ==(BasicConstant left, BasicConstant right) => Equals(left, right);

        public static bool operator !=(BasicConstant left, BasicConstant right) => !Equals(left, right);
    }
}
