/*
 * Base class for functions that turn progress 0..1 into a value. Evaluate passes the time to
 * _Evaluate, which reshapes it with offsets, repeated loops and step snapping. Looping can
 * optionally shrink and fade each loop by LoopDecay. _Evaluate then calls the virtual
 * EvaluateInner and multiplies the result by that loop's decay. AutoSubtract then removes the
 * value at time 0. The XmlInclude list lets XML serialization handle the listed subclasses through
 * this base type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.ComponentModel;

namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	/// <summary>
	/// A function that takes a time in the range 0...1 and produces a value,
	/// usually in the range 0...1.
	/// </summary>
	[XmlInclude(typeof(PulseEvaluator))]
	[XmlInclude(typeof(Ramp))]
	[XmlInclude(typeof(SawToothEvaluator))]
	[XmlInclude(typeof(SegmentEvaluator))]
	[XmlInclude(typeof(ParabolicEvaluator))]
	[XmlInclude(typeof(Curve))]
	[XmlInclude(typeof(GradientEvaluator))]
	[XmlInclude(typeof(LinearRamp))]
	[XmlInclude(typeof(NoiseEvaluator))]
	[XmlInclude(typeof(Oscillator))]
	[XmlInclude(typeof(Spline))]
	[XmlInclude(typeof(ConstantEvaluator))]
	[XmlInclude(typeof(SineEvaluator))]
	public class Evaluator : ICloneable
	{
		public const double PositionEpsilon = 1.0e-9;
		
		#region Fields and their properties

		private double innerOffset;

		/// <summary>
		/// Offset from -1..0, where time starts at 0, before the evaluation
		/// of the function. Equivalent to adding a constant to the progress
		/// argument. If the Loops property is zero, also causes the evaluation
		/// of the function to start partway in.
		/// </summary>
		[XmlAttribute("inneroffset")]
		[Display("_Inner_offset", 20)]
		[Number(0.0, 1.0, 0.0, DisplayScaler = 100)]
		public double InnerOffset
		{
			get { return innerOffset; }
			set { innerOffset = value; }
		}

		private double offset;

		[Display("_Auto_offset", 21)]
		[XmlAttribute("autosubtract")]
		public bool AutoSubtract
		{
			get { return autoSubtract; }
			set { autoSubtract = value; }
		}

		private double steps;
		private bool autoSubtract;
		private bool continuous;

		[Number(1.0, 20.0, 0.0)]
		[Display("_Loops", 22)]
		[XmlAttribute("loops")]
		public double Loops
		{
			get { return loops; }
			set { loops = value; }
		}

		[Display("_Loop_decay", 23)]
		[Number(0.1, 1.0, 1.0)]
		[XmlAttribute("loopdecay")]
		public double LoopDecay
		{
			get { return loopDecay; }
			set { loopDecay = value; }
		}

		[Number(0.0, 20.0, 0.0, Quantum = 1.0, DecimalDigits = 0)]
		[XmlAttribute("steps")]
		[Display("_Steps", 24)]
		public double Steps
		{
			get { return steps; }
			set { steps = value; }
		}

		[Number(0.0, 1.0, 0.0, DisplayScaler = 100)]
		[Display("_Global_offset", 25)]
		[XmlAttribute("offset")]
		public double Offset
		{
			get { return offset; }
			set { offset = value; }
		}

		[Display("_Continuous", 26)]
		[XmlAttribute("continuous")]
		public bool Continuous
		{
			get { return continuous; }
			set { continuous = value; }
		}

		private double level = 1.0;

		#endregion

		public Evaluator()
		{
		}

		public Evaluator Clone()
		{
			return (Evaluator)SerializerCache.CloneUsingXmlSerialization(this);
		}

		#region ICloneable Members

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion

		#region Description

		/// <summary>
		/// Description of the item, a short string. Default implementation just returns the ToString();
		/// </summary>
        public virtual string Description
		{
			get { return ToString(); }
		}

		#endregion

		#region Samples/Range

		/// <summary>
		/// Returns null when count is 0 or less, and a single sample at dt0 when count is 1.
		/// Otherwise the samples are evenly spaced and include both ends, so 0 to 1 with count 5
		/// gives 0, 0.25, 0.5, 0.75 and 1.
		/// </summary>
		public double[] EvaluateRange(double dt0, double dt1, int count)
		{
			if (count > 0)
			{
				double[] array = new double[count];

				if (count == 1)
				{
					array[0] = Evaluate(dt0);
				}
				else
				{
					double delta = dt1 - dt0;

					for (int i = 0; i < count; i++)
						array[i] = Evaluate(dt0 + delta * i / (count - 1));
				}

				return array;
			}

			return null;
		}

		#endregion

		#region Evaluation

		private double _Evaluate(double dt)
		{
			double decay = 1.0;
			bool atEnd = false;

			// With one loop and no offsets, time passes through unchanged apart from Steps.
			if (loops > 1 || offset > 0 || innerOffset > 0)
			{
				// In this decay branch, each loop lasts LoopDecay times as long as the one before,
				// and its output is scaled by the same factor per loop. Loops must not be 0, since
				// delta is 1 / loops.
				if (loopDecay < (1d - 1e-7))
				{
					double delta = 1.0 / loops;

					double t0 = 0.0;
					double decayValue = 1.0;

					dt += offset + innerOffset * delta;

					// Walks the loops to find the one that contains dt. With loops 2, decay 0.5
					// and dt 0.6, the first loop is [0, 0.5) and the second is [0.5, 0.75) with
					// decay 0.5, so dt becomes 0.1 / 0.25 = 0.4. The walk stops after 32 loops, or
					// once a loop is shorter than 1e-6, which pins dt at 1.0.
					for (int loopCount = 0; loopCount < 32; loopCount++)
					{
						if (dt >= t0 && dt < t0 + delta)
						{
							dt = (dt - t0) / delta;

							break;
						}

						t0 += delta;

						decayValue *= loopDecay;
						delta *= loopDecay;

						if (delta < 1.0e-6)
						{
							dt = 1.0;

							break;
						}
					}

					decay = decayValue;
				}
				else
				{
					// Stretches time over the loop count: loops 3 and dt 0.5 give 1.5, which is
					// folded below to 0.5. InnerOffset shifts time by a share of one loop here,
					// the same as innerOffset * delta does above.
					dt = (dt + offset) * loops + innerOffset;

					// Unless Continuous is set, time is capped at the last loop so it ends at 1
					// instead of wrapping; dt 1.0 with loops 3 gives 3, which then stays 1.
					if (!continuous)
					{
						atEnd = dt >= loops;
						dt = Math.Min(dt, loops);
					}
				}

				// Folding to 0..1 maps exactly 1.0 to 0, except at the capped end, which stays 1.
				dt = atEnd && dt % 1.0 == 0.0 ? 1.0 : dt % 1.0;
			}

			if (steps > 0)
			{
				double step = 1.0 / steps;
				// Snaps to the nearest multiple of 1 / steps, so steps 4 and dt 0.3 give 0.25.
				// Math.Round rounds halves to even, so 0.375 becomes 0.5 and 0.125 becomes 0.
				dt = Math.Round(dt / step) * step;
			}

			double value = this.EvaluateInner(dt) * decay;

			return value;
		}

		public double Evaluate(double dt)
		{
			double value = _Evaluate(dt);

			// The value at time 0 goes through the same loops, offsets and steps, so Evaluate(0.0)
			// always returns 0 when this is on.
			if (this.autoSubtract)
				value -= _Evaluate(0.0);

			return value;
		}

		/// <summary>
		/// The base version returns false and leaves position unchanged; subclasses may override
		/// it.
		/// </summary>
		public virtual bool GetControlPointPosition(double start, double end, ref double position)
		{
			return false;
		}

		#endregion

		/// <summary>
		/// The defaults of one loop and a decay of 1 leave time unshaped.
		/// </summary>
		private double loops = 1.0;
		private double loopDecay = 1;

		/// <summary>
		/// The base version returns InitialValue, and subclasses supply the actual function.
		/// </summary>
		public virtual double EvaluateInner(double dt)
		{
			return initialValue;
		}

		[XmlIgnore]
		public double Level
		{
			get { return level; }
			set { level = value; }
		}

		private double initialValue = -9.999999999999998E+14;

		[XmlIgnore]
		public virtual double InitialValue
		{
			get { return initialValue; }
			set { initialValue = value; }
		}

		/// <summary>
		/// Find the segment of the range of the sorted list that contains the given
		/// dt.
		/// </summary>
		/// <returns>Index of the segment start in the sorted list.</returns>
		public static int GetSegment<T>(SortedList<double, T> sortedList, double dt,
			out int ixNext, out double progress)
		{
			int n = sortedList.Count;
			int ix = -1;
			ixNext = -1;
			progress = 0;

			// Scans for the first key greater than dt. Keys 0, 1 and 3 with dt 2 give ix 1, ixNext
			// 2 and progress 0.5. Before the first key the result is 0 with ixNext -1 and progress
			// 0. At or after the last key it is n - 1 with ixNext -1, and for an empty list it is
			// -1.
			for (int i = 0; i < n; i++)
			{
				double t = sortedList.Keys[i];

				if (t > dt)
				{
					if (i == 0)
					{
						ix = i;
						break;
					}

					double prevT = sortedList.Keys[i - 1];

					if (prevT == t)
						ix = i;
					else
					{
						ix = i - 1;
						ixNext = i;
					}

					progress = (dt - prevT) / (t - prevT);

					break;
				}
			}

			if (ix < 0)
				ix = n - 1;

			return ix;
		}
    }
}
