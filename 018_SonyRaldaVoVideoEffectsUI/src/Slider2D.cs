using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// A two-value slider over an area. In Cartesian mode X runs along the width and Y along the
    /// height, both from the ZeroCorner. In Polar mode X is an angle in degrees (0..360,
    /// counter-clockwise from the right) and Y the distance from the centre, RangeHighY at the
    /// rim of the ellipse. Setting ValueX or ValueY raises ValueChanged when the value changes.
    /// </summary>
    public class Slider2D : Control
    {
        public enum ZeroCornerType
        {
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight
        }

        public enum CoordinateModeType
        {
            Cartesian,
            Polar
        }

        public delegate void ValueChangedDelegate(object from, double newvalueX, double newvalueY);
        public event ValueChangedDelegate ValueChanged;

        public string ID;

        private double m_ValueX = 0, m_ValueY = 0;
        private double m_RangeLowX = 0, m_RangeHighX = 1, m_RangeLowY = 0, m_RangeHighY = 1;
        private double m_DisplayLowX = 0, m_DisplayHighX = 1, m_DisplayLowY = 0, m_DisplayHighY = 1;
        private ZeroCornerType m_ZeroCorner = ZeroCornerType.BottomLeft;
        private CoordinateModeType m_CoordinateMode = CoordinateModeType.Cartesian;
        private bool m_IntegerMode = false;
        private bool m_Dragging = false;
        private Image m_TrackImage = null;

        public double SmallChangeX = 0.01;
        public double SmallChangeY = 0.01;
        public string TextBoxFormat = "{0:0.00}{2} {1:0.00}";

        [StyleProperty("thumb-size")]
        public int ThumbSize = 9;

        private DrawObject doBackground = new DrawObject("slider2d_background");
        private DrawObject doThumb = new DrawObject("slider2d_thumb");

        private TextBox attachedTextBox = null;
        private string attachedTextBox_PreviousText = null;

        public Slider2D()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            doBackground.SetStyle("border-color: dimgray;");
            doThumb.SetStyle("border-color: white; shape: ellipse; border-width: 2;");
        }

        public void UpdateStyle(StyleManager manager)
        {
            if (manager == null)
                return;
            StyleManager.ApplyStyleToObject(manager.GetStyle(ID, "slider2d"), this);
            manager.ApplyStyle(ID, doBackground, doThumb);
            Invalidate();
        }

        public Image TrackImage
        {
            get { return m_TrackImage; }
            set { m_TrackImage = value; Invalidate(); }
        }

        public ZeroCornerType ZeroCorner
        {
            get { return m_ZeroCorner; }
            set { m_ZeroCorner = value; Invalidate(); }
        }

        public CoordinateModeType CoordinateMode
        {
            get { return m_CoordinateMode; }
            set { m_CoordinateMode = value; Invalidate(); }
        }

        private double LimitX(double x)
        {
            if (m_CoordinateMode == CoordinateModeType.Polar)
            {
                x = x % 360;
                return (x < 0) ? x + 360 : x;
            }
            x = Utilities.Limit(x, Math.Min(m_RangeLowX, m_RangeHighX), Math.Max(m_RangeLowX, m_RangeHighX));
            return m_IntegerMode ? Math.Round(x) : x;
        }

        private double LimitY(double y)
        {
            y = Utilities.Limit(y, Math.Min(m_RangeLowY, m_RangeHighY), Math.Max(m_RangeLowY, m_RangeHighY));
            return (m_IntegerMode && m_CoordinateMode == CoordinateModeType.Cartesian) ? Math.Round(y) : y;
        }

        public double ValueX
        {
            get { return m_ValueX; }
            set { SetValues(value, m_ValueY); }
        }

        public double ValueY
        {
            get { return m_ValueY; }
            set { SetValues(m_ValueX, value); }
        }

        private void SetValues(double x, double y)
        {
            x = LimitX(x);
            y = LimitY(y);
            if (x != m_ValueX || y != m_ValueY)
            {
                m_ValueX = x;
                m_ValueY = y;
                Invalidate();
                UpdateAttachedTextBox();
                if (ValueChanged != null)
                    ValueChanged(this, m_ValueX, m_ValueY);
            }
        }

        public void SetRange(double lowX, double lowY, double highX, double highY)
        {
            m_RangeLowX = lowX;
            m_RangeLowY = lowY;
            m_RangeHighX = highX;
            m_RangeHighY = highY;
            SetValues(m_ValueX, m_ValueY);
        }

        public void SetDisplayRange(double lowX, double lowY, double highX, double highY)
        {
            m_DisplayLowX = lowX;
            m_DisplayLowY = lowY;
            m_DisplayHighX = highX;
            m_DisplayHighY = highY;
            Invalidate();
        }

        public void SetIntegerMode()
        {
            IsIntegerMode = true;
        }

        public bool IsIntegerMode
        {
            get { return m_IntegerMode; }
            set
            {
                m_IntegerMode = value;
                TextBoxFormat = value ? "{0}{2} {1}" : "{0:0.00}{2} {1:0.00}";
                if (value)
                {
                    if (SmallChangeX < 1) SmallChangeX = 1;
                    if (SmallChangeY < 1) SmallChangeY = 1;
                    SetValues(m_ValueX, m_ValueY);
                }
            }
        }

        private static double Fraction(double v, double low, double high)
        {
            return (high == low) ? 0 : Utilities.Limit((v - low) / (high - low), 0.0, 1.0);
        }

        /// <summary>
        /// Where the values sit in the control.
        /// </summary>
        public Point ValueToPoint(double x, double y)
        {
            Rectangle r = ClientRectangle;
            if (m_CoordinateMode == CoordinateModeType.Polar)
            {
                double theta = x * Math.PI / 180;
                double mag = Fraction(y, 0, m_RangeHighY);
                return new Point((int)Math.Round(r.Width / 2.0 + mag * r.Width * Math.Cos(theta) / 2),
                                 (int)Math.Round(r.Height / 2.0 - mag * r.Height * Math.Sin(theta) / 2));
            }
            double fx = Fraction(x, m_DisplayLowX, m_DisplayHighX);
            double fy = Fraction(y, m_DisplayLowY, m_DisplayHighY);
            if (m_ZeroCorner == ZeroCornerType.TopRight || m_ZeroCorner == ZeroCornerType.BottomRight)
                fx = 1 - fx;
            if (m_ZeroCorner == ZeroCornerType.BottomLeft || m_ZeroCorner == ZeroCornerType.BottomRight)
                fy = 1 - fy;
            return new Point((int)Math.Round(fx * (r.Width - 1)), (int)Math.Round(fy * (r.Height - 1)));
        }

        /// <summary>
        /// The values under a point of the control.
        /// </summary>
        public void PointToValue(Point pt, out double x, out double y)
        {
            Rectangle r = ClientRectangle;
            if (m_CoordinateMode == CoordinateModeType.Polar)
            {
                double dx = (pt.X - r.Width / 2.0) / (r.Width / 2.0);
                double dy = (r.Height / 2.0 - pt.Y) / (r.Height / 2.0);
                x = Math.Atan2(dy, dx) * 180 / Math.PI;
                if (x < 0)
                    x += 360;
                y = Math.Min(1.0, Math.Sqrt(dx * dx + dy * dy)) * m_RangeHighY;
                return;
            }
            double fx = (r.Width > 1) ? Utilities.Limit((double)pt.X / (r.Width - 1), 0.0, 1.0) : 0;
            double fy = (r.Height > 1) ? Utilities.Limit((double)pt.Y / (r.Height - 1), 0.0, 1.0) : 0;
            if (m_ZeroCorner == ZeroCornerType.TopRight || m_ZeroCorner == ZeroCornerType.BottomRight)
                fx = 1 - fx;
            if (m_ZeroCorner == ZeroCornerType.BottomLeft || m_ZeroCorner == ZeroCornerType.BottomRight)
                fy = 1 - fy;
            x = m_DisplayLowX + fx * (m_DisplayHighX - m_DisplayLowX);
            y = m_DisplayLowY + fy * (m_DisplayHighY - m_DisplayLowY);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            doBackground.Bounds = ClientRectangle;
            if (m_TrackImage != null)
                g.DrawImage(m_TrackImage, ClientRectangle);
            else
                doBackground.Draw(g);
            Point p = ValueToPoint(m_ValueX, m_ValueY);
            doThumb.Bounds = new Rectangle(p.X - ThumbSize / 2, p.Y - ThumbSize / 2, ThumbSize, ThumbSize);
            doThumb.Draw(g);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_Dragging = true;
                Capture = true;
                double x, y;
                PointToValue(e.Location, out x, out y);
                SetValues(x, y);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_Dragging)
            {
                double x, y;
                PointToValue(e.Location, out x, out y);
                SetValues(x, y);
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_Dragging = false;
            Capture = false;
            base.OnMouseUp(e);
        }

        public TextBox AttachedTextBox
        {
            get { return attachedTextBox; }
            set
            {
                if (attachedTextBox != null)
                {
                    attachedTextBox.KeyDown -= new KeyEventHandler(attachedTextBox_KeyDown);
                    attachedTextBox.LostFocus -= new EventHandler(attachedTextBox_LostFocus);
                }
                attachedTextBox = value;
                if (attachedTextBox != null)
                {
                    attachedTextBox.KeyDown += new KeyEventHandler(attachedTextBox_KeyDown);
                    attachedTextBox.LostFocus += new EventHandler(attachedTextBox_LostFocus);
                    UpdateAttachedTextBox();
                }
            }
        }

        private void UpdateAttachedTextBox()
        {
            if (attachedTextBox != null)
            {
                attachedTextBox.Text = String.Format(TextBoxFormat, m_ValueX, m_ValueY, Utilities.GetNumberSeparator());
                attachedTextBox_PreviousText = attachedTextBox.Text;
            }
        }

        private void EvaluateTextBox()
        {
            if (attachedTextBox_PreviousText != null && attachedTextBox.Text == attachedTextBox_PreviousText)
                return;
            string[] parts = attachedTextBox.Text.Trim().Split(Utilities.GetNumberSeparator());
            double x, y;
            if (parts.Length == 2 &&
                double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out x) &&
                double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out y))
                SetValues(x, y);
            UpdateAttachedTextBox();
        }

        private void attachedTextBox_LostFocus(object sender, EventArgs e)
        {
            EvaluateTextBox();
        }

        private void attachedTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Return)
            {
                EvaluateTextBox();
                e.Handled = true;
            }
        }
    }
}
