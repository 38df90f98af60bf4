/*
 * A color value made of a System.Drawing Color plus an optional Url, stored in XML as the "color"
 * attribute. The setter accepts an empty string or "none", "#rgb" and "#rrggbb" hex, "url(#id)",
 * comma-separated ARGB numbers, or a color name. Each of these may carry an "@" suffix giving
 * alpha as a fraction from 0 to 1. The getter writes "url(#id)@alpha" when a Url is set and
 * "A,R,G,B" otherwise. The type also converts to XmlColorFloat and to a premultiplied Color, and
 * can scale alpha.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Globalization;
using System.Drawing.Drawing2D;
using Sony.RaldaVo.TextGen.CorePrimitives;
namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public struct XmlColor
    {
        [XmlIgnore]
        public Color Color;
        [XmlIgnore]
        public string Url;
        public static XmlColor FromArgb(int alpha, int red, int green, int blue)
        {
            XmlColor mc = new XmlColor();
            mc.Color = Color.FromArgb(alpha, red, green, blue);
            return mc;
        }
        public static XmlColor FromColor(Color clr)
        {
            XmlColor mc = new XmlColor();
            mc.Color = clr;
            return mc;
        }
        [XmlIgnore]
        public Color PremultipliedColor
        {
            get
            {
                // Delegates to Composite.Premultiply; the stored Color is not changed.
                return Composite.Premultiply(this.Color);
            }
        }
        [XmlIgnore]
        public XmlColorFloat XmlColorFloat
        {
            get
            {
                // Each 0–255 channel becomes a 0–1 float through XmlColorFloat.FromArgb.
                return XmlColorFloat.FromArgb(this.Color.A,
                    this.Color.R, this.Color.G, this.Color.B);
            }
        }
        public static XmlColor operator *(XmlColor op1, double scale)
        {
            // Only alpha is scaled, rounded half up and bounded to 0–255; RGB and Url are kept.
            // For example, A 101 with scale 0.5 gives 50.5 + 0.5, truncated to 51.
            int outalpha = (int)(op1.Color.A * scale + 0.5);
            outalpha = Macro.bound(outalpha, 0, 255);
            XmlColor outcolor = XmlColor.FromArgb(outalpha, op1.Color.R, op1.Color.G, op1.Color.B);
            outcolor.Url = op1.Url;
            return outcolor;
        }
        public string DisplayString
        {
            get
            {
                // The order here is R G B A with spaces, unlike the A,R,G,B order of the XML form,
                // and the setter reads the fourth field as alpha.
                return this.Color.R.ToString() + " " + this.Color.G.ToString() + " " + this.Color.B.ToString() + " " + this.Color.A.ToString();
            }
            set
            {
                string[] values = value.Split(new Char[] { ' ' }, 4);
                this.Color = Color.FromArgb(
                    int.Parse(values[3]),
                    int.Parse(values[0]),
                    int.Parse(values[1]),
                    int.Parse(values[2])
                );
            }
        }
        [XmlAttribute("color")]
        public string _colorstring
        {
            get
            {
                // In the url form alpha is written as a fraction: A 255 gives "1" and A 128 gives
                // about 0.502.
                if (this.Url != null && this.Url != String.Empty)
                    return "url(#" + this.Url + ")@" + ((float)this.Color.A / 255.0f).ToString(CultureInfo.InvariantCulture);
                else
                    return this.Color.A.ToString(CultureInfo.InvariantCulture) + "," +
                            this.Color.R.ToString(CultureInfo.InvariantCulture) + "," +
                            this.Color.G.ToString(CultureInfo.InvariantCulture) + "," +
                            this.Color.B.ToString(CultureInfo.InvariantCulture);
            }
            set
            {
                // The part after '@' is the alpha fraction and defaults to 1.0, which is 255.
                // "@0.5" gives 0.5 * 255 + 0.5 = 128 after truncation.
                string[] urlphrasings = value.Split('@');
                string typephrasings = urlphrasings[0];
                float fromfloat = urlphrasings.Length > 1 ? float.Parse(urlphrasings[1].Trim(), CultureInfo.InvariantCulture) : 1.0f;
                int alpha = (int)(fromfloat * 255.0f + 0.5f);

                typephrasings = typephrasings.Trim();
                // Yields fully transparent black no matter what the suffix alpha is.
                if (string.Empty == typephrasings || "none" == typephrasings)
                {
                    this.Color = Color.FromArgb(0, 0, 0, 0);
                }
                else if (typephrasings.StartsWith("#")) // must be html hex string, rgb(0-255), alpha(0.0-1.0)
                {
                    typephrasings = typephrasings.TrimStart(new char[] { '#' });
                    // Each short-form digit is scaled by 17, so F becomes 255 and 8 becomes 136,
                    // which matches doubling the digit.
                    if (typephrasings.Length == 3)
                    {
                        int intRed = int.Parse(typephrasings.Substring(0, 1), NumberStyles.HexNumber);
                        int intGreen = int.Parse(typephrasings.Substring(1, 1), NumberStyles.HexNumber);
                        int intBlue = int.Parse(typephrasings.Substring(2, 1), NumberStyles.HexNumber);

                        this.Color = Color.FromArgb(alpha, intRed * 17, intGreen * 17, intBlue * 17);
                    }
                    else if (typephrasings.Length == 6)
                    {
                        int intRed = int.Parse(typephrasings.Substring(0, 2), NumberStyles.HexNumber);
                        int intGreen = int.Parse(typephrasings.Substring(2, 2), NumberStyles.HexNumber);
                        int intBlue = int.Parse(typephrasings.Substring(4, 2), NumberStyles.HexNumber);
                        this.Color = Color.FromArgb(alpha, intRed, intGreen, intBlue);
                    }
                    else
                        throw new ArgumentException("incomplete or invalid html style color string format", "color");
                }
                else if (typephrasings.StartsWith("url"))
                {
                    // For "url(#grad)" the text between '#' and ')' becomes the Url "grad", and
                    // the color is black with the suffix alpha.
                    int indexofhash = typephrasings.IndexOf("#") + 1;
                    this.Url = typephrasings.Substring(indexofhash, typephrasings.IndexOf(")") - indexofhash);
                    this.Color = Color.FromArgb(alpha, 0, 0, 0);
                }
                else if (Char.IsDigit(typephrasings[0])) //must be argb values, comma seperated
                {
                    // Splits the untrimmed input, and the first field is read as alpha, so
                    // "255,10,20,30" gives A 255, R 10, G 20, B 30 and the suffix alpha is not
                    // applied.
                    string[] values = value.Split(new Char[] { ',' }, 4);
                    this.Color = Color.FromArgb(
                        int.Parse(values[0], CultureInfo.InvariantCulture),
                        int.Parse(values[1], CultureInfo.InvariantCulture),
                        int.Parse(values[2], CultureInfo.InvariantCulture),
                        int.Parse(values[3], CultureInfo.InvariantCulture)
                    );
                }
                else
                    try
                    {
                        this.Color = Color.FromName(typephrasings);
                        this.Color = Color.FromArgb(alpha, this.Color.R, this.Color.G, this.Color.B);
                    }
                    catch (Exception exc) { throw exc; }
            }
        }
        public override string ToString()
        {
            return this._colorstring;
        }
    }
}
