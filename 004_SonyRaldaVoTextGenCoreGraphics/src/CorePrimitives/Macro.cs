using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Small numeric helpers shared by the graphics code.
    /// </summary>
    public static class Macro
    {
        public const double DefaultEpsilon = 1e-9;

        /// <summary>
        /// The value that stands for "not set" in fields such as a filter's reference scale or a
        /// row's initial value.
        /// </summary>
        public const double NaN = -9.999999999999998E+14;

        /// <summary>
        /// Clamps value to [min, max]: bound(5, 0, 3) is 3.
        /// </summary>
        public static T bound<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            if (value.CompareTo(max) > 0)
            {
                return max;
            }
            return value;
        }

        public static bool IsWithinEpsilon(double a, double b, double epsilon = DefaultEpsilon)
        {
            return Math.Abs(a - b) <= epsilon;
        }

        public static bool IsOutsideEpsilon(double a, double b, double epsilon = DefaultEpsilon)
        {
            return !IsWithinEpsilon(a, b, epsilon);
        }

        /// <summary>
        /// True for the "not set" value NaN above, and for a floating-point NaN.
        /// </summary>
        public static bool IsNaN(this double value)
        {
            return value == NaN || double.IsNaN(value);
        }

        /// <summary>
        /// Linear blend: t 0 gives a, t 1 gives b.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Blend with a smooth (3t² − 2t³) weight, so the result leaves a and arrives at b with zero
        /// slope; t is clamped to [0, 1].
        /// </summary>
        public static double SmoothInterpolation(double a, double b, double t)
        {
            t = bound(t, 0.0, 1.0);
            return Lerp(a, b, t * t * (3.0 - 2.0 * t));
        }

        /// <summary>
        /// Rounds value up to a multiple of alignment, which must be a power of two:
        /// alignPow2(10, 4) is 12.
        /// </summary>
        public static int alignPow2(int value, int alignment)
        {
            return (value + alignment - 1) & ~(alignment - 1);
        }

        /// <summary>
        /// Index of the first key within epsilon of value in an ascending key list, or -1.
        /// </summary>
        public static int FindIndexOf(IList<double> keys, double value, double epsilon)
        {
            int lo = 0;
            int hi = keys.Count - 1;
            // binary search for the first key not below value - epsilon
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                if (keys[mid] < value - epsilon)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            if (lo < keys.Count && IsWithinEpsilon(keys[lo], value, epsilon))
            {
                return lo;
            }
            return -1;
        }
    }
}
