/*
 * Represents one key of a Bezier-style curve as a value with a left and a right control number,
 * serialized as XML attributes, and supplies static math for such curves. Evaluate and
 * EvaluateQuad compute the cubic and quadratic Bernstein polynomials at a parameter t. Split
 * inserts a key inside the segment between two existing keys by de Casteljau subdivision and
 * rewrites the facing controls of both neighbours.
 */
using System;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;


namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// This class encapsulates an individual Bezier entry.  It's only
	/// purpose is to hold the data for the convenience of other operations.
	/// It also represents a single control point.
	/// </summary>
	public class BezierValue : ICloneable
	{
		#region Public interface

		private double value;
		private double leftControl;
		private double rightControl;
		
		#region Properties
		[XmlAttribute("value")]
		public double Value
		{
			get
			{
				return (this.value);
			}
			set
			{
                this.value = value;
			}
		}

		[DisplayAttribute("_Left", 0)]
        [NumberAttribute(-16, +16, 0)]
		[XmlAttribute("left")]
		public double LeftControl
		{
			get
			{
				return (this.leftControl);
			}
			set
			{
                this.leftControl = value;
			}
		}

		[DisplayAttribute("_Right", 0)]
        [NumberAttribute(-16, +16, 0)]
		[XmlAttribute("right")]
		public double RightControl
		{
			get
			{
				return (this.rightControl);
			}
			set
			{
				this.rightControl = value;
			}
		}
		#endregion
		#region Constructors

		public BezierValue(double val, double left, double right)
		{
			this.value = val;
			this.leftControl = left;
			this.rightControl = right;
		}
		public BezierValue()
		{
			this.value = 0.0;
			this.leftControl = 0.0;
			this.rightControl = 0.0;
		}
		#endregion
		#region ICloneable Members

		/// <summary>
		/// Returns a new instance holding the same three numbers; nothing is shared because all of
		/// the state is doubles.
		/// </summary>
		public BezierValue Clone()
		{
			return new BezierValue(value, leftControl, rightControl);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		#endregion

		#region Implementation

		/// <summary>
		/// Cubic Bernstein form with no clamping of t, so t=0 gives c0, t=1 gives c3, and t=0.5
		/// gives (c0 + 3*c1 + 3*c2 + c3)/8; t outside 0..1 extrapolates.
		/// </summary>
		public static double Evaluate(double c0, double c1, double c2, double c3, double t)
		{
			double inv_t = 1.0 - t;
			double inv_pow3 = inv_t * inv_t * inv_t;
			double pow3 = t * t * t;

			//Work out the polynomial
			double x = inv_pow3 * c0 +
				3.0 * t * inv_t * inv_t * c1 +
				3.0 * t * t * inv_t * c2 +
				pow3 * c3;

			return (x);
		}

        /// <summary>
        /// Quadratic counterpart of Evaluate: t=0.5 gives (c0 + 2*c1 + c2)/4.
        /// </summary>
        public static double EvaluateQuad(double c0, double c1, double c2, double t)
        {
            double inv_t = 1.0 - t;
            double inv_pow2 = inv_t * inv_t;
            double pow2 = t * t;

            //Work out the polynomial
            double x = inv_pow2 * c0 +
                2.0 * t * inv_t * c1 +
                pow2 * c2;

            return (x);
        }


		/// <summary>
		/// Split a bezier curve into two based on a weight along the segment
		/// </summary>
		private static void split(double f000, double f001, double f011, double f111,
			double t,
			out double f00t, out double f01t, out double f11t,
			out double f0tt, out double f1tt, out double fttt
			)
		{
			// Three rounds of linear interpolation. For inputs 0, 0, 1, 1 at t=0.5 they give
			// f00t=0, f01t=0.5, f11t=1, then f0tt=0.25 and f1tt=0.75, and finally fttt=0.5, which
			// equals Evaluate at the same t.
			double t1 = 1.0 - t;

			f00t = t1 * f000 + t * f001;
			f01t = t1 * f001 + t * f011;
			f11t = t1 * f011 + t * f111;

			f0tt = t1 * f00t + t * f01t;
			f1tt = t1 * f01t + t * f11t;

			fttt = t1 * f0tt + t * f1tt;
		}

        #region subdivision of polynomial
		public static BezierValue Split(BezierValue bz0, BezierValue bz1, double t)
		{
			double f00t, f01t, f11t, f0tt, f1tt, fttt;

			split(
				bz0.Value, 
				bz0.RightControl, 
				bz1.LeftControl, 
				bz1.Value, 
				t, 
				out f00t, 
				out f01t, 
				out f11t, 
				out f0tt, 
				out f1tt, 
				out fttt);

			// Both inputs are changed in place, so the caller must place the returned key between
			// them for the two halves to join. The new key gets f0tt and f1tt as its left and
			// right controls.
			bz0.RightControl = f00t;
			bz1.LeftControl = f11t;

			// create a new center
			return new BezierValue(fttt, f0tt, f1tt);
		}		
        
        #endregion


		#endregion
	}
}
