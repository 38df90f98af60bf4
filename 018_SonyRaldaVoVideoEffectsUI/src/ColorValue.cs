using System;
using System.Drawing;
using clrshared;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// A colour as four doubles, red, green, blue and alpha, each 0..1.
    /// </summary>
    public class ColorValue
    {
        public double R;
        public double G;
        public double B;
        public double A = 1;

        public ColorValue()
        {
        }

        public ColorValue(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public ColorValue(Color c)
            : this(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0)
        {
        }

        /// <summary>
        /// Components outside 0..1 are clamped.
        /// </summary>
        public Color ToColor()
        {
            return Color.FromArgb(ColorTools.ToByte(A), ColorTools.ToByte(R), ColorTools.ToByte(G), ColorTools.ToByte(B));
        }

        /// <summary>
        /// "rgb(r, g, b)" with 0..255 components, or "rgba(r, g, b, a)" with alpha, in the current
        /// culture's number format.
        /// </summary>
        public string GetString(bool alpha)
        {
            return ColorTools.ConvertToTypeStringLocale(R, G, B, A, alpha);
        }

        public svfxColor ToSvfxColor()
        {
            return new svfxColor(R, G, B, A);
        }

        public static ColorValue FromSvfxColor(svfxColor c)
        {
            return new ColorValue(c.r, c.g, c.b, c.a);
        }

        public ColorValue Clone()
        {
            return new ColorValue(R, G, B, A);
        }
    }
}
