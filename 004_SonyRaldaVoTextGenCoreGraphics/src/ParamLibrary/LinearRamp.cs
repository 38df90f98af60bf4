/*
 * An evaluator that ramps linearly from the base InitialValue toward Target scaled by Level as dt
 * goes from 0 to 1.
 */
using System.Xml.Serialization;
using Sony.RaldaVo.TextGen.CorePrimitives;



namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	using Macro = Sony.RaldaVo.TextGen.CorePrimitives.Macro;
	using ResManager = Sony.RaldaVo.TextGen.CorePrimitives.ResManager;
	
	
	public class LinearRamp : Evaluator
	{
        private double target;

		#region Constructors
		public LinearRamp(double target) 
		{
			this.target = target;
		}
		
		public LinearRamp() 
		{
		}
		
		#endregion

		#region Evaluator Members
		
		public double Target
		{
			get { return target; }
			set { target = value; }
		}

		public override string ToString() 
		{
			return "Linear Ramp";
		}

		// evaluate inner is given an abstract time (0 to 1.0)
		public override double EvaluateInner(double dt)
		{
			// With InitialValue 2, Target 10 and Level 0.5, dt=0.5 gives 2 + (5 - 2)*0.5 = 3.5. A
			// dt outside 0..1 is not clamped and extrapolates.
			return InitialValue + (target * Level - InitialValue) * dt;
		}

		#endregion
	}
}
