using System;

namespace Sony.RaldaVo.TextGen.CorePrimitives
{
    /// <summary>
    /// Converts colour triples between spaces, through CIE XYZ with the D65 white point.
    /// sRGBPrime is gamma-encoded sRGB and sRGB its linear form, both 0 to 1 per channel; Lab is
    /// CIE L*a*b*; Lch is its polar form with lightness and chroma in tenths of CIE units (white
    /// is L 10) and hue in degrees from 0 to 360.
    /// </summary>
    public class ColorSpaceConverter
    {
        public enum ColorSpace
        {
            sRGBPrime,
            sRGB,
            XYZ,
            Lab,
            Lch
        }

        // D65 reference white
        private const double Xn = 0.95047;
        private const double Yn = 1.0;
        private const double Zn = 1.08883;
        private const double LchScale = 10.0;

        private readonly ColorSpace from;
        private readonly ColorSpace to;

        public ColorSpaceConverter(ColorSpace from, ColorSpace to)
        {
            this.from = from;
            this.to = to;
        }

        public void Convert(float a, float b, float c, out float x, out float y, out float z)
        {
            double dx, dy, dz;
            Convert(a, b, c, out dx, out dy, out dz);
            x = (float)dx;
            y = (float)dy;
            z = (float)dz;
        }

        public void Convert(double a, double b, double c, out double x, out double y, out double z)
        {
            ToXYZ(from, a, b, c, out x, out y, out z);
            FromXYZ(to, x, y, z, out x, out y, out z);
        }

        private static void ToXYZ(ColorSpace space, double a, double b, double c, out double x, out double y, out double z)
        {
            switch (space)
            {
                case ColorSpace.sRGBPrime:
                    ToXYZ(ColorSpace.sRGB, Linearize(a), Linearize(b), Linearize(c), out x, out y, out z);
                    return;
                case ColorSpace.sRGB:
                    x = 0.4124564 * a + 0.3575761 * b + 0.1804375 * c;
                    y = 0.2126729 * a + 0.7151522 * b + 0.0721750 * c;
                    z = 0.0193339 * a + 0.1191920 * b + 0.9503041 * c;
                    return;
                case ColorSpace.Lch:
                    {
                        double h = c * Math.PI / 180.0;
                        ToXYZ(ColorSpace.Lab, a * LchScale, b * LchScale * Math.Cos(h), b * LchScale * Math.Sin(h), out x, out y, out z);
                        return;
                    }
                case ColorSpace.Lab:
                    {
                        double fy = (a + 16.0) / 116.0;
                        double fx = fy + b / 500.0;
                        double fz = fy - c / 200.0;
                        x = Xn * LabInverse(fx);
                        y = Yn * LabInverse(fy);
                        z = Zn * LabInverse(fz);
                        return;
                    }
                default:
                    x = a;
                    y = b;
                    z = c;
                    return;
            }
        }

        private static void FromXYZ(ColorSpace space, double x, double y, double z, out double a, out double b, out double c)
        {
            switch (space)
            {
                case ColorSpace.sRGBPrime:
                    FromXYZ(ColorSpace.sRGB, x, y, z, out a, out b, out c);
                    a = Encode(a);
                    b = Encode(b);
                    c = Encode(c);
                    return;
                case ColorSpace.sRGB:
                    a = 3.2404542 * x - 1.5371385 * y - 0.4985314 * z;
                    b = -0.9692660 * x + 1.8760108 * y + 0.0415560 * z;
                    c = 0.0556434 * x - 0.2040259 * y + 1.0572252 * z;
                    return;
                case ColorSpace.Lch:
                    {
                        double l, la, lb;
                        FromXYZ(ColorSpace.Lab, x, y, z, out l, out la, out lb);
                        a = l / LchScale;
                        b = Math.Sqrt(la * la + lb * lb) / LchScale;
                        c = Math.Atan2(lb, la) * 180.0 / Math.PI;
                        if (c < 0)
                        {
                            c += 360.0;
                        }
                        return;
                    }
                case ColorSpace.Lab:
                    {
                        double fx = LabForward(x / Xn);
                        double fy = LabForward(y / Yn);
                        double fz = LabForward(z / Zn);
                        a = 116.0 * fy - 16.0;
                        b = 500.0 * (fx - fy);
                        c = 200.0 * (fy - fz);
                        return;
                    }
                default:
                    a = x;
                    b = y;
                    c = z;
                    return;
            }
        }

        private static double Linearize(double v)
        {
            return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }

        private static double Encode(double v)
        {
            return v <= 0.0031308 ? v * 12.92 : 1.055 * Math.Pow(v, 1.0 / 2.4) - 0.055;
        }

        private static double LabForward(double t)
        {
            const double delta = 6.0 / 29.0;
            return t > delta * delta * delta ? Math.Pow(t, 1.0 / 3.0) : t / (3.0 * delta * delta) + 4.0 / 29.0;
        }

        private static double LabInverse(double f)
        {
            const double delta = 6.0 / 29.0;
            return f > delta ? f * f * f : 3.0 * delta * delta * (f - 4.0 / 29.0);
        }
    }
}
