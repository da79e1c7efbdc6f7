/*
 * Splits a sentence into lowercase words at whitespace and drops stop words, giving the word lists
 * that the v1 sentence comparison turns into count vectors.
 */
using System.Collections.Generic;
using System.Text;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v1
{
	internal class ExtractWords
	{
		public static List<string> Extract(string sentence)
		{
			var result = new List<string>();
			// Null or empty input yields an empty list.
			if (string.IsNullOrEmpty(sentence))
			{
				return result;
			}
			var word = new StringBuilder();
			foreach (var c in sentence)
			{
				if (!char.IsWhiteSpace(c))
				{
					word.Append(c);
				}
				else if (word.Length > 0)
				{
					// Punctuation stays attached to its word, so "full." and "full" count as
					// different words.
					result.Add(word.ToString().ToLowerInvariant());
					word.Length = 0;
				}
			}

			// Flushes a last word that no whitespace followed. For example, " The disk is full"
			// yields "the", "disk", "is", "full", which becomes "disk", "full" after stop words
			// are removed.
			if (word.Length > 0)
			{
				result.Add(word.ToString().ToLowerInvariant());
			}

			RemoveStopWords(result);

			return result;
		}

		private static void RemoveStopWords(List<string> words)
		{
			words.RemoveAll(StopWords.Insignificant);
		}
	}
}
