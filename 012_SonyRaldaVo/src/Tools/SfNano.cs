using System;
using System.Text;

namespace Sony.RaldaVo.Tools
{
    /// <summary>
    /// This class provides definitions and functions for working with 100
    /// nanosecond times used pervasively throughout the application.
    /// 
    /// We would not need all of these constants and functions if .NET provided Int128,
    /// but it does not, so we work with 64-bit longs and deal with overflow situations.
    /// </summary>
    public class SfNano
    {
        /// <summary>
        /// Units of 100 ns, the same as TimeSpan ticks: one second is 10,000,000.
        /// </summary>
        public const long SFNANOS_PER_MICROSECOND    = 10L;
        public const long SFNANOS_PER_MILLISECOND    = 10000L;
        public const long SFNANOS_PER_SECOND         = 10000000L;
        public const long SFNANOS_PER_MINUTE         = 600000000L;
        public const long SFNANOS_PER_HOUR           = 36000000000L;
        public const long SFNANOS_PER_DAY            = 864000000000L;

        long m_nanos = 0;

        public SfNano(long nanos)
        {
            m_nanos = nanos;
        }

        /// <summary>
        /// 48 frames at 24 fps is 2 s, giving 20,000,000.
        /// </summary>
        public static long FramesToTime(long cFrames, double dFPS)
        {
            double dTmp = cFrames;
            dTmp /= dFPS;
            dTmp *= (double)SFNANOS_PER_SECOND;
            dTmp += 0.5; // rounding factor for conversion back to long

            return Convert.ToInt64(dTmp);
        }

        /// <summary>
        /// 20,000,000 at 24 fps gives 48 frames; Convert.ToInt64 rounds to nearest rather than
        /// truncating.
        /// </summary>
        public static long TimeToFrames(long ntTime, double dFPS)
        {
            double dtTmp = ntTime;
            dtTmp /= (double)SFNANOS_PER_SECOND;
            dtTmp *= dFPS;
            dtTmp += 0.00001; // Fix for rounding issue when TS is 18 and fRate is 24.0

            return Convert.ToInt64(dtTmp);
        }

        public override string ToString()
        {
            // m_nanos is used directly as TimeSpan ticks.
            TimeSpan tmp = new TimeSpan(m_nanos);
            string sFormat;
            // Negative durations have Days <= 0 and take the no-days format; the days format takes
            // five arguments, the other four.
            if (tmp.Days > 0)
            {
                sFormat = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance().GetString("durationFormatWithDays");
                return String.Format(sFormat, tmp.Days, tmp.Hours, tmp.Minutes, tmp.Seconds, tmp.Milliseconds);
            }
            else
            {
                sFormat = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance().GetString("durationFormatNoDays");
                return String.Format(sFormat, tmp.Hours, tmp.Minutes, tmp.Seconds, tmp.Milliseconds);
            }
        }
    }
}
