/*
 * A WinForms context menu that makes every item, including submenu items, owner-drawn each time it
 * pops up. Those items are routed to MeasureItem and DrawItem, which size and paint them with the
 * system menu font and Skins colours. Items whose text is "-" are drawn as etched separators.
 * Check and radio glyphs are cut lazily from an embedded PNG strip into two 18x17 bitmaps. Both
 * glyphs are loaded together the first time either is needed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Text;

namespace Sony.RaldaVo.Skins
{
    public class ContextMenu : System.Windows.Forms.ContextMenu
    {
        /// <summary>
        /// Pixel margins used by MeasureItem when adding up the item width.
        /// </summary>
        const int SFMENU_CXGAP = 1;
        const int SFMENU_CXTEXTMARGIN = 2;
        const int SFMENU_CXBUTTONMARGIN = 2;
        const int SFMENU_CYBUTTONMARGIN = 2;

        private Font m_font;
        /// <summary>
        /// Width sets the left glyph strip in DrawItem, and height is the minimum item height in
        /// MeasureItem.
        /// </summary>
        private Size m_buttonSize = new Size(20, 19);

        private const string MENU_CHECKMARKS_RESOURCE_NAME = "Sony.RaldaVo.Skins.Resources.MnGlyphA.png";

        private Image m_glyphCheck;
        private Image m_glyphDot;

        /// <summary>
        /// The strip's left 18x17 tile becomes the check glyph, and the tile starting at x = 18
        /// becomes the radio dot.
        /// </summary>
        private void LoadGlyphs()
        {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream s = assembly.GetManifestResourceStream(MENU_CHECKMARKS_RESOURCE_NAME);
            Bitmap allGlyphs = new Bitmap(s);

            this.m_glyphCheck = new Bitmap(18, 17);
            using (Graphics g = Graphics.FromImage(m_glyphCheck))
                g.DrawImage(allGlyphs, new Rectangle(0, 0, 18, 17), new Rectangle(0, 0, 18, 17), GraphicsUnit.Pixel);

            this.m_glyphDot = new Bitmap(18, 17);
            using (Graphics g = Graphics.FromImage(m_glyphDot))
                g.DrawImage(allGlyphs, new Rectangle(0, 0, 18, 17), new Rectangle(18, 0, 18, 17), GraphicsUnit.Pixel);
        }

        private Image GlyphCheck
        {
            get
            {
                if (m_glyphCheck == null)
                    this.LoadGlyphs();

                return this.m_glyphCheck;
            }
        }

        private Image GlyphDot
        {
            get
            {
                if (m_glyphDot == null)
                    this.LoadGlyphs();

                return this.m_glyphDot;
            }
        }

        /// <summary>
        /// Fills the item with the menu background, adds the highlight fill when selected, then
        /// draws either a separator or the text and glyph. The glyph strip is 21 pixels wide. The
        /// text area starts at absolute x = 21+2 = 23 and keeps the full item width.
        /// </summary>
        public void DrawItem(DrawItemEventArgs e, MenuItem item)
        {
            Graphics g = e.Graphics;
            Rectangle r = e.Bounds;

            Rectangle rButtonStrip = r;
            rButtonStrip.Width = m_buttonSize.Width + 1;

            Rectangle rButton = r;
            rButton.X = rButtonStrip.Width + SFMENU_CXBUTTONMARGIN;

            using (Brush brush = new SolidBrush(Skins.Colors.MenuBackground))
                g.FillRectangle(brush, r);

            // Disabled items get no highlight even when selected.
            if ((e.State & DrawItemState.Selected) != 0 &&
                (e.State & DrawItemState.Disabled) == 0)
            {
                Rectangle rHighlight = r;

                using (Brush brush = new SolidBrush(Skins.Colors.Highlight))
                    g.FillRectangle(brush, rHighlight);
            }

            // Draws a shadow line and a highlight line one pixel below it at the vertical middle.
            // For an item spanning y 40 to 49, they are drawn at y 44 and 45.
            if (item.Text == "-")
            {
                Rectangle t = rButton;
                int line = (t.Top + t.Bottom) / 2;
                using (Pen pen = new Pen(Skins.Colors.ButtonShadow))
                    g.DrawLine(pen, t.Left, line, t.Right, line);
                using (Pen pen = new Pen(Skins.Colors.ButtonHighlight))
                    g.DrawLine(pen, t.Left, line + 1, t.Right, line + 1);
            }
            else
            {
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Center;
                // Renders an ampersand mnemonic as an underlined letter instead of printing the
                // ampersand.
                stringFormat.HotkeyPrefix = HotkeyPrefix.Show;

                Color foreColor = Skins.Colors.MenuText;
                if ((e.State & DrawItemState.Selected) != 0)
                    foreColor = Skins.Colors.HighlightText;

                // For a disabled item, the text is drawn first in ButtonHighlight offset by (1,1),
                // then in GrayText on top, giving an embossed look.
                if ((e.State & DrawItemState.Disabled) != 0)
                {
                    Rectangle t = rButton;
                    t.Offset(1, 1);

                    using (Brush brush = new SolidBrush(Skins.Colors.ButtonHighlight))
                        g.DrawString(item.Text, m_font, brush, t, stringFormat);
                    foreColor = Skins.Colors.GrayText;
                }

                using (Brush brush = new SolidBrush(foreColor))
                    g.DrawString(item.Text, m_font, brush, rButton, stringFormat);

                // RadioCheck is tested before Checked, so a radio item gets the dot glyph and
                // never the check mark.
                if (item.RadioCheck)
                    g.DrawImage(this.GlyphDot, rButtonStrip.X, rButtonStrip.Y);
                else if (item.Checked)
                    g.DrawImage(this.GlyphCheck, rButtonStrip.X, rButtonStrip.Y);
            }
        }

        /// <summary>
        /// Separators take half the system menu height and no width. Other items take the largest
        /// of 19, the rounded-up text height and SM_CYMENU. For text measuring 60.3 x 15.2 with
        /// SM_CYMENU 20, the height is 20 and the width is 61+4+1+2*20 = 106.
        /// </summary>
        public void MeasureItem(MeasureItemEventArgs e, MenuItem item)
        {
            if (item.Text == "-")
            {
                e.ItemHeight = Win32.GetSystemMetrics(Win32.SystemMetric.SM_CYMENU) / 2;
                e.ItemWidth = 0;
            }
            else
            {
                SizeF stringSizeF = e.Graphics.MeasureString(item.Text, m_font);

                e.ItemHeight = (int)Math.Max(m_buttonSize.Height, Math.Max(Math.Ceiling(stringSizeF.Height), Win32.GetSystemMetrics(Win32.SystemMetric.SM_CYMENU)));

                e.ItemWidth = (int)(Math.Ceiling(stringSizeF.Width));
                e.ItemWidth += 2 * SFMENU_CXTEXTMARGIN;
                e.ItemWidth += SFMENU_CXGAP;
                e.ItemWidth += Math.Max(m_buttonSize.Width, e.ItemHeight) * 2;
            }
        }

        /// <summary>
        /// Recurses into every submenu. Handlers are attached only to items not yet owner-drawn, so
        /// repeated popups do not add duplicate handlers, and items already owner-drawn keep their
        /// own handlers.
        /// </summary>
        private void SetOwnerDraw(Menu.MenuItemCollection menuItems)
        {
            foreach (MenuItem item in menuItems)
            {
                if (!item.OwnerDraw)
                {
                    item.OwnerDraw = true;
                    item.MeasureItem += new MeasureItemEventHandler(item_MeasureItem);
                    item.DrawItem += new DrawItemEventHandler(item_DrawItem);
                }

                SetOwnerDraw(item.MenuItems);
            }
        }

        private void item_DrawItem(object sender, DrawItemEventArgs e)
        {
            DrawItem(e, (MenuItem)sender);
        }

        private void item_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            MeasureItem(e, (MenuItem)sender);
        }

        /// <summary>
        /// Conversion runs before base raises Popup. Items that Popup handlers add are converted
        /// only on the next popup.
        /// </summary>
        protected override void OnPopup(EventArgs e)
        {
            SetOwnerDraw(this.MenuItems);
            base.OnPopup(e);
        }

        public ContextMenu()
        {
            m_font = System.Windows.Forms.SystemInformation.MenuFont;
        }
    }
}
