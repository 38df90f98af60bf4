using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
    /// <summary>
    /// A colour as the host passes it: four components in 0..1.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential)]
    public struct ColorD
    {
        public double R;
        public double G;
        public double B;
        public double A;

        public ColorD(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }
    }

    /// <summary>
    /// The host's text settings for ISimpleTextFilter.setParameters: colours, outline, layout,
    /// location (in the 20-unit frame), drop shadow and the render size.
    /// </summary>
    [ComVisible(true), StructLayout(LayoutKind.Sequential)]
    public struct TextParameters
    {
        public ColorD TextColor;
        public ColorD OutlineColor;
        public ColorD BackgroundColor;
        public double OutlineWidth;
        public double Scale;
        public double Tracking;
        public double LineSpacing;
        public double LocationX;
        public double LocationY;
        public double LocationSizeX;
        public double LocationSizeY;
        public int ShadowEnabled;
        public ColorD ShadowColor;
        public double ShadowOffsetX;
        public double ShadowOffsetY;
        public double ShadowBlur;
        public int RenderWidth;
        public int RenderHeight;
    }
}
