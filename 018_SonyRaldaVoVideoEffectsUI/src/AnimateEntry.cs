using System;
using System.Reflection;

namespace Sony.RaldaVo.VideoEffectsUI
{
	public class AnimateEntry
	{
		public Object Object;
		public String Binding;

		public float StartTime;		// These are always in ms    
		public float EndTime;
		public float Duration;

		public AnimateCurveType CurveType;

		public PropertyInfo PropertyInfo = null;
		public MethodInfo GetMethod = null;
		public MethodInfo SetMethod = null;

		public FieldInfo FieldInfo = null;

		// Look up the binding and save off everyting we need

		public void SetupBinding(Object obj, string binding)
		{
			// Always called once per binding

			Object = obj;
			Binding = binding;

			// Only public members are found, and a null obj throws here.
			Type type = obj.GetType();

			// typically one or the other will be NULL

			PropertyInfo = type.GetProperty(binding);
			FieldInfo = type.GetField(binding);

			if (PropertyInfo != null)
			{
				GetMethod = PropertyInfo.GetGetMethod();
				SetMethod = PropertyInfo.GetSetMethod();
			}

		}

		// Scales the time to 0..1

		public float ScaleTime(float now)
		{
			// Gives 0 at StartTime and 1 at StartTime + Duration; values outside that range are
			// not clamped.
			float time = (now - StartTime) / Duration;

			return time;
		}

		/// <summary>
		/// Cubic with f(0)=0, f(1)=1, slope m0 at 0 and m1 at 1; e.g. FastIn starts at slope 2 and
		/// ends at 0.25.
		/// </summary>
		public float CurveCubic(float x, float m0, float m1)
		{
			float a = m0;
			float b = 3.0f - m1 - 2.0f * m0;
			float c = m1 + m0 - 2.0f;

			float x1 = x;
			float x2 = x1 * x1;
			float x3 = x2 * x1;

			float val = c * x3 + b * x2 + a * x1;

			return val;
		}

		public float CurveValue(float now)
		{
			// A zero Duration gives an infinite or NaN result here.
			float now2 = (now - StartTime) / Duration;

			switch (CurveType)
			{
				case AnimateCurveType.Linear:
					return now2;

				case AnimateCurveType.FastIn:
					return CurveCubic(now2, 2, 0.25f);

				case AnimateCurveType.FastOut:
					return CurveCubic(now2, 0.25f, 4);

				case AnimateCurveType.FastInFastOut:
					return CurveCubic(now2, 2, 2);

				case AnimateCurveType.FastMiddle:
					return CurveCubic(now2, 0.25f, 0.25f);
			}
			
			// Unlisted curve types fall back to linear.
			return now2;
		}

		public virtual void Interpolate(float time)
		{
			// will be overridden, but this gives us a default no change function
		}

		public virtual void End()
		{
			// will be overridden, called when the animation is over
		}

		public virtual float GetChangeFactor()
		{
			// Difference between current change and end change normalized to 1

			return 0;
		}

		/// <summary>
		/// EndTime is derived here; callers that change Duration later must also reset EndTime.
		/// </summary>
		public AnimateEntry(float starttime, float duration)
		{
			StartTime = starttime;
			EndTime = starttime + duration;
			Duration = duration;
		}
	}
}
