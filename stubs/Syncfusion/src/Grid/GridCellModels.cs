// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// A cell type: what a cell of this type needs (its size) and which renderer draws it in a grid.
    /// </summary>
    [Serializable]
    public abstract class GridCellModelBase
    {
        [NonSerialized] private GridModel model;
        private bool allowFloating = true;
        private Size buttonBarSize = new Size(18, 18);

        protected GridCellModelBase(GridModel grid)
        {
            model = grid;
        }

        protected GridCellModelBase(SerializationInfo info, StreamingContext context)
        {
        }

        public GridModel Model { get { return model; } }

        public bool AllowFloating
        {
            get { return allowFloating; }
            set { allowFloating = value; }
        }

        public Size ButtonBarSize
        {
            get { return buttonBarSize; }
            set { buttonBarSize = value; }
        }

        public abstract GridCellRendererBase CreateRenderer(GridControlBase control);

        public Size QueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            return OnQueryPrefferedClientSize(g, rowIndex, colIndex, style, queryBounds);
        }

        /// <summary>The size the cell's text needs, with its margins.</summary>
        protected virtual Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            string text = style.Text;
            if (string.IsNullOrEmpty(text))
                text = " ";
            SizeF s = g.MeasureString(text, style.Font.GdipFont);
            GridMarginsInfo m = style.TextMargins;
            return new Size((int)Math.Ceiling(s.Width) + m.Left + m.Right, (int)Math.Ceiling(s.Height) + m.Top + m.Bottom);
        }
    }

    [Serializable]
    public class GridStaticCellModel : GridCellModelBase
    {
        public GridStaticCellModel(GridModel grid) : base(grid) { }
        protected GridStaticCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new GridStaticCellRenderer(control, this);
        }
    }

    [Serializable]
    public class GridTextBoxCellModel : GridCellModelBase
    {
        public GridTextBoxCellModel(GridModel grid) : base(grid) { }
        protected GridTextBoxCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new GridTextBoxCellRenderer(control, this);
        }
    }

    [Serializable]
    public class GridHeaderCellModel : GridStaticCellModel
    {
        public GridHeaderCellModel(GridModel grid) : base(grid) { }
        protected GridHeaderCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new GridHeaderCellRenderer(control, this);
        }
    }

    /// <summary>A column header that shows a sort triangle; its Tag is the ListSortDirection.</summary>
    [Serializable]
    public class GridSortColumnHeaderCellModel : GridHeaderCellModel
    {
        public GridSortColumnHeaderCellModel(GridModel grid) : base(grid) { }
        protected GridSortColumnHeaderCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new GridSortColumnHeaderCellRenderer(control, this);
        }

        protected override Size OnQueryPrefferedClientSize(Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds)
        {
            Size s = base.OnQueryPrefferedClientSize(g, rowIndex, colIndex, style, queryBounds);
            return new Size(s.Width + 14, s.Height);
        }
    }

    [Serializable]
    public class GridProgressBarCellModel : GridStaticCellModel
    {
        public GridProgressBarCellModel(GridModel grid) : base(grid) { }
        protected GridProgressBarCellModel(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override GridCellRendererBase CreateRenderer(GridControlBase control)
        {
            return new GridProgressBarCellRenderer(control, this);
        }
    }

    /// <summary>
    /// Draws the cells of one cell type in one grid and takes the mouse over them. The renderer lays out the
    /// cell (text area and buttons), draws it, and handles mouse and editing while its cell is current.
    /// </summary>
    public abstract class GridCellRendererBase
    {
        private readonly GridControlBase grid;
        private readonly GridCellModelBase model;
        private readonly List<GridCellButton> buttons = new List<GridCellButton>();
        internal int hoverRow = -1, hoverCol = -1;
        internal int mouseDownRow = -1, mouseDownCol = -1, mouseDownButton = -1;

        protected GridCellRendererBase(GridControlBase grid, GridCellModelBase cellModel)
        {
            this.grid = grid;
            model = cellModel;
        }

        public GridControlBase Grid { get { return grid; } }
        public GridCellModelBase Model { get { return model; } }
        public GridCurrentCell CurrentCell { get { return grid.CurrentCell; } }

        internal List<GridCellButton> ButtonList { get { return buttons; } }

        public GridCellButton[] Buttons { get { return buttons.ToArray(); } }

        protected void AddButton(GridCellButton button)
        {
            buttons.Add(button);
        }

        public virtual void OnPrepareViewStyleInfo(GridPrepareViewStyleInfoEventArgs e)
        {
        }

        internal bool ShowButtonsFor(int rowIndex, int colIndex, GridStyleInfo style)
        {
            switch (style.ShowButtons)
            {
                case GridShowButtons.Show: return true;
                case GridShowButtons.ShowCurrentCell: return grid.CurrentCell.RowIndex == rowIndex && grid.CurrentCell.ColIndex == colIndex;
                case GridShowButtons.ShowCurrentRow: return grid.CurrentCell.RowIndex == rowIndex;
                default: return false;
            }
        }

        /// <summary>Splits the inner cell area into the text area (returned) and the buttons' bounds.</summary>
        protected virtual Rectangle OnLayout(int rowIndex, int colIndex, GridStyleInfo style, Rectangle innerBounds, Rectangle[] buttonsBounds)
        {
            Size bs = model.ButtonBarSize;
            for (int i = buttonsBounds.Length - 1; i >= 0; i--)
            {
                int w = Math.Min(bs.Width, innerBounds.Width);
                buttonsBounds[i] = new Rectangle(innerBounds.Right - w, innerBounds.Top, w, innerBounds.Height);
                innerBounds.Width -= w;
            }
            return innerBounds;
        }

        internal Rectangle Layout(int rowIndex, int colIndex, GridStyleInfo style, Rectangle cellBounds, out Rectangle[] buttonsBounds)
        {
            Rectangle inner = cellBounds;
            inner.Width -= 1;
            inner.Height -= 1;
            buttonsBounds = new Rectangle[buttons.Count];
            if (buttons.Count > 0 && ShowButtonsFor(rowIndex, colIndex, style))
                inner = OnLayout(rowIndex, colIndex, style, inner, buttonsBounds);
            else
                buttonsBounds = new Rectangle[0];
            return inner;
        }

        /// <summary>The text area inside the cell's bounds (margins taken off).</summary>
        internal Rectangle TextBounds(int rowIndex, int colIndex, GridStyleInfo style, Rectangle cellBounds)
        {
            Rectangle[] bb;
            Rectangle r = Layout(rowIndex, colIndex, style, cellBounds, out bb);
            GridMarginsInfo m = style.TextMargins;
            return Rectangle.FromLTRB(r.Left + m.Left + 1, r.Top + m.Top, Math.Max(r.Left + m.Left + 1, r.Right - m.Right - 1), Math.Max(r.Top + m.Top, r.Bottom - m.Bottom));
        }

        /// <summary>Draws the whole cell: background, borders, content, buttons.</summary>
        internal void Draw(Graphics g, Rectangle cellBounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            DrawBackground(g, cellBounds, rowIndex, colIndex, style);
            Rectangle[] bb;
            Rectangle inner = Layout(rowIndex, colIndex, style, cellBounds, out bb);
            GridMarginsInfo m = style.TextMargins;
            Rectangle client = Rectangle.FromLTRB(inner.Left + m.Left + 1, inner.Top + m.Top, Math.Max(inner.Left + m.Left + 1, inner.Right - m.Right - 1), Math.Max(inner.Top + m.Top, inner.Bottom - m.Bottom));
            int imageWidth = DrawImage(g, inner, style);
            if (imageWidth > 0)
                client = Rectangle.FromLTRB(Math.Min(client.Right, client.Left + imageWidth + 2), client.Top, client.Right, client.Bottom);
            if (!(grid.CurrentCell.IsEditing && grid.CurrentCell.RowIndex == rowIndex && grid.CurrentCell.ColIndex == colIndex && grid.CurrentCell.Renderer == this && IsEditorShown))
                OnDraw(g, client, rowIndex, colIndex, style);
            for (int i = 0; i < bb.Length && i < buttons.Count; i++)
            {
                buttons[i].Bounds = bb[i];
                buttons[i].Draw(g, rowIndex, colIndex, grid.CurrentCell.RowIndex == rowIndex && grid.CurrentCell.ColIndex == colIndex, style);
            }
            DrawBorders(g, cellBounds, rowIndex, colIndex, style);
        }

        internal virtual bool IsEditorShown { get { return false; } }

        protected virtual void DrawBackground(Graphics g, Rectangle cellBounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            using (Brush b = style.Interior.CreateBrush(cellBounds))
                g.FillRectangle(b, cellBounds);
        }

        private int DrawImage(Graphics g, Rectangle inner, GridStyleInfo style)
        {
            int index = style.ImageIndex;
            ImageList list = style.ImageList;
            if (index < 0 || list == null || index >= list.Images.Count)
                return 0;
            Image img = list.Images[index];
            Rectangle r;
            if (style.ImageSizeMode == GridImageSizeMode.SizeToFit)
            {
                int side = Math.Min(inner.Height, img.Height);
                r = new Rectangle(inner.Left + 1, inner.Top + (inner.Height - side) / 2, side * img.Width / Math.Max(1, img.Height), side);
            }
            else
                r = new Rectangle(inner.Left + 1, inner.Top + (inner.Height - img.Height) / 2, img.Width, img.Height);
            g.DrawImage(img, r);
            return r.Width;
        }

        protected virtual void DrawBorders(Graphics g, Rectangle cellBounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Color line = grid.Properties.GridLineColor;
            GridBordersInfo b = style.Borders;
            DrawBorder(g, b.Right, line, cellBounds.Right - 1, cellBounds.Top, cellBounds.Right - 1, cellBounds.Bottom - 1);
            DrawBorder(g, b.Bottom, line, cellBounds.Left, cellBounds.Bottom - 1, cellBounds.Right - 1, cellBounds.Bottom - 1);
            if (b.Left != null && !b.Left.IsEmpty)
                DrawBorder(g, b.Left, line, cellBounds.Left, cellBounds.Top, cellBounds.Left, cellBounds.Bottom - 1);
            if (b.Top != null && !b.Top.IsEmpty)
                DrawBorder(g, b.Top, line, cellBounds.Left, cellBounds.Top, cellBounds.Right - 1, cellBounds.Top);
        }

        private static void DrawBorder(Graphics g, GridBorder border, Color dflt, int x1, int y1, int x2, int y2)
        {
            if (border != null && border.Style == GridBorderStyle.None)
                return;
            Color c = border != null ? border.Color : dflt;
            using (Pen p = new Pen(c, border != null ? border.Weight : 1))
            {
                if (border != null && border.Style == GridBorderStyle.Dotted) p.DashStyle = DashStyle.Dot;
                else if (border != null && border.Style == GridBorderStyle.Dashed) p.DashStyle = DashStyle.Dash;
                g.DrawLine(p, x1, y1, x2, y2);
            }
        }

        /// <summary>Draws the cell's content into the text area.</summary>
        protected virtual void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            DrawText(g, clientRectangle, style, style.Text);
        }

        internal static void DrawText(Graphics g, Rectangle r, GridStyleInfo style, string text)
        {
            if (string.IsNullOrEmpty(text) || r.Width <= 0 || r.Height <= 0)
                return;
            using (StringFormat f = style.StringFormat)
            using (Brush b = new SolidBrush(style.Enabled ? style.TextColor : SystemColors.GrayText))
                g.DrawString(text, style.Font.GdipFont, b, r, f);
        }

        // ---- mouse; the grid calls these while the mouse is over (or captured by) a cell of this renderer ----

        internal int RaiseHitTest(int rowIndex, int colIndex, MouseEventArgs e, IMouseController controller)
        {
            return OnHitTest(rowIndex, colIndex, e, controller);
        }

        /// <summary>Non-zero when the cell (rather than the grid's selection) takes the mouse: by default over a button.</summary>
        protected virtual int OnHitTest(int rowIndex, int colIndex, MouseEventArgs e, IMouseController controller)
        {
            return ButtonAt(rowIndex, colIndex, new Point(e.X, e.Y)) >= 0 ? 1 : 0;
        }

        internal int ButtonAt(int rowIndex, int colIndex, Point pt)
        {
            if (buttons.Count == 0)
                return -1;
            GridStyleInfo style = grid.GetViewStyleInfo(rowIndex, colIndex);
            if (!ShowButtonsFor(rowIndex, colIndex, style))
                return -1;
            Rectangle cell = grid.RangeInfoToRectangle(GridRangeInfo.Cell(rowIndex, colIndex));
            Rectangle[] bb;
            Layout(rowIndex, colIndex, style, cell, out bb);
            for (int i = 0; i < bb.Length; i++)
                if (bb[i].Contains(pt))
                    return i;
            return -1;
        }

        internal void RaiseMouseDown(int rowIndex, int colIndex, MouseEventArgs e)
        {
            mouseDownRow = rowIndex;
            mouseDownCol = colIndex;
            mouseDownButton = ButtonAt(rowIndex, colIndex, new Point(e.X, e.Y));
            OnMouseDown(rowIndex, colIndex, e);
            grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
        }

        internal void RaiseMouseMove(int rowIndex, int colIndex, MouseEventArgs e)
        {
            OnMouseMove(rowIndex, colIndex, e);
        }

        internal void RaiseMouseUp(int rowIndex, int colIndex, MouseEventArgs e)
        {
            int button = mouseDownButton;
            OnMouseUp(rowIndex, colIndex, e);
            if (button >= 0 && ButtonAt(rowIndex, colIndex, new Point(e.X, e.Y)) == button)
                grid.RaiseCellButtonClicked(new GridCellButtonClickedEventArgs(rowIndex, colIndex, button, buttons[button]));
            mouseDownRow = mouseDownCol = mouseDownButton = -1;
            grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
        }

        internal void RaiseCancelMode(int rowIndex, int colIndex)
        {
            OnCancelMode(rowIndex, colIndex);
            mouseDownRow = mouseDownCol = mouseDownButton = -1;
        }

        internal Cursor RaiseGetCursor(int rowIndex, int colIndex)
        {
            return OnGetCursor(rowIndex, colIndex);
        }

        internal void RaiseMouseHoverEnter(int rowIndex, int colIndex)
        {
            hoverRow = rowIndex;
            hoverCol = colIndex;
            OnMouseHoverEnter(rowIndex, colIndex);
            if (buttons.Count > 0)
                grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
        }

        internal void RaiseMouseHoverLeave(int rowIndex, int colIndex, EventArgs e)
        {
            hoverRow = hoverCol = -1;
            OnMouseHoverLeave(rowIndex, colIndex, e);
            if (buttons.Count > 0)
                grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
        }

        protected virtual void OnMouseDown(int rowIndex, int colIndex, MouseEventArgs e) { }
        protected virtual void OnMouseMove(int rowIndex, int colIndex, MouseEventArgs e) { }
        protected virtual void OnMouseUp(int rowIndex, int colIndex, MouseEventArgs e) { }
        protected virtual void OnCancelMode(int rowIndex, int colIndex) { }
        protected virtual void OnMouseHoverEnter(int rowIndex, int colIndex) { }
        protected virtual void OnMouseHoverLeave(int rowIndex, int colIndex, EventArgs e) { }

        protected virtual Cursor OnGetCursor(int rowIndex, int colIndex)
        {
            return Cursors.Default;
        }

        // ---- editing of the current cell ----

        /// <summary>The text in the cell's editor while it is edited, else the current cell's text.</summary>
        public string ControlText
        {
            get
            {
                string t = EditedText;
                if (t != null)
                    return t;
                GridCurrentCell cc = grid.CurrentCell;
                return cc.HasCurrentCell ? grid.GetViewStyleInfo(cc.RowIndex, cc.ColIndex).Text : string.Empty;
            }
        }

        internal virtual void StartEditing(int rowIndex, int colIndex, string initialText) { }
        internal virtual string EditedText { get { return null; } }
        internal virtual bool IsModified { get { return false; } }
        internal virtual void ResetEditor() { }
        internal virtual void StopEditing() { }
    }

    /// <summary>Draws the cell's text; the cell cannot be typed into.</summary>
    public class GridStaticCellRenderer : GridCellRendererBase
    {
        public GridStaticCellRenderer(GridControlBase grid, GridCellModelBase cellModel)
            : base(grid, cellModel)
        {
        }
    }

    /// <summary>Draws a header cell raised, like a button.</summary>
    public class GridHeaderCellRenderer : GridStaticCellRenderer
    {
        public GridHeaderCellRenderer(GridControlBase grid, GridCellModelBase cellModel)
            : base(grid, cellModel)
        {
        }

        protected override void DrawBorders(Graphics g, Rectangle cellBounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            ControlPaint.DrawBorder3D(g, cellBounds, Border3DStyle.RaisedInner);
        }
    }

    /// <summary>A header that draws a sort triangle for its Tag (a ListSortDirection).</summary>
    public class GridSortColumnHeaderCellRenderer : GridHeaderCellRenderer
    {
        public GridSortColumnHeaderCellRenderer(GridControlBase grid, GridCellModelBase cellModel)
            : base(grid, cellModel)
        {
        }

        protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            Rectangle text = clientRectangle;
            if (style.Tag is ListSortDirection && text.Width > 14)
            {
                text.Width -= 14;
                bool asc = (ListSortDirection)style.Tag == ListSortDirection.Ascending;
                int cx = clientRectangle.Right - 8, cy = clientRectangle.Top + clientRectangle.Height / 2;
                Point[] tri = asc
                    ? new Point[] { new Point(cx - 4, cy + 2), new Point(cx + 4, cy + 2), new Point(cx, cy - 3) }
                    : new Point[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 3) };
                g.FillPolygon(SystemBrushes.ControlDark, tri);
            }
            base.OnDraw(g, text, rowIndex, colIndex, style);
        }
    }

    /// <summary>Draws the style's ProgressBar value as a bar.</summary>
    public class GridProgressBarCellRenderer : GridStaticCellRenderer
    {
        public GridProgressBarCellRenderer(GridControlBase grid, GridCellModelBase cellModel)
            : base(grid, cellModel)
        {
        }

        protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
        {
            GridProgressBarInfo p = style.ProgressBar;
            Rectangle r = clientRectangle;
            r.Inflate(-1, -2);
            if (r.Width <= 0 || r.Height <= 0)
                return;
            using (Brush back = new SolidBrush(p.BackgroundColor))
                g.FillRectangle(back, r);
            int range = Math.Max(1, p.Maximum - p.Minimum);
            int value = Math.Max(p.Minimum, Math.Min(p.Maximum, p.ProgressValue));
            int w = (int)((long)r.Width * (value - p.Minimum) / range);
            using (Brush fore = new SolidBrush(p.ForegroundColor))
                g.FillRectangle(fore, new Rectangle(r.X, r.Y, w, r.Height));
            g.DrawRectangle(SystemPens.ControlDark, r);
            if (p.TextVisible)
            {
                string text = (100 * (value - p.Minimum) / range) + "%";
                using (StringFormat f = new StringFormat())
                {
                    f.Alignment = StringAlignment.Center;
                    f.LineAlignment = StringAlignment.Center;
                    if (p.TextShadow)
                        g.DrawString(text, style.Font.GdipFont, SystemBrushes.ControlLightLight, new Rectangle(r.X + 1, r.Y + 1, r.Width, r.Height), f);
                    using (Brush b = new SolidBrush(p.FontColor))
                        g.DrawString(text, style.Font.GdipFont, b, r, f);
                }
            }
        }
    }

    /// <summary>A cell that shows its text and edits it in a rich text box laid over the cell.</summary>
    public class GridTextBoxCellRenderer : GridCellRendererBase
    {
        private readonly RichTextBox textBox;
        private string originalText;
        private bool editorShown;

        public GridTextBoxCellRenderer(GridControlBase grid, GridTextBoxCellModel cellModel)
            : base(grid, cellModel)
        {
            textBox = new RichTextBox();
            textBox.Multiline = false;
            textBox.BorderStyle = BorderStyle.None;
            textBox.ScrollBars = RichTextBoxScrollBars.None;
            textBox.Visible = false;
            textBox.KeyDown += new KeyEventHandler(TextBox_KeyDown);
            textBox.LostFocus += new EventHandler(TextBox_LostFocus);
        }

        /// <summary>The editing control (a RichTextBox).</summary>
        public TextBoxBase TextBox { get { return textBox; } }

        internal override bool IsEditorShown { get { return editorShown; } }

        internal override void StartEditing(int rowIndex, int colIndex, string initialText)
        {
            GridStyleInfo style = Grid.GetViewStyleInfo(rowIndex, colIndex);
            Rectangle cell = Grid.RangeInfoToRectangle(GridRangeInfo.Cell(rowIndex, colIndex));
            if (cell.IsEmpty)
                return;
            Rectangle r = TextBounds(rowIndex, colIndex, style, cell);
            originalText = style.Text;
            if (textBox.Parent != Grid)
                Grid.Controls.Add(textBox);
            textBox.Font = style.Font.GdipFont;
            textBox.ForeColor = style.TextColor;
            textBox.BackColor = style.BackColor;
            int h = Math.Min(r.Height, textBox.Font.Height + 4);
            textBox.Bounds = new Rectangle(r.X, r.Y + (r.Height - h) / 2, r.Width, h);
            textBox.Text = initialText ?? originalText;
            editorShown = true;
            textBox.Visible = true;
            textBox.Focus();
            if (initialText != null)
                textBox.Select(textBox.TextLength, 0);
            else
                textBox.SelectAll();
        }

        internal override string EditedText { get { return editorShown ? textBox.Text : null; } }

        internal override bool IsModified { get { return editorShown && textBox.Text != originalText; } }

        internal override void ResetEditor()
        {
            if (editorShown)
                textBox.Text = originalText;
        }

        internal override void StopEditing()
        {
            if (!editorShown)
                return;
            editorShown = false;
            bool hadFocus = textBox.Focused;
            textBox.Visible = false;
            if (hadFocus)
                Grid.Focus();
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                if (Grid.CurrentCell.EndEdit())
                    Grid.MoveByEnterKey();
            }
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            if (editorShown && Grid.CurrentCell.IsEditing && !Grid.ContainsFocus)
                Grid.CurrentCell.EndEdit();
        }
    }

    /// <summary>A button drawn inside a cell by the cell's renderer.</summary>
    public class GridCellButton
    {
        private readonly GridCellRendererBase owner;
        private Rectangle bounds;

        public GridCellButton(GridCellRendererBase control)
        {
            owner = control;
        }

        public GridCellRendererBase Owner { get { return owner; } }
        public GridControlBase Grid { get { return owner.Grid; } }

        public Rectangle Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        public bool IsHovering(int rowIndex, int colIndex)
        {
            if (owner.hoverRow != rowIndex || owner.hoverCol != colIndex)
                return false;
            Point pt = Grid.PointToClient(Control.MousePosition);
            return bounds.Contains(pt);
        }

        public bool IsMouseDown(int rowIndex, int colIndex)
        {
            return owner.mouseDownRow == rowIndex && owner.mouseDownCol == colIndex && owner.mouseDownButton >= 0
                && owner.ButtonList.IndexOf(this) == owner.mouseDownButton;
        }

        /// <summary>Draws the button's face; derived buttons draw their glyph over it.</summary>
        public virtual void Draw(Graphics g, int rowIndex, int colIndex, bool bActive, GridStyleInfo style)
        {
        }

        protected void DrawButton(Graphics g, Rectangle rect, ButtonState buttonState, GridStyleInfo style)
        {
            if (rect.Width <= 0 || rect.Height <= 0)
                return;
            ControlPaint.DrawButton(g, rect, buttonState);
        }
    }

    /// <summary>Icons embedded in an assembly under a resource path (the stand-in keeps where to find them).</summary>
    public class GridIconPaint
    {
        private readonly string resourcePath;
        private readonly System.Reflection.Assembly assembly;

        public GridIconPaint(string resourcePath, System.Reflection.Assembly assembly)
        {
            this.resourcePath = resourcePath;
            this.assembly = assembly;
        }
    }

    public sealed class GridUtil
    {
        private GridUtil()
        {
        }

        /// <summary>A rectangle of the given size centred in rect (clipped to it).</summary>
        public static Rectangle CenterInRect(Rectangle rect, Size size)
        {
            int w = Math.Min(size.Width, rect.Width), h = Math.Min(size.Height, rect.Height);
            return new Rectangle(rect.X + (rect.Width - w) / 2, rect.Y + (rect.Height - h) / 2, w, h);
        }
    }
}
