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
            // SingleOrDefault throws if several points fall on the same frame, which AddSafe's
            // sub-frame shifts can produce.
            return points.SingleOrDefault(e => e.X.FrameCount == frame);
        }
    }
}
