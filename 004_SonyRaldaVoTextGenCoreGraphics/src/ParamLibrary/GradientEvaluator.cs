using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    /// <summary>
    /// This is a parameter that can be evaluated over a time interval
	/// The time interval is normalized, so if 25 frames are to be evaluated
	/// the dt will range from 0.0 to 1.0.  The time base that the dt represents
	/// can therefore be rescaled/mapped in various ways.  
    /// </summary>
    public class GradientEvaluator : Evaluator
    {
        private SortedList<double, double> sortedList = new SortedList<double, double>(2);

        public GradientEvaluator()
        {
        }

        public override string ToString()
        {
            return "Gradient";
        }

        public void AddValue(double dt, double val)
        {
            sortedList.Add(dt, val);
        }

        // evaluate inner is given an abstract time (0 to 1.0)
        public override double EvaluateInner(double dt)
        {
            double t;
            int index2;
            int index1 = GetSegment<double>(this.sortedList, dt, out index2, out t);

            if (index1 >= 0)
            {
                double first = (double) this.sortedList.Values[index1];

                if (index2 < 0)
                    return (first);

                double second = (double) this.sortedList.Values[index2];

                // Plain linear interpolation; values 2 and 6 at t of 0.25 give 3.
                return (first + (second - first) * t);
            }

            // Only reached when no segment is found, as with an empty list.
            return (0.0);
        }
    }

}
