/*
 * Consumes a run of whitespace and returns a WhiteSpace token without a value. It returns null
 * when the current character is not whitespace.
 */
using System.Text;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	internal class MatchWhiteSpace : MatcherBase
	{
		protected override Token IsMatchImpl(StringTokenizer tokenizer)
		{
			var isMatch = false;
			var sb = new StringBuilder();
			while (tokenizer.IsNotAtEnd())
			{
				var current = tokenizer.Current;
				// Stops at the first non-whitespace character, so "  x" yields one token covering
				// both spaces.
				if (!char.IsWhiteSpace(current))
				{
					break;
				}
				tokenizer.Consume();
				sb.Append(current);
				isMatch = true;
			}
			if (!isMatch)
			{
				return null;
			}
			return new Token(TokenType.WhiteSpace);
		}
	}
}
