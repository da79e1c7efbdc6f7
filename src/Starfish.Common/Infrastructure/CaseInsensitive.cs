using System;

namespace Starfish.Common.Infrastructure
{
    public static class CaseInsensitive
    {
        public static bool AreEqual(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether the text holds the part, ignoring case; a null text holds nothing.
        /// </summary>
        public static bool Contains(string text, string part)
        {
            return text != null && part != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
