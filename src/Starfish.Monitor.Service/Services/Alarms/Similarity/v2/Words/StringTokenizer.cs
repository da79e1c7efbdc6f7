/*
 * A cursor over a string with a stack of saved positions for nested backtracking. Each
 * TakeSnapshot must be paired with exactly one Rollback or Commit, or later pops restore the wrong
 * position.
 */
using System.Collections.Generic;

namespace Starfish.Monitor.Service.Services.Alarms.Similarity.v2.Words
{
	public class StringTokenizer
	{
		private readonly string _s;

		private int _index;
		/// <summary>
		/// A stack allows nesting. A word match pushes a snapshot, and each separator check inside
		/// it pushes and pops its own.
		/// </summary>
		private readonly Stack<int> _snapshots = new Stack<int>();

		public StringTokenizer(string s)
		{
			_s = s;
			_index = 0;
		}

		public char Current 
		{
			get
			{
				// Reading past the end throws, so callers check IsNotAtEnd before using Current.
				if (IsAtEnd())
				{
					throw new System.Exception("Tried to read beyond the string.");
				}
				return _s[_index];
			}
		}

		public void Consume()
		{
			_index++;
		}

		private bool IsAtEnd(int lookahead)
		{
			// A null string counts as already at the end, so it produces no tokens.
			if (_s == null)
			{
				return true;
			}
			return _index + lookahead >= _s.Length;
		}

		public bool IsAtEnd()
		{
			return IsAtEnd(0);
		}

		public bool IsNotAtEnd()
		{
			return !IsAtEnd();
		}

		/// <summary>
		/// Returns null instead of throwing when the lookahead reaches past the end.
		/// </summary>
		public virtual char? Peek(int lookahead)
		{
			if (IsAtEnd(lookahead))
			{
				return null;
			}
			return _s[_index + lookahead];
		}

		public void TakeSnapshot()
		{
			_snapshots.Push(_index);
		}

		public void Rollback()
		{
			_index = _snapshots.Pop();
		}

		public void Commit()
		{
			_snapshots.Pop();
		}
	}
}
