using System;
using System.Globalization;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Small helpers shared by the controls: clamping, number formats and the separator placed
    /// between the numbers of a multi-value text box.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The separator between values in a text box: a comma, or a semicolon where the
        /// current culture already uses the comma as its decimal mark.
        /// </summary>
        public static char GetNumberSeparator()
        {
            string dec = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            return (dec == ",") ? ';' : ',';
        }

        public static double Limit(double value, double min, double max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public static long Limit(long value, long min, long max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public static int Limit(int value, int min, int max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        public static float Limit(float value, float min, float max)
        {
            if (value < min) return min;
            if (value > max) return max;
            return value;
        }

        /// <summary>
        /// A custom number format with the given count of decimals: 0 gives "0", 2 gives "0.00".
        /// </summary>
        public static string GetFormatString(int digits)
        {
            if (digits <= 0)
                return "0";
            return "0." + new string('0', digits);
        }
    }
}
