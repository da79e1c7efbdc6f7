using System.Collections.Generic;
using System.Linq;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v1
{
	/// <summary>
	/// Computes the similarity of two sentences
	/// </summary>
	internal static class SentenceSimilarity
	{
		/// <summary>
		/// The threshold is strictly greater than 0.6. For example, "disk c full" and "disk d full"
		/// give words disk, c, full and disk, d, full, which share 2 of 3 words, so 2/3 ≈ 0.67
		/// counts as almost the same.
		/// </summary>
		public static bool AreAlmostSame(string sentence1, string sentence2)
		{
			return Compare(sentence1, sentence2) > 0.6;
		}

		/// <summary>
		/// Compares two sentences using cosine similarity and returns a score.
		/// </summary>
		/// <param name="sentence1">The first sentence.</param>
		/// <param name="sentence2">The second sentence.</param>
		/// <returns>The similarity score.</returns>
		public static double Compare(string sentence1, string sentence2)
		{
			var words1 = ExtractWords.Extract(sentence1);
			var words2 = ExtractWords.Extract(sentence2);

			var allWords = Join(words1, words2);

			var countsVector1 = CreateCountsVector(words1, allWords);
			var countsVector2 = CreateCountsVector(words2, allWords);

			// Both vectors share the length of the combined vocabulary, so this holds only when
			// both texts have no words left after stop-word removal. Two such texts count as
			// identical, score 1.
			if (countsVector1.Length == 0 && countsVector2.Length == 0)
				return 1;
			// If only one text is empty, its vector is all zeros and the score is 0.
			return CosineSimilarity.GetSimilarityScore(countsVector1, countsVector2);
		}

		/// <summary>
		/// Creates a vector from a list of words, ordering the words according 
		/// to their occurrences in the allPossibleWords list, which must has 
		/// all possible words from the sentences we want to compare.
		/// </summary>
		/// <param name="words">The words what will comprises the resulting vector.</param>
		/// <param name="allPossibleWords">
		/// A list with all the different words from the sentences 
		/// we want to compare.
		/// </param>
		private static double[] CreateCountsVector(List<string> words, List<string> allPossibleWords)
		{
			var countsVector = new double[allPossibleWords.Count];
			foreach (var word in words)
			{
				// IndexOf cannot return -1 here because allPossibleWords contains every word. Each
				// lookup is linear, so the cost is words times vocabulary.
				var index = allPossibleWords.IndexOf(word);
				countsVector[index]++;
			}

			return countsVector;
		}

		/// <summary>
		/// Joins the two list of words passed in removing all repeated words.
		/// The returned list will contain all words of words1, and all words of words2 that weren't present at words1.
		/// </summary>
		/// <param name="words1">The first list of words.</param>
		/// <param name="words2">The second list of words.</param>
		private static List<string> Join(List<string> words1, List<string> words2)
		{
			var list = new List<string>(words1.Count + words2.Count);
			list.AddRange(words1);
			list.AddRange(words2);
			// Distinct keeps the order of first occurrence, so words1 entries come first.
			return list.Distinct().ToList();
		}
	}
}
