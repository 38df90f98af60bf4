/*
 * Relays parameter edits from effect controls to listeners. Each kind of value has a delegate
 * type, a public event of that type and a Trigger method that raises it. Every delegate takes the
 * parameter's name string first, so one handler can tell which parameter changed, followed by the
 * value in the shape that kind needs. A control calls the matching Trigger method, and the call
 * runs every subscribed handler synchronously, in subscription order, before returning. Nothing is
 * stored between calls, and raising an event with no subscribers does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Instances hold no state beyond their event subscriber lists, so the sender and the listeners
    /// must share the same instance for a trigger to reach anyone.
    /// </summary>
    public class ValueChangedEvents
    {
        #region Delegates

        public delegate void ValueChangedBoolDelegate(String variable, bool newvalue);
        public delegate void ValueChangedStringDelegate(String variable, String selectionstr);
        /// <summary>
        /// Enum changes report both the selected index and its display string, so a handler can use
        /// either without a lookup.
        /// </summary>
        public delegate void ValueChangedEnumDelegate(String variable, Int32 selectionidx, String selectionstr);
        /// <summary>
        /// The four channels arrive as separate doubles, and nothing here checks or clamps their
        /// range.
        /// </summary>
        public delegate void ValueChangedColorDoublesDelegate(String variable, double r, double g, double b, double a);
        public delegate void ValueChangedDouble3DDelegate(String variable, double newvalueX, double newvalueY, double newvalueZ);
        public delegate void ValueChangedInt3DDelegate(String variable, int newvalueX, int newvalueY, int newvalueZ);
        public delegate void ValueChangedDouble2DDelegate(String variable, double newvalueX, double newvalueY);
        public delegate void ValueChangedInt2DDelegate(String variable, int newvalueX, int newvalueY);
        public delegate void ValueChangedDoubleDelegate(String variable, double newvalue);
        public delegate void ValueChangedIntDelegate(String variable, Int32 newvalue);
        public delegate void ValueChangedImageDelegate(String variable, Bitmap image);
        /// <summary>
        /// Unlike the others, this signals a request rather than a change. It returns void, so a
        /// handler gets only the two strings and the caller receives nothing back from the call.
        /// </summary>
        public delegate void GetHostImageDelegate(String variable, String host);
        public delegate void ParameterGotFocusDelegate(String variable);

        #endregion
        #region Events
        public event ValueChangedBoolDelegate ValueChangedBool;
        public void TriggerValueChangedBool(String variable, bool newvalue)
        {
            // The null check is needed because an event with no handlers is null, and invoking it
            // would throw NullReferenceException. Every other Trigger method repeats the same
            // guard.
            if (ValueChangedBool != null)
                ValueChangedBool(variable, newvalue);
        }
        public event ValueChangedStringDelegate ValueChangedString;
        public void TriggerValueChangedString(String variable, String newstring)
        {
            if (ValueChangedString != null)
                ValueChangedString(variable, newstring);

        }
        public event ValueChangedEnumDelegate ValueChangedEnum;
        public void TriggerValueChangedEnum(String variable, Int32 newindex, String newstring)
        {
            if (ValueChangedEnum != null)
                ValueChangedEnum(variable, newindex, newstring);

        }
        public event ValueChangedColorDoublesDelegate ValueChangedColor;
        public void TriggerValueChangedColor(String variable, double r, double g, double b, double a)
        {
            if (ValueChangedColor != null)
                ValueChangedColor(variable, r, g, b, a);

        }
        public event ValueChangedDouble3DDelegate ValueChangedDouble3D;
        /// <summary>
        /// The three components are passed as separate arguments in X, Y, Z order, and the 2D and
        /// integer variants follow the same pattern.
        /// </summary>
        public void TriggerValueChangedDouble3D(String variable, double newvalueX, double newvalueY, double newvalueZ)
        {
            if (ValueChangedDouble3D != null)
                ValueChangedDouble3D(variable, newvalueX, newvalueY, newvalueZ);

        }
        public event ValueChangedInt3DDelegate ValueChangedInt3D;
        public void TriggerValueChangedInt3D(String variable, int newvalueX, int newvalueY, int newvalueZ)
        {
            if (ValueChangedInt3D != null)
                ValueChangedInt3D(variable, newvalueX, newvalueY, newvalueZ);

        }
        public event ValueChangedDouble2DDelegate ValueChangedDouble2D;
        public void TriggerValueChangedDouble2D(String variable, double newvalueX, double newvalueY)
        {
            if (ValueChangedDouble2D != null)
                ValueChangedDouble2D(variable, newvalueX, newvalueY);

        }
        public event ValueChangedInt2DDelegate ValueChangedInt2D;
        public void TriggerValueChangedInt2D(String variable, int newvalueX, int newvalueY)
        {
            if (ValueChangedInt2D != null)
                ValueChangedInt2D(variable, newvalueX, newvalueY);

        }
        public event ValueChangedDoubleDelegate ValueChangedDouble;
        public void TriggerValueChangedDouble(String variable, double newvalue)
        {
            if (ValueChangedDouble != null)
                ValueChangedDouble(variable, newvalue);

        }
        public event ValueChangedIntDelegate ValueChangedInt;
        public void TriggerValueChangedInt(String variable, int newvalue)
        {
            if (ValueChangedInt != null)
                ValueChangedInt(variable, newvalue);
        }

        public event ValueChangedImageDelegate ValueChangedImage;
        public void TriggerValueChangedImage(String variable, Bitmap image)
        {
            // The bitmap reference is handed to handlers as is, and this class neither copies nor
            // disposes it.
            if (ValueChangedImage != null)
                ValueChangedImage(variable, image);

        }
        public event GetHostImageDelegate GetHostImage;
        public void TriggerGetHostImage(String variable, String host)
        {
            if (GetHostImage != null)
                GetHostImage(variable, host);

        }
        public event ParameterGotFocusDelegate ParameterGotFocus;
        /// <summary>
        /// As with every Trigger method, an exception thrown by a handler propagates to the caller
        /// and skips any handlers subscribed after it.
        /// </summary>
        public void TriggerParameterGotFocus(String variable)
        {
            if (ParameterGotFocus != null)
                ParameterGotFocus(variable);

        }

        #endregion
    }
}
