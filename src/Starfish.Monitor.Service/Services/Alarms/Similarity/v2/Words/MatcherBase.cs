/*
 * Wraps each match attempt in a tokenizer snapshot. Subclasses only decide whether text matches: a
 * null result rolls the position back, and any token commits it.
 */
namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	public abstract class MatcherBase
	{
		protected abstract Token IsMatchImpl(StringTokenizer tokenizer);

		public Token IsMatch(StringTokenizer tokenizer)
		{
			// At end of text this returns an EOF token without trying the subclass. Callers that
			// test for non-null therefore treat the end as a match.
			if (tokenizer.IsAtEnd())
			{
				return new Token(TokenType.EOF);
			}
			tokenizer.TakeSnapshot();
			var token = IsMatchImpl(tokenizer);
			if (token == null)
			{
				tokenizer.Rollback();
				return token;
			}
			tokenizer.Commit();
			return token;
		}
	}
}
