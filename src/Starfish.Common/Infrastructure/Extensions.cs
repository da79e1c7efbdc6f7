using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Starfish.Common.Infrastructure
{
    public static class Extensions
    {
        /// <summary>
        /// "5 minutes ago" for a recent time, the date and time for an older one, "never" for none.
        /// </summary>
        public static string AgoOrDateTime(this DateTime? utc)
        {
            if (utc == null)
            {
                return "never";
            }

            var ago = Clock.UtcNow - utc.Value;
            if (ago < TimeSpan.FromMinutes(1))
            {
                return "just now";
            }

            if (ago < TimeSpan.FromHours(1))
            {
                return (int)ago.TotalMinutes + " minutes ago";
            }

            if (ago < TimeSpan.FromDays(1))
            {
                return (int)ago.TotalHours + " hours ago";
            }

            return utc.Value.FormatDateTime();
        }

        public static string FormatDateTime(this DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " UTC";
        }

        public static string Limit2000(this string text) => Limit(text, 2000);

        public static string Limit80(this string text) => Limit(text, 80);

        private static string Limit(string text, int length)
        {
            return text == null || text.Length <= length ? text : text.Substring(0, length);
        }

        /// <summary>
        /// " (text)" to follow a name, or nothing when the text is empty.
        /// </summary>
        public static string InParenthesis(this string text)
        {
            return text.IsEmpty() ? "" : " (" + text + ")";
        }

        /// <summary>
        /// Whether the text is one word: not empty and without white space.
        /// </summary>
        public static bool IsOneWord(this string text)
        {
            return !text.IsEmpty() && !text.Any(char.IsWhiteSpace);
        }

        public static bool AreEqual(this string text, string other) => CaseInsensitive.AreEqual(text, other);

        public static bool IsEmpty(this string text) => string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// The concrete subclasses of a type in its own assembly, ordered by name.
        /// </summary>
        public static List<Type> FindSubclasses(this Type type)
        {
            return type.Assembly.GetTypes()
                .Where(x => x.IsSubclassOf(type) && !x.IsAbstract)
                .OrderBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// The assembly's Guid attribute, which names the application, e.g. in an SSL binding.
        /// </summary>
        public static string GetAppId(this Assembly assembly)
        {
            return assembly.GetCustomAttribute<GuidAttribute>().Value;
        }
    }
}
