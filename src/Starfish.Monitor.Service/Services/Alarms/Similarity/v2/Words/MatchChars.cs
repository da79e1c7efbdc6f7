/*
 * Matches a run of one or more characters from a fixed set and returns a token of the configured
 * type without a value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	internal class MatchChars : MatcherBase
	{
		private readonly TokenType _tokenType;
		private readonly List<char> _chars;

		public MatchChars(char[] chars, TokenType tokenType)
		{
			_tokenType = tokenType;
			_chars = chars.ToList();
		}

		protected override Token IsMatchImpl(StringTokenizer tokenizer)
		{
			var isMatch = false;
			while (tokenizer.IsNotAtEnd())
			{
				var current = tokenizer.Current;
				// Consumption is greedy. With the set '.' and ',', input "..,a" consumes three
				// characters and stops at 'a'.
				if (!_chars.Contains(current))
				{
					break;
				}
				tokenizer.Consume();
				isMatch = true;
			}
			// Returning null makes the base class roll the tokenizer back to where this attempt
			// began.
			if (!isMatch)
			{
				return null;
			}
			return new Token(_tokenType);
		}
	}
}
