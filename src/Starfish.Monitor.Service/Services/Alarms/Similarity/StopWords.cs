/*
 * Recognises a fixed set of lowercase English filler words, which word extraction removes before
 * sentences are compared.
 */
using System.Collections.Generic;
using System.Linq;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity
{
	public class StopWords
	{
		/// <summary>
		/// Lookup uses the dictionary's default comparer and is case-sensitive, so "the" matches
		/// but "The" does not. Callers lowercase words first. Each key maps to itself.
		/// </summary>
		private static readonly Dictionary<string, string> _stopWords = new List<string>
      {
          "and", "have", "a", "about", "an", "are", "as", "at",
          "be", "by", "com", "for", "from", "how", "i", "in",
          "is", "it", "la", "of", "on", "or", "that", "the",
          "this", "to", "was", "what", "when", "where",
          "who", "will", "with", "www"
      }.ToDictionary(x => x, x => x);

		public static bool Insignificant(string word)
		{
			return _stopWords.ContainsKey(word);
		}
	}
}
