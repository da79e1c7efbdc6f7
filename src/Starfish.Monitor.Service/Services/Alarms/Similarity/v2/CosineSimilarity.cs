using System;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2
{
	internal static class CosineSimilarity
	{
		/// <summary>
		/// Measures the cosine of the angle between two vectors.
		/// </summary>
		/// <param name="p">The first vector.</param>
		/// <param name="q">The second vector.</param>
		/// <remarks>Calculating cosine similarity requires the vectors to be offset
		/// to a common origin. Thus, neither vector can be empty.
		/// </remarks>
		public static double GetSimilarityScore(double[] p, double[] q)
		{
			double dotProduct = 0f;
			double magnitudeP = 0f;
			double magnitudeQ = 0f;

			if (p.Length != q.Length)
				throw new ArgumentException("Input vectors must be of the same dimension.");

			for (int i = 0, l = p.Length; i < l; i++)
			{
				double x = p[i];
				double y = q[i];
				dotProduct += x * y;
				magnitudeP += x * x;
				magnitudeQ += y * y;
			}

			var coefficient = Math.Sqrt(magnitudeP) * Math.Sqrt(magnitudeQ);
			// An all-zero vector returns 0 here instead of dividing by zero.
			if (coefficient == 0)
				return 0;

			return dotProduct / coefficient;
		}
	}
}
