/*
 * Evaluates a parabolic hump equal to 4·dt·(1 − dt)·Level: zero at dt = 0 and dt = 1, and Level at
 * dt = 0.5.
 */
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class ParabolicEvaluator : Evaluator
    {
        public ParabolicEvaluator()
        {
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(ParabolicEvaluator), "_Parabola");
        }

        /// <summary>
        /// Both branches fold dt into |2dt − 1|, so dt = 0.25 becomes 0.5 and x = 0.75.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            if ( dt < 0.5 )
            {
                dt = 1.0 - (dt*2.0);
            }
            else
            {
                dt = (dt-0.5)*2.0;
            }
            double x = 1 - (dt * dt);
            return x * Level;
        }
    }
}
