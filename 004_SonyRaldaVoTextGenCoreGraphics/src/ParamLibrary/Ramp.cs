/*
 * Moves from the evaluator's InitialValue to Target·Level as dt runs from 0 to 1, along one of the
 * four curves named in Shape.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class Ramp : Evaluator
    {
        public enum Shape
        {
            [DisplayAttribute("_Linear", 0)]
            Linear,
            [DisplayAttribute("_Fast", 1)]
            Fast,
            [DisplayAttribute("_Slow", 2)]
            Slow,
            [DisplayAttribute("_Smooth", 3)]
            Smooth
        }

        private double target;
        /// <summary>
        /// A Ramp built with the parameterless constructor has target 0 and shape Linear, the
        /// enum's zero value.
        /// </summary>
        private Shape shape;

        public Ramp(double target, Shape shape)
        {
            this.target = target;
            this.shape = shape;
        }

        public Ramp()
        {
        }

        public double Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        [DisplayAttribute("_Shape", 0)]
        public Shape RampShape
        {
            get { return this.shape; }
            set { this.shape = value; }
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(Ramp), "_Ramp");
        }

        /// <summary>
        /// Each shape returns startVal at dt = 0 and endValue at dt = 1. At dt = 0.5, Linear covers
        /// half of diff, Slow a quarter, Fast three quarters and Smooth half; Smooth uses the
        /// weights 1 − (3t² − 2t³) and 3t² − 2t³.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            double endValue = this.target * this.Level;
            double startVal = this.InitialValue;
            double diff = endValue - startVal;

            switch (this.shape)
            {
                case Shape.Linear:		// straight line
                    return startVal + diff * dt;
                case Shape.Slow:		// ease in (slow out)
                    return startVal + (diff * dt * dt);
                case Shape.Fast:		// ease out (fast out)
                    return startVal + (diff * (1.0 - (1.0 - dt) * (1.0 - dt)));
                case Shape.Smooth:		// s-curve
                    double k1 = (3 * dt * dt);
                    double k2 = (2 * dt * dt * dt);
                    return (k2-k1+1) * startVal + (-k2+k1) * endValue;
                // Reached only for a Shape value outside the four named members, such as one cast
                // from an integer.
                default:
                    throw new NotImplementedException("Ramp shape");
            }
        }
    }
}
