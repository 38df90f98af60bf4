/*
 * A one-dimensional span stored as a start plus a signed length, where a negative length runs
 * leftward from the start. Left and Right read and set the normalized edges, End reads and sets
 * the raw edge, and GetPositiveRange normalizes. Bounding, union and intersection all start by
 * normalizing. Only start and length go to XML.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class Range : ICloneable
    {
        public const double Epsilon = 1e-9;

        public Range()
        {
        }
        
        public Range(double start, double length)
        {
            this.start          = start;
            this.length         = length;
        }

        private double      start;
        [XmlAttribute("start")]
        [DisplayAttribute("_Start", 0)]
        public double       Start
        {
            get 
            { 
                return this.start; 
            }
            set 
            { 
                this.start = value;
            }
        }

        private double      length;
        [XmlAttribute("length")]
        [DisplayAttribute("_Length", 1)]
        public double       Length
        {
            get 
            { 
                return this.length; 
            }
            set 
            { 
                this.length = value;
            }
        }

        [XmlIgnore]
        [DisplayAttribute("_Left", 2)]
        public double       Left
        {
            get 
            { 
                // With start 5 and length -3, Left is min(5, 2) = 2 and Right is 5.
                return System.Math.Min(this.start, this.start + this.length); 
            }
            set 
            { 
                // Keeps the right edge fixed and always leaves a non-negative length. A value past
                // that edge swaps the roles: with Right 7, setting Left to 9 gives start 7 and
                // length 2.
                double right    = this.Right;
                this.start      = System.Math.Min(value, right);
                this.length     = System.Math.Max(right, value) - this.start;
            }
        }

        [XmlIgnore]
        [DisplayAttribute("_Right", 3)]
        public double       Right
        {
            get 
            { 
                return System.Math.Max(this.start, this.start + this.length); 
            }
            set 
            { 
                // Mirrors the Left setter: the left edge stays fixed and the stored length becomes
                // non-negative.
                double left     = this.Left;
                this.start      = System.Math.Min(left, value);
                this.length     = System.Math.Max(left, value) - this.start;
            }
        }

        [XmlIgnore]
        public double       End
        {
            get
            {
                // The raw edge start + length, which lies left of start when the length is
                // negative.
                return  this.start + this.length;
            }
            set
            {
                // Keeps start and changes only the length, so an End below start makes the length
                // negative.
                this.length = value - this.start;
            }
        }

        public Range       GetBoundAndPositiveRange(double min, double max)
        {
            // Normalizes, then passes each edge through Macro.bound with min and max. For example,
            // (8, -6) becomes (2, 6), and with [0, 5] the result is (2, 3).
            Range newrange      = this.GetPositiveRange();
            double left         = Macro.bound(newrange.Start, min, max);
            double right        = Macro.bound(newrange.Start + newrange.Length, min, max);
            newrange.start      = left;
            newrange.length     = right - left;
            return newrange;
        }

        /// <summary>
        /// Caps the length first, then shifts the span left if it runs past max, so the capped
        /// length is kept. With min 0, max 10, lengthMax 4 and range (8, 5), the length is 4 and
        /// the right edge 12 exceeds 10, so the result is (6, 4).
        /// </summary>
        public Range       GetBoundAndPositiveRange(double min, double max, double lengthMax)
        {
            Range newrange      = this.GetPositiveRange();
            double length       = System.Math.Min(newrange.length, lengthMax);
            double left         = Macro.bound(newrange.Start, min, max);
            double right        = left + length;
            if (right > max)
            {
                left            = max - length;
                right           = max;
            }
            newrange.start      = left;
            newrange.length     = right - left;
            return newrange;
        }

        public Range       GetPositiveRange()
        {
            double  left, right;
            // Always returns a new Range, even when the length is already non-negative.
            if (this.length < 0)
            {
                left        = this.start + this.length;
                right       = this.start;
            }
            else
            {
                left        = this.start;
                right       = this.start + this.length;
            }
            return new Range(left, right - left);
        }

        /// <summary>
        /// Compares against double.Epsilon, the smallest positive double, not the Epsilon constant
        /// above, so only a length of zero or that smallest value counts as empty.
        /// </summary>
        public bool         IsEmpty { get { return System.Math.Abs(this.length) <= double.Epsilon; } }

        public static Range Union(Range range0, Range range1)
        {
            // An empty range contributes nothing, and the other range is copied without being
            // normalized.
            if (range0.IsEmpty)
            {
                return new Range(range1.start, range1.length);
            }
            if (range1.IsEmpty)
            {
                return new Range(range0.start, range0.length);
            }

            range0              = range0.GetPositiveRange();
            range1              = range1.GetPositiveRange();

            // Takes the outermost edges, so any gap between the ranges is included. For example,
            // (2, 3) and (7, -2) normalize to (2, 3) and (5, 2), and the union is (2, 5).
            double  left        = System.Math.Min(range0.start, range1.start);
            double  right       = System.Math.Max(range0.End, range1.End);
            return new Range(left, right - left);
        }

        public static Range Intersect(Range range0, Range range1)
        {
            // Bounds the normalized range0 to range1's extent. Disjoint ranges collapse to zero
            // length: (0, 2) with (5, 3) gives (5, 0).
            Range   pos1 = range1.GetPositiveRange();
            return range0.GetBoundAndPositiveRange(pos1.start, pos1.start + pos1.length);
        }

        public bool Equals(Range range, double epsilon)
        {
            // Compares the raw start and length, so (5, -3) and (2, 3) are not equal even though
            // they cover the same span.
            return      Macro.IsWithinEpsilon(this.start,           range.start,    epsilon)
                    &&  Macro.IsWithinEpsilon(this.length,          range.length,   epsilon)
                ;
        }

        public Range    Clone()
        {
            return new Range(this.start, this.length);
        }
        
        // System.ICloneable

        Object System.ICloneable.Clone()
        {
            // The interface member forwards to the typed Clone, so both return the same kind of
            // copy.
            return this.Clone();
        }
    }
}
