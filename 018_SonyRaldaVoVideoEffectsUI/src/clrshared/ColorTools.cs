using System;
using System.Drawing;
using System.Globalization;
using Sony.RaldaVo.VideoEffectsUI;

namespace clrshared
{
    /// <summary>
    /// Colour space conversion and colour text parsing. Component ranges:
    /// RGBA r, g, b 0..1; HSVA h 0..1, s, v 0..1; HSVAd h 0..360 degrees, s, v 0..1;
    /// HSLA h 0..360 degrees, s, l 0..1; Lab L 0..100, a and b about -128..127 (D65 white).
    /// Unknown passes values through as RGB.
    /// </summary>
    public static class ColorTools
    {
        public static void ConvertColorSpace(ColorSpace from, ColorSpace to, ref float x, ref float y, ref float z)
        {
            if (from == to)
                return;
            double r, g, b;
            ToRGB(from, x, y, z, out r, out g, out b);
            double ox, oy, oz;
            FromRGB(to, r, g, b, out ox, out oy, out oz);
            x = (float)ox;
            y = (float)oy;
            z = (float)oz;
        }

        public static void ToRGB(ColorSpace space, double x, double y, double z, out double r, out double g, out double b)
        {
            switch (space)
            {
                case ColorSpace.HSVA:
                    HSVToRGB(x * 360.0, y, z, out r, out g, out b);
                    break;
                case ColorSpace.HSVAd:
                    HSVToRGB(x, y, z, out r, out g, out b);
                    break;
                case ColorSpace.HSLA:
                    HSLToRGB(x, y, z, out r, out g, out b);
                    break;
                case ColorSpace.Lab:
                    LabToRGB(x, y, z, out r, out g, out b);
                    break;
                default:
                    r = x; g = y; b = z;
                    break;
            }
        }

        public static void FromRGB(ColorSpace space, double r, double g, double b, out double x, out double y, out double z)
        {
            switch (space)
            {
                case ColorSpace.HSVA:
                    RGBToHSV(r, g, b, out x, out y, out z);
                    x /= 360.0;
                    break;
                case ColorSpace.HSVAd:
                    RGBToHSV(r, g, b, out x, out y, out z);
                    break;
                case ColorSpace.HSLA:
                    RGBToHSL(r, g, b, out x, out y, out z);
                    break;
                case ColorSpace.Lab:
                    RGBToLab(r, g, b, out x, out y, out z);
                    break;
                default:
                    x = r; y = g; z = b;
                    break;
            }
        }

        /// <summary>
        /// Hue in degrees 0..360 (360 wraps to 0); a grey has hue 0 and saturation 0.
        /// </summary>
        public static void RGBToHSV(double r, double g, double b, out double h, out double s, out double v)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            v = max;
            s = (max > 0) ? delta / max : 0;
            h = Hue(r, g, b, max, delta);
        }

        public static void HSVToRGB(double h, double s, double v, out double r, out double g, out double b)
        {
            double c = v * s;
            HueToRGB(h, c, v - c, out r, out g, out b);
        }

        public static void RGBToHSL(double r, double g, double b, out double h, out double s, out double l)
        {
            double max = Math.Max(r, Math.Max(g, b));
            double min = Math.Min(r, Math.Min(g, b));
            double delta = max - min;
            l = (max + min) / 2;
            if (delta == 0)
                s = 0;
            else
                s = delta / (1 - Math.Abs(2 * l - 1));
            h = Hue(r, g, b, max, delta);
        }

        public static void HSLToRGB(double h, double s, double l, out double r, out double g, out double b)
        {
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            HueToRGB(h, c, l - c / 2, out r, out g, out b);
        }

        private static double Hue(double r, double g, double b, double max, double delta)
        {
            if (delta == 0)
                return 0;
            double h;
            if (max == r)
                h = 60 * (((g - b) / delta) % 6);
            else if (max == g)
                h = 60 * ((b - r) / delta + 2);
            else
                h = 60 * ((r - g) / delta + 4);
            if (h < 0)
                h += 360;
            if (h >= 360)
                h -= 360;
            return h;
        }

