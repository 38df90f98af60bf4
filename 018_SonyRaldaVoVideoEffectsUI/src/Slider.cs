using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// A one-value slider. Value stays within RangeLow..RangeHigh; the track shows
    /// DisplayRangeLow..DisplayRangeHigh. Setting Value, by code or by the mouse, raises
    /// ValueChanged when the value changes.
    /// </summary>
    public class Slider : Control
    {
        public enum DirectionType
        {
            LeftToRight,
            RightToLeft,
            TopToBottom,
            BottomToTop
        }

        public delegate void ValueChangedDelegate(object from, double newvalue);
        public event ValueChangedDelegate ValueChanged;

        public string ID;

        private double m_Value = 0;
        private double m_RangeLow = 0, m_RangeHigh = 1;
        private double m_DisplayRangeLow = 0, m_DisplayRangeHigh = 1;
        private DirectionType m_Direction = DirectionType.LeftToRight;
        private bool m_IntegerMode = false;
        private bool m_Dragging = false;

        public double DefaultValue = 0;
        public double SmallChange = 0.01;
        public string TextBoxFormat = "{0:0.00}";

        [StyleProperty("track-width")]
        public int TrackWidth = 6;
        [StyleProperty("thumb-width")]
        public int ThumbWidth = 9;

        private DrawObject doTrack = new DrawObject("slider_track");
        private DrawObject doThumb = new DrawObject("slider_thumb");

        private TextBox attachedTextBox = null;
        private string attachedTextBox_PreviousText = null;

        public Slider()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.Selectable, true);
            doTrack.SetStyle("background-color: gray; border-color: dimgray;");
            doThumb.SetStyle("background-color: lightgray; border-color: black;");
        }

        public void UpdateStyle(StyleManager manager)
        {
            if (manager == null)
                return;
            StyleManager.ApplyStyleToObject(manager.GetStyle(ID, "slider"), this);
            manager.ApplyStyle(ID, doTrack, doThumb);
            Invalidate();
        }

        public double Value
        {
            get { return m_Value; }
            set
            {
                double v = Utilities.Limit(value, Math.Min(m_RangeLow, m_RangeHigh), Math.Max(m_RangeLow, m_RangeHigh));
                if (m_IntegerMode)
                    v = Math.Round(v);
                if (v != m_Value)
                {
                    m_Value = v;
                    Invalidate();
                    UpdateAttachedTextBox();
                    if (ValueChanged != null)
                        ValueChanged(this, m_Value);
                }
            }
        }

        public double RangeLow { get { return m_RangeLow; } set { m_RangeLow = value; Value = m_Value; } }
        public double RangeHigh { get { return m_RangeHigh; } set { m_RangeHigh = value; Value = m_Value; } }
        public double DisplayRangeLow { get { return m_DisplayRangeLow; } set { m_DisplayRangeLow = value; Invalidate(); } }
        public double DisplayRangeHigh { get { return m_DisplayRangeHigh; } set { m_DisplayRangeHigh = value; Invalidate(); } }

        public DirectionType Direction
        {
            get { return m_Direction; }
            set { m_Direction = value; Invalidate(); }
        }

        public void SetRange(double low, double high)
        {
            m_RangeLow = low;
            m_RangeHigh = high;
            Value = m_Value;
        }

        public void SetDisplayRange(double low, double high)
        {
            m_DisplayRangeLow = low;
            m_DisplayRangeHigh = high;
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
                if (value)
                {
                    if (SmallChange < 1)
                        SmallChange = 1;
                    TextBoxFormat = "{0}";
                    Value = m_Value;
                }
                else
                    TextBoxFormat = "{0:0.00}";
            }
        }

        public int Digits
        {
            set { TextBoxFormat = "{0:" + Utilities.GetFormatString(value) + "}"; UpdateAttachedTextBox(); }
        }

        private bool Vertical
        {
            get { return m_Direction == DirectionType.TopToBottom || m_Direction == DirectionType.BottomToTop; }
        }

        /// <summary>
        /// Position 0..1 along the track, from its start in the slider's direction.
        /// </summary>
        private double ValueToFraction(double v)
        {
            double span = m_DisplayRangeHigh - m_DisplayRangeLow;
            if (span == 0)
                return 0;
            return Utilities.Limit((v - m_DisplayRangeLow) / span, 0.0, 1.0);
        }

        private Rectangle TrackRect
        {
            get
            {
                Rectangle r = ClientRectangle;
                if (Vertical)
                    return new Rectangle(r.Left + (r.Width - TrackWidth) / 2, r.Top + ThumbWidth / 2, TrackWidth, Math.Max(1, r.Height - ThumbWidth));
                return new Rectangle(r.Left + ThumbWidth / 2, r.Top + (r.Height - TrackWidth) / 2, Math.Max(1, r.Width - ThumbWidth), TrackWidth);
            }
        }

        private Rectangle ThumbRect
        {
            get
            {
                Rectangle t = TrackRect;
                double f = ValueToFraction(m_Value);
                if (m_Direction == DirectionType.RightToLeft || m_Direction == DirectionType.BottomToTop)
                    f = 1 - f;
                if (Vertical)
                {
                    int y = t.Top + (int)Math.Round(f * t.Height);
                    return new Rectangle(ClientRectangle.Left, y - ThumbWidth / 2, ClientRectangle.Width, ThumbWidth);
                }
                int x = t.Left + (int)Math.Round(f * t.Width);
                return new Rectangle(x - ThumbWidth / 2, ClientRectangle.Top, ThumbWidth, ClientRectangle.Height);
            }
        }

        /// <summary>
        /// The value under a point of the control, clamped to the display range.
        /// </summary>
        public double ValueFromPoint(Point pt)
        {
            Rectangle t = TrackRect;
            double f = Vertical ? (double)(pt.Y - t.Top) / t.Height : (double)(pt.X - t.Left) / t.Width;
            f = Utilities.Limit(f, 0.0, 1.0);
            if (m_Direction == DirectionType.RightToLeft || m_Direction == DirectionType.BottomToTop)
                f = 1 - f;
            return m_DisplayRangeLow + f * (m_DisplayRangeHigh - m_DisplayRangeLow);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            doTrack.Bounds = TrackRect;
            doTrack.Draw(g);
            doThumb.Bounds = ThumbRect;
            doThumb.Draw(g);
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                m_Dragging = true;
                Capture = true;
                Value = ValueFromPoint(e.Location);
            }
            if (CanSelect)
                Focus();
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (m_Dragging)
                Value = ValueFromPoint(e.Location);
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_Dragging = false;
            Capture = false;
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Value = m_Value + Math.Sign(e.Delta) * SmallChange;
            base.OnMouseWheel(e);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left: case Keys.Right: case Keys.Up: case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Right: case Keys.Up: Value = m_Value + SmallChange; e.Handled = true; break;
                case Keys.Left: case Keys.Down: Value = m_Value - SmallChange; e.Handled = true; break;
                case Keys.Home: Value = DefaultValue; e.Handled = true; break;
            }
            base.OnKeyDown(e);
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
                attachedTextBox.Text = String.Format(TextBoxFormat, m_Value);
                attachedTextBox_PreviousText = attachedTextBox.Text;
            }
        }

        /// <summary>
        /// Typed text becomes the value when it parses; otherwise the box shows the value again.
        /// </summary>
        private void EvaluateTextBox()
        {
            if (attachedTextBox_PreviousText != null && attachedTextBox.Text == attachedTextBox_PreviousText)
                return;
            double v;
            if (double.TryParse(attachedTextBox.Text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out v))
                Value = v;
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
