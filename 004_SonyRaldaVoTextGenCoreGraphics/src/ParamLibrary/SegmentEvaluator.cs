/*
 * Interpolates along a straight line from Start to Target·Level as dt runs from 0 to 1; the result
 * does not depend on the evaluator's InitialValue.
 */
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class SegmentEvaluator : Evaluator
    {
        private double target, start;

        public SegmentEvaluator(double start, double target)
        {
            this.start = start;
            this.target = target;
        }

        public SegmentEvaluator()
        {
        }

        public double Start
        {
            get { return start; }
            set { start = value; }
        }
        public double Target
        {
            get { return target; }
            set { target = value; }
        }

        public override string ToString()
        {
            // Unlike the other evaluators in this library, the name is a fixed string rather than
            // a resource lookup.
            return "Segment";
        }

        /// <summary>
        /// Example: Start 2, Target 4, Level 1 and dt 0.25 give 2 + (4 − 2)·0.25 = 2.5. A dt
        /// outside 0..1 extrapolates along the same line.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            if (Macro.IsNaN(this.InitialValue))
            {
                return start + ((this.target * Level) - start) * dt;
            }
            else
            {
                return start + ((this.target * Level) - start) * dt;
            }
        }
    }
}
