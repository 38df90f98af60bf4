/*
 * An evaluator that outputs a stored number, set by the constructor (0.0 by default) or by Value.
 * EvaluateInner returns that number whatever dt it receives.
 */
using System.Xml.Serialization;



namespace Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary
{
	using ResManager = Sony.RaldaVo.TextGen.CorePrimitives.ResManager;
	using Macro = Sony.RaldaVo.TextGen.CorePrimitives.Macro;

	
	public class ConstantEvaluator : Evaluator 
	{
		private double val;

		#region Constructors
		public ConstantEvaluator(double val) 
		{
			this.val = val;
		}
		
		public ConstantEvaluator() : this(0.0)
		{
		}
		
		#endregion

		#region Evaluator Members

		public double Value
		{
			get 
			{
				return (val);
			}

			set 
			{
				this.val = value;
			}
		}

		public override string ToString() 
		{
			return ("Constant");
		}

		// evaluate inner is given an abstract time (0 to 1.0)
		public override double EvaluateInner(double dt)
		{
			// Level and InitialValue from the base class are not applied here.
			return (val);
		}

		#endregion
	}
}
