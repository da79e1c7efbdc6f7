/*
 * A lexer token holding its type and, when a matcher sets it, the matched text. ToString shows
 * both.
 */
using System;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	public class Token
	{
		public TokenType Type { get; }
		public string Value { get; set; }

		public Token(TokenType type)
		{
			Type = type;
		}

		public override string ToString()
		{
			return $"{Type}: '{Value}'";
		}
	}
}
