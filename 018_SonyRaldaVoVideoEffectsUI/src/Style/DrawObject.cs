using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// One styled shape of a control (a background, a thumb, a button glyph): its look comes from
    /// the style for ComponentName, its place from Bounds. A colour left unset (transparent) is
    /// not drawn.
    /// </summary>
    public class DrawObject : IStylableObject
    {
        private string m_ComponentName;

        [StyleProperty("background-color")]
        public Color BackgroundColor = Color.Transparent;
        [StyleProperty("border-color")]
        public Color BorderColor = Color.Transparent;
        [StyleProperty("border-width")]
        public float BorderWidth = 1;
        [StyleProperty("shape")]
        public DrawObjectType Shape = DrawObjectType.Rectangle;
        [StyleProperty("corner-radius")]
        public int CornerRadius = 3;
        /// <summary>
        /// A small sign drawn centred in the bounds: left, right, up, down, plus, minus or grip.
        /// </summary>
        [StyleProperty("glyph")]
        public string Glyph = null;
        [StyleProperty("glyph-color")]
        public Color GlyphColor = Color.Black;
        [StyleProperty("image-mode")]
        public DrawObjectImageMode ImageMode = DrawObjectImageMode.Stretch;

        public Rectangle Bounds;
        /// <summary>
        /// When set, fills the shape instead of the background colour.
        /// </summary>
        public Brush FillBrush = null;
        /// <summary>
        /// Drawn for the Bitmap shape.
        /// </summary>
        public Image Image = null;
        /// <summary>
        /// Outline for the Path shape, in control coordinates.
        /// </summary>
        public GraphicsPath Path = null;
        public bool Visible = true;

        public DrawObject(string componentname)
        {
            m_ComponentName = componentname;
        }

        public string ComponentName
        {
            get { return m_ComponentName; }
        }

        public void SetStyle(StyleInfo style)
        {
            StyleManager.ApplyStyleToObject(style, this);
        }

        /// <summary>
        /// Applies style text directly, e.g. "border-color: black;".
        /// </summary>
        public void SetStyle(string styletext)
        {
            SetStyle(new StyleInfo(styletext));
        }

        private GraphicsPath CreateShapePath(Rectangle r)
        {
            GraphicsPath gp = new GraphicsPath();
            switch (Shape)
            {
                case DrawObjectType.Ellipse:
                    gp.AddEllipse(r);
                    break;
                case DrawObjectType.RoundedRect:
                    int d = Math.Min(CornerRadius * 2, Math.Min(r.Width, r.Height));
                    if (d <= 0)
                    {
                        gp.AddRectangle(r);
                        break;
                    }
                    gp.AddArc(r.Left, r.Top, d, d, 180, 90);
                    gp.AddArc(r.Right - d, r.Top, d, d, 270, 90);
                    gp.AddArc(r.Right - d, r.Bottom - d, d, d, 0, 90);
                    gp.AddArc(r.Left, r.Bottom - d, d, d, 90, 90);
                    gp.CloseFigure();
                    break;
                case DrawObjectType.Path:
                    if (Path != null)
                        gp.AddPath(Path, false);
                    break;
                default:
                    gp.AddRectangle(r);
                    break;
            }
            return gp;
        }

        public void Draw(Graphics g)
        {
            if (!Visible || Bounds.Width <= 0 || Bounds.Height <= 0)
                return;

            Rectangle r = Bounds;
            // The outline is drawn inside the bounds.
            Rectangle rb = new Rectangle(r.X, r.Y, r.Width - 1, r.Height - 1);

            if (Shape == DrawObjectType.Bitmap)
            {
                if (Image != null)
                {
                    if (ImageMode == DrawObjectImageMode.NoStretch)
                        g.DrawImageUnscaled(Image, r.X + (r.Width - Image.Width) / 2, r.Y + (r.Height - Image.Height) / 2);
                    else
                        g.DrawImage(Image, r);
                }
            }
            else
            {
                using (GraphicsPath gp = CreateShapePath(rb))
                {
                    if (FillBrush != null)
                        g.FillPath(FillBrush, gp);
                    else if (BackgroundColor.A != 0)
                        using (Brush b = new SolidBrush(BackgroundColor))
                            g.FillPath(b, gp);
                    if (BorderColor.A != 0 && BorderWidth > 0)
                        using (Pen p = new Pen(BorderColor, BorderWidth))
                            g.DrawPath(p, gp);
                }
            }

            if (!String.IsNullOrEmpty(Glyph))
                DrawGlyph(g, r);
        }

        private void DrawGlyph(Graphics g, Rectangle r)
        {
            int s = Math.Max(2, Math.Min(r.Width, r.Height) / 3);
            int cx = r.Left + r.Width / 2;
            int cy = r.Top + r.Height / 2;
            using (Brush b = new SolidBrush(GlyphColor))
            using (Pen p = new Pen(GlyphColor, 2))
            {
                switch (Glyph.ToLowerInvariant())
                {
                    case "left":
                        g.FillPolygon(b, new Point[] { new Point(cx - s / 2, cy), new Point(cx + s / 2, cy - s), new Point(cx + s / 2, cy + s) });
                        break;
                    case "right":
                        g.FillPolygon(b, new Point[] { new Point(cx + s / 2, cy), new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s) });
                        break;
                    case "up":
                        g.FillPolygon(b, new Point[] { new Point(cx, cy - s / 2), new Point(cx - s, cy + s / 2), new Point(cx + s, cy + s / 2) });
                        break;
                    case "down":
                        g.FillPolygon(b, new Point[] { new Point(cx, cy + s / 2), new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2) });
                        break;
                    case "plus":
                        g.DrawLine(p, cx - s, cy, cx + s, cy);
                        g.DrawLine(p, cx, cy - s, cx, cy + s);
                        break;
                    case "minus":
                        g.DrawLine(p, cx - s, cy, cx + s, cy);
                        break;
                    case "grip":
                        using (Pen thin = new Pen(GlyphColor, 1))
                            for (int n = -1; n <= 1; n++)
                                g.DrawLine(thin, cx + n * 2, cy - s, cx + n * 2, cy + s);
                        break;
                }
            }
        }
    }
}
