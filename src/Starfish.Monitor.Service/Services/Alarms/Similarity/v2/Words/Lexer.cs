/*
 * Turns text into a sequence of tokens. At each position, the matchers are tried in a fixed order
 * and the first non-null token wins. Whitespace tokens are skipped. Lexing stops at end of text or
 * when no matcher produces a token.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	public class Lexer
	{
		private readonly StringTokenizer _tokenizer;

		/// <summary>
		/// Punctuation characters that end words and form punctuation tokens of their own.
		/// </summary>
		static readonly MatchChars _puncation = new MatchChars(new[] { '?', '!', '.', ',', ';', '-', ':', '/', '\\', '(', ')' }, TokenType.Punctation);
		static readonly List<MatcherBase> _separators = new List<MatcherBase> {new MatchWhiteSpace(), _puncation};

		/// <summary>
		/// Order matters: punctuation is tried first, then whitespace, then number-like, then word.
		/// The number-like matcher stops only at whitespace and a narrower punctuation set, so '.',
		/// ',', ':', '-' and '/' can stay inside values such as "12:30" or "1.5".
		/// </summary>
		readonly List<MatcherBase> _matchers = new List<MatcherBase>
		{
			_puncation,
			new MatchWhiteSpace(),
			new MatchNumberLike { Separators = new List<MatcherBase>{new MatchWhiteSpace(), new MatchChars(new[] { '?', '!', ';', '\\', '(', ')' }, TokenType.Punctation)}},
			new MatchWord { Separators = _separators }
		};

		public Lexer(string text)
		{
			_tokenizer = new StringTokenizer(text);
		}

		/// <summary>
		/// Lex is an iterator over this instance's single tokenizer. A second enumeration continues
		/// from where the first stopped, and it yields nothing once the end was reached.
		/// </summary>
		public IEnumerable<Token> Lex()
		{
			var next = Next();
			while (next != null && next.Type != TokenType.EOF)
			{
				if (next.Type != TokenType.WhiteSpace)
				{
					yield return next;
				}
				next = Next();
			}
		}

		private Token Next()
		{
			if (_tokenizer.IsAtEnd())
			{
				return new Token(TokenType.EOF);
			}
			foreach (var matcher in _matchers)
			{
				var token = matcher.IsMatch(_tokenizer);
				if (token != null)
				{
					return token;
				}
			}
			return null;
		}
	}
}
