/*
 * Shows a color as a swatch inside a styled frame and opens a PopupColor for editing it when
 * clicked. UpdateStyle stores the style manager and styles the control and its five DrawObjects,
 * Resize sets their bounds, and Paint draws them according to press and hover state. MouseDown and
 * MouseUp toggle the popup, which is created on the first release that opens it and dropped when
 * disposed. Color changes made in the popup are copied into the control, repainted and passed on
 * to ValueChanged subscribers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    public partial class ColorSwatchDropDown : UserControl
    {
        /// <summary>
        /// When true the swatch is filled with a checkerboard brush built from the color; when
        /// false Paint forces alpha to 1. It is copied to the popup only when the popup is created.
        /// </summary>
        public bool ShowAlpha = false;

        private StyleManager m_StyleManager = null;


        /// <summary>
        /// Width in pixels of the marker strip at the right edge; it is also taken off the swatch
        /// width, so zero leaves the marker with no width.
        /// </summary>
        [StyleProperty("marker-width")]
        public int MarkerWidth = 0;

        public delegate void ValueChangedDelegate(object from, ColorValue color);
        private ValueChangedDelegate m_ValueChanged = null;

        /// <summary>
        /// Key passed to the style manager when looking up styles for this control and its draw
        /// objects.
        /// </summary>
        public string ID = null;

        private ColorValue m_Value = new ColorValue();
        private ColorSpace m_ColorSpace = ColorSpace.HSVA;

        [StyleProperty("swatch-margin")]
        public int SwatchMargin = 3;

        /// <summary>
        /// Setting the value pushes it to an existing popup and repaints, but does not raise
        /// ValueChanged.
        /// </summary>
        public ColorValue Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                if (ColorPopup != null)
                {
                    ColorPopup.Value = m_Value;
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Forwarded to an existing popup; no repaint is needed because the swatch is drawn from
        /// Value alone.
        /// </summary>
        public ColorSpace ColorSpace
        {
            get
            {
                return m_ColorSpace;
            }
            set
            {
                m_ColorSpace = value;
                if (ColorPopup != null)
                {
                    ColorPopup.ColorSpace = m_ColorSpace;
                }
            }
        }


        /// <summary>
        /// Default styles keep the control drawable before any UpdateStyle call.
        /// </summary>
        public ColorSwatchDropDown()
        {
            InitializeComponent();

            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

            doBackground.SetStyle("background-color: gray; border-color: darkgray;");
            doHover.SetStyle("background-color: gray; border-color: lightblue;");
            doPressed.SetStyle("background-color: gray; border-color: darkblue;");
            doSwatch.SetStyle("border-color: darkgray;");
        }

        /// <summary>
        /// Raised only when the popup reports a change, with this control as the sender.
        /// </summary>
        public event ValueChangedDelegate ValueChanged
        {
            add { m_ValueChanged = (ValueChangedDelegate)System.Delegate.Combine(m_ValueChanged, value); }
            remove { m_ValueChanged = (ValueChangedDelegate)System.Delegate.Remove(m_ValueChanged, value); }
        }

        #region IStylableObject Members

        /// <summary>
        /// The manager is kept so a popup created later can be styled the same way. Style
        /// properties such as SwatchMargin and MarkerWidth take effect on layout at the next
        /// Resize.
        /// </summary>
        public void UpdateStyle(StyleManager manager)
        {
            m_StyleManager = manager;

            // lookup our local style
            StyleInfo si = manager.GetStyle(ID, "colorswatch");
            StyleManager.ApplyStyleToObject(si, this);

            // update objects
            manager.ApplyStyle(ID, new IStylableObject[] { doBackground, doHover, doPressed, doSwatch, doMarker });
        }

        #endregion


        private void ColorSwatchDropDown_Resize(object sender, EventArgs e)
        {
            Rectangle r = ClientRectangle;

            doBackground.Bounds = r;
            doHover.Bounds = r;
            doPressed.Bounds = r;

            // Example: a 100x24 client with margin 3 and marker width 12 gives swatch (3,3,82,18)
            // and marker (88,0,12,24).
            r.Inflate(-SwatchMargin, -SwatchMargin);

            r.Width -= MarkerWidth;
            doSwatch.Bounds = r;

            r = ClientRectangle;
            r.Width = MarkerWidth;
            r.X = ClientRectangle.Right - MarkerWidth;
            doMarker.Bounds = r;
        }

        /// <summary>
        /// Draws the background for the current mouse state
        /// </summary>
        private void DrawBackground(Graphics g, Rectangle r, bool pressed)
        {
            // The cursor is read at paint time, which is why MouseMove and MouseLeave only
            // invalidate. A press dragged outside the control falls back to the hover look.
            bool contains = r.Contains(PointToClient(Cursor.Position));
            if (pressed && contains)
            {
                doPressed.Draw(g);
            }
            else if (pressed && !contains)
            {
                doHover.Draw(g);
            }
            else if (contains && !pressed)
            {
                doHover.Draw(g);
            }
            else
            {
                doBackground.Draw(g);
            }
        }

        private void ColorSwatchDropDown_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            DrawBackground(g, ClientRectangle, Pressed);

            if (ShowAlpha)
            {
                Color c = m_Value.ToColor();
                doSwatch.FillBrush = DrawTools.CreateCheckboard(8, 8, c);
            }
            else
            {
                // This writes alpha 1 into the stored value itself, not just into the drawn color.
                m_Value.A = 1;
                Color c = m_Value.ToColor();
                doSwatch.FillBrush = new SolidBrush(c);
            }

            doSwatch.Draw(g);
            doMarker.Draw(g);
        }

        private bool Pressed = false;
        private bool m_ClosedByPress = false;
        private void ColorSwatchDropDown_MouseDown(object sender, MouseEventArgs e)
        {
            // Remembering that this press closed the popup lets the following MouseUp skip
            // reopening it.
            m_ClosedByPress = ColorPopup != null && ColorPopup.Visible;
            if (m_ClosedByPress)
            {
                ColorPopup.Close();
            }
            Pressed = true;
            Invalidate();
        }

        private PopupColor ColorPopup = null;

        private void ColorSwatchDropDown_MouseUp(object sender, MouseEventArgs e)
        {
            Pressed = false;
            Invalidate();

            if (m_ClosedByPress)
            {
                m_ClosedByPress = false;
                return;
            }

            // create (lazy)
            if (ColorPopup == null)
            {
                // Current settings are copied once here; later changes reach the popup only
                // through the Value and ColorSpace setters.
                ColorPopup = new PopupColor();
                ColorPopup.UpdateStyle(m_StyleManager);
                ColorPopup.Value = m_Value;
                ColorPopup.ShowAlpha = ShowAlpha;
                ColorPopup.ColorSpace = m_ColorSpace;

                ColorPopup.ValueChanged += new PopupColor.ValueChangedDelegate(PopupColor_ValueChanged);
                // Clearing the reference on dispose makes the next release build a fresh popup.
                ColorPopup.Disposed += new EventHandler(ColorPopup_Disposed);
            }

            if (ColorPopup.Visible)
            {
                ColorPopup.Close();
                return;
            }

            // Places the popup just below the control, shifted left by a third of its width; a
            // 300-pixel popup starts 100 pixels left of the control.
            Point p = new Point(this.ClientRectangle.Left - ColorPopup.Width / 3, this.ClientRectangle.Bottom);
            ColorPopup.Show(this, PointToScreen(p));
        }

        private void ColorPopup_Disposed(object sender, EventArgs e)
        {
            ColorPopup = null;
        }
        private void ColorSwatchDropDown_MouseLeave(object sender, EventArgs e)
        {
            Invalidate();
        }

        private void ColorSwatchDropDown_MouseMove(object sender, MouseEventArgs e)
        {
            Invalidate();
        }

        #region Stylable Objects

        private DrawObject doBackground = new DrawObject("colorswatch_background");
        private DrawObject doHover = new DrawObject("colorswatch_hover");
        private DrawObject doPressed = new DrawObject("colorswatch_pressed");
        private DrawObject doSwatch = new DrawObject("colorswatch_swatch");
        private DrawObject doMarker = new DrawObject("colorswatch_marker");
        #endregion

        private void PopupColor_ValueChanged(object from, ColorValue color)
        {
            // The field is set directly rather than through Value, so the color is not pushed back
            // into the popup that sent it.
            m_Value = color;
            Invalidate();
            if (m_ValueChanged != null)
            {
                m_ValueChanged(this, color);
            }
        }
    }
}
