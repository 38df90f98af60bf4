// Stand-in for the editor's video effects manager: the owner (IParameterInterfaceOwner) of an
// effect's parameter UI and the host (IGeneralHost) of the UI root. It keeps the effect's
// values as the UI reports them and logs every callback.
using System;
using System.Collections.Generic;
using System.Globalization;
using Sony.RaldaVo.VideoEffectsUI;

namespace EffectManagerExample
{
    public class GeneralHost : IGeneralHost
    {
        public void GetUsingCustomAppColors(out uint val) { val = 0; }
        public void GetCustomAppColor(uint syscolor, out uint argb) { argb = 0; }
        public void GetAppToolbarButtons(out IntPtr himlMain, out IntPtr himlHot, out IntPtr himlDisabled)
        {
            himlMain = himlHot = himlDisabled = IntPtr.Zero;
        }
        public void GetAppFonts(out IntPtr hfontDefault, out IntPtr hfontDefaultBold, out IntPtr hfontLarge, out IntPtr hfontLargeBold, out IntPtr hfontSmall)
        {
            hfontDefault = hfontDefaultBold = hfontLarge = hfontLargeBold = hfontSmall = IntPtr.Zero;
        }
    }

    public class EffectManager : IParameterInterfaceOwner
    {
        /// <summary>Every callback, one line each ("valueChangedDouble Gain 0.5").</summary>
        public readonly List<string> Log = new List<string>();
        /// <summary>The effect's values as last reported, by parameter name.</summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public int Width, Height;
        public Int32 AboutHandled = 0;

        private void Note(string what, string name, object value)
        {
            if (name != null && value != null)
                Values[name] = value;
            string line = String.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", what, name, value is Array ? String.Join(" ", Array.ConvertAll((object[])value, Convert.ToString)) : value);
            Log.Add(line.TrimEnd());
            Console.WriteLine(line.TrimEnd());
        }

        public void buttonPressed(String name) { Note("buttonPressed", name, null); }
        public void valueChangedInt(String paramName, Int32 val) { Note("valueChangedInt", paramName, val); }
        public void valueChangedInt2D(String paramName, Int32 valX, Int32 valY) { Note("valueChangedInt2D", paramName, new object[] { valX, valY }); }
        public void valueChangedInt3D(String paramName, Int32 valX, Int32 valY, Int32 valZ) { Note("valueChangedInt3D", paramName, new object[] { valX, valY, valZ }); }
        public void valueChangedDouble(String paramName, Double val) { Note("valueChangedDouble", paramName, val); }
        public void valueChangedDouble2D(String paramName, Double valX, Double valY) { Note("valueChangedDouble2D", paramName, new object[] { valX, valY }); }
        public void valueChangedDouble3D(String paramName, Double valX, Double valY, Double valZ) { Note("valueChangedDouble3D", paramName, new object[] { valX, valY, valZ }); }
        public void valueChangedColor(String paramName, svfxColor val) { Note("valueChangedColor", paramName, new object[] { val.r, val.g, val.b, val.a }); }
        public void valueChangedBoolean(String paramName, Int32 val) { Note("valueChangedBoolean", paramName, val); }
        public void valueChangedChoice(String paramName, Int32 val) { Note("valueChangedChoice", paramName, val); }
        public void valueChangedString(String paramName, String val) { Note("valueChangedString", paramName, val); }
        public void valueChangedImage(String paramName, IntPtr ptrScan0, Int32 cx, Int32 cy, Int32 stride) { Note("valueChangedImage", paramName, cx + "x" + cy); }
        public void getHostImage(String paramName, String szHost) { Note("getHostImage", paramName, szHost); }
        public void toggleAnimation(String paramName, Int32 val) { Note("toggleAnimation", paramName, val); }
        public void activeParameterChanged(String paramName) { Note("activeParameterChanged", paramName, null); }
        public void controlSizeChanged(int width, int height) { Width = width; Height = height; Note("controlSizeChanged", null, width + "x" + height); }
        public void toggleGroupExpand(String paramName, Int32 val) { Note("toggleGroupExpand", paramName, val); }
        public void toggleParameterExpand(String paramName, Int32 val) { Note("toggleParameterExpand", paramName, val); }
        public void tryAboutOverride(out Int32 handled) { handled = AboutHandled; Note("tryAboutOverride", null, null); }
    }
}
