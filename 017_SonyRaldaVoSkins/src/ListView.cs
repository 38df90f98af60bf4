/*
 * Skins a WinForms list view and its column header when Skins.UsingCustomColors is set, and
 * otherwise leaves the stock painting in place. The ListView applies the skin colours at
 * construction. It hides the colour properties, so values assigned to them are stored but passed
 * to the base control only when skinning is off. On WM_NCPAINT it draws a three-ring frame over
 * its border. Once the list view's handle exists, it attaches a HeaderControl to the native header
 * window; that class takes over the header's WM_PAINT, hit-tests the cursor, and calls back into
 * DrawHeaderBorder and DrawHeader for every column, drawing into an off-screen buffer. The header
 * records its client rectangle before the lazily built glass brushes are first read, since those
 * brushes take their size from it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    public class ListView : System.Windows.Forms.ListView
    {
        /// <summary>
        /// Header background used to repaint the right edge of unpressed columns. When custom
        /// colours are on, the constructor replaces it with the skin's button face and the setter
        /// ignores later writes.
        /// </summary>
        private Color m_HeaderBackColor = Color.Transparent;
        /// <summary>
        /// Brushes are cached on first use and kept for the control's lifetime. The two glass
        /// brushes take their size from header.ClientRectangle as it stands at that first access
        /// and are not rebuilt afterwards.
        /// </summary>
        private Brush m_highLightBrush, m_standardBrush, m_textBrush;

        /// <summary>
        /// Native header subclass, created in OnHandleCreated and null until the list view's handle
        /// exists.
        /// </summary>
        private HeaderControl header;

        /// <summary>
        /// Values returned by the shadowing BackColor/ForeColor properties. With custom colours on,
        /// they can differ from what the base control actually uses: setting BackColor to Red
        /// leaves the skin background in place while the getter returns Red.
        /// </summary>
        private Color m_fakeBackColor = SystemColors.Window;
        private Color m_fakeForeColor = SystemColors.WindowText;

        /// <summary>
        /// The constructor runs before any property assignment, so with custom colours on, the base
        /// colours are fixed to the skin and later assignments through BackColor/ForeColor never
        /// reach the base control.
        /// </summary>
        public ListView()
        {
            if (Skins.UsingCustomColors)
            {
                base.BackColor = Skins.Colors.WindowBackground;
                base.ForeColor = Skins.Colors.ButtonText;
                m_HeaderBackColor = Skins.Colors.ButtonFace;
            }
        }

        [Category("Appearance"), Browsable(true)]
        public new Color BackColor
        {
            get { return m_fakeBackColor; }
            set
            {
                // The value is stored in every case so the getter returns what was assigned; it is
                // forwarded to the base only when skinning is off.
                m_fakeBackColor = value;
                if (!Skins.UsingCustomColors)
                    base.BackColor = value;
            }
        }

        [Category("Appearance"), Browsable(true)]
        public new Color ForeColor
        {
            get { return m_fakeForeColor; }
            set
            {
                m_fakeForeColor = value;
                if (!Skins.UsingCustomColors)
                    base.ForeColor = value;
            }
        }

        [Category("Appearance"), Browsable(true)]
        public Color HeaderBackColor
        {
            get { return m_HeaderBackColor; }
            set
            {
                // With custom colours on, the assignment is dropped and the getter keeps returning
                // the skin's button face.
                if (!Skins.UsingCustomColors)
                    m_HeaderBackColor = value;
            }
        }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            // The header window is looked up through the list view's handle, so this cannot run
            // any earlier; every handle creation builds a new HeaderControl.
            header = new HeaderControl(this);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Draws an etched border around the headers.
        /// </summary>
        /// <param name="g">Graphics object to draw on.</param>
        /// <param name="bounds">Bounds to be drawn.</param>
        /// <param name="headerHeight">Height of header control.</param>
        public void DrawHeaderBorder(Graphics g, Rectangle bounds, int headerHeight)
        {

            Rectangle r = new Rectangle(bounds.Left, bounds.Top, bounds.Width, bounds.Height);

            // Edges are drawn only where the rectangle touches the header's outer bounds: left and
            // top in the highlight colour, and bottom in the shadow colour one pixel inside. A
            // client rectangle of (0,0,300,24) with headerHeight 24 gets all three lines.
            if (r.Left == 0)
            {
                using (Pen highlight = new Pen(Skins.Colors.ButtonHighlight))
                    g.DrawLine(highlight, r.Left, r.Bottom, r.Left, r.Top);
            }

            if (r.Top == 0)
            {
                using (Pen highlight = new Pen(Skins.Colors.ButtonHighlight))
                    g.DrawLine(highlight, r.Left, r.Top, r.Right, r.Top);
            }

            if (r.Bottom == headerHeight)
            {
                using (Pen shadow = new Pen(Skins.Colors.ControlDark))
                    g.DrawLine(shadow, r.Left + 1, r.Bottom - 1, r.Right, r.Bottom - 1);

            }
        }

        /// <summary>
        /// Fill for the column under the cursor; it is first read from DrawHeader, after
        /// HeaderControl has set ClientRectangle.
        /// </summary>
        private Brush HighLightBrush
        {
            get
            {
                if (m_highLightBrush == null)
                    m_highLightBrush = Skins.CreateGlassBrush(header.ClientRectangle, Skins.Colors.ButtonHighlight, Skins.Colors.ControlDarkDark);
                return m_highLightBrush;
            }
        }

        /// <summary>
        /// Public because HeaderControl also fills the whole header client area with it before
        /// drawing the columns.
        /// </summary>
        public Brush StandardBrush
        {
            get
            {
                if (m_standardBrush == null)
                    m_standardBrush = Skins.CreateGlassBrush(header.ClientRectangle, Skins.Colors.ButtonFace, Skins.Colors.ControlDarkDark);
                return m_standardBrush;
            }
        }

        private Brush TextBrush
        {
            get
            {
                if (m_textBrush == null)
                {
                    m_textBrush = new SolidBrush(Skins.Colors.ButtonText);
                }
                return m_textBrush;
            }
        }

        /// <summary>
        /// Paints one column header inside bounds: a background chosen by the hot state, then
        /// either a pressed bevel with its content shifted one pixel or a raised separator, then
        /// the text and an optional 16x16 icon. HeaderControl calls it once per column on every
        /// paint.
        /// </summary>
        public void DrawHeader(Graphics g, Rectangle bounds, ColumnHeader header, DrawItemState state)
        {
            System.Windows.Forms.ListView listView = this;
            SizeF size = g.MeasureString(header.Text, listView.Font);

            // The text gets 10 pixels of slack beyond its measured width. The left margin is 4
            // pixels, or 24 when an icon is shown, and 4 pixels of padding are reserved on the
            // right.
            int stringWidth = (int)size.Width + 10;
            int stringPadding = 4;
            int imageLeftMargin = 4;

            Image img = null;
            Rectangle r = bounds;

            StringFormat sf = new StringFormat();
            sf.FormatFlags = StringFormatFlags.NoWrap;
            sf.Trimming = StringTrimming.EllipsisCharacter;

            switch (header.TextAlign)
            {
                case HorizontalAlignment.Left:
                    sf.Alignment = StringAlignment.Near;
                    break;
                case HorizontalAlignment.Center:
                    sf.Alignment = StringAlignment.Center;
                    break;
                case HorizontalAlignment.Right:
                    sf.Alignment = StringAlignment.Far;
                    break;
            }

            sf.LineAlignment = StringAlignment.Center;

            if (header.ImageIndex != -1)
            {
                if (header.ImageList != null)
                {
                    // An index past the end of the image list draws no icon: ImageIndex 2 with two
                    // images gives 3 > 2. A valid image is copied into a new 16x16 bitmap.
                    if (header.ImageIndex + 1 > header.ImageList.Images.Count)
                    {
                        img = null;
                    }
                    else
                    {
                        imageLeftMargin += 20;
                        img = new Bitmap(header.ImageList.Images[header.ImageIndex], 16, 16);
                    }
                }
            }

            // Shrinks the text rectangle to fit the column, and the ellipsis trimming in sf cuts
            // the text to match. A measured width of 80 gives 90; with an icon, 90 + 24 + 4 = 118
            // > 100 for a 100-pixel column, so the width becomes 100 - 24 - 4 = 72.
            if ((stringWidth + imageLeftMargin + stringPadding) > r.Width)
            {
                stringWidth = r.Width - imageLeftMargin - stringPadding;
            }

            Rectangle textRect = new Rectangle(r.Left + imageLeftMargin, r.Top,
                stringWidth, r.Height);

            Rectangle iconRect = Rectangle.Empty;

            if (img != null)
            {
                // The icon sits 2 pixels in from the column's left edge and is centred on the
                // header height; a 24-pixel header gives y = 4.
                iconRect = new Rectangle(r.Left + 2,
                    (r.Height - 16) / 2,
                    16, 16);
            }

            Rectangle bg = r;
            // Inset one pixel on every side, which leaves the column's outer ring unfilled.
            bg.Inflate(-1, -1);

            if ((state & DrawItemState.HotLight) != 0)
            {
                g.FillRectangle(HighLightBrush, bg);
            }
            else
            {
                g.FillRectangle(StandardBrush, bg);
            }

            // Pressed look: dark lines on the inner top and left, light lines on the inner right
            // and bottom, and the separator on the right. The icon and text are then drawn one
            // pixel down and right, and the rectangles are shifted back afterwards.
            if ((state & DrawItemState.Selected) != 0)
            {
                using (Pen p = new Pen(Skins.Colors.ControlDark))
                    g.DrawLine(p, r.Right - 1, r.Bottom - 1, r.Right - 1, r.Top + 1);
                using (Pen p = new Pen(Skins.Colors.ControlLightLight))
                    g.DrawLine(p, r.Right, r.Bottom - 1, r.Right, r.Top + 1);

                using (Pen p = new Pen(Skins.Colors.ControlDarkDark))
                {
                    g.DrawLine(p, r.Left + 1, r.Bottom - 2, r.Left + 1, r.Top + 1);
                    g.DrawLine(p, r.Left + 1, r.Top + 1, r.Right - 2, r.Top + 1);
                }
                using (Pen p = new Pen(Skins.Colors.ControlLight))
                {
                    g.DrawLine(p, r.Right - 2, r.Top + 1, r.Right - 2, r.Bottom - 2);
                    g.DrawLine(p, r.Right - 2, r.Bottom - 2, r.Left + 1, r.Bottom - 2);
                }

                using (Pen p = new Pen(Skins.Colors.ControlDark))
                    g.DrawLine(p, r.Right - 2, r.Bottom - 1, r.Left + 1, r.Bottom - 1);

                if (img != null)
                {
                    iconRect.Offset(1, 1);
                    g.DrawImage(img, iconRect);
                    iconRect.Offset(-1, -1);
                }

                textRect.Offset(1, 1);

                g.DrawString(header.Text, listView.Font, TextBrush, textRect, sf);

                textRect.Offset(-1, -1);
            }
            else
            {
                // Unpressed look: the two rightmost pixel columns, where the pressed look draws
                // its dark and light lines, are overwritten in HeaderBackColor. The separator
                // (dark, then light) and the bottom shadow are then drawn.
                using (Pen p = new Pen(HeaderBackColor))
                {
                    // clear right side
                    g.DrawLine(p, r.Right - 2, r.Bottom, r.Right - 2, r.Top + 1);
                    g.DrawLine(p, r.Right - 1, r.Bottom, r.Right - 1, r.Top + 1);
                }
                using (Pen p = new Pen(Skins.Colors.ControlDark))
                    g.DrawLine(p, r.Right - 1, r.Bottom - 1, r.Right - 1, r.Top + 1);
                using (Pen p = new Pen(Skins.Colors.ControlLightLight))
                    g.DrawLine(p, r.Right, r.Bottom - 2, r.Right, r.Top + 1);


                using (Pen p = new Pen(Skins.Colors.ControlDark))
                    g.DrawLine(p, r.Right - 2, r.Bottom - 1, r.Left + 1, r.Bottom - 1);

                g.DrawString(header.Text, listView.Font, TextBrush, textRect, sf);

                if (img != null)
                {
                    g.DrawImage(img, iconRect);
                }
            }

            // img is the copy made above, so it is disposed here whichever branch drew it.
            if (img != null)
                img.Dispose();
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case Win32.WM_NCPAINT:
                    if (Skins.UsingCustomColors)
                    {
                        // The base control paints its non-client area first. The frame below is
                        // then drawn over it on a device context for the parent, in parent
                        // coordinates taken from Location.
                        base.WndProc(ref m);
                        IntPtr dc = Win32.GetDCEx(this.Parent.Handle, IntPtr.Zero, Win32.DeviceContextValues.ParentClip);
                        using (Graphics g = Graphics.FromHdc(dc))
                        {
                            Point p = this.Location;

                            // Sizes are one pixel less than the control because DrawRectangle
                            // covers width + 1 by height + 1 pixels. Each Inflate(-1, -1) steps
                            // one ring inward, giving an outer ButtonFace ring, a middle
                            // ControlDark ring and an inner ring.
                            Rectangle r = new Rectangle(p.X, this.Location.Y, this.Size.Width - 1, this.Size.Height - 1);

                            using (Pen outerPen = new Pen(Skins.Colors.ButtonFace))
                                g.DrawRectangle(outerPen, r);

                            r.Inflate(-1, -1);

                            using (Pen middlePen = new Pen(Skins.Colors.ControlDark))
                                g.DrawRectangle(middlePen, r);

                            r.Inflate(-1, -1);

                            // Uses base.BackColor, the colour the control actually paints with,
                            // rather than the value the shadowing BackColor getter returns.
                            using (Pen innerPen = new Pen(base.BackColor))
                                g.DrawRectangle(innerPen, r);
                        }

                        // The device context is released only after the Graphics created from it
                        // has been disposed.
                        Win32.ReleaseDC(this.Parent.Handle, dc);
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }

    /// <summary>
    /// Subclasses the header control of the ListView.
    /// </summary>
    internal class HeaderControl : NativeWindow
    {
        private const int HDM_LAYOUT = 0x1205;
        private const int WM_SETFONT = 0x0030;

        private ListView parent;
        /// <summary>
        /// Set on left button down and cleared on left button up; while it is set, the column under
        /// the cursor is drawn pressed.
        /// </summary>
        private bool mouseDown = false;
        private int prevHotItem = -1;

        /// <summary>
        /// Both are written on every custom paint: HeaderHeight from the last column's item
        /// rectangle, and ClientRectangle from the header's client area, which sizes the ListView's
        /// glass brushes.
        /// </summary>
        public int HeaderHeight = -1;
        public Rectangle ClientRectangle = new Rectangle();

        public HeaderControl(ListView m)
        {
            parent = m;

            // Finds the list view's header window and subclasses it, so this WndProc receives the
            // header's messages; parent.Handle must already exist.
            IntPtr headerControl = Win32.SendMessage(parent.Handle, Win32.LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);

            this.AssignHandle(headerControl);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case Win32.WM_PAINT:
                    if (Skins.UsingCustomColors)
                    {
                        Win32.PAINTSTRUCT ps = new Win32.PAINTSTRUCT();
                        // BeginPaint and EndPaint bracket the paint so the update region is
                        // validated. Drawing goes to an off-screen buffer the size of the client
                        // area and is copied to the window in a single Render call.
                        Win32.BeginPaint(m.HWnd, out ps);

                        using (System.Drawing.Graphics rendererGraphics = Graphics.FromHwnd(this.Handle))
                        {
                            Win32.RECT rect = Win32.GetClientRect(this.Handle);

                            using (System.Drawing.BufferedGraphics buffGraphics =
                                System.Drawing.BufferedGraphicsManager.Current.Allocate(rendererGraphics, rect.ToRectangle()))
                            {
                                Graphics g = buffGraphics.Graphics;

                                Win32.RECT rc = new Win32.RECT();

                                // Leaves rc holding the last column's rectangle, whose height is
                                // taken as the header height. With no columns, rc stays all zeros
                                // and the height is 0.
                                for (int i = 0; i < parent.Columns.Count; i++)
                                {
                                    Win32.SendMessage(m.HWnd, Win32.HDM_GETITEMRECT, i, ref rc);
                                }

                                HeaderHeight = rc.Height;

                                Rectangle rClient = rect.ToRectangle();

                                this.ClientRectangle = rClient;

                                // The whole client area, including any space to the right of the
                                // last column, gets the standard brush before the columns are
                                // drawn over it.
                                g.FillRectangle(parent.StandardBrush, rClient);

                                parent.DrawHeaderBorder(g, rClient, rc.Height);

                                // Bar 0 is the horizontal scroll bar; its position is added to the
                                // cursor's X so the hit test accounts for horizontal scrolling.
                                Win32.SCROLLINFO si = Win32.GetScrollInfo(parent.Handle, 0);

                                //Setup our hit test info, and see if we are in a header item
                                Win32.HDHITTESTINFO hti = new Win32.HDHITTESTINFO();
                                hti.pt.X = parent.PointToClient(System.Windows.Forms.Cursor.Position).X + si.nPos;
                                hti.pt.Y = parent.PointToClient(System.Windows.Forms.Cursor.Position).Y;
                                hti.flags = 0;
                                hti.iItem = -1;

                                // HDM_HITTEST returns the index of the item under the point, or -1
                                // when there is none.
                                int hotItem = Win32.SendMessage(m.HWnd, Win32.HDM_HITTEST, 0, ref hti);

                                //If the cursor is over a divider, no item is highlighted.
                                if (hti.flags == Win32.HDHITTESTINFO.HHT_ONDIVIDER)
                                {
                                    hotItem = -1;
                                }

                                //Let's draw our header(s) on our background
                                int columnIndex = 0;
                                foreach (ColumnHeader column in parent.Columns)
                                {
                                    DrawItemState dis = DrawItemState.None;
                                    // Example: with the cursor over column 1 and the button held,
                                    // that column gets Selected | HotLight, so it is filled with
                                    // the highlight brush and drawn pressed; every other column
                                    // gets Default.
                                    if (hotItem == columnIndex && mouseDown)
                                    {
                                        dis = DrawItemState.Selected;
                                    }
                                    else
                                    {
                                        dis = DrawItemState.Default;
                                    }


                                    // rc is refreshed for each column here, reusing the struct
                                    // filled by the earlier loop.
                                    Win32.SendMessage(m.HWnd, Win32.HDM_GETITEMRECT, columnIndex, ref rc);

                                    dis = (DrawItemState)(dis | (hotItem == columnIndex ? DrawItemState.HotLight : 0));
                                    parent.DrawHeader(g,
                                        rc.ToRectangle(),
                                        column,
                                        dis);
                                    columnIndex++;
                                }

                                buffGraphics.Render();
                            }
                        }

                        Win32.EndPaint(m.HWnd, ref ps);
                    }
                    else
                    {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_ERASEBKGND:
                    // With custom colours on, the message is not passed on, so the default erase
                    // is skipped; the paint handler covers the entire client area itself.
                    if (!Skins.UsingCustomColors)
                    {
                        base.WndProc(ref m);
                    }
                    break;
                case Win32.WM_LBUTTONDOWN:
                    mouseDown = true;
                    base.WndProc(ref m);
                    break;
                case Win32.WM_LBUTTONUP:
                    mouseDown = false;
                    base.WndProc(ref m);
                    break;
                // HDM_LAYOUT and WM_SETFONT get the same default handling as any other message.
                case HDM_LAYOUT:
                    base.WndProc(ref m);
                    break;
                case WM_SETFONT:
                    base.WndProc(ref m);
                    break;
                default:
                    base.WndProc(ref m);
                    break;
            }
        }
    }
}
