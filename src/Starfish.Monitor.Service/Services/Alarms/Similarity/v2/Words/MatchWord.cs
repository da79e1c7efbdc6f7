/*
 * Matches every character up to the first separator match or the end of text. The collected text
 * becomes a Word token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	internal class MatchWord : MatcherBase
	{
		public List<MatcherBase> Separators { get; set; }

		protected override Token IsMatchImpl(StringTokenizer tokenizer)
		{
			var isMatch = false;
			var sb = new StringBuilder();
			while (tokenizer.IsNotAtEnd())
			{
				var current = tokenizer.Current;
				// The separator test runs at every position. It fails only if a separator matches
				// at the very first character, which leaves isMatch false.
				if (Separators.Any(separator => separator.IsMatch(tokenizer) != null))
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
			return new Token(TokenType.Word) { Value = sb.ToString() };
		}
	}
}
