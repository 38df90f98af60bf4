/*
 * Stores one keyframe of an animated track: a value, a segment type, and incoming and outgoing
 * tangents. Evaluate interpolates between two keyframes with a cubic Hermite curve. GetTangents
 * supplies its tangents, either the keyframes' stored ones or ones averaged from the neighbouring
 * values d0 and d3. EvaluateSimple instead applies a fixed easing chosen by the first keyframe's
 * type.
 */
using System;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// A collocation of value-change between parts of an animation track,
	/// with an interpretation of the segment type.
	/// </summary>
	public class ControlValue : ICloneable
	{
		#region Fields

		private double value;
		private SegmentType segment;
		private double incoming;
		private double outgoing;

		/// <summary>
		/// Value of the control point.
		/// </summary>
        [XmlAttribute("value")]
		public double Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Type of this control point.
		/// </summary>
		[Display("_Type", 0)]
		[DefaultValue(SegmentType.Auto)]
		[XmlAttribute("type")]
		public SegmentType Type
		{
			get { return segment; }
			set
			{
				// Leaving SplitAdjustable mirrors the tangents so they are locked again; for
				// example, an outgoing tangent of 0.4 sets incoming to -0.4.
				if (segment != value)
				{
					if (segment == SegmentType.SplitAdjustable)
						incoming = -outgoing;

					segment = value;
				}
			}
		}

		/// <summary>
		/// Tangent reaching into this control point, used only if the Type property
		/// is set to Adjustable or SplitAdjustable.
		/// </summary>
		[XmlAttribute("i"), Display("_Incoming_tangent", 1)]
		[Number(-10.0, 10.0, 0.0)]
		[DefaultValue(0.0)]
		public double Incoming
		{
			get { return incoming; }
			set { incoming = value; }
		}

		/// <summary>
		/// Tangent leaving from this control point, used only if the Type property
		/// is set to Adjustable or SplitAdjustable.
		/// </summary>
		[XmlAttribute("o"), Display("_Outgoing_tangent", 2)]
		[Number(-10.0, 10.0, 0.0)]
		[DefaultValue(0.0)]
		public double Outgoing
		{
			get { return outgoing; }
			set { outgoing = value; }
		}

		#endregion

		public ControlValue()
		{
		}

		public ControlValue(double value, SegmentType segmentType, double incoming, double outgoing)
		{
			this.value = value;
			this.segment = segmentType;
			this.incoming = incoming;
			this.outgoing = outgoing;
		}

		public enum SegmentType : int
		{
			[Display("_Auto", 0)]
			Auto = 0,
			[Display("_Manual", 1)]
			Adjustable = 1,
			[Display("_Split_Manual", 2)]
			SplitAdjustable = 2,
			[Display("_Linear", 3)]
			Linear = 3,
			[Display("_Fast", 4)]
			Fast = 4,
			[Display("_Slow", 5)]
			Slow = 5,
			[Display("_Smooth", 6)]
			Smooth = 6
		}

		/// <summary>
		/// True for every type except SplitAdjustable.
		/// </summary>
		[XmlIgnore]
		public bool LockedTangents
		{
			get { return (segment != SegmentType.SplitAdjustable); }
			set
			{
				if (!value)
				{
					// Writing the field directly matches what the Type setter would do here, since
					// only leaving SplitAdjustable changes a tangent.
					segment = SegmentType.SplitAdjustable;
				}
				else
				{
					if (segment == SegmentType.SplitAdjustable)
						Type = SegmentType.Adjustable;
				}
			}
		}

		public static void GetTangents(double d0,
												  ControlValue c1,
												  ControlValue c2,
												  double d3,
													double n0,
													double n,
													double n1,
													out double t0,
												  out double t1,
											 	  bool normalize)
		{
			// Adjustable and SplitAdjustable use their stored tangent, and every other type gets
			// an automatic one.
			if (c1.segment == ControlValue.SegmentType.Adjustable ||
				c1.segment == ControlValue.SegmentType.SplitAdjustable)
			{
				t0 = c1.outgoing;
			}
			else
			{
				// Averages the slopes on both sides: d0 0, c1 1 and c2 3 give 0.5*1 + 0.5*2 = 1.5.
				t0 = 0.5 * (c1.value - d0) + 0.5 * (c2.value - c1.value);

				if (normalize)
					t0 = t0 * (2.0 * n / (n0 + n));
			}

			if (c2.segment == ControlValue.SegmentType.Adjustable ||
				 c2.segment == ControlValue.SegmentType.SplitAdjustable)
			{
				// Negated because incoming is stored pointing into the point. With locked
				// tangents, incoming -0.4 gives t1 0.4, the same slope as outgoing.
				t1 = -c2.incoming;
			}
			else
			{
				t1 = 0.5 * (c2.value - c1.value) + 0.5 * (d3 - c2.value);

				if (normalize)
					t1 = t1 * (2.0 * n / (n1 + n));
			}
		}

		public static double Evaluate(double d0,
												  ControlValue c1,
												  ControlValue c2,
												  double d3,
												  double progress,
												  double n0,
												  double n,
												  double n1)
		{
			double t0, t1;

			GetTangents(d0, c1, c2, d3, n0, n, n1, out t0, out t1, true);

			double t = progress;
			double t2 = t * progress;
			double t3 = t * t2;
			// These are the Hermite basis weights. Progress 0 returns c1.Value and progress 1
			// returns c2.Value; at 0.5 the four weights are 0.5, 0.5, 0.125 and -0.125.
			double h00 = 2 * t3 - 3 * t2 + 1;
			double h01 = -2 * t3 + 3 * t2;
			double h10 = 1 * t3 - 2 * t2 + t;
			double h11 = 1 * t3 - 1 * t2;


			return (
				h00 * c1.Value
				+ h01 * c2.Value
				+ h10 * t0
				+ h11 * t1);
		}

		public static double EvaluateSimple(ControlValue c1, ControlValue c2, double dt)
		{
			double v1 = c2.value;
			double v0 = c1.value;
			double d = v1 - v0;

			// Only the first keyframe's type selects the easing; Auto, Adjustable and
			// SplitAdjustable fall through to the throw below.
			switch (c1.Type)
			{
			case SegmentType.Linear:
				// Example with v0 0, v1 10 and dt 0.5: Linear gives 5, Slow 2.5, Fast 7.5 and
				// Smooth 5.
				return v0 + d * dt;

			case SegmentType.Slow:
				return v0 + d * dt * dt;

			case SegmentType.Fast:
				return v0 + d * (1.0 - (1.0 - dt) * (1.0 - dt));

			case SegmentType.Smooth:
				// Smooth is the Hermite curve with both tangents zero, so it eases in and out.
				double dtdt = dt * dt * 3;
				double dtdtdt = dt * dt * dt * 2;

				return (dtdtdt - dtdt + 1) * v0 + (-dtdtdt + dtdt) * v1;
			}

			throw new NotImplementedException("ControlValue segment type");
		}

		public ControlValue Clone()
		{
			return new ControlValue(value, segment, incoming, outgoing);
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
	}
}
