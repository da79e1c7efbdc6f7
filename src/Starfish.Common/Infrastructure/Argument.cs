using System;
using System.Linq.Expressions;

namespace Starfish.Common.Infrastructure
{
    /// <summary>
    /// Guards for method arguments; the argument is named by the expression that reads it.
    /// </summary>
    public static class Argument
    {
        public static void IsNotNull<T>(Expression<Func<T>> argument)
        {
            if (argument.Compile()() == null)
            {
                throw new ArgumentNullException(Name.Of(argument));
            }
        }

        public static void IsNotNullNorEmpty(Expression<Func<string>> argument)
        {
            if (string.IsNullOrEmpty(argument.Compile()()))
            {
                throw new ArgumentException("Value cannot be null or empty.", Name.Of(argument));
            }
        }

        /// <summary>
        /// Throws when the condition holds.
        /// </summary>
        public static void IsNot(bool condition, string argumentName)
        {
            if (condition)
            {
                throw new ArgumentException("Value is not valid.", argumentName);
            }
        }
    }
}
