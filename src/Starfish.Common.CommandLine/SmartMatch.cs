/*
 * Decides, ignoring case, whether a typed name abbreviates a command name. The command name is
 * split into camel-case words, and the pattern must be built from a non-empty prefix of every word
 * in order, ending inside the last word. The recursive IsMatch tries each split point. For
 * example, "vlc" and "VeLoComm" match VeryLongCommand, while "vl" fails because "command" supplies
 * no letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Starfish.Common.CommandLine
{
    internal class SmartMatch
    {
        internal static bool IsMatch(string command, string pattern)
        {
            pattern = Normalize(pattern);
            return IsMatch(SplitCamelCase(command), 0, pattern, 0);
        }

        private static string Normalize(string commandName)
        {
            // Null becomes the empty string, which IsMatch rejects, so a missing name matches no
            // command.
            return commandName?.ToLowerInvariant() ?? "";
        }

        /// <summary>
        /// Each character that is not lowercase starts a new word and is lowercased:
        /// "DeleteSslCertificate" gives delete, ssl and certificate, and "HTTPPort" gives h, t, t,
        /// p and port.
        /// </summary>
        internal static List<string> SplitCamelCase(string s)
        {
            var words = new List<string>();

            if (string.IsNullOrEmpty(s))
            {
                return words;
            }

            var sb = new StringBuilder();

            foreach (var c in s)
            {
                if (Char.IsLower(c))
                {
                    sb.Append(c);
                }
                else
                {
                    if (sb.Length > 0)
                    {
                        words.Add(sb.ToString());
                    }

                    sb.Length = 0;
                    sb.Append(Char.ToLower(c));
                }
            }

            if (sb.Length > 0)
            {
                words.Add(sb.ToString());
            }

            return words;
        }

        public static bool IsMatch(List<string> words, int wordIndex, string pattern, int patternIndex)
        {
            // If the pattern is used up before this word, the word got no letter, so this path
            // fails.
            if (patternIndex >= pattern.Length)
            {
                return false;
            }

            if (wordIndex >= words.Count)
            {
                return false;
            }

            var word = words[wordIndex];
            var partialMatch = false;

            foreach (var c in word)
            {
                // Once this word has supplied at least one letter, the rest of the pattern is
                // first offered to the next word.
                if (partialMatch)
                {
                    if (IsMatch(words, wordIndex + 1, pattern, patternIndex))
                    {
                        return true;
                    }
                }

                if (c == pattern[patternIndex])
                {
                    partialMatch = true;
                }
                else
                {
                    // Every word must begin with the pattern letter at this position.
                    return false;
                }

                patternIndex++;

                if (patternIndex == pattern.Length)
                {
                    // The pattern may end only inside the last word.
                    return wordIndex == words.Count - 1;
                }
            }

            // The whole word has been consumed, so matching continues with the next word.
            return IsMatch(words, wordIndex + 1, pattern, patternIndex);
        }
    }
}
