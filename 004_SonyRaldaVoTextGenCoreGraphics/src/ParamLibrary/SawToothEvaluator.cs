/*
 * Produces a sawtooth that climbs from 0 toward Level Count times as dt goes from 0 to 1.
 */
using System.Xml.Serialization;
using  Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class SawToothEvaluator : Evaluator
    {
        private double count = 1;

        public SawToothEvaluator()
        {
        }

        public SawToothEvaluator(int count)
        {
            this.count = count;
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(SawToothEvaluator), "_Sawtooth");
        }

        [NumberAttribute(1.0, 20.0, 1.0, Quantum=1,DecimalDigits=0),	DisplayAttribute("_Tooth_count")]
        public double Count
        {
            get { return count; }
            set { count = value; }
        }

        /// <summary>
        /// For Count 3 and dt 0.5, 1.5 % 1 = 0.5. At dt = 1 with a whole Count the value wraps to
        /// 0, and a negative dt gives a negative remainder.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            double ret = ((dt*count) % 1);
            return ret * Level;
        }
    }
}
