/*
 * A floating-point ARGB color whose channels are nominally 0–1 but are never limited when stored,
 * so its component-wise operators can leave that range. Converting back to Color or XmlColor
 * bounds each channel. Its XML "color" attribute is "A,R,G,B" with floats in invariant culture.
 * The file also holds two fixed-layout structs for packed native colors, one with byte channels
 * and one with float channels, both in b, g, r, a order at rising offsets.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;
namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public struct XmlColorFloat
    {
        [XmlIgnore]
        public float Blue;
        [XmlIgnore]
        public float Green;
        [XmlIgnore]
        public float Red;
        [XmlIgnore]
        public float Alpha;
        [XmlIgnore]
        public Color Color
        {
            get
            {
                // Each channel is bounded to 0–1 first, then scaled and rounded half up. For
                // example, 0.5 gives 127.5 + 0.5 = 128, and 1.2 gives 255.
                return Color.FromArgb(
                        (int)(Macro.bound((double)this.Alpha, 0.0, 1.0) * 255.0 + 0.5),
                        (int)(Macro.bound((double)this.Red, 0.0, 1.0) * 255.0 + 0.5),
                        (int)(Macro.bound((double)this.Green, 0.0, 1.0) * 255.0 + 0.5),
                        (int)(Macro.bound((double)this.Blue, 0.0, 1.0) * 255.0 + 0.5)
                     );
            }
        }

        [XmlIgnore]
        public XmlColor XmlColor
        {
            get
            {
                // This path scales first, uses Math.Round (ties to even), then bounds. It can
                // differ by one from the Color getter on ties, but out-of-range values still end
                // at 0 or 255.
                return XmlColor.FromArgb(
                    (int)Macro.bound(System.Math.Round(this.Alpha * 255.0), 0.0, 255.0),
                    (int)Macro.bound(System.Math.Round(this.Red * 255.0), 0.0, 255.0),
                    (int)Macro.bound(System.Math.Round(this.Green * 255.0), 0.0, 255.0),
                    (int)Macro.bound(System.Math.Round(this.Blue * 255.0), 0.0, 255.0)
                    );
            }
        }

        public void Premultiply(bool bound)
        {
            // Without bounding, an alpha above 1 brightens the color channels and a negative alpha
            // flips their sign.
            if (bound)
            {
                this.Blue = Macro.bound(this.Blue, 0f, 1f);
                this.Green = Macro.bound(this.Green, 0f, 1f);
                this.Red = Macro.bound(this.Red, 0f, 1f);
                this.Alpha = Macro.bound(this.Alpha, 0f, 1f);
            }
            // Alpha itself is left unchanged. For example, R 0.8 with A 0.5 becomes 0.4.
            this.Red *= this.Alpha;
            this.Green *= this.Alpha;
            this.Blue *= this.Alpha;
        }
        [XmlAttribute("color")]
        public string _colorstring
        {
            get
            {
                return this.Alpha.ToString(CultureInfo.InvariantCulture) + "," +
                    this.Red.ToString(CultureInfo.InvariantCulture) + "," +
                    this.Green.ToString(CultureInfo.InvariantCulture) + "," +
                    this.Blue.ToString(CultureInfo.InvariantCulture);
            }
            set
            {

                // The split limit of 4 puts any extra commas into the Blue field, where parsing
                // fails; fewer than four fields leave the array too short.
                string[] values = value.Split(new Char[] { ',' }, 4);

                this.Alpha = float.Parse(values[0], CultureInfo.InvariantCulture);
                this.Red = float.Parse(values[1], CultureInfo.InvariantCulture);
                this.Green = float.Parse(values[2], CultureInfo.InvariantCulture);
                this.Blue = float.Parse(values[3], CultureInfo.InvariantCulture);
            }
        }
        public override string ToString()
        {
            return this._colorstring;
        }
        public static XmlColorFloat FromArgb(int alpha, int red, int green, int blue)
        {
            XmlColorFloat mc;
            // Divides by 255 without bounding, so 128 gives about 0.502 and 300 gives about 1.176.
            mc.Alpha = (float)alpha / 255.0f;
            mc.Red = (float)red / 255.0f;
            mc.Green = (float)green / 255.0f;
            mc.Blue = (float)blue / 255.0f;
            return mc;
        }

        public static XmlColorFloat FromColor(Color color)
        {
            return FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// Stores the floats as given, with no scaling or bounding.
        /// </summary>
        public static XmlColorFloat FromArgb(float alpha, float red, float green, float blue)
        {
            XmlColorFloat mc;
            mc.Alpha = alpha;
            mc.Red = red;
            mc.Green = green;
            mc.Blue = blue;
            return mc;
        }
        /// <summary>
        /// A component-wise product that modulates one color by another: R 0.5 times R 0.8 gives
        /// 0.4, and alpha is multiplied the same way.
        /// </summary>
        public static XmlColorFloat operator *(XmlColorFloat op1, XmlColorFloat op2)
        {
            XmlColorFloat outcolor;
            outcolor.Blue = op1.Blue * op2.Blue;
            outcolor.Green = op1.Green * op2.Green;
            outcolor.Red = op1.Red * op2.Red;
            outcolor.Alpha = op1.Alpha * op2.Alpha;
            return outcolor;
        }

        public static XmlColorFloat operator -(XmlColorFloat op1, XmlColorFloat op2)
        {
            XmlColorFloat outcolor;
            outcolor.Blue = op1.Blue - op2.Blue;
            outcolor.Green = op1.Green - op2.Green;
            outcolor.Red = op1.Red - op2.Red;
            outcolor.Alpha = op1.Alpha - op2.Alpha;
            return outcolor;
        }

        public static XmlColorFloat operator +(XmlColorFloat op1, XmlColorFloat op2)
        {
            XmlColorFloat outcolor;
            outcolor.Blue = op1.Blue + op2.Blue;
            outcolor.Green = op1.Green + op2.Green;
            outcolor.Red = op1.Red + op2.Red;
            outcolor.Alpha = op1.Alpha + op2.Alpha;
            return outcolor;
        }

        public static XmlColorFloat operator *(XmlColorFloat op1, float scale)
        {
            XmlColorFloat outcolor;
            outcolor.Blue = op1.Blue * scale;
            outcolor.Green = op1.Green * scale;
            outcolor.Red = op1.Red * scale;
            outcolor.Alpha = op1.Alpha * scale;
            return outcolor;
        }

        public static XmlColorFloat operator /(XmlColorFloat op1, float divisor)
        {
            XmlColorFloat outcolor;
            outcolor.Blue = op1.Blue / divisor;
            outcolor.Green = op1.Green / divisor;
            outcolor.Red = op1.Red / divisor;
            outcolor.Alpha = op1.Alpha / divisor;
            return outcolor;
        }

        public static XmlColorFloat operator *(XmlColorFloat op1, double scale)
        {
            // The double overloads narrow to float and reuse the float operators.
            return op1 * (float)scale;
        }

        public static XmlColorFloat operator /(XmlColorFloat op1, double divisor)
        {
            return op1 / (float)divisor;
        }
    }

    /// <summary>
    /// Color values, 8-bit per channel, native size 32 bits (4 bytes aligned)
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 4, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct ARGBPACKED
    {
        /// <summary>
        /// With b, g, r, a at offsets 0 to 3, reading the struct as a little-endian 32-bit integer
        /// gives the 0xAARRGGBB layout.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(0)]
        public byte b;
        [System.Runtime.InteropServices.FieldOffset(1)]
        public byte g;
        [System.Runtime.InteropServices.FieldOffset(2)]
        public byte r;
        [System.Runtime.InteropServices.FieldOffset(3)]
        public byte a;

        public static ARGBPACKED FromArgb(int alpha, int red, int green, int blue)
        {
            ARGBPACKED newpacked;
            // Each channel is bounded to 0–255 before the byte cast, so an input of 300 is stored
            // as 255 instead of wrapping.
            newpacked.b = (byte)Macro.bound(blue, 0, 255);
            newpacked.g = (byte)Macro.bound(green, 0, 255);
            newpacked.r = (byte)Macro.bound(red, 0, 255);
            newpacked.a = (byte)Macro.bound(alpha, 0, 255);
            return newpacked;
        }
    }

    /// <summary>
    /// Color values as floats, native size 16 bytes (4 byte aligned)
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 16, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
    public struct ARGBFLOATPACKED
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public float b;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public float g;
        [System.Runtime.InteropServices.FieldOffset(8)]
        public float r;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public float a;
        public static ARGBFLOATPACKED FromArgb(int alpha, int red, int green, int blue)
        {
            ARGBFLOATPACKED newpacked;
            // Stores the raw integers as floats without dividing by 255, so 255 becomes 255.0f,
            // unlike XmlColorFloat.FromArgb.
            newpacked.b = (float)blue;
            newpacked.g = (float)green;
            newpacked.r = (float)red;
            newpacked.a = (float)alpha;
            return newpacked;
        }
    }
}
