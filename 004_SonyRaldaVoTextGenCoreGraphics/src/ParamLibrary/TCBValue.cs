/*
 * Stores one spline key's value with its tension, continuity and bias, serialized as XML
 * attributes. It also supplies the static Kochanek–Bartels Hermite evaluation that Spline calls
 * for each segment. Clone gives the independent copies that Spline stores.
 */
using System;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;


namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
    public class TCBValue : ICloneable
    {
        private double value;
        private double tension;
        private double continuity;
        private double bias;

        [XmlAttribute("value")]
        public double Value
        {
            get { return value; }
            set { this.value = value; }
        }

        [XmlAttribute("t")]
        [DisplayAttribute("_Tension",0),NumberAttribute(-1, 1, 0)]
        public double Tension
        {
            get { return tension; }
            set { tension = value; }
        }

        [XmlAttribute("c")]
        [NumberAttribute( -1, 1, 0)]
        [DisplayAttribute("_Continuity",1)]
        public double Continuity
        {
            get { return continuity; }
            set { continuity = value; }
        }

        [XmlAttribute("b")]
        [NumberAttribute( -1, 1, 0)]
        [DisplayAttribute("_Bias",2)]
        public double Bias
        {
            get { return bias; }
            set { bias = value; }
        }

        public TCBValue()
        {
            this.value = 0.0;
            this.tension = this.continuity = this.bias = 0.0;
        }

        public TCBValue(double val, double tension, double continuity, double bias)
        {
            this.value = val;
            this.tension = tension;
            this.continuity = continuity;
            this.bias = bias;
        }

        /*  return hermite interpolation of current data, see DirectX SplinePParams, SD_SplineParams
            d0,d3    previous and next values on curve
            c1,c2    current and next control values
            progress timing value between 0,1
        */
        public static double Evaluate(double d0, TCBValue c1, TCBValue c2, double d3, double progress, double n0, double n, double n1)
        {
            // a1 is the outgoing tangent at c1, blending the slopes (c1 − d0) and (c2 − c1). The
            // factor 2n/(n0 + n) rescales it when the previous key gap differs from this
            // segment's, and it equals 1 when the gaps are equal.
            double a1 = (1 - c1.tension) * (1 + c1.continuity) * (1 + c1.bias) / 2 * (c1.value - d0) + (1 - c1.tension) * (1 - c1.continuity) * (1 - c1.bias) / 2 * (c2.value - c1.value);
            a1 *= 2 * n / (n0 + n);
            // a2 is the incoming tangent at c2, built the same way from (c2 − c1) and (d3 − c2).
            // With all three parameters at 0, each tangent is half the difference across its key,
            // as in Catmull-Rom, and a tension of 1 makes it 0.
            double a2 = (1 - c2.tension) * (1 - c2.continuity) * (1 + c2.bias) / 2 * (c2.value - c1.value) + (1 - c2.tension) * (1 + c2.continuity) * (1 - c2.bias) / 2 * (d3 - c2.value);
            a2 *= 2 * n / (n1 + n);

            double t = progress;
            double t2 = t * progress;
            double t3 = t * t2;

            // These are the Hermite basis weights. With d0, c1, c2, d3 = 0, 1, 2, 3, zero
            // parameters and equal gaps, a1 = a2 = 1, and progress 0.5 gives 0.5·1 + 0.5·2 +
            // 0.125·1 − 0.125·1 = 1.5.
            double sp00 = 2 * t3 - 3 * t2 + 1;
            double sp10 = -2 * t3 + 3 * t2;
            double sp01 = 1 * t3 - 2 * t2 + t;
            double sp11 = 1 * t3 - 1 * t2;

            return sp00 * c1.Value + sp10 * c2.Value + sp01 * a1 + sp11 * a2;
        }

        public TCBValue Clone()
        {
            return new TCBValue(this.value, this.tension, this.continuity, this.bias);
        }
        object ICloneable.Clone()
        {
            return this.Clone();
        }

    }
}
