using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// Colour as it crosses COM: four doubles, red, green, blue and alpha, each 0..1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [ComVisible(true)]
    public struct svfxColor
    {
        public double r;
        public double g;
        public double b;
        public double a;

        public svfxColor(double r, double g, double b, double a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }
}
