/*
 * Matches a run of digits and the characters '.', ',', ':', '-' and '/', ending at a separator or
 * at the end of text. The run's text becomes the NumberLike token's value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	internal class MatchNumberLike : MatcherBase
	{
		public List<MatcherBase> Separators { get; set; }

		protected override Token IsMatchImpl(StringTokenizer tokenizer)
		{
			var isMatch = false;
			var sb = new StringBuilder();
			while (tokenizer.IsNotAtEnd())
			{
				var current = tokenizer.Current;
				// Separators are checked before the character test, so a separator match ends the
				// run.
				if (Separators.Any(separator => separator.IsMatch(tokenizer) != null))
				{
					break;
				}
				if (!(char.IsDigit(current) || current == '.' || current == ',' || current == ':' || current == '-' || current == '/'))
				{
					// Any other character fails the whole match. "12ab" returns null after reading
					// "12", the base rolls the tokenizer back, and the word matcher then takes
					// "12ab".
					isMatch = false;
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
			return new Token(TokenType.NumberLike) { Value = sb.ToString() };
		}
	}
}