        /// <summary>
        /// Builds RGB from a hue in degrees (any value; wrapped), the chroma and the amount added
        /// to every channel.
        /// </summary>
        private static void HueToRGB(double h, double c, double m, out double r, out double g, out double b)
        {
            h = h % 360;
            if (h < 0)
                h += 360;
            double hp = h / 60;
            double x = c * (1 - Math.Abs(hp % 2 - 1));
            double r1 = 0, g1 = 0, b1 = 0;
            switch ((int)hp)
            {
                case 0: r1 = c; g1 = x; break;
                case 1: r1 = x; g1 = c; break;
                case 2: g1 = c; b1 = x; break;
                case 3: g1 = x; b1 = c; break;
                case 4: r1 = x; b1 = c; break;
                default: r1 = c; b1 = x; break;
            }
            r = r1 + m;
            g = g1 + m;
            b = b1 + m;
        }

        // D65 reference white
        const double Xn = 0.95047, Yn = 1.0, Zn = 1.08883;

        private static double ToLinear(double c)
        {
            return (c <= 0.04045) ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4);
        }

        private static double FromLinear(double c)
        {
            return (c <= 0.0031308) ? c * 12.92 : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055;
        }

        private static double LabF(double t)
        {
            return (t > 216.0 / 24389.0) ? Math.Pow(t, 1.0 / 3.0) : (24389.0 / 27.0 * t + 16) / 116;
        }

        private static double LabFInv(double t)
        {
            double t3 = t * t * t;
            return (t3 > 216.0 / 24389.0) ? t3 : (116 * t - 16) * 27.0 / 24389.0;
        }

        public static void RGBToLab(double r, double g, double b, out double L, out double A, out double B)
        {
            double rl = ToLinear(r), gl = ToLinear(g), bl = ToLinear(b);
            double X = 0.4124564 * rl + 0.3575761 * gl + 0.1804375 * bl;
            double Y = 0.2126729 * rl + 0.7151522 * gl + 0.0721750 * bl;
            double Z = 0.0193339 * rl + 0.1191920 * gl + 0.9503041 * bl;
            double fx = LabF(X / Xn), fy = LabF(Y / Yn), fz = LabF(Z / Zn);
            L = 116 * fy - 16;
            A = 500 * (fx - fy);
            B = 200 * (fy - fz);
        }

        public static void LabToRGB(double L, double A, double B, out double r, out double g, out double b)
        {
            double fy = (L + 16) / 116;
            double fx = fy + A / 500;
            double fz = fy - B / 200;
            double X = Xn * LabFInv(fx), Y = Yn * LabFInv(fy), Z = Zn * LabFInv(fz);
            double rl = 3.2404542 * X - 1.5371385 * Y - 0.4985314 * Z;
            double gl = -0.9692660 * X + 1.8760108 * Y + 0.0415560 * Z;
            double bl = 0.0556434 * X - 0.2040259 * Y + 1.0572252 * Z;
            r = FromLinear(Math.Max(0, rl));
            g = FromLinear(Math.Max(0, gl));
            b = FromLinear(Math.Max(0, bl));
        }

        /// <summary>
        /// Parses "rgb(...)", "rgba(...)", "hsl(...)", "hsla(...)", "hsv(...)" or "hsva(...)"
        /// written with the current culture's numbers and value separator, and returns the colour
        /// in the asked space with alpha in W. rgb components are 0..255; hue is in degrees;
        /// saturation, lightness, value and alpha are fractions 0..1, or percentages with '%'.
        /// Anything else throws FormatException.
        /// </summary>
        public static vec4 ConvertFromTypeStringLocale(ColorSpace space, string str)
        {
            string s = str.Trim().ToLowerInvariant();
            int open = s.IndexOf('(');
            if (open <= 0 || !s.EndsWith(")"))
                throw new FormatException(str);
            string type = s.Substring(0, open).Trim();
            string[] args = s.Substring(open + 1, s.Length - open - 2).Split(Utilities.GetNumberSeparator());

            bool hasAlpha = type.EndsWith("a");
            if (args.Length != (hasAlpha ? 4 : 3))
                throw new FormatException(str);

            double[] v = new double[4];
            bool[] percent = new bool[4];
            v[3] = 1;
            for (int n = 0; n < args.Length; n++)
            {
                string a = args[n].Trim();
                if (a.EndsWith("%"))
                {
                    percent[n] = true;
                    a = a.Substring(0, a.Length - 1).Trim();
                }
                v[n] = double.Parse(a, NumberStyles.Float, CultureInfo.CurrentCulture);
                if (percent[n])
                    v[n] /= 100.0;
            }

            double r, g, b;
            switch (type)
            {
                case "rgb":
                case "rgba":
                    r = percent[0] ? v[0] : v[0] / 255.0;
                    g = percent[1] ? v[1] : v[1] / 255.0;
                    b = percent[2] ? v[2] : v[2] / 255.0;
                    break;
                case "hsl":
                case "hsla":
                    HSLToRGB(v[0], v[1], v[2], out r, out g, out b);
                    break;
                case "hsv":
                case "hsva":
                    HSVToRGB(v[0], v[1], v[2], out r, out g, out b);
                    break;
                default:
                    throw new FormatException(str);
            }

            double x, y, z;
            FromRGB(space, r, g, b, out x, out y, out z);
            return new vec4((float)x, (float)y, (float)z, (float)v[3]);
        }

        /// <summary>
        /// Writes a colour (RGB components 0..1) as text that ConvertFromTypeStringLocale reads
        /// back: "rgb(255, 128, 0)" or "rgba(255, 128, 0, 0.5)", with the culture's separator.
        /// </summary>
        public static string ConvertToTypeStringLocale(double r, double g, double b, double a, bool alpha)
        {
            char sep = Utilities.GetNumberSeparator();
            int ir = (int)Math.Round(Utilities.Limit(r, 0, 1) * 255);
            int ig = (int)Math.Round(Utilities.Limit(g, 0, 1) * 255);
            int ib = (int)Math.Round(Utilities.Limit(b, 0, 1) * 255);
            if (alpha)
                return String.Format(CultureInfo.CurrentCulture, "rgba({0}{4} {1}{4} {2}{4} {3:0.###})", ir, ig, ib, a, sep);
            return String.Format(CultureInfo.CurrentCulture, "rgb({0}{3} {1}{3} {2})", ir, ig, ib, sep);
        }

        /// <summary>
        /// Parses "#rgb", "#rrggbb", "#aarrggbb", a colour name or one of the functional forms.
        /// Anything else throws FormatException.
        /// </summary>
        public static Color ConvertFromString(string str)
        {
            string s = str.Trim();
            if (s.StartsWith("#"))
            {
                string hex = s.Substring(1);
                if (hex.Length == 3)
                    hex = new string(new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                if (hex.Length == 6)
                    hex = "ff" + hex;
                if (hex.Length != 8)
                    throw new FormatException(str);
                uint argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return Color.FromArgb(unchecked((int)argb));
            }
            if (s.IndexOf('(') > 0)
            {
                vec4 v = ConvertFromTypeStringLocale(ColorSpace.RGBA, s);
                return Color.FromArgb(ToByte(v.W), ToByte(v.X), ToByte(v.Y), ToByte(v.Z));
            }
            Color c = Color.FromName(s);
            if (!c.IsKnownColor)
                throw new FormatException(str);
            return c;
        }

        public static int ToByte(double v)
        {
            return (int)Math.Round(Utilities.Limit(v, 0.0, 1.0) * 255);
        }
    }
}
