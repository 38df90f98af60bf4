/*
 * Evaluates one full sine cycle per unit of dt, shifted by a phase and scaled by Level.
 */
using System;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class SineEvaluator : Evaluator
    {
        private double phase;

        public SineEvaluator(double phase)
        {
            this.phase = phase;
        }
        public SineEvaluator()
        {
        }

        [DisplayAttribute("_Phase",1),NumberAttribute(0, 1, 0, DisplayScaler=100)]
        public double Phase
        {
            get { return phase; }
            set { phase = value; }
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(SineEvaluator), "_Sine");
        }

        /// <summary>
        /// Phase is measured in cycles, so 0.25 shifts the wave by a quarter turn: dt = 0 then
        /// gives sin(π/2)·Level = Level, as a cosine would.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            return Math.Sin(2 * Math.PI * (dt+phase)) * Level;
        }
    }
}
