/*
 * Tracks consecutive runs of events and non-events up to a fixed limit. Each Mark call reports
 * true once, when its run reaches the limit, and resets the opposite run.
 */
namespace Starfish.Monitor.Service.Services.Messages.Handlers.Probes.Utils
{
	public class Counter
	{
		private readonly int _count;

		public int EventCount { get; private set; }
		public int NoEventCount { get; private set; }

		public Counter(int count)
		{
			_count = count;
		}

		public bool MarkEvent()
		{
			if (EventCount < _count)
			{
				EventCount++;
				NoEventCount = 0;
				// With a limit of 5, calls one to four return false, the fifth returns true, and
				// further calls return false without changing state.
				return EventCount == _count;
			}
			return false;
		}

		public bool MarkNoEvent()
		{
			if (NoEventCount < _count)
			{
				NoEventCount++;
				EventCount = 0;
				return NoEventCount == _count;
			}
			return false;
		}

		/// <summary>
		/// Forces the non-event run to the limit so the next MarkNoEvent returns false. It returns
		/// true only if the state actually changed.
		/// </summary>
		public bool Reset()
		{
			if (NoEventCount < _count)
			{
				NoEventCount = _count;
				EventCount = 0;
				return true;
			}
			return false;
		}
	}
}
