/*
 * Evaluates a step that returns StartValue·Level before the transition point and EndValue·Level
 * from that point on, with defaults of 1, 0 and 0.5.
 */
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class PulseEvaluator : Evaluator
    {
        /// <summary>
        /// endValue has no initializer, so it starts at 0.
        /// </summary>
        private double startValue = 1.0, endValue, transition = 0.5;

        public PulseEvaluator()
        {
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(PulseEvaluator), "_Pulse");
        }

        [DisplayAttribute("_Start_value"), NumberAttribute(-1, 1, 1)]
        public double StartValue
        {
            get { return this.startValue; }
            set { this.startValue = value; }
        }

        [DisplayAttribute("_End_value"), NumberAttribute(-1, 1, 1)]
        public double EndValue
        {
            get { return this.endValue; }
            set { this.endValue = value; }
        }

        [DisplayAttribute("_Transition_point"), NumberAttribute(0, 1, 0.5)]
        public double Transition
        {
            get { return this.transition; }
            set { this.transition = value; }
        }

        /// <summary>
        /// The test is strict, so a dt equal to the transition already returns the end value. With
        /// a transition of 0, every non-negative dt gives the end value.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            if (dt < this.transition)
            {
                return this.startValue * Level;
            }
            else
            {
                return this.endValue * Level;
            }
        }
    }
}
