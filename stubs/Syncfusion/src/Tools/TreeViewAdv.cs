// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>
    /// A tree drawn by this control: nodes with check boxes, images and text, expand/collapse, single or multiple
    /// selection, label editing in place, and ItemDrag when selected nodes are dragged.
    /// </summary>
    public class TreeViewAdv : ScrollableControl, ISupportInitialize
    {
        private const int Indent = 16;
        private readonly TreeNodeAdv root = new TreeNodeAdv();
        private readonly SelectedNodesCollection selectedNodes;
        private readonly StyleNamePairCollection baseStylePairs = new StyleNamePairCollection();
        private readonly Label helpTextControl = new Label();
        private readonly Label toolTipControl = new Label();
        private readonly List<TreeNodeAdv> rows = new List<TreeNodeAdv>();
        private bool rowsValid;
        private int updateCount;
        private ImageList leftImageList;
        private bool showCheckBoxes;
        private int itemHeight = 18;
        private TreeSelectionMode selectionMode = TreeSelectionMode.Single;
        private TreeNodeAdv anchorNode;
        private TreeNodeAdv focusNode;
        private TreeNodeAdv dropHighlightNode;
        private int dropLineY = -1;

        // label editing
        private TextBox editBox;
        private TreeNodeAdv editNode;

        // mouse
        private TreeNodeAdv downNode;
        private Point downPoint;
        private bool downWasSelected;
        private bool dragStarted;
        private readonly Timer editTimer = new Timer();

        public TreeViewAdv()
        {
            root.treeView = this;
            root.Expanded = true;
            selectedNodes = new SelectedNodesCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            BackColor = SystemColors.Window;
            AutoScroll = true;
            TabStop = true;
            editTimer.Interval = SystemInformation.DoubleClickTime + 50;
            editTimer.Tick += delegate
            {
                editTimer.Stop();
                if (downNode != null && LabelEdit && SelectedNode == downNode)
                    BeginEdit(downNode);
            };
        }

        // ---------------- properties ----------------

        /// <summary>The invisible node whose children are the top level nodes.</summary>
        [Browsable(false)]
        public TreeNodeAdv Root { get { return root; } }

        [Browsable(false)]
        public TreeNodeAdvCollection Nodes { get { return root.Nodes; } }

        [Browsable(false)]
        public SelectedNodesCollection SelectedNodes { get { return selectedNodes; } }

        public StyleNamePairCollection BaseStylePairs { get { return baseStylePairs; } }

        /// <summary>The control that shows help text (kept for the designer's settings).</summary>
        public Label HelpTextControl { get { return helpTextControl; } }

        /// <summary>The control that shows node tips (kept for the designer's settings).</summary>
        public Label ToolTipControl { get { return toolTipControl; } }

        public ImageList LeftImageList
        {
            get { return leftImageList; }
            set { leftImageList = value; InvalidateRows(); }
        }

        public bool ShowCheckBoxes
        {
            get { return showCheckBoxes; }
            set { showCheckBoxes = value; InvalidateRows(); }
        }

        public int ItemHeight
        {
            get { return itemHeight; }
            set { itemHeight = Math.Max(8, value); InvalidateRows(); }
        }

        public TreeSelectionMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; }
        }

        public bool LabelEdit { get; set; }
        public bool FullRowSelect { get; set; }
        public bool HideSelection { get; set; }
        public bool HotTracking { get; set; }
        public bool DragOnText { get; set; }
        public bool EnableIntelliMouse { get; set; }
        public bool EnsureVisibleSelectedNode { get; set; }
        public bool ShowDragNodeCue { get; set; }
        public bool ThemesEnabled { get; set; }

        private ScrollBars autoScrolling = ScrollBars.Both;

        public ScrollBars AutoScrolling
        {
            get { return autoScrolling; }
            set { autoScrolling = value; AutoScroll = value != ScrollBars.None; }
        }

        /// <summary>The first selected node; setting it makes it the only selected node.</summary>
        [Browsable(false)]
        public TreeNodeAdv SelectedNode
        {
            get { return selectedNodes.Count > 0 ? selectedNodes[0] : null; }
            set
            {
                SetSelection(value == null ? new TreeNodeAdv[0] : new TreeNodeAdv[] { value });
                anchorNode = focusNode = value;
                if (value != null)
                    EnsureVisible(value);
            }
        }

        [Browsable(false)]
        public bool IsEditing { get { return editNode != null; } }

        public void BeginInit()
        {
            updateCount++;
        }

        public void EndInit()
        {
            updateCount = Math.Max(0, updateCount - 1);
            InvalidateRows();
        }

        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            updateCount = Math.Max(0, updateCount - 1);
            InvalidateRows();
        }

        // ---------------- events ----------------

        public event TreeViewAdvBeforeCheckEventHandler BeforeCheck;
        public event TreeNodeAdvEventHandler AfterCheck;
        public event ItemDragEventHandler ItemDrag;
        public event TreeViewAdvBeforeEditEventHandler BeforeEdit;
        public event TreeNodeAdvCancelableEditEventHandler NodeEditorValidating;
        public event TreeNodeAdvEditEventHandler AfterEdit;
        public event TreeViewAdvCancelableSelectionEventHandler BeforeSelect;
        public event EventHandler AfterSelect;

        internal bool RaiseBeforeCheck(TreeNodeAdv node, CheckState newState)
        {
            TreeNodeAdvBeforeCheckEventArgs e = new TreeNodeAdvBeforeCheckEventArgs(node, newState);
            if (BeforeCheck != null)
                BeforeCheck(this, e);
            return !e.Cancel;
        }

        internal void RaiseAfterCheck(TreeNodeAdv node)
        {
            if (AfterCheck != null)
                AfterCheck(this, new TreeNodeAdvEventArgs(node));
        }

        // ---------------- node changes ----------------

        internal void OnNodeChanged(bool structure)
        {
            if (structure)
            {
                rowsValid = false;
                scrollSizeValid = false;
            }
            if (updateCount == 0)
                Invalidate();
        }

        internal void OnNodeRemoved(TreeNodeAdv node)
        {
            bool changed = false;
            for (int i = selectedNodes.Count - 1; i >= 0; i--)
            {
                TreeNodeAdv s = selectedNodes[i];
                if (s == node || node.IsAncestorOf(s))
                {
                    selectedNodes.Remove(s);
                    changed = true;
                }
            }
            if (editNode != null && (editNode == node || node.IsAncestorOf(editNode)))
                EndEdit(true);
            if (anchorNode == node) anchorNode = null;
            if (focusNode == node) focusNode = null;
            if (changed && AfterSelect != null)
                AfterSelect(this, EventArgs.Empty);
        }

        internal void OnSelectionListChanged()
        {
            if (updateCount == 0)
                Invalidate();
        }

        private void InvalidateRows()
        {
            rowsValid = false;
            scrollSizeValid = false;
            if (updateCount == 0)
                Invalidate();
        }

        private bool scrollSizeValid;

        private List<TreeNodeAdv> Rows
        {
            get
            {
                if (!rowsValid)
                {
                    rows.Clear();
                    AddRows(root);
                    rowsValid = true;
                }
                return rows;
            }
        }

        private void AddRows(TreeNodeAdv parent)
        {
            foreach (TreeNodeAdv n in parent.Nodes)
            {
                rows.Add(n);
                if (n.Expanded && n.Nodes.Count > 0)
                    AddRows(n);
            }
        }

        private void UpdateScrollSize()
        {
            scrollSizeValid = true;
            int width = 0;
            foreach (TreeNodeAdv n in Rows)
                width = Math.Max(width, TextLeft(n) + TextRenderer.MeasureText(n.Text, Font).Width + 4);
            AutoScrollMinSize = new Size(width, Rows.Count * itemHeight);
        }

        // ---------------- geometry ----------------

        private int TextLeft(TreeNodeAdv n)
        {
            int x = n.Level * Indent + Indent;
            if (showCheckBoxes) x += 16;
            if (leftImageList != null && n.LeftImageIndices.Length > 0) x += leftImageList.ImageSize.Width + 2;
            return x;
        }

        private int RowOf(TreeNodeAdv node)
        {
            return Rows.IndexOf(node);
        }

        private Rectangle RowBounds(int row)
        {
            return new Rectangle(AutoScrollPosition.X, AutoScrollPosition.Y + row * itemHeight, Math.Max(ClientSize.Width, AutoScrollMinSize.Width), itemHeight);
        }

        private Rectangle TextBounds(TreeNodeAdv n, int row)
        {
            Rectangle r = RowBounds(row);
            int left = r.X + TextLeft(n);
            int w = TextRenderer.MeasureText(n.Text, Font).Width + 4;
            return new Rectangle(left, r.Y, w, itemHeight);
        }

        /// <summary>The client point of the node's text (its top left corner).</summary>
        public Point NodeToPoint(TreeNodeAdv node)
        {
            int row = RowOf(node);
            if (row < 0)
                return Point.Empty;
            return TextBounds(node, row).Location;
        }

        /// <summary>The node whose row is at the client point, or null.</summary>
        public TreeNodeAdv GetNodeAtPoint(Point pt)
        {
            if (pt.Y < 0 || pt.X < 0 || pt.X > ClientSize.Width)
                return null;
            int row = (pt.Y - AutoScrollPosition.Y) / itemHeight;
            List<TreeNodeAdv> r = Rows;
            if (row < 0 || row >= r.Count)
                return null;
            return r[row];
        }

        internal Rectangle NodeBounds(TreeNodeAdv node)
        {
            int row = RowOf(node);
            return row < 0 ? Rectangle.Empty : RowBounds(row);
        }

        public void EnsureVisible(TreeNodeAdv node)
        {
            for (TreeNodeAdv p = node.Parent; p != null && p != root; p = p.Parent)
                if (!p.Expanded)
                    p.Expanded = true;
            int row = RowOf(node);
            if (row < 0)
                return;
            if (!scrollSizeValid)
                UpdateScrollSize();
            int top = row * itemHeight, scroll = -AutoScrollPosition.Y;
            if (top < scroll)
                AutoScrollPosition = new Point(-AutoScrollPosition.X, top);
            else if (top + itemHeight > scroll + ClientSize.Height)
                AutoScrollPosition = new Point(-AutoScrollPosition.X, top + itemHeight - ClientSize.Height);
        }

        // ---------------- painting ----------------

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!scrollSizeValid)
                UpdateScrollSize();
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            List<TreeNodeAdv> r = Rows;
            int first = Math.Max(0, (-AutoScrollPosition.Y) / itemHeight);
            bool showSel = Focused || ContainsFocus || !HideSelection;
            for (int i = first; i < r.Count; i++)
            {
                Rectangle rb = RowBounds(i);
                if (rb.Top > ClientSize.Height)
                    break;
                DrawNode(g, r[i], rb, i, showSel);
            }
            if (dropLineY >= 0)
            {
                using (Pen p = new Pen(SystemColors.WindowText, 2))
                    g.DrawLine(p, 0, dropLineY, ClientSize.Width, dropLineY);
            }
            base.OnPaint(e);
        }

        private void DrawNode(Graphics g, TreeNodeAdv n, Rectangle rb, int row, bool showSel)
        {
            int x = rb.X + n.Level * Indent;
            int cy = rb.Y + rb.Height / 2;
            if (n.Nodes.Count > 0)
            {
                Rectangle box = new Rectangle(x + 4, cy - 4, 8, 8);
                g.FillRectangle(SystemBrushes.Window, box);
                g.DrawRectangle(SystemPens.ControlDark, box);
                g.DrawLine(SystemPens.WindowText, box.Left + 2, cy, box.Right - 2, cy);
                if (!n.Expanded)
                    g.DrawLine(SystemPens.WindowText, box.Left + 4, box.Top + 2, box.Left + 4, box.Bottom - 2);
            }
            x += Indent;
            if (showCheckBoxes)
            {
                Rectangle cb = new Rectangle(x + 1, cy - 6, 13, 13);
                ButtonState bs = n.CheckState == CheckState.Checked ? ButtonState.Checked : ButtonState.Normal;
                if (n.CheckState == CheckState.Indeterminate)
                    ControlPaint.DrawMixedCheckBox(g, cb, ButtonState.Checked | ButtonState.Inactive);
                else
                    ControlPaint.DrawCheckBox(g, cb, bs | ButtonState.Flat);
                x += 16;
            }
            if (leftImageList != null && n.LeftImageIndices.Length > 0)
            {
                int idx = n.LeftImageIndices[0];
                if (idx >= 0 && idx < leftImageList.Images.Count)
                    g.DrawImage(leftImageList.Images[idx], x, cy - leftImageList.ImageSize.Height / 2, leftImageList.ImageSize.Width, leftImageList.ImageSize.Height);
                x += leftImageList.ImageSize.Width + 2;
            }
            bool selected = selectedNodes.Contains(n) && showSel;
            bool highlight = n == dropHighlightNode;
            Size ts = TextRenderer.MeasureText(g, n.Text, Font);
            Rectangle tr = FullRowSelect ? Rectangle.FromLTRB(x, rb.Y, Math.Max(rb.Right, x + ts.Width + 4), rb.Bottom) : new Rectangle(x, rb.Y, ts.Width + 4, rb.Height);
            Color fore = ForeColor;
            if (selected || highlight)
            {
                bool active = Focused || ContainsFocus || highlight;
                g.FillRectangle(active ? SystemBrushes.Highlight : SystemBrushes.Control, tr);
                fore = active ? SystemColors.HighlightText : SystemColors.ControlText;
            }
            if (n != editNode)
                TextRenderer.DrawText(g, n.Text, Font, new Rectangle(x + 2, rb.Y, Math.Max(0, tr.Right - x - 2), rb.Height), fore, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine);
            if (n == focusNode && (Focused) && selectionMode != TreeSelectionMode.Single)
                ControlPaint.DrawFocusRectangle(g, tr);
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            if (IsEditing)
                EndEdit(false);
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }

        // ---------------- selection ----------------

        private void SetSelection(TreeNodeAdv[] nodes)
        {
            bool same = nodes.Length == selectedNodes.Count;
            for (int i = 0; same && i < nodes.Length; i++)
                same = selectedNodes[i] == nodes[i];
            if (same)
                return;
            TreeViewAdvCancelableSelectionEventArgs e = new TreeViewAdvCancelableSelectionEventArgs(nodes);
            if (BeforeSelect != null)
                BeforeSelect(this, e);
            if (e.Cancel)
                return;
            selectedNodes.Clear();
            foreach (TreeNodeAdv n in nodes)
                selectedNodes.Add(n);
            if (AfterSelect != null)
                AfterSelect(this, EventArgs.Empty);
        }

        private bool Multi { get { return selectionMode != TreeSelectionMode.Single; } }

        private void ClickSelect(TreeNodeAdv node, Keys mods)
        {
            if (Multi && (mods & Keys.Control) != 0)
            {
                List<TreeNodeAdv> list = new List<TreeNodeAdv>(selectedNodes.ToArray());
                if (list.Contains(node)) list.Remove(node); else list.Add(node);
                SetSelection(list.ToArray());
                anchorNode = node;
            }
            else if (Multi && (mods & Keys.Shift) != 0 && anchorNode != null && RowOf(anchorNode) >= 0)
            {
                int a = RowOf(anchorNode), b = RowOf(node);
                List<TreeNodeAdv> list = new List<TreeNodeAdv>();
                for (int i = Math.Min(a, b); i <= Math.Max(a, b); i++)
                {
                    TreeNodeAdv n = Rows[i];
                    if (selectionMode == TreeSelectionMode.MultiSelectSameLevel && n.Parent != anchorNode.Parent)
                        continue;
                    list.Add(n);
                }
                SetSelection(list.ToArray());
            }
            else
            {
                SetSelection(new TreeNodeAdv[] { node });
                anchorNode = node;
            }
            focusNode = node;
        }

        // ---------------- mouse ----------------

        private enum Part { None, PlusMinus, CheckBox, Label }

        private Part HitPart(TreeNodeAdv n, Point pt)
        {
            int row = RowOf(n);
            if (row < 0) return Part.None;
            Rectangle rb = RowBounds(row);
            int x = rb.X + n.Level * Indent;
            if (pt.X >= x && pt.X < x + Indent)
                return n.Nodes.Count > 0 ? Part.PlusMinus : Part.None;
            x += Indent;
            if (showCheckBoxes)
            {
                if (pt.X >= x && pt.X < x + 16)
                    return Part.CheckBox;
                x += 16;
            }
            if (pt.X >= x || FullRowSelect)
                return Part.Label;
            return Part.None;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            editTimer.Stop();
            if (IsEditing)
                EndEdit(false);
            if (!Focused)
                Focus();
            TreeNodeAdv n = GetNodeAtPoint(e.Location);
            downNode = n;
            downPoint = e.Location;
            dragStarted = false;
            downWasSelected = n != null && selectedNodes.Contains(n) && selectedNodes.Count == 1;
            if (n != null)
            {
                Part part = HitPart(n, e.Location);
                if (part == Part.PlusMinus && e.Button == MouseButtons.Left)
                {
                    n.Expanded = !n.Expanded;
                    downNode = null;
                }
                else if (part == Part.CheckBox && e.Button == MouseButtons.Left)
                {
                    n.CheckState = n.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
                    downNode = null;
                }
                else if (part != Part.None)
                {
                    if (e.Button == MouseButtons.Left && Multi && selectedNodes.Contains(n) && (ModifierKeys & (Keys.Control | Keys.Shift)) == 0)
                    {
                        // keep a multi-selection until the mouse goes up, so it can be dragged
                        focusNode = n;
                    }
                    else if (e.Button == MouseButtons.Left || !selectedNodes.Contains(n))
                        ClickSelect(n, ModifierKeys);
                }
                else
                    downNode = null;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (downNode != null && !dragStarted && e.Button != MouseButtons.None)
            {
                Size ds = SystemInformation.DragSize;
                if (Math.Abs(e.X - downPoint.X) > ds.Width || Math.Abs(e.Y - downPoint.Y) > ds.Height)
                {
                    dragStarted = true;
                    editTimer.Stop();
                    TreeNodeAdv[] items = selectedNodes.Contains(downNode) ? selectedNodes.ToArray() : new TreeNodeAdv[] { downNode };
                    TreeNodeAdv node = downNode;
                    downNode = null;
                    if (ItemDrag != null)
                        ItemDrag(this, new ItemDragEventArgs(e.Button, items));
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            TreeNodeAdv n = downNode;
            downNode = null;
            if (n != null && !dragStarted && e.Button == MouseButtons.Left && GetNodeAtPoint(e.Location) == n)
            {
                if (Multi && selectedNodes.Count > 1 && (ModifierKeys & (Keys.Control | Keys.Shift)) == 0)
                    ClickSelect(n, Keys.None);
                else if (downWasSelected && LabelEdit && HitPart(n, e.Location) == Part.Label)
                {
                    downNode = n;
                    editTimer.Start();
                }
            }
            base.OnMouseUp(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            editTimer.Stop();
            downNode = null;
            TreeNodeAdv n = GetNodeAtPoint(PointToClient(MousePosition));
            if (n != null && n.Nodes.Count > 0 && HitPart(n, PointToClient(MousePosition)) == Part.Label)
                n.Expanded = !n.Expanded;
            base.OnDoubleClick(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Invalidate();
        }

        // ---------------- keyboard ----------------

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Home: case Keys.End:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || IsEditing)
                return;
            List<TreeNodeAdv> r = Rows;
            TreeNodeAdv cur = focusNode ?? SelectedNode;
            int row = cur != null ? RowOf(cur) : -1;
            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (row > 0) KeySelect(r[row - 1], e.Shift);
                    else if (row < 0 && r.Count > 0) KeySelect(r[0], false);
                    break;
                case Keys.Down:
                    if (row >= 0 && row + 1 < r.Count) KeySelect(r[row + 1], e.Shift);
                    else if (row < 0 && r.Count > 0) KeySelect(r[0], false);
                    break;
                case Keys.Home:
                    if (r.Count > 0) KeySelect(r[0], e.Shift);
                    break;
                case Keys.End:
                    if (r.Count > 0) KeySelect(r[r.Count - 1], e.Shift);
                    break;
                case Keys.Left:
                    if (cur == null) break;
                    if (cur.Expanded && cur.Nodes.Count > 0) cur.Expanded = false;
                    else if (cur.Parent != null && cur.Parent != root) KeySelect(cur.Parent, false);
                    break;
                case Keys.Right:
                    if (cur == null) break;
                    if (!cur.Expanded && cur.Nodes.Count > 0) cur.Expanded = true;
                    else if (cur.Nodes.Count > 0) KeySelect(cur.Nodes[0], false);
                    break;
                case Keys.Space:
                    if (cur != null && showCheckBoxes)
                        cur.CheckState = cur.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
                    break;
                case Keys.F2:
                    if (cur != null && LabelEdit) BeginEdit(cur);
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void KeySelect(TreeNodeAdv n, bool shift)
        {
            ClickSelect(n, shift ? Keys.Shift : Keys.None);
            EnsureVisible(n);
        }

        // ---------------- label editing ----------------

        /// <summary>Starts editing the node's text in place (BeforeEdit may refuse).</summary>
        public void BeginEdit(TreeNodeAdv node)
        {
            if (node == null || IsEditing)
                return;
            TreeNodeAdvBeforeEditEventArgs be = new TreeNodeAdvBeforeEditEventArgs(node);
            if (BeforeEdit != null)
                BeforeEdit(this, be);
            if (be.Cancel)
                return;
            EnsureVisible(node);
            int row = RowOf(node);
            if (row < 0)
                return;
            if (editBox == null)
            {
                editBox = new TextBox();
                editBox.BorderStyle = BorderStyle.FixedSingle;
                editBox.KeyDown += EditBox_KeyDown;
                editBox.LostFocus += delegate { if (IsEditing) EndEdit(false); };
                Controls.Add(editBox);
            }
            editNode = node;
            Rectangle tb = TextBounds(node, row);
            editBox.Font = Font;
            editBox.Text = node.Text;
            editBox.Bounds = new Rectangle(tb.X, tb.Y, Math.Max(80, Math.Min(ClientSize.Width - tb.X, tb.Width + 40)), Math.Max(tb.Height, editBox.PreferredHeight));
            editBox.Visible = true;
            editBox.Focus();
            editBox.SelectAll();
            Invalidate();
        }

        private void EditBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                EndEdit(false);
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                EndEdit(true);
            }
        }

        /// <summary>Ends editing and keeps the typed text (NodeEditorValidating may refuse it).</summary>
        public void EndEdit()
        {
            EndEdit(false);
        }

        /// <summary>Ends editing; with cancel the typed text is dropped.</summary>
        public void EndEdit(bool cancel)
        {
            if (editNode == null)
                return;
            TreeNodeAdv node = editNode;
            if (!cancel)
            {
                string label = editBox.Text;
                if (label != node.Text)
                {
                    TreeNodeAdvCancelableEditEventArgs ve = new TreeNodeAdvCancelableEditEventArgs(node, label);
                    if (NodeEditorValidating != null)
                        NodeEditorValidating(this, ve);
                    if (ve.Cancel)
                    {
                        if (editBox.Visible && !editBox.Focused)
                            editBox.Focus();
                        return;
                    }
                    editNode = null;
                    HideEditor();
                    node.Text = ve.Label;
                    if (AfterEdit != null)
                        AfterEdit(this, new TreeNodeAdvEditEventArgs(node, ve.Label));
                    return;
                }
            }
            editNode = null;
            HideEditor();
        }

        private void HideEditor()
        {
            bool hadFocus = editBox.Focused;
            editBox.Visible = false;
            if (hadFocus)
                Focus();
            UpdateScrollSize();
            Invalidate();
        }

        // ---------------- drop highlight (used by TreeViewAdvDragHighlightTracker) ----------------

        internal void SetDropHighlight(TreeNodeAdv node, int lineY)
        {
            if (dropHighlightNode == node && dropLineY == lineY)
                return;
            dropHighlightNode = node;
            dropLineY = lineY;
            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                editTimer.Dispose();
                helpTextControl.Dispose();
                toolTipControl.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Shows where dragged nodes would drop on a tree: before, after or as last child of the node under the
    /// mouse, limited to the positions QueryAllowedPositionsForNode allows.
    /// </summary>
    public class TreeViewAdvDragHighlightTracker
    {
        private readonly TreeViewAdv tree;
        private TreeNodeAdv highlightNode;
        private TreeViewDropPositions dropPosition = TreeViewDropPositions.None;

        public TreeViewAdvDragHighlightTracker(TreeViewAdv tree)
        {
            this.tree = tree;
        }

        public event QueryAllowedPositionsEventHandler QueryAllowedPositionsForNode;

        public TreeNodeAdv HighlightNode { get { return highlightNode; } }

        public TreeViewDropPositions DropPosition { get { return dropPosition; } }

        /// <summary>Highlights node for a drop at the client point (null clears).</summary>
        public void SetHighlightNode(TreeNodeAdv node, Point ptClient)
        {
            if (node == null)
            {
                ClearHighlightNode();
                return;
            }
            Rectangle b = tree.NodeBounds(node);
            TreeViewDropPositions pos;
            if (b.IsEmpty || (ptClient.Y >= b.Top + b.Height / 4 && ptClient.Y < b.Bottom - b.Height / 4))
                pos = TreeViewDropPositions.NewNodeAsLastChild;
            else if (ptClient.Y < b.Top + b.Height / 4)
                pos = TreeViewDropPositions.NewNodeBeforeRelativeNode;
            else
                pos = TreeViewDropPositions.NewNodeAfterRelativeNode;
            QueryAllowedPositionsEventArgs e = new QueryAllowedPositionsEventArgs(node, pos);
            if (QueryAllowedPositionsForNode != null)
                QueryAllowedPositionsForNode(this, e);
            if ((e.AllowedPositions & pos) == 0)
            {
                if ((e.AllowedPositions & TreeViewDropPositions.NewNodeAsLastChild) != 0) pos = TreeViewDropPositions.NewNodeAsLastChild;
                else if ((e.AllowedPositions & TreeViewDropPositions.NewNodeAfterRelativeNode) != 0) pos = TreeViewDropPositions.NewNodeAfterRelativeNode;
                else if ((e.AllowedPositions & TreeViewDropPositions.NewNodeBeforeRelativeNode) != 0) pos = TreeViewDropPositions.NewNodeBeforeRelativeNode;
                else pos = TreeViewDropPositions.None;
            }
            highlightNode = pos == TreeViewDropPositions.None ? null : node;
            dropPosition = pos;
            bool showNode = highlightNode != null && (pos == TreeViewDropPositions.NewNodeAsLastChild || e.ShowSelectionHighlight);
            int lineY = pos == TreeViewDropPositions.NewNodeBeforeRelativeNode ? b.Top : pos == TreeViewDropPositions.NewNodeAfterRelativeNode ? b.Bottom - 1 : -1;
            tree.SetDropHighlight(showNode && pos == TreeViewDropPositions.NewNodeAsLastChild ? highlightNode : null, lineY);
        }

        public void ClearHighlightNode()
        {
            highlightNode = null;
            dropPosition = TreeViewDropPositions.None;
            tree.SetDropHighlight(null, -1);
        }
    }
}
