using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Mini profiler class
    /// </summary>
    /// <example>
    /// <code>
    /// int num = 0;
    /// string str = "";
    /// MiniProfile minip = MiniProfile.Start("test loop");
    /// for (int i = 0; i &lt; 10000000; ++i)
    /// {
    ///   str = num.ToString();
    ///   minip.Mark("ToString");
    ///   ++num;
    ///   minip.Mark("increment");
    /// }
    /// minip.End();
    /// </code>
    /// </example>
    public class MiniProfile
    {
        //start time
        long startTime;

        /// <summary>
        /// Counter reading taken by the latest Mark, so the next Mark can be measured from it.
        /// </summary>
        long lastMarkTime;
        /// <summary>
        /// Counter ticks spent inside Mark itself, so they can be subtracted from measured times.
        /// </summary>
        long lostTime;

        string blockName;
        long frequency;

        [DllImport("kernel32.dll")]
        static extern int QueryPerformanceCounter(ref long count);

        [DllImport("kernel32.dll")]
        static extern int QueryPerformanceFrequency(ref long frequency);

        public MiniProfile()
        {
            //Get frequency
            if (QueryPerformanceFrequency(ref frequency) == 0)
            {
                // Thrown when the high-resolution counter is unavailable, so no instance exists
                // without a valid frequency.
                throw new System.NotSupportedException("QueryPerformanceCounter");
            }

            startTime = 0;
            lostTime = 0;
        }

        /// <summary>
        /// Create task for profiling
        /// </summary>
        public static MiniProfile Start(string name)
        {
            MiniProfile minip = new MiniProfile();
            minip.blockName = name;
            minip.startTime = QueryPerfCounter();
            minip.lastMarkTime = minip.startTime;

            return minip;
        }

        /// <summary>
        /// Mark profiling area sopecified mark
        /// </summary>
        [Conditional("DEBUG")]
        public void Mark(string mark)
        {
            //Mark counter
            long markTime = QueryPerfCounter();
            // Read twice: the gap between the two readings is the cost of one counter call, added
            // to lostTime.
            lastMarkTime = QueryPerfCounter();

            lostTime += lastMarkTime - markTime;
        }

        /// <summary>
        /// End profiling
        /// </summary>
        [Conditional("DEBUG")]
        public void End()
        {
            long endTime = QueryPerfCounter();
        }

        private double ConvertToTime(long delta)
        {
            // Converts counter ticks to milliseconds. With a frequency of 10,000,000 ticks per
            // second, 25,000 ticks gives 2.5 ms.
            return ((double)delta) * 1000.0 / (double)this.frequency;
        }

        /// <summary>
        /// Wraps QueryPerformanceCounter and throws NotSupportedException when the call reports
        /// failure, so callers never see an invalid count.
        /// </summary>
        private static long QueryPerfCounter()
        {
            long count = 0;
            if (QueryPerformanceCounter(ref count) == 0)
            {
                throw new NotSupportedException("QueryPerformanceCounter");
            }

            return count;
        }
    }
}
