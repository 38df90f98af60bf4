using System;

namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// Helper class that measures time in milliseconds using Environment.TickCount
	/// </summary>
	public class SimpleTimer
	{
		private int startTick;

		public SimpleTimer()
		{
			// Starting the count here means a new timer measures from construction without a Reset
			// call.
			this.Reset();
		}

		public void Reset()
		{
			this.startTick = Environment.TickCount;
		}

		/// <summary>
		/// Subtraction in int wraps, so the difference stays correct across a TickCount rollover
		/// for spans under about 24.8 days.
		/// </summary>
		public int GetElapsedMilliseconds()
		{
			return Environment.TickCount - this.startTick;
		}
	}
}
