/*
 * Holds an editable 2D transform made of an offset, scale, shear, a rotation in radians, an anchor
 * choice and two gradient points, and turns it into a Matrix2D on request. Each EditablePoint
 * member is wired to member_Changed, so a point raising its own Changed, replacing a point,
 * changing the center or setting the rotation all raise the single Changed event. GetMatrix
 * resolves the anchor through GetCenterPosition against horizontal and vertical ranges, then
 * issues translate, rotate, scale, shear and the negative anchor translate in a fixed sequence.
 * The values persist as XML through the compact _matrix string plus the separate center attribute.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Xml.Serialization;
using System.Globalization;
using Sony.RaldaVo.TextGen.CoreGraphics.Resources;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
	/// <summary>
	/// A matrix transformation composed of an offset, scale, shear, rotation and alignment factors.
	/// </summary>
	/// <remarks>
	/// As used in CoreGraphics, rotation opposes a normalized mathematical convention whereby
	/// +Y coordinates are <b>higher</b> on the plane. Thus a clockwise rotation is +Z, and
	/// a shear of the X (normal) axis upward results in a positive value for <c>shear.X</c>.
	/// <para>
	/// There are several points to be aware of when constructing transformation matrices:
	/// First, the <b>order of construction</b> matters; intuitively, one doesn't rotate and then scale, one scales and then rotates.
	/// Second, the order of <b>application</b> is the reverse order of construction: scaling is applied 
	/// to the point vector <b>before</b> rotation, and not after.  Third, for similar reasons, <b>center offsets</b> must happen both before and 
	/// after the other transforms to ensure that the point being centered around doesn't move.
	/// </para>
	/// </remarks>
	/// <seealso cref="Matrix2D"/>
	public class EditableMatrix : ICloneable
	{
		/// <summary>
		/// Anchor that transforms are centered on: GetCenterPosition maps Near, Center and Far to
		/// the start, middle and end of the horizontal range, and Baseline, Center and Top to Y 0,
		/// the middle and the start of the vertical range, while CustomOffset uses customCenter.
		/// </summary>
		public enum CenterPosition
		{
			[Display("_Near_baseline", 0)]
			NearBaseline,
			[Display("_Center_baseline", 1)]
			CenterBaseline,
			[Display("_Far_baseline", 2)]
			FarBaseline,
			[Display("_Near_center", 3)]
			NearCenter,
			[Display("_Center", 4)]
			Center,
			[Display("_Far_center", 5)]
			FarCenter,
			[Display("_Near_top", 6)]
			NearTop,
			[Display("_Center_top", 7)]
			CenterTop,
			[Display("_Far_top", 8)]
			FarTop,
			[Display("_Custom", 9)]
			CustomOffset,
		}

		public delegate void ChangeHandler();
		public event ChangeHandler Changed;
		/// <summary>
		/// Default X for both gradient points; the defaults (0.75, 0) and (0.75, 1) are what
		/// IsIdentity, the "()" string and its parser treat as untouched.
		/// </summary>
		const double DefGradientOffset = 0.75;

		EditablePoint offset = new EditablePoint(0,0);
		CenterPosition center = CenterPosition.CustomOffset;
		EditablePoint customCenter = new EditablePoint(0,0);
		EditablePoint scale = new EditablePoint(1,1);
		EditablePoint shear = new EditablePoint(0,0);
		double rotation = 0;
		EditablePoint gradient0 = new EditablePoint(DefGradientOffset, 0);
		EditablePoint gradient1 = new EditablePoint(DefGradientOffset, 1);

		/// <summary>
		/// Subscribes member_Changed on each point created by the field initializers, so their
		/// Changed events surface as this matrix's Changed.
		/// </summary>
		public EditableMatrix()
		{
			offset.Changed += new EditablePoint.ChangeHandler(member_Changed);
			customCenter.Changed += new EditablePoint.ChangeHandler(member_Changed);
			scale.Changed += new EditablePoint.ChangeHandler(member_Changed);
			shear.Changed += new EditablePoint.ChangeHandler(member_Changed);
			gradient0.Changed += new EditablePoint.ChangeHandler(member_Changed);
			gradient1.Changed += new EditablePoint.ChangeHandler(member_Changed);
		}

		public EditableMatrix(CenterPosition center)
			: this()
		{
			this.center = center;
		}

		/// <summary>
		/// Builds a fresh matrix and copies values into its own point instances, so the clone never
		/// shares points with this one; with copyEvents it also receives the current Changed
		/// subscribers, but later subscriptions on either side are not shared.
		/// </summary>
		public EditableMatrix Clone(bool copyEvents)
		{
			EditableMatrix newMatrix = new EditableMatrix();

			newMatrix.CopyValues(this);

			if (copyEvents)
			{
				// copy change delegates
				newMatrix.Changed = this.Changed;
			}

			return newMatrix;
		}

		/// <summary>
		/// Writes coordinates into the existing point objects instead of replacing them, which
		/// keeps the subscriptions made in the constructor in place.
		/// </summary>
		public void CopyValues(EditableMatrix edmtx)
		{
			offset.X = edmtx.offset.X;
			offset.Y = edmtx.offset.Y;

			center = edmtx.center;

			customCenter.X = edmtx.customCenter.X;
			customCenter.Y = edmtx.customCenter.Y;

			scale.X = edmtx.scale.X;
			scale.Y = edmtx.scale.Y;

			shear.X = edmtx.shear.X;
			shear.Y = edmtx.shear.Y;

			rotation = edmtx.rotation;

			gradient0.X = edmtx.gradient0.X;
			gradient0.Y = edmtx.gradient0.Y;
			gradient1.X = edmtx.gradient1.X;
			gradient1.Y = edmtx.gradient1.Y;
		}

		object ICloneable.Clone()
		{
			return Clone(true);
		}

		/// <summary>
		/// Thirteen invariant-culture numbers in the order offset X,Y, customCenter X,Y, scale X,Y,
		/// shear X,Y, rotation, gradient0 X,Y, gradient1 X,Y, or "()" when IsIdentity holds. Center
		/// is not included; it has its own attribute. Invariant culture keeps a decimal comma from
		/// colliding with the separator.
		/// </summary>
		[XmlAttribute("matrix")]
		public string _matrix
		{
			get
			{
				// Values within 1e-07 of their defaults collapse to "()", so reading the string
				// back restores the exact defaults.
				if (this.IsIdentity) 
					return "()";

				string s = "("
					+ offset.X.ToString( CultureInfo.InvariantCulture ) + "," + offset.Y.ToString( CultureInfo.InvariantCulture ) + ","
					+ customCenter.X.ToString( CultureInfo.InvariantCulture ) + "," + customCenter.Y.ToString( CultureInfo.InvariantCulture ) + ","
					+ scale.X.ToString( CultureInfo.InvariantCulture ) + "," + scale.Y.ToString( CultureInfo.InvariantCulture ) + ","
					+ shear.X.ToString( CultureInfo.InvariantCulture ) + "," + shear.Y.ToString( CultureInfo.InvariantCulture ) + ","
					+ rotation.ToString( CultureInfo.InvariantCulture ) + ","
					+ gradient0.X.ToString( CultureInfo.InvariantCulture ) + "," + gradient0.Y.ToString( CultureInfo.InvariantCulture ) + ","
					+ gradient1.X.ToString( CultureInfo.InvariantCulture ) + "," + gradient1.Y.ToString( CultureInfo.InvariantCulture )
					+ ")";

				return s;
			}
			set
			{
				value = value.Trim();

				// An empty pair resets every field except center to the same defaults the field
				// initializers use.
				if (value == "()")
				{
					offset.X = 0;
					offset.Y = 0;

					customCenter.X = 0;
					customCenter.Y = 0;

					scale.X = 1;
					scale.Y = 1;

					shear.X = 0;
					shear.Y = 0;

					rotation = 0;

					gradient0.X = DefGradientOffset;
					gradient1.X = DefGradientOffset;
					gradient0.Y = 0;
					gradient1.Y = 1;
				}
				else
				{
					// Parentheses are trimmed before splitting; any count other than 13 is
					// rejected, and a token double.Parse cannot read throws from that call after
					// the earlier fields have already been assigned.
					string[] nums = value.Trim("()".ToCharArray()).Split(",".ToCharArray());
					
					if (nums.Length != 13)
						throw new ArgumentException("bad matrix attribute");

					offset.X = double.Parse(nums[0], CultureInfo.InvariantCulture);
					offset.Y = double.Parse(nums[1], CultureInfo.InvariantCulture);

					customCenter.X = double.Parse(nums[2], CultureInfo.InvariantCulture);
					customCenter.Y = double.Parse(nums[3], CultureInfo.InvariantCulture);

					scale.X = double.Parse(nums[4], CultureInfo.InvariantCulture);
					scale.Y = double.Parse(nums[5], CultureInfo.InvariantCulture);

					shear.X = double.Parse(nums[6], CultureInfo.InvariantCulture);
					shear.Y = double.Parse(nums[7], CultureInfo.InvariantCulture);

					rotation = double.Parse(nums[8], CultureInfo.InvariantCulture);

					gradient0.X = double.Parse(nums[9], CultureInfo.InvariantCulture);
					gradient0.Y = double.Parse(nums[10], CultureInfo.InvariantCulture);
					gradient1.X = double.Parse(nums[11], CultureInfo.InvariantCulture);
					gradient1.Y = double.Parse(nums[12], CultureInfo.InvariantCulture);
				}
			}
		}

        /// <summary>
        /// Replacing the point subscribes member_Changed on the new instance and raises Changed;
        /// nothing happens when the != comparison finds no difference. Scale, Shear and the
        /// gradient points follow the same pattern.
        /// </summary>
        [Sony.RaldaVo.TextGen.CorePrimitives.Display("_Offset", 5)]
		[XmlIgnore()]
		public EditablePoint Offset
		{
			get { return offset; }
			set
			{
				if (offset != value)
				{
					offset = value;
					offset.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
		}

        [Sony.RaldaVo.TextGen.CorePrimitives.Display("_Scale", 6)]
		[XmlIgnore()]
		public EditablePoint Scale
		{
			get { return scale; }
			set
			{
				if (scale != value)
				{
					scale = value;
					scale.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
		}

        [Sony.RaldaVo.TextGen.CorePrimitives.Display("_Shear", 7)]
		[XmlIgnore()]
		public EditablePoint Shear
		{
			get { return shear; }
			set
			{
				if (shear != value)
				{
					shear = value;
					shear.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
		}

        /// <summary>
        /// Changing the anchor raises Changed; any value is stored, even one that makes the
        /// parameterless GetMatrix throw.
        /// </summary>
        [Sony.RaldaVo.TextGen.CorePrimitives.DisplayAttribute("_Center", 0)]
        [Sony.RaldaVo.TextGen.CorePrimitives.PeerModifier()]
		[XmlAttribute("center")]
		public CenterPosition Center
		{
			set
			{
				if (center != value)
				{
					center = value;
					member_Changed();
				}
			}
			get { return center; }
		}

		[XmlIgnore()]
		public EditablePoint CustomCenter
		{
			set
			{
				if (customCenter != value)
				{
					customCenter = value;
					customCenter.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
			// Returns null unless center is CustomOffset, though the stored customCenter is kept
			// and still serialized.
			get 
			{ 
				if (center == CenterPosition.CustomOffset)
					return customCenter; 
				else
					return null;
			}
		}

        /// <summary>
        /// Stored in radians, with NumberAttribute bounds of ±2π; GetMatrix converts to degrees.
        /// The setter raises Changed on every assignment, even an unchanged value.
        /// </summary>
        [Sony.RaldaVo.TextGen.CorePrimitives.DisplayAttribute("_Rotation", 2)]
        [Sony.RaldaVo.TextGen.CorePrimitives.NumberAttribute(-2d * System.Math.PI, 2d * System.Math.PI, 0, 0, 180 / System.Math.PI)]
		[XmlIgnore()]
		public double Rotation
		{
			get { return rotation; }
			set
			{
				rotation = value;
				member_Changed();
			}
		}

		[XmlIgnore()]
		public EditablePoint Gradient0
		{
			get { return gradient0; }
			set
			{
				if (gradient0 != value)
				{
					gradient0 = value;
					gradient0.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
		}

		[XmlIgnore()]
		public EditablePoint Gradient1
		{
			get { return gradient1; }
			set
			{
				if (gradient1 != value)
				{
					gradient1 = value;
					gradient1.Changed += new EditablePoint.ChangeHandler(member_Changed);
					member_Changed();
				}
			}
		}

		private void member_Changed()
		{
			if (Changed != null)
				Changed();
		}

		/// <summary>
		/// Builds in this order: offset translate with Y negated, optional translate to the anchor,
		/// rotation, scale, shear, and finally a translate by the negative anchor.
		/// </summary>
		public Matrix2D GetMatrix(Range horz, Range vert, double strength, bool negateCenterOffset)
		{
			Matrix2D m = new Matrix2D();

			PointD centerPos = GetCenterPosition(center, customCenter, horz, vert);

			// A scale component that Macro.IsWithinEpsilon places within 0.0001 of zero becomes
			// 0.0001, so a zero scale cannot collapse the matrix to a line or point.
			float scaleX = (float) (Macro.IsWithinEpsilon(scale.X, 0, 0.0001) ? 0.0001 : scale.X);
			float scaleY = (float) (Macro.IsWithinEpsilon(scale.Y, 0, 0.0001)? 0.0001 :  scale.Y);

			// Strength below 1 pulls every term toward no effect: strength 0.5 with offset (10,
			// 4), rotation π/2 and shear (0.2, 0) gives translate (5, -2), a 45 degree rotate and
			// shear (0.1, 0). Strength of 1 or more uses the raw values, so it never amplifies.
			if (strength < 1)
			{
				m.Translate((float)(offset.X * strength), (float)(-offset.Y * strength));
				// Only with negateCenterOffset is the anchor translated back, pairing the trailing
				// negative translate; without it the matrix keeps that shift by the negative
				// anchor.
				if (negateCenterOffset)
				{
					m.Translate((float)(centerPos.X * strength), (float)(centerPos.Y * strength));
				}
				m.Rotate((float)((rotation * 180 / Math.PI) * strength));
				// Scale is supposed to lerp "back up" as it goes to zero
				m.Scale((float)Macro.Lerp(scaleX, 1, 1 - strength), (float)Macro.Lerp(scaleY, 1, 1 - strength));
				m.Shear((float)(shear.X * strength), (float)(shear.Y * strength));
				m.Translate((float)(-centerPos.X * strength), (float)(-centerPos.Y * strength));
			}
			else
			{
				m.Translate((float)offset.X, (float)-offset.Y);
				if (negateCenterOffset)
				{
					m.Translate((float)centerPos.X, (float)centerPos.Y);
				}
				m.Rotate((float)(rotation * 180 / Math.PI));
				m.Scale(scaleX, scaleY);
				m.Shear((float)shear.X, (float)shear.Y);
				m.Translate((float)-centerPos.X, (float)-centerPos.Y);
			}

			return m;
		}

		public Matrix2D GetMatrix(Range horz, Range vert)
		{
			return GetMatrix(horz, vert, 1.0, false);
		}

		/// <summary>
		/// Uses the rectangle's left and width as the horizontal range and its top and height as
		/// the vertical range.
		/// </summary>
		public Matrix2D GetMatrix(RectangleF referenceRect, bool negateCenterOffset)
		{
			return GetMatrix(
				new Range(referenceRect.Left, referenceRect.Width),
				new Range(referenceRect.Top, referenceRect.Height),
				1.0,
				negateCenterOffset
			);
		}

		/// <summary>
		/// Passes null ranges, so only anchors resolvable without them are allowed: NearBaseline
		/// gives (0,0) and CustomOffset takes customCenter as absolute coordinates, while any other
		/// anchor would read the null ranges.
		/// </summary>
		public Matrix2D GetMatrix()
		{
			if (center != CenterPosition.CustomOffset && center != CenterPosition.NearBaseline)
				throw new Exception("Call GetMatrix(with extent) if center position isn't specified explicitly");

			return GetMatrix(null, null);
		}

		/// <summary>
		/// Compares each serialized field to its default within 1e-07; center is not checked, so
		/// any anchor with default values counts as identity.
		/// </summary>
		[XmlIgnore()]
		public bool IsIdentity
		{
			get
			{
				return	Macro.IsWithinEpsilon(offset.X, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(offset.Y, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(customCenter.X, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(customCenter.Y, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(scale.X, 1, 1e-07)
					&&	Macro.IsWithinEpsilon(scale.Y, 1, 1e-07)
					&&	Macro.IsWithinEpsilon(shear.X, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(shear.Y, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(rotation, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(gradient0.X, DefGradientOffset, 1e-07)
					&&	Macro.IsWithinEpsilon(gradient1.X, DefGradientOffset, 1e-07)
					&&	Macro.IsWithinEpsilon(gradient0.Y, 0, 1e-07)
					&&	Macro.IsWithinEpsilon(gradient1.Y, 1, 1e-07)
				;
			}
		}

		/// <summary>
		/// Baseline anchors always use Y 0 rather than a point in the vertical range. For
		/// CustomOffset with both ranges present, customCenter is a fraction of each range: a
		/// horizontal start of 10 and length 100 with customCenter.X 0.25 gives X 35; with either
		/// range null it is absolute.
		/// </summary>
		static private PointD GetCenterPosition(CenterPosition position, EditablePoint customCenter, Range horz, Range vert)
		{
			switch (position)
			{
				case CenterPosition.NearBaseline:
					return PointD.FromXY(0, 0);

				case CenterPosition.CenterBaseline:
					return PointD.FromXY(horz.Start + horz.Length / 2, 0);

				case CenterPosition.FarBaseline:
					return PointD.FromXY(horz.End, 0);

				case CenterPosition.NearCenter:
					return PointD.FromXY(horz.Start, vert.Start + vert.Length / 2);

				case CenterPosition.Center:
					return PointD.FromXY(horz.Start + horz.Length / 2, vert.Start + vert.Length / 2);

				case CenterPosition.FarCenter:
					return PointD.FromXY(horz.End, vert.Start + vert.Length / 2);

				case CenterPosition.NearTop:
					return PointD.FromXY(horz.Start, vert.Start);

				case CenterPosition.CenterTop:
					return PointD.FromXY(horz.Start + horz.Length / 2, vert.Start);

				case CenterPosition.FarTop:
					return PointD.FromXY(horz.End, vert.Start);

				case CenterPosition.CustomOffset:
					if (horz == null || vert == null)
						return PointD.FromXY(customCenter.X, customCenter.Y);
					else
						return PointD.FromXY(horz.Start + customCenter.X * horz.Length, vert.Start + customCenter.Y * vert.Length);

				default:
					throw new NotImplementedException("unimplemented center position type");
			}
		}

		/// <summary>
		/// Normalizing re-expresses the anchor as a fraction of each range, the inverse of the
		/// CustomOffset mapping: Center on a horizontal range starting at 10 with length 100 gives
		/// X 60, normalized to 0.5.
		/// </summary>
		public PointD GetCenterPosition(Range horz, Range vert, bool normalizedPosition)
		{
			PointD p = GetCenterPosition(center, customCenter, horz, vert);

			if (normalizedPosition)
			{
				p.X = (p.X - horz.Start) / horz.Length;
				p.Y = (p.Y - vert.Start) / vert.Length;
			}

			return p;
		}

		public PointD GetCenterPosition(RectangleF referenceRect, bool normalizedPosition)
		{
			return GetCenterPosition(
				new Range(referenceRect.Left, referenceRect.Width),
				new Range(referenceRect.Top, referenceRect.Height),
				normalizedPosition
			);
		}
	}
}
