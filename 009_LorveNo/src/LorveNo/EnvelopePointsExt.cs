using Sony.Vegas;
using System.Linq;

namespace LorveNo
{
    public static class EnvelopePointsExt
    {
        /// <summary>
        /// Shifts the point forward one nanosecond at a time until its position is free, so no
        /// existing point is replaced.
        /// </summary>
        public static void AddSafe(this EnvelopePoints points, EnvelopePoint newPoint)
        {
            while (points.GetPointAtX(newPoint.X) != null)
            {
                newPoint.X.Nanos += 1;
            }
            points.Add(newPoint);
        }

        public static EnvelopePoint GetPointAtFrame(this EnvelopePoints points, long frame)
        {
            // Several points may fall on the same frame through AddSafe's
            // sub-frame shifts; the first of them is returned.
            return points.FirstOrDefault(e => e.X.FrameCount == frame);
        }
    }
}
