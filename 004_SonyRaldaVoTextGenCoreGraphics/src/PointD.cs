/*
 * A double-precision 2D point that also serves as a vector, with component-wise arithmetic and
 * conversions from PointF and SizeF and to PointF. Its text form is "X,Y" in invariant culture.
 * That form is used for the XML attribute "point", for ToString, and through PointDConverter for
 * conversion from strings.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.ComponentModel;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    [TypeConverter(typeof(PointDConverter))]
    public struct PointD
    {
        public double   X;
        public double   Y;

        [XmlAttribute("point")]
        public string   _pointstring
        {
            get
            {
                // Invariant culture keeps the decimal mark as '.', so it cannot clash with the ','
                // separator.
                return  this.X.ToString(CultureInfo.InvariantCulture) + "," +
                        this.Y.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // The split limit of 2 sends everything after the first comma to Y: "1.5,2.5"
                // gives (1.5, 2.5). "1,2,3" makes the Y parse throw FormatException, and a string
                // with no comma has no second element.
                string[] pointcomponents = value.Split(new Char[] {','}, 2);

                this.X = double.Parse(pointcomponents[0], CultureInfo.InvariantCulture);
                this.Y = double.Parse(pointcomponents[1], CultureInfo.InvariantCulture);
            }
        }
        public override string ToString()
        {
            return this._pointstring;
        }
        public double   Magnitude { get { return System.Math.Sqrt(this.X * this.X + this.Y * this.Y); } }

        /// <summary>
        /// Narrowing to float can lose precision on large or finely fractional values.
        /// </summary>
        public PointF   PointFloat { get { return new PointF((float)this.X, (float)this.Y); } }

        public void Scale(double x, double y) { this.X *= x; this.Y *= y; }

        public static PointD    FromXY(double x, double y)
        { 
            // Assigning both fields satisfies definite assignment, so no constructor call is
            // needed.
            PointD newpoint;
            newpoint.X = x;
            newpoint.Y = y;
            return newpoint;
        }
        public static PointD    FromPointF(PointF ptf)
        { 
            PointD newpoint;
            newpoint.X = ptf.X;
            newpoint.Y = ptf.Y;
            return newpoint;
        }
        public static PointD FromSizeF(SizeF sizef)
        {
            PointD newpoint;
            newpoint.X = sizef.Width;
            newpoint.Y = sizef.Height;
            return newpoint;
        }

        public static PointD operator -(PointD op1, PointD op2)
        {
            PointD outpoint;
            outpoint.X = op1.X - op2.X;
            outpoint.Y = op1.Y - op2.Y;
            return outpoint;
        }

        public static PointD operator +(PointD op1, PointD op2)
        {
            PointD outpoint;
            outpoint.X = op1.X + op2.X;
            outpoint.Y = op1.Y + op2.Y;
            return outpoint;
        }

        /// <summary>
        /// Adds the same offset to both coordinates: (1, 2) + 3 gives (4, 5).
        /// </summary>
        public static PointD operator +(PointD op1, double offset)
        {
            PointD outpoint;
            outpoint.X = op1.X + offset;
            outpoint.Y = op1.Y + offset;
            return outpoint;
        }

        public static PointD operator *(PointD op1, double scale)
        {
            PointD outpoint;
            outpoint.X = op1.X * scale;
            outpoint.Y = op1.Y * scale;
            return outpoint;
        }

        /// <summary>
        /// This is a component-wise product, not a dot product: (2, 3) * (4, 5) gives (8, 15).
        /// </summary>
        public static PointD operator *(PointD op1, PointD op2)
        {
            PointD outpoint;
            outpoint.X = op1.X * op2.X;
            outpoint.Y = op1.Y * op2.Y;
            return outpoint;
        }

        public static PointD operator /(PointD op1, double divisor)
        {
            PointD outpoint;
            outpoint.X = op1.X / divisor;
            outpoint.Y = op1.Y / divisor;
            return outpoint;
        }

        /// <summary>
        /// Divides component by component; a zero component yields infinity or NaN under double
        /// arithmetic instead of throwing.
        /// </summary>
        public static PointD operator /(PointD op1, PointD op2)
        {
            PointD outpoint;
            outpoint.X = op1.X / op2.X;
            outpoint.Y = op1.Y / op2.Y;
            return outpoint;
        }

        /// <summary>
        /// Euclidean distance, equal to (this - pt).Magnitude.
        /// </summary>
        public double   DistanceTo(PointD pt)
        {
            return System.Math.Sqrt((this.X - pt.X) * (this.X - pt.X) + (this.Y - pt.Y) * (this.Y - pt.Y));
        }

        public PointD(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public PointD(PointF ptf)
        {
            this.X = ptf.X;
            this.Y = ptf.Y;
        }

        public PointD(SizeF size)
        {
            this.X = size.Width;
            this.Y = size.Height;
        }
    }
}
