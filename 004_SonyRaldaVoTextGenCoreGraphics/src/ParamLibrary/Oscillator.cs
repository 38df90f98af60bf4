/*
 * Produces a damped cosine wave that starts at zero and settles back toward zero. Amplitude,
 * frequency and damping are exposed as attributed properties, and the output is scaled by Level.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class Oscillator : Evaluator
    {
        private double frequency = 8.0, amplitude = 0.7, damping = 0.4;

        public Oscillator()
        {
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(Oscillator), "_Oscillator");
        }

        [DisplayAttribute("_Amplitude"), NumberAttribute(-1, 1, 1)]
        public double Amplitude
        {
            get { return this.amplitude; }
            set { this.amplitude = value; }
        }

        [DisplayAttribute("_Frequency"), NumberAttribute(0, 32, 8)]
        public double Frequency
        {
            get { return this.frequency; }
            set { this.frequency = value; }
        }

        [DisplayAttribute("_Damping"), NumberAttribute(0, 1, 0.5)]
        public double Damping
        {
            get { return this.damping; }
            set { this.damping = value; }
        }

        /// <summary>
        /// The result is Amplitude·n·(cos(2π·Frequency·dt) − 1)·Level with n = e^(−10·Damping·dt),
        /// so it is 0 at dt = 0 and never has the sign of Amplitude·Level. With the field defaults
        /// at dt = 1/16, cos = −1 and n ≈ 0.779, which gives about −1.09·Level.
        /// </summary>
        public override double EvaluateInner(double dt)
        {
            double n = Math.Exp( - Damping * 10 * dt );
            double val = Amplitude * n * Math.Cos(2.0d*Math.PI*Frequency*dt);
            double diff = Amplitude * n;
            return (val-diff) * Level;
        }
    }
}
