/*
 * Animates a float or RectangleF member of a target object through the reflection accessors held
 * in the AnimateEntry base. GetValue reads the member's current value into StartValue, Interpolate
 * writes StartValue plus the curve value times a per-component range, and End writes EndValue. The
 * range fields are set by callers, not derived here, and GetChangeFactor gives the size of the
 * change.
 */
using System;
using System.Drawing;
using System.Reflection;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public class AnimateEntryFloat : AnimateEntry
    {
        public float StartValue;
        public float EndValue;
        public float ValueRange;
        
        /// <summary>
        /// Uses the setter method when present, else the field; with neither, the call does
        /// nothing.
        /// </summary>
        public void SetValue(float val)
        {
            if (SetMethod != null)
                SetMethod.Invoke(Object, new object[] { val });
            else if (FieldInfo != null)
                FieldInfo.SetValue(Object, val);
        }
        
        /// <summary>
        /// Captures the member's current value as StartValue; a getter method takes precedence over
        /// the field.
        /// </summary>
        public void GetValue()
        {
            if (GetMethod != null)
                StartValue = (float)GetMethod.Invoke(Object, null);
            else if (FieldInfo != null)
                StartValue = (float)FieldInfo.GetValue(Object);
        }

        public override void Interpolate(float time)
        {
            float animTime = ScaleTime(time);

            // Outside [0,1] nothing is written, so a time past the end leaves the last written
            // value until End is called.
            if (animTime >= 0 && animTime <= 1)
            {
                // For example, a curve value of 0.5, a ValueRange of 10 and a StartValue of 2 give
                // 7.
                float curVal = CurveValue(time) * ValueRange + StartValue;
                SetValue(curVal);
            }
        }

        public override void End()
        {
            SetValue(EndValue);
        }
        
        public override float GetChangeFactor()
        {
            // Takes the absolute difference, so going from 5 to 2 and from 2 to 5 both give 3.
            return Math.Abs(EndValue - StartValue);
        }
        
        public AnimateEntryFloat(float starttime, float duration) : base(starttime, duration)
        {
        }
    }

    public class AnimateEntryRectF : AnimateEntry
    {
        public RectangleF StartValue;
        public RectangleF EndValue;
        public float ValueRangeX;
        public float ValueRangeY;
        public float ValueRangeWidth;
        public float ValueRangeHeight;

        public void SetValue(RectangleF val)
        {
            if (SetMethod != null)
                SetMethod.Invoke(Object, new object[] { val });
            else if (FieldInfo != null)
                FieldInfo.SetValue(Object, val);
        }
        
        public void GetValue()
        {
            if (GetMethod != null)
                StartValue = (RectangleF)(GetMethod.Invoke(Object, null));
            else if (FieldInfo != null)
                StartValue = (RectangleF)FieldInfo.GetValue(Object);
        }

        public override void End()
        {
            SetValue(EndValue);
        }

        public override void Interpolate(float time)
        {
            float animTime = ScaleTime(time);

            if (animTime >= 0 && animTime <= 1)
            {
                float curVal = CurveValue(time);
                // Every component moves by the same curve value, scaled by its own range.
                RectangleF newVal = new RectangleF(
                                 curVal * ValueRangeX + StartValue.X,
                                 curVal * ValueRangeY + StartValue.Y,
                                 curVal * ValueRangeWidth + StartValue.Width,
                                 curVal * ValueRangeHeight + StartValue.Height);
                SetValue(newVal);
            }

            // snap to the target rectangle once the animation time has passed
            if (animTime > 1)
            {
                SetValue(EndValue);
            }
        }

        public override float GetChangeFactor()
        {
            // Measures only how far the top-left corner moves, so width and height changes add
            // nothing; a start of (0,0) and an end of (3,4) give 5.
            return (float)Math.Sqrt((EndValue.X - StartValue.X) * (EndValue.X - StartValue.X) +
                                    (EndValue.Y - StartValue.Y) * (EndValue.Y - StartValue.Y));
        }

        public AnimateEntryRectF(float starttime, float duration)
            : base(starttime, duration)
        {
        }
    }
}
