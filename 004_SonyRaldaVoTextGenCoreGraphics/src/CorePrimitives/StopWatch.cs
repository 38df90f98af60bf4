using System.Diagnostics;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// A running high-resolution clock.
    /// </summary>
    public class StopWatch
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();

        /// <summary>
        /// Time since the watch was made, in seconds, or in milliseconds when inSeconds is false.
        /// </summary>
        public double QueryTime(bool inSeconds)
        {
            double seconds = (double)watch.ElapsedTicks / Stopwatch.Frequency;
            return inSeconds ? seconds : seconds * 1000.0;
        }
    }
}
