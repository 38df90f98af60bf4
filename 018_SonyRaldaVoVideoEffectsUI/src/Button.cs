using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sony.RaldaVo.VideoEffectsUI
{
    /// <summary>
    /// A push button drawn from the style: background, hover and pressed looks, then the image
    /// (if any) and the text centred.
    /// </summary>
    public class Button : Control
    {
        public string ID;
        private Image m_Image = null;
        private bool m_Pressed = false;
        private bool m_Hover = false;

        private DrawObject doBackground = new DrawObject("button_background");
        private DrawObject doHover = new DrawObject("button_hover");
        private DrawObject doPressed = new DrawObject("button_pressed");

        public Button()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            doBackground.SetStyle("background-color: lightgray; border-color: gray;");
            doHover.SetStyle("background-color: gainsboro; border-color: steelblue;");
            doPressed.SetStyle("background-color: darkgray; border-color: navy;");
        }

        public Image Image
        {
            get { return m_Image; }
            set { m_Image = value; Invalidate(); }
        }

        public void UpdateStyle(StyleManager manager)
        {
            if (manager == null)
                return;
            StyleManager.ApplyStyleToObject(manager.GetStyle(ID, "button"), this);
            manager.ApplyStyle(ID, doBackground, doHover, doPressed);
            Invalidate();
        }

        /// <summary>
        /// Raises Click as a mouse click does.
        /// </summary>
        public void PerformClick()
        {
            OnClick(EventArgs.Empty);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            DrawObject d = m_Pressed ? doPressed : (m_Hover ? doHover : doBackground);
            d.Bounds = ClientRectangle;
            d.Draw(g);
            if (m_Image != null)
                g.DrawImage(m_Image, (Width - m_Image.Width) / 2, (Height - m_Image.Height) / 2, m_Image.Width, m_Image.Height);
            if (!String.IsNullOrEmpty(Text))
                TextRenderer.DrawText(g, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
            base.OnPaint(e);
        }

        protected override void OnMouseEnter(EventArgs e) { m_Hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { m_Hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { if (e.Button == MouseButtons.Left) { m_Pressed = true; Invalidate(); } base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { m_Pressed = false; Invalidate(); base.OnMouseUp(e); }
    }
}
