using System;
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;


namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	public class NoiseEvaluator : Evaluator
	{
		/// <summary>
		/// Must stay a power of two, because Noise wraps indices with a bitwise AND of SampleSize -
		/// 1.
		/// </summary>
		const int SampleSize = 1024;

		#region Member Variables

		private double seed;	// random number seed
		private double frequency = 10.0;	// initial noise frequency
		private double octaves = 3.0;	// number of cascaded noise octaves
		private double[] samples = new double[SampleSize];	// noise sample
		private int[] randIndices = new int[SampleSize]; // shuffled random indices into noise sample
		// end Member Variables
		#endregion

		#region Constructors

		public NoiseEvaluator()
		{
            // Seed starts at 0, so this assignment differs from it and fills the sample tables.
            Seed = 42;
		}


		#endregion

		#region public interface

		#region Member Properties
		// Frequency
		/// <summary>
		/// Frequency
		/// </summary>
		[NumberAttribute(0, 100, 0)]
		[DisplayAttribute("_Frequency", 1)]
		public double Frequency
		{
			get { return this.frequency; }
			set
			{
				this.frequency = value;
			}
		}

		// Octaves
		/// <summary>
		/// Octaves
		/// </summary>
		[NumberAttribute(1, 8, 1, Quantum=1, DecimalDigits=0)]
		[DisplayAttribute("_Detail", 1)]
		public double Octaves
		{
			get { return this.octaves; }
			set
			{
				this.octaves = value;
			}
		}

		// Seed
		// seed for sample generation
		/// <summary>
		/// Seed
		/// </summary>
		[NumberAttribute(1, SampleSize, 1, Quantum=1, DecimalDigits=0)]
		[DisplayAttribute( "_Random_seed", 2)]
		public double Seed
		{
			get { return this.seed; }
			set 
			{
                // Tables are rebuilt only when the seed actually changes, so the same seed always
                // gives the same tables.
                if (this.seed != value)
                {
                    this.seed = value;
                    Random rnd = new Random((int)seed);

                    // first fill up noise sample with random values between -1 and 1
                    // also initialize randIndices to in-order indices
                    for (int j = 0; j < SampleSize; j++)
                    {
                        this.randIndices[j] = j;
                        this.samples[j] = (rnd.NextDouble() - 0.5) * 2.0;
                    }

                    // now shuffle the randIndices (so our start-1/end index pairs will be random,
                    // but the value at each randIndices[i] will stay fixed
                    for (int j = 0; j < SampleSize; j++)
                    {
                        int tempVal = this.randIndices[j];
                        // Modulo gives a small bias toward low indices; it changes only which
                        // samples are paired, not their values.
                        int switchIndex = rnd.Next() % SampleSize;
                        this.randIndices[j] = this.randIndices[switchIndex];
                        this.randIndices[switchIndex] = tempVal;
                    }
                }
			}
		}

		#endregion

		#region Overrides

		public override String ToString() 
		{
			return (ResManager.GetDisplayString(typeof(NoiseEvaluator), "_Noise"));
		}

		public override double EvaluateInner(double dt)
		{
			return (PerlinNoise(dt) * Level);
		}
		#endregion
		#endregion
		#region Helpers

		// Use a Hermite blend to interpolate between samples -
		// this is smoother than a straight linear basis function.
		private double SmoothCurve(double val)
		{
			double smoothVal;

			//Hermite Blend   f(x) = 3x^2-2x^3
			smoothVal = val * val * (3.0 - 2.0 * val);

			return (smoothVal);
		}

		// PerlinNoise() takes an arbitrary value and uses perlin function to calc noise
		private double PerlinNoise(double dt)
		{
			// Octaves is rounded, so 2.5 gives 2 layers and values below 0.5 give none, making the
			// noise zero.
			int maxOctaves = (int) System.Math.Round(octaves);
			double osc_inc = frequency;
			double cur_val = 1.0;
			double noiseSum = 0.0;

			dt *= osc_inc;

			for (int j = 0; j < maxOctaves; j++)
			{
				// Each layer doubles the frequency and halves the weight, so three octaves weigh
				// 1, 0.5 and 0.25.
				noiseSum += Noise(dt) * cur_val;
				dt *= 2.0;
				cur_val /= 2.0;
			}
			return (noiseSum);
		}

		private double Noise(double val)
		{
			double fval;
			int ival, start_ix, end_ix;
			fval = val;
			// The cast truncates toward zero, so negative inputs take a negative fraction; the AND
			// still gives an index in range.
			ival = (int)(fval);	//Integer part

			//get beginning and end for sample pt
			start_ix = ival & (SampleSize-1);
			end_ix = (start_ix + 1) & (SampleSize-1);

			// Gradient noise: each sample acts as a slope, so the result is zero at every integer
			// input and blends two slope contributions between them.
			double t = (fval - ival) * samples[this.randIndices[start_ix]];
			double t1 = (fval - ival - 1.0) * samples[this.randIndices[end_ix]];
			return t + SmoothCurve(fval - ival) * (t1 - t);
	}
		#endregion

	}
}
