// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// A grid drawn by this control. Row 0 holds the column headers and column 0 the row headers; rows from 1
    /// and columns from 1 hold cells. Cell styles come from the model (stored values and QueryCellInfo),
    /// cells are drawn and take the mouse through their cell type's renderer.
    /// </summary>
    public class GridControlBase : Control, ISupportInitialize
    {
        private readonly GridModel model;
        private readonly GridCurrentCell currentCell;
        private readonly GridCellRendererCollection cellRenderers;
        private readonly GridProperties properties;
        private readonly GridViewLayout viewLayout;
        private readonly VScrollBar vbar = new VScrollBar();
        private readonly HScrollBar hbar = new HScrollBar();
        private int topRowIndex = 1, leftColIndex = 1;
        private int updateCount;
        private bool layoutValid;
        private readonly List<int[]> visRows = new List<int[]>();
        private readonly List<int[]> visCols = new List<int[]>();

        private GridSelectionFlags allowSelection = GridSelectionFlags.Row | GridSelectionFlags.Column | GridSelectionFlags.Table | GridSelectionFlags.Cell | GridSelectionFlags.Multiple | GridSelectionFlags.Shift | GridSelectionFlags.Keyboard | GridSelectionFlags.AlphaBlend;
        private SelectionMode listBoxSelectionMode = SelectionMode.None;
        private GridCellActivateAction activateCurrentCellBehavior = GridCellActivateAction.DblClickOnCell;
        private Color alphaBlendSelectionColor = Color.FromArgb(64, SystemColors.Highlight);
        private GridDirectionType enterKeyBehavior = GridDirectionType.None;

        // mouse state
        private readonly GridResizeCellsMouseController resizeController;
        private readonly GridSelectCellsMouseController selectController;
        private readonly GridCellMouseController cellController;
        private IMouseController activeController;
        private int downRow = -1, downCol = -1;
        private int anchorRow = -1;
        private int lastDragRow = -1;
        private bool dragSelect;
        private int hoverRow = -1, hoverCol = -1;
        private GridCellRendererBase hoverRenderer;

        public GridControlBase()
        {
            model = new GridModel();
            model.control = this;
            currentCell = new GridCurrentCell(this);
            cellRenderers = new GridCellRendererCollection(this);
            properties = new GridProperties(this);
            viewLayout = new GridViewLayout(this);
            resizeController = new GridResizeCellsMouseController(this);
            selectController = new GridSelectCellsMouseController(this);
            cellController = new GridCellMouseController(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            vbar.Dock = DockStyle.Right;
            hbar.Dock = DockStyle.Bottom;
            vbar.Visible = false;
            hbar.Visible = false;
            vbar.Scroll += delegate { TopRowIndex = vbar.Value; };
            hbar.Scroll += delegate { LeftColIndex = hbar.Value; };
            Controls.Add(vbar);
            Controls.Add(hbar);
            TabStop = true;
        }

        // ---------------- model and parts ----------------

        [Browsable(false)]
        public GridModel Model { get { return model; } }
        [Browsable(false)]
        public GridCellModelCollection CellModels { get { return model.CellModels; } }
        [Browsable(false)]
        public GridCellRendererCollection CellRenderers { get { return cellRenderers; } }
        public GridBaseStylesMap BaseStylesMap { get { return model.BaseStylesMap; } }
        public GridStyleInfo TableStyle { get { return model.TableStyle; } }
        public GridProperties Properties { get { return properties; } }
        [Browsable(false)]
        public GridModelSelections Selections { get { return model.Selections; } }
        [Browsable(false)]
        public GridCurrentCell CurrentCell { get { return currentCell; } }
        [Browsable(false)]
        public bool HasCurrentCellInfo { get { return currentCell.HasCurrentCell; } }
        [Browsable(false)]
        public GridViewLayout ViewLayout { get { return viewLayout; } }
        public GridModelRowColSizeIndexer ColWidths { get { return model.ColWidths; } }
        public GridModelRowColSizeIndexer RowHeights { get { return model.RowHeights; } }

        public GridStyleInfo this[int rowIndex, int colIndex]
        {
            get { return model[rowIndex, colIndex]; }
            set { model[rowIndex, colIndex] = value; }
        }

        public int RowCount
        {
            get { return model.RowCount; }
            set { model.RowCount = value; }
        }

        public int ColCount
        {
            get { return model.ColCount; }
            set { model.ColCount = value; }
        }

        public int DefaultRowHeight
        {
            get { return model.RowHeights.DefaultSize; }
            set { model.RowHeights.DefaultSize = value; }
        }

        public int DefaultColWidth
        {
            get { return model.ColWidths.DefaultSize; }
            set { model.ColWidths.DefaultSize = value; }
        }

        public GridSelectionFlags AllowSelection
        {
            get { return allowSelection; }
            set { allowSelection = value; }
        }

        public SelectionMode ListBoxSelectionMode
        {
            get { return listBoxSelectionMode; }
            set { listBoxSelectionMode = value; }
        }

        public GridCellActivateAction ActivateCurrentCellBehavior
        {
            get { return activateCurrentCellBehavior; }
            set { activateCurrentCellBehavior = value; }
        }

        public GridControllerOptions ControllerOptions
        {
            get { return model.Options.ControllerOptions; }
            set { model.Options.ControllerOptions = value; }
        }

        public Color AlphaBlendSelectionColor
        {
            get { return alphaBlendSelectionColor; }
            set { alphaBlendSelectionColor = value; Invalidate(); }
        }

        public GridDirectionType EnterKeyBehavior
        {
            get { return enterKeyBehavior; }
            set { enterKeyBehavior = value; }
        }

        public GridBorderStyle DefaultGridBorderStyle { get; set; }
        public GridRefreshCurrentCellBehavior RefreshCurrentCellBehavior { get; set; }
        public bool HorizontalThumbTrack { get; set; }
        public bool VerticalThumbTrack { get; set; }
        public bool HScrollPixel { get; set; }
        public bool VScrollPixel { get; set; }
        public bool SmartSizeBox { get; set; }
        public bool ThemesEnabled { get; set; }
        public bool IgnoreReadOnly { get; set; }

        private GridScrollbarMode hScrollBehavior = GridScrollbarMode.Automatic;
        private GridScrollbarMode vScrollBehavior = GridScrollbarMode.Automatic;

        public GridScrollbarMode HScrollBehavior
        {
            get { return hScrollBehavior; }
            set { hScrollBehavior = value; InvalidateLayout(); }
        }

        public GridScrollbarMode VScrollBehavior
        {
            get { return vScrollBehavior; }
            set { vScrollBehavior = value; InvalidateLayout(); }
        }

        private BorderStyle borderStyle = BorderStyle.None;

        public BorderStyle BorderStyle
        {
            get { return borderStyle; }
            set { borderStyle = value; RecreateHandle(); }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                if (borderStyle == BorderStyle.FixedSingle)
                    cp.Style |= 0x00800000; // WS_BORDER
                else if (borderStyle == BorderStyle.Fixed3D)
                    cp.ExStyle |= 0x00000200; // WS_EX_CLIENTEDGE
                return cp;
            }
        }

        public void BeginInit()
        {
            updateCount++;
        }

        public void EndInit()
        {
            updateCount = Math.Max(0, updateCount - 1);
            InvalidateLayout();
        }

        // ---------------- events ----------------

        public event GridQueryCellInfoEventHandler QueryCellInfo;
        public event GridSaveCellInfoEventHandler SaveCellInfo;
        public event GridRowColCountEventHandler QueryRowCount;
        public event GridRowColCountEventHandler QueryColCount;
        public event GridRowColSizeEventHandler QueryColWidth;
        public event GridRowColSizeEventHandler QueryRowHeight;
        public event GridRowColSizeChangedEventHandler ColWidthsChanged;
        public event GridRowColSizeChangedEventHandler RowHeightsChanged;
        public event GridSelectionChangingEventHandler SelectionChanging;
        public event GridSelectionChangedEventHandler SelectionChanged;
        public event GridCellClickEventHandler CellClick;
        public event GridDrawCellEventHandler CellDrawn;
        public event GridPrepareViewStyleInfoEventHandler PrepareViewStyleInfo;
        public event GridCurrentCellActivatingEventHandler CurrentCellActivating;
        public event EventHandler CurrentCellActivated;
        public event CancelEventHandler CurrentCellValidating;
        public event CancelEventHandler CurrentCellAcceptedChanges;
        public event KeyPressEventHandler CurrentCellKeyPress;
        public event GridResizingColumnsEventHandler ResizingColumns;
        public event GridCellButtonClickedEventHandler CellButtonClicked;
        public event GridCutPasteEventHandler ClipboardCanCut;

        private bool Guard(Action a)
        {
            try
            {
                a();
                return true;
            }
            catch (Exception ex)
            {
                if (!Syncfusion.Windows.Forms.ExceptionManager.RaiseExceptionCatched(this, ex))
                    throw;
                return false;
            }
        }

        internal void RaiseQueryCellInfo(GridQueryCellInfoEventArgs e) { if (QueryCellInfo != null) Guard(delegate { QueryCellInfo(this, e); }); }
        internal void RaiseSaveCellInfo(GridSaveCellInfoEventArgs e) { if (SaveCellInfo != null) Guard(delegate { SaveCellInfo(this, e); }); }
        internal void RaiseQueryRowCount(GridRowColCountEventArgs e) { if (QueryRowCount != null) Guard(delegate { QueryRowCount(this, e); }); }
        internal void RaiseQueryColCount(GridRowColCountEventArgs e) { if (QueryColCount != null) Guard(delegate { QueryColCount(this, e); }); }
        internal void RaiseQueryColWidth(GridRowColSizeEventArgs e) { if (QueryColWidth != null) Guard(delegate { QueryColWidth(this, e); }); }
        internal void RaiseQueryRowHeight(GridRowColSizeEventArgs e) { if (QueryRowHeight != null) Guard(delegate { QueryRowHeight(this, e); }); }
        internal void RaiseColWidthsChanged(GridRowColSizeChangedEventArgs e) { if (ColWidthsChanged != null) ColWidthsChanged(this, e); }
        internal void RaiseRowHeightsChanged(GridRowColSizeChangedEventArgs e) { if (RowHeightsChanged != null) RowHeightsChanged(this, e); }
        internal void RaiseSelectionChanging(GridSelectionChangingEventArgs e) { if (SelectionChanging != null) SelectionChanging(this, e); }
        internal void RaiseSelectionChanged(GridSelectionChangedEventArgs e) { if (SelectionChanged != null) SelectionChanged(this, e); }
        internal void RaiseCellButtonClicked(GridCellButtonClickedEventArgs e) { if (CellButtonClicked != null) CellButtonClicked(this, e); }
        internal bool RaiseCurrentCellActivating(GridCurrentCellActivatingEventArgs e) { if (CurrentCellActivating != null) CurrentCellActivating(this, e); return !e.Cancel; }
        internal void RaiseCurrentCellActivated() { if (CurrentCellActivated != null) CurrentCellActivated(this, EventArgs.Empty); }
        internal bool RaiseCurrentCellValidating() { CancelEventArgs e = new CancelEventArgs(); if (CurrentCellValidating != null) CurrentCellValidating(this, e); return !e.Cancel; }
        internal void RaiseCurrentCellAcceptedChanges() { if (CurrentCellAcceptedChanges != null) CurrentCellAcceptedChanges(this, new CancelEventArgs()); }

        /// <summary>Cuts the current cell's text to the clipboard, unless ClipboardCanCut refuses or the cell is read-only.</summary>
        private void Cut()
        {
            GridCutPasteEventArgs e = new GridCutPasteEventArgs();
            e.Result = true;
            if (ClipboardCanCut != null)
                ClipboardCanCut(this, e);
            if (!e.Result)
                return;
            GridStyleInfo style = model[currentCell.RowIndex, currentCell.ColIndex];
            if (style.ReadOnly)
                return;
            string text = style.Text;
            if (text.Length > 0)
                Clipboard.SetText(text);
            style.Text = string.Empty;
        }

        // ---------------- styles and renderers ----------------

        /// <summary>The style a cell is drawn with: the model's style, then what its renderer and PrepareViewStyleInfo change.</summary>
        public GridStyleInfo GetViewStyleInfo(int rowIndex, int colIndex)
        {
            GridStyleInfo style = model[rowIndex, colIndex];
            style.changed = null;
            GridPrepareViewStyleInfoEventArgs e = new GridPrepareViewStyleInfoEventArgs(rowIndex, colIndex, style);
            GridCellRendererBase r = cellRenderers[style.CellType];
            r.OnPrepareViewStyleInfo(e);
            if (PrepareViewStyleInfo != null)
                PrepareViewStyleInfo(this, e);
            return style;
        }

        internal GridCellRendererBase GetCellRenderer(int rowIndex, int colIndex)
        {
            return cellRenderers[model[rowIndex, colIndex].CellType];
        }

        // ---------------- layout ----------------

        internal int HeaderRows { get { return model.Rows.HeaderCount + 1; } }
        internal int HeaderCols { get { return model.Cols.HeaderCount + 1; } }
        private int FixedRows { get { return HeaderRows + model.Rows.FrozenCount; } }
        private int FixedCols { get { return HeaderCols + model.Cols.FrozenCount; } }

        internal void OnModelChanged()
        {
            InvalidateLayout();
        }

        private void InvalidateLayout()
        {
            layoutValid = false;
            if (updateCount == 0)
                Invalidate();
        }

        private Rectangle CellsArea
        {
            get
            {
                Rectangle r = ClientRectangle;
                if (vbar.Visible) r.Width -= vbar.Width;
                if (hbar.Visible) r.Height -= hbar.Height;
                return r;
            }
        }

        private void EnsureLayout()
        {
            if (layoutValid)
                return;
            layoutValid = true;
            int rowCount = model.RowCount, colCount = model.ColCount;
            if (topRowIndex > rowCount) topRowIndex = Math.Max(FixedRows, rowCount);
            if (topRowIndex < FixedRows) topRowIndex = FixedRows;
            if (leftColIndex > colCount) leftColIndex = Math.Max(FixedCols, colCount);
            if (leftColIndex < FixedCols) leftColIndex = FixedCols;

            for (int pass = 0; pass < 2; pass++)
            {
                Rectangle area = CellsArea;
                Fill(visRows, true, rowCount, FixedRows, topRowIndex, area.Height);
                Fill(visCols, false, colCount, FixedCols, leftColIndex, area.Width);
                bool needV = vScrollBehavior != GridScrollbarMode.Disabled && (topRowIndex > FixedRows || !AllFit(true, rowCount, area.Height));
                bool needH = hScrollBehavior != GridScrollbarMode.Disabled && (leftColIndex > FixedCols || !AllFit(false, colCount, area.Width));
                if (needV == vbar.Visible && needH == hbar.Visible)
                    break;
                vbar.Visible = needV;
                hbar.Visible = needH;
            }
            UpdateScrollBar(vbar, FixedRows, rowCount, topRowIndex, visRows);
            UpdateScrollBar(hbar, FixedCols, colCount, leftColIndex, visCols);
        }

        private void UpdateScrollBar(ScrollBar bar, int min, int count, int value, List<int[]> vis)
        {
            if (!bar.Visible)
                return;
            int shown = 0;
            foreach (int[] v in vis)
                if (v[0] >= min && v[3] == 1)
                    shown++;
            bar.Minimum = min;
            bar.Maximum = Math.Max(min, count);
            bar.LargeChange = Math.Max(1, shown);
            bar.SmallChange = 1;
            bar.Value = Math.Max(bar.Minimum, Math.Min(value, bar.Maximum));
        }

        private bool AllFit(bool rows, int count, int extent)
        {
            int total = 0;
            for (int i = 0; i <= count; i++)
            {
                total += rows ? model.RowHeights[i] : model.ColWidths[i];
                if (total > extent)
                    return false;
            }
            return true;
        }

        // entries: index, start, size, fully visible (1/0)
        private void Fill(List<int[]> list, bool rows, int count, int fixedCount, int first, int extent)
        {
            list.Clear();
            int pos = 0;
            for (int i = 0; i < fixedCount && i <= count; i++)
            {
                int size = rows ? model.RowHeights[i] : model.ColWidths[i];
                if (size <= 0) continue;
                list.Add(new int[] { i, pos, size, pos + size <= extent ? 1 : 0 });
                pos += size;
            }
            for (int i = first; i <= count && pos < extent; i++)
            {
                int size = rows ? model.RowHeights[i] : model.ColWidths[i];
                if (size <= 0) continue;
                list.Add(new int[] { i, pos, size, pos + size <= extent ? 1 : 0 });
                pos += size;
            }
        }

        internal List<int[]> VisibleRows { get { EnsureLayout(); return visRows; } }
        internal List<int[]> VisibleCols { get { EnsureLayout(); return visCols; } }

        /// <summary>The first scrolled row shown below the header (and frozen) rows.</summary>
        [Browsable(false)]
        public int TopRowIndex
        {
            get { EnsureLayout(); return topRowIndex; }
            set
            {
                int v = Math.Max(FixedRows, Math.Min(value, Math.Max(FixedRows, model.RowCount)));
                if (v == topRowIndex)
                    return;
                topRowIndex = v;
                InvalidateLayout();
                MoveEditor();
            }
        }

        /// <summary>The first scrolled column shown right of the header (and frozen) columns.</summary>
        [Browsable(false)]
        public int LeftColIndex
        {
            get { EnsureLayout(); return leftColIndex; }
            set
            {
                int v = Math.Max(FixedCols, Math.Min(value, Math.Max(FixedCols, model.ColCount)));
                if (v == leftColIndex)
                    return;
                leftColIndex = v;
                InvalidateLayout();
                MoveEditor();
            }
        }

        private void MoveEditor()
        {
            if (currentCell.IsEditing)
                currentCell.EndEdit();
        }

        private static int[] Find(List<int[]> list, int index)
        {
            foreach (int[] v in list)
                if (v[0] == index)
                    return v;
            return null;
        }

        /// <summary>The client rectangle of the visible part of range (Empty when none of it is visible).</summary>
        public Rectangle RangeInfoToRectangle(GridRangeInfo range)
        {
            EnsureLayout();
            if (range == null || range.IsEmpty || visRows.Count == 0 || visCols.Count == 0)
                return Rectangle.Empty;
            Rectangle result = Rectangle.Empty;
            foreach (int[] r in visRows)
            {
                if (range.IsRows || range.IsCells)
                    if (r[0] < range.Top || r[0] > range.Bottom) continue;
                foreach (int[] c in visCols)
                {
                    if (range.IsCols || range.IsCells)
                        if (c[0] < range.Left || c[0] > range.Right) continue;
                    Rectangle cell = new Rectangle(c[1], r[1], c[2], r[2]);
                    result = result.IsEmpty ? cell : Rectangle.Union(result, cell);
                }
            }
            return result;
        }

        /// <summary>The cell at a client point; false (and -1) when the point is outside the cells.</summary>
        public bool PointToRowCol(Point pt, out int rowIndex, out int colIndex)
        {
            return PointToRowCol(pt, out rowIndex, out colIndex, 0);
        }

        /// <summary>
        /// The cell at a client point. With allowOutside -1 a point right of or below the last cell still
        /// gives the nearest row and column (and false).
        /// </summary>
        public bool PointToRowCol(Point pt, out int rowIndex, out int colIndex, int allowOutside)
        {
            EnsureLayout();
            rowIndex = colIndex = -1;
            Rectangle area = CellsArea;
            foreach (int[] r in visRows)
                if (pt.Y >= r[1] && pt.Y < r[1] + r[2]) { rowIndex = r[0]; break; }
            foreach (int[] c in visCols)
                if (pt.X >= c[1] && pt.X < c[1] + c[2]) { colIndex = c[0]; break; }
            bool hit = rowIndex >= 0 && colIndex >= 0 && area.Contains(pt);
            if (!hit && allowOutside == -1)
            {
                if (rowIndex < 0 && visRows.Count > 0 && pt.Y >= visRows[visRows.Count - 1][1]) rowIndex = visRows[visRows.Count - 1][0];
                if (colIndex < 0 && visCols.Count > 0 && pt.X >= visCols[visCols.Count - 1][1]) colIndex = visCols[visCols.Count - 1][0];
            }
            if (!hit && allowOutside != -1)
                rowIndex = colIndex = -1;
            return hit;
        }

        /// <summary>Scrolls so that the top left cell of range is visible.</summary>
        public bool ScrollCellInView(GridRangeInfo range)
        {
            EnsureLayout();
            if (range == null || range.IsEmpty)
                return false;
            bool changed = false;
            if (!range.IsCols && range.Top >= FixedRows)
            {
                if (range.Top < topRowIndex) { TopRowIndex = range.Top; changed = true; }
                else
                {
                    int[] v = Find(VisibleRows, range.Top);
                    while ((v == null || v[3] == 0) && topRowIndex < range.Top)
                    {
                        TopRowIndex = topRowIndex + 1;
                        changed = true;
                        v = Find(VisibleRows, range.Top);
                    }
                }
            }
            if (!range.IsRows && range.Left >= FixedCols)
            {
                if (range.Left < leftColIndex) { LeftColIndex = range.Left; changed = true; }
                else
                {
                    int[] v = Find(VisibleCols, range.Left);
                    while ((v == null || v[3] == 0) && leftColIndex < range.Left)
                    {
                        LeftColIndex = leftColIndex + 1;
                        changed = true;
                        v = Find(VisibleCols, range.Left);
                    }
                }
            }
            return changed;
        }

        /// <summary>Redraws the cells of range.</summary>
        public void RefreshRange(GridRangeInfo range)
        {
            RefreshRange(range, GridRangeOptions.None);
        }

        public void RefreshRange(GridRangeInfo range, GridRangeOptions options)
        {
            Rectangle r = RangeInfoToRectangle(range);
            if (!r.IsEmpty && updateCount == 0)
                Invalidate(r);
        }

        /// <summary>Forgets what was asked through the Query events, so they are asked again.</summary>
        public void ResetVolatileData()
        {
            InvalidateLayout();
            if (currentCell.HasCurrentCell && (currentCell.RowIndex > model.RowCount || currentCell.ColIndex > model.ColCount))
                currentCell.Deactivate();
        }

        /// <summary>A Graphics for drawing on the grid's cells area.</summary>
        public Graphics CreateGridGraphics()
        {
            Graphics g = CreateGraphics();
            g.SetClip(CellsArea);
            return g;
        }

        public void BeginUpdate()
        {
            updateCount++;
        }

        public void EndUpdate()
        {
            EndUpdate(false);
        }

        public void EndUpdate(bool update)
        {
            updateCount = Math.Max(0, updateCount - 1);
            if (updateCount == 0)
            {
                layoutValid = false;
                Invalidate();
                if (update)
                    Update();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            InvalidateLayout();
        }

        private ToolTip errorTip;

        internal void ShowValidationError(string message)
        {
            if (string.IsNullOrEmpty(message) || !IsHandleCreated)
                return;
            if (errorTip == null)
                errorTip = new ToolTip();
            Rectangle r = RangeInfoToRectangle(currentCell.RangeInfo);
            errorTip.Show(message, this, r.Left, r.Bottom, 3000);
        }

        // ---------------- painting ----------------

        protected override void OnPaint(PaintEventArgs e)
        {
            if (updateCount > 0)
                return;
            layoutValid = false;
            EnsureLayout();
            Graphics g = e.Graphics;
            using (Brush b = new SolidBrush(properties.BackgroundColor))
                g.FillRectangle(b, ClientRectangle);
            Rectangle area = CellsArea;
            g.SetClip(area);
            bool alpha = (allowSelection & GridSelectionFlags.AlphaBlend) != 0;
            // A cell drawn may raise events whose handlers lay the grid out again: walk copies.
            foreach (int[] r in visRows.ToArray())
            {
                foreach (int[] c in visCols.ToArray())
                {
                    Rectangle cell = new Rectangle(c[1], r[1], c[2], r[2]);
                    if (!cell.IntersectsWith(e.ClipRectangle))
                        continue;
                    int row = r[0], col = c[0];
                    Guard(delegate { DrawCell(g, cell, row, col, alpha); });
                }
            }
            if (Focused && currentCell.HasCurrentCell && !currentCell.IsEditing)
            {
                Rectangle cc = RangeInfoToRectangle(GridRangeInfo.Cell(currentCell.RowIndex, currentCell.ColIndex));
                if (!cc.IsEmpty)
                {
                    cc.Inflate(-1, -1);
                    cc.Width -= 1;
                    cc.Height -= 1;
                    ControlPaint.DrawFocusRectangle(g, cc);
                }
            }
            g.ResetClip();
            base.OnPaint(e);
        }

        private void DrawCell(Graphics g, Rectangle cell, int row, int col, bool alpha)
        {
            GridStyleInfo style = GetViewStyleInfo(row, col);
            GridCellRendererBase renderer = cellRenderers[style.CellType];
            Region clip = g.Clip;
            g.SetClip(cell, System.Drawing.Drawing2D.CombineMode.Intersect);
            renderer.Draw(g, cell, row, col, style);
            if (row >= HeaderRows && col >= HeaderCols && model.Selections.Ranges.AnyRangeContains(GridRangeInfo.Cell(row, col))
                && !(currentCell.IsEditing && currentCell.RowIndex == row && currentCell.ColIndex == col))
            {
                using (Brush b = new SolidBrush(alpha ? alphaBlendSelectionColor : Color.FromArgb(128, SystemColors.Highlight)))
                    g.FillRectangle(b, cell);
            }
            if (CellDrawn != null)
                CellDrawn(this, new GridDrawCellEventArgs(g, renderer, cell, row, col, style));
            g.Clip = clip;
        }

        // ---------------- mouse ----------------

        /// <summary>Which controller would take the mouse at this point: resizing, a cell, or the selection.</summary>
        public bool HitTest(Point pt, MouseButtons button, int clicks, out IMouseController controller)
        {
            controller = null;
            int row, col;
            if (ResizeColumnAt(pt) >= 0)
            {
                controller = resizeController;
                return true;
            }
            if (!PointToRowCol(pt, out row, out col))
                return false;
            GridCellRendererBase r = GetCellRenderer(row, col);
            if (r.RaiseHitTest(row, col, new MouseEventArgs(button, clicks, pt.X, pt.Y, 0), null) != 0)
            {
                controller = cellController;
                return true;
            }
            controller = selectController;
            return true;
        }

        /// <summary>The column whose right border is under pt in the header rows, or -1.</summary>
        internal int ResizeColumnAt(Point pt)
        {
            if ((ControllerOptions & GridControllerOptions.ResizeCells) == 0)
                return -1;
            EnsureLayout();
            int headerBottom = 0;
            foreach (int[] r in visRows)
                if (r[0] < HeaderRows)
                    headerBottom = Math.Max(headerBottom, r[1] + r[2]);
            if (pt.Y < 0 || pt.Y >= headerBottom)
                return -1;
            foreach (int[] c in visCols)
            {
                int right = c[1] + c[2];
                if (Math.Abs(pt.X - right) <= 3)
                    return c[0];
            }
            return -1;
        }

        private int resizeCol = -1, resizeStartX, resizeStartWidth, resizeLineX = -1;

        internal void ResizeMouseDown(MouseEventArgs e)
        {
            resizeCol = ResizeColumnAt(e.Location);
            resizeStartX = e.X;
            resizeStartWidth = model.ColWidths[resizeCol];
            if (ResizingColumns != null)
            {
                GridResizingColumnsEventArgs re = new GridResizingColumnsEventArgs(GridRangeInfo.Col(resizeCol), GridResizeCellsReason.MouseDown, resizeStartWidth);
                ResizingColumns(this, re);
                if (re.Cancel)
                    resizeCol = -1;
            }
        }

        internal void ResizeMouseMove(MouseEventArgs e)
        {
            if (resizeCol < 0)
                return;
            int[] c = Find(VisibleCols, resizeCol);
            if (c == null)
                return;
            DrawResizeLine();
            resizeLineX = Math.Max(c[1] + 2, c[1] + resizeStartWidth + e.X - resizeStartX);
            DrawResizeLine();
        }

        private void DrawResizeLine()
        {
            if (resizeLineX < 0)
                return;
            Point a = PointToScreen(new Point(resizeLineX, 0));
            Point b = PointToScreen(new Point(resizeLineX, CellsArea.Height));
            ControlPaint.DrawReversibleLine(a, b, properties.ResizingCellsLinesColor);
        }

        internal void ResizeMouseUp(MouseEventArgs e)
        {
            DrawResizeLine();
            resizeLineX = -1;
            if (resizeCol < 0)
                return;
            int col = resizeCol;
            resizeCol = -1;
            int width = Math.Max(2, resizeStartWidth + e.X - resizeStartX);
            GridResizingColumnsEventArgs re = new GridResizingColumnsEventArgs(GridRangeInfo.Col(col), GridResizeCellsReason.MouseUp, width);
            if (ResizingColumns != null)
                ResizingColumns(this, re);
            if (!re.Cancel)
                model.ColWidths[col] = re.Width;
        }

        internal void ResizeCancel()
        {
            DrawResizeLine();
            resizeLineX = -1;
            resizeCol = -1;
        }

        private bool RowSelectionOn
        {
            get { return listBoxSelectionMode != SelectionMode.None || (allowSelection & GridSelectionFlags.Row) != 0; }
        }

        private bool MultiOn
        {
            get
            {
                if (listBoxSelectionMode != SelectionMode.None)
                    return listBoxSelectionMode == SelectionMode.MultiExtended || listBoxSelectionMode == SelectionMode.MultiSimple;
                return (allowSelection & GridSelectionFlags.Multiple) != 0;
            }
        }

        internal void SelectMouseDown(MouseEventArgs e)
        {
            int row, col;
            dragSelect = false;
            if (!PointToRowCol(e.Location, out row, out col))
                return;
            if (row < HeaderRows)
                return;
            int cellCol = col >= HeaderCols ? col : (currentCell.HasCurrentCell ? currentCell.ColIndex : FirstDataCol());
            currentCell.MoveTo(row, cellCol);
            if (!RowSelectionOn || e.Button != MouseButtons.Left && model.Selections.Ranges.AnyRangeContains(GridRangeInfo.Row(row)))
                return;
            Keys mods = Control.ModifierKeys;
            if ((mods & Keys.Control) != 0 && MultiOn)
            {
                if (model.Selections.Ranges.AnyRangeContains(GridRangeInfo.Row(row)))
                    model.Selections.RemoveRows(row, row, GridSelectionReason.MouseDown);
                else
                    model.Selections.AddRange(GridRangeInfo.Rows(row, row), GridSelectionReason.MouseDown);
                anchorRow = row;
            }
            else if ((mods & Keys.Shift) != 0 && MultiOn && anchorRow >= HeaderRows)
            {
                if (model.Selections.ClearRanges(GridSelectionReason.MouseDown))
                    model.Selections.AddRange(GridRangeInfo.Rows(anchorRow, row), GridSelectionReason.MouseDown);
            }
            else
            {
                bool wasSelected = model.Selections.Ranges.AnyRangeContains(GridRangeInfo.Row(row));
                if (model.Selections.ClearRanges(GridSelectionReason.MouseDown))
                    model.Selections.AddRange(GridRangeInfo.Rows(row, row), GridSelectionReason.MouseDown);
                anchorRow = row;
                dragSelect = !wasSelected && MultiOn && e.Button == MouseButtons.Left;
                lastDragRow = row;
            }
        }

        private int FirstDataCol()
        {
            return Math.Min(HeaderCols, Math.Max(0, model.ColCount));
        }

        internal void SelectMouseMove(MouseEventArgs e)
        {
            if (!dragSelect || e.Button != MouseButtons.Left)
                return;
            int row, col;
            PointToRowCol(e.Location, out row, out col, -1);
            if (row < HeaderRows || row == lastDragRow)
                return;
            lastDragRow = row;
            if (model.Selections.ClearRanges(GridSelectionReason.MouseMove))
                model.Selections.AddRange(GridRangeInfo.Rows(anchorRow, row), GridSelectionReason.MouseMove);
            ScrollCellInView(GridRangeInfo.Row(row));
        }

        internal void SelectMouseUp(MouseEventArgs e)
        {
            dragSelect = false;
        }

        internal void CellMouseDown(MouseEventArgs e)
        {
            if (downRow >= HeaderRows && downCol >= HeaderCols)
                currentCell.MoveTo(downRow, downCol);
            GetCellRenderer(downRow, downCol).RaiseMouseDown(downRow, downCol, e);
        }

        internal void CellMouseMove(MouseEventArgs e)
        {
            GetCellRenderer(downRow, downCol).RaiseMouseMove(downRow, downCol, e);
        }

        internal void CellMouseUp(MouseEventArgs e)
        {
            GetCellRenderer(downRow, downCol).RaiseMouseUp(downRow, downCol, e);
        }

        internal void CellCancel()
        {
            if (downRow >= 0 && downCol >= 0)
                GetCellRenderer(downRow, downCol).RaiseCancelMode(downRow, downCol);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (!Focused && !ContainsFocus)
                Focus();
            int row, col;
            PointToRowCol(e.Location, out row, out col);
            if (currentCell.IsEditing && (row != currentCell.RowIndex || col != currentCell.ColIndex))
            {
                if (!currentCell.EndEdit())
                {
                    base.OnMouseDown(e);
                    return;
                }
            }
            downRow = row;
            downCol = col;
            IMouseController controller;
            HitTest(e.Location, e.Button, e.Clicks, out controller);
            activeController = controller;
            if (activeController != null)
            {
                Capture = true;
                activeController.MouseDown(e);
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (activeController != null)
                activeController.MouseMove(e);
            else
                TrackHover(e.Location);
            base.OnMouseMove(e);
        }

        private ToolTip cellTip;

        private void TrackHover(Point pt)
        {
            int row, col;
            bool hit = PointToRowCol(pt, out row, out col);
            if (!hit) row = col = -1;
            if (row != hoverRow || col != hoverCol)
            {
                if (hoverRenderer != null)
                    hoverRenderer.RaiseMouseHoverLeave(hoverRow, hoverCol, EventArgs.Empty);
                hoverRow = row;
                hoverCol = col;
                hoverRenderer = hit ? GetCellRenderer(row, col) : null;
                if (hoverRenderer != null)
                    hoverRenderer.RaiseMouseHoverEnter(row, col);
                string tip = hit ? GetViewStyleInfo(row, col).CellTipText : string.Empty;
                if (!string.IsNullOrEmpty(tip) || cellTip != null)
                {
                    if (cellTip == null)
                        cellTip = new ToolTip();
                    cellTip.SetToolTip(this, string.IsNullOrEmpty(tip) ? null : tip);
                }
            }
            else if (hoverRenderer != null && hoverRenderer.ButtonList.Count > 0)
                RefreshRange(GridRangeInfo.Cell(row, col));
            Cursor cursor = Cursors.Default;
            if (ResizeColumnAt(pt) >= 0)
                cursor = Cursors.VSplit;
            else if (hoverRenderer != null)
                cursor = hoverRenderer.RaiseGetCursor(row, col) ?? Cursors.Default;
            if (Cursor != cursor)
                Cursor = cursor;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            IMouseController controller = activeController;
            activeController = null;
            Capture = false;
            if (controller != null)
                controller.MouseUp(e);
            int row, col;
            PointToRowCol(e.Location, out row, out col);
            if (controller != resizeController && row == downRow && col == downCol && row >= 0 && col >= 0)
            {
                GridCellClickEventArgs ce = new GridCellClickEventArgs(row, col, e);
                if (CellClick != null)
                    CellClick(this, ce);
                if (!ce.Cancel && activateCurrentCellBehavior == GridCellActivateAction.ClickOnCell && e.Button == MouseButtons.Left
                    && currentCell.RowIndex == row && currentCell.ColIndex == col && !currentCell.IsEditing)
                    currentCell.BeginEdit();
            }
            base.OnMouseUp(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            Point pt = PointToClient(Control.MousePosition);
            int col = ResizeColumnAt(pt);
            if (col >= 0)
            {
                GridResizingColumnsEventArgs re = new GridResizingColumnsEventArgs(GridRangeInfo.Col(col), GridResizeCellsReason.DoubleClick, model.ColWidths[col]);
                if (ResizingColumns != null)
                    ResizingColumns(this, re);
                if (!re.Cancel)
                    model.ColWidths.ResizeToFit(GridRangeInfo.Col(col), GridResizeToFitOptions.None);
            }
            else if (activateCurrentCellBehavior == GridCellActivateAction.DblClickOnCell)
            {
                int row, c;
                if (PointToRowCol(pt, out row, out c) && row == currentCell.RowIndex && c == currentCell.ColIndex && !currentCell.IsEditing)
                    currentCell.BeginEdit();
            }
            base.OnDoubleClick(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (hoverRenderer != null)
                hoverRenderer.RaiseMouseHoverLeave(hoverRow, hoverCol, e);
            hoverRenderer = null;
            hoverRow = hoverCol = -1;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseCaptureChanged(EventArgs e)
        {
            if (activeController != null && !Capture)
            {
                IMouseController c = activeController;
                activeController = null;
                c.CancelMode();
            }
            base.OnMouseCaptureChanged(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            TopRowIndex = TopRowIndex - e.Delta / 120 * SystemInformation.MouseWheelScrollLines;
            base.OnMouseWheel(e);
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

        // ---------------- keyboard ----------------

        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right:
                case Keys.PageUp: case Keys.PageDown: case Keys.Home: case Keys.End: case Keys.Enter:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled || currentCell.IsEditing)
                return;
            int row = currentCell.HasCurrentCell ? currentCell.RowIndex : HeaderRows - 1;
            int col = currentCell.HasCurrentCell ? currentCell.ColIndex : FirstDataCol();
            int rowCount = model.RowCount;
            int page = Math.Max(1, VisibleRows.Count - FixedRows);
            switch (e.KeyCode)
            {
                case Keys.Up: KeyMove(Math.Max(HeaderRows, row - 1), col, e.Shift); break;
                case Keys.Down: KeyMove(Math.Min(rowCount, row + 1), col, e.Shift); break;
                case Keys.PageUp: KeyMove(Math.Max(HeaderRows, row - page), col, e.Shift); break;
                case Keys.PageDown: KeyMove(Math.Min(rowCount, row + page), col, e.Shift); break;
                case Keys.Left: KeyMove(row, Math.Max(HeaderCols, col - 1), false); break;
                case Keys.Right: KeyMove(row, Math.Min(model.ColCount, col + 1), false); break;
                case Keys.F2:
                    currentCell.BeginEdit();
                    break;
                case Keys.Enter:
                    MoveByEnterKey();
                    break;
                case Keys.X:
                    if (!e.Control || !currentCell.HasCurrentCell)
                        return;
                    Cut();
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }

        private void KeyMove(int row, int col, bool shift)
        {
            if (row < HeaderRows || col < 0 || row > model.RowCount)
                return;
            if (!currentCell.MoveTo(row, col))
                return;
            ScrollCellInView(GridRangeInfo.Cell(row, col));
            if (!RowSelectionOn || (allowSelection & GridSelectionFlags.Keyboard) == 0 && listBoxSelectionMode == SelectionMode.None)
                return;
            if (shift && MultiOn && anchorRow >= HeaderRows)
            {
                if (model.Selections.ClearRanges(GridSelectionReason.ArrowKey))
                    model.Selections.AddRange(GridRangeInfo.Rows(anchorRow, row), GridSelectionReason.ArrowKey);
            }
            else
            {
                if (model.Selections.ClearRanges(GridSelectionReason.ArrowKey))
                    model.Selections.AddRange(GridRangeInfo.Rows(row, row), GridSelectionReason.ArrowKey);
                anchorRow = row;
            }
        }

        /// <summary>Moves the current cell the way EnterKeyBehavior says.</summary>
        internal void MoveByEnterKey()
        {
            if (!currentCell.HasCurrentCell)
                return;
            int row = currentCell.RowIndex, col = currentCell.ColIndex;
            switch (enterKeyBehavior)
            {
                case GridDirectionType.Down: KeyMove(Math.Min(model.RowCount, row + 1), col, false); break;
                case GridDirectionType.Up: KeyMove(Math.Max(HeaderRows, row - 1), col, false); break;
                case GridDirectionType.Right: KeyMove(row, Math.Min(model.ColCount, col + 1), false); break;
                case GridDirectionType.Left: KeyMove(row, Math.Max(HeaderCols, col - 1), false); break;
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (currentCell.HasCurrentCell && CurrentCellKeyPress != null)
                CurrentCellKeyPress(this, e);
            if (!e.Handled && !currentCell.IsEditing && currentCell.HasCurrentCell && !char.IsControl(e.KeyChar)
                && activateCurrentCellBehavior != GridCellActivateAction.None)
            {
                if (currentCell.BeginEdit(e.KeyChar.ToString()))
                    e.Handled = true;
            }
            base.OnKeyPress(e);
        }
    }

    /// <summary>The grid control with its own model.</summary>
    public class GridControl : GridControlBase
    {
    }

    /// <summary>A grid used as a list (the stand-in shows it as a plain grid).</summary>
    public class GridListControl : GridControl
    {
    }

    /// <summary>The renderers of one grid, one per cell type, made by the cell type's model when first needed.</summary>
    public class GridCellRendererCollection
    {
        private readonly GridControlBase grid;
        private readonly Dictionary<string, GridCellRendererBase> renderers = new Dictionary<string, GridCellRendererBase>(StringComparer.OrdinalIgnoreCase);

        internal GridCellRendererCollection(GridControlBase grid)
        {
            this.grid = grid;
        }

        public GridCellRendererBase this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                    name = "TextBox";
                GridCellRendererBase r;
                if (!renderers.TryGetValue(name, out r))
                {
                    r = grid.Model.CellModels[name].CreateRenderer(grid);
                    renderers[name] = r;
                }
                return r;
            }
        }

        internal void Remove(string name)
        {
            renderers.Remove(name);
        }
    }

    /// <summary>What part of the grid is on screen.</summary>
    public class GridViewLayout
    {
        private readonly GridControlBase grid;

        internal GridViewLayout(GridControlBase grid)
        {
            this.grid = grid;
        }

        private static int Last(List<int[]> list)
        {
            int last = -1;
            foreach (int[] v in list)
                if (v[3] == 1 || last < 0)
                    last = v[0];
            return last;
        }

        /// <summary>The last row that is wholly visible.</summary>
        public int LastVisibleRow { get { return Last(grid.VisibleRows); } }

        /// <summary>The last column that is wholly visible.</summary>
        public int LastVisibleCol { get { return Last(grid.VisibleCols); } }

        /// <summary>The scrolled cells on screen, from TopRowIndex/LeftColIndex to the last visible row/column.</summary>
        public GridRangeInfo VisibleCellsRange
        {
            get
            {
                int lr = LastVisibleRow, lc = LastVisibleCol;
                if (lr < 0 || lc < 0)
                    return GridRangeInfo.Empty;
                return GridRangeInfo.Cells(grid.TopRowIndex, grid.LeftColIndex, Math.Max(grid.TopRowIndex, lr), Math.Max(grid.LeftColIndex, lc));
            }
        }
    }

    /// <summary>Colours of the grid as a whole; the ...String properties take colour names.</summary>
    public class GridProperties
    {
        private readonly GridControlBase grid;
        private Color backgroundColor = SystemColors.AppWorkspace;
        private Color gridLineColor = SystemColors.ControlDark;
        private Color fixedLinesColor = SystemColors.WindowFrame;
        private Color resizingCellsLinesColor = SystemColors.WindowText;

        internal GridProperties(GridControlBase grid)
        {
            this.grid = grid;
        }

        private static Color FromName(string name)
        {
            return Color.FromName(name);
        }

        public Color BackgroundColor { get { return backgroundColor; } set { backgroundColor = value; grid.Invalidate(); } }
        public string BackgroundColorString { get { return backgroundColor.Name; } set { BackgroundColor = FromName(value); } }
        public Color GridLineColor { get { return gridLineColor; } set { gridLineColor = value; grid.Invalidate(); } }
        public string GridLineColorString { get { return gridLineColor.Name; } set { GridLineColor = FromName(value); } }
        public Color FixedLinesColor { get { return fixedLinesColor; } set { fixedLinesColor = value; grid.Invalidate(); } }
        public string FixedLinesColorString { get { return fixedLinesColor.Name; } set { FixedLinesColor = FromName(value); } }
        public Color ResizingCellsLinesColor { get { return resizingCellsLinesColor; } set { resizingCellsLinesColor = value; } }
        public string ResizingCellsLinesColorString { get { return resizingCellsLinesColor.Name; } set { ResizingCellsLinesColor = FromName(value); } }
    }

    /// <summary>The grid's current cell and its editing.</summary>
    public class GridCurrentCell
    {
        private readonly GridControlBase grid;
        private int rowIndex = -1, colIndex = -1;
        private bool isEditing;
        private bool inEndEdit;
        private GridCellRendererBase renderer;

        internal GridCurrentCell(GridControlBase grid)
        {
            this.grid = grid;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public bool HasCurrentCell { get { return rowIndex >= 0 && colIndex >= 0; } }
        public bool IsEditing { get { return isEditing; } }
        public bool IsModified { get { return isEditing && renderer != null && renderer.IsModified; } }

        /// <summary>The current cell as a range.</summary>
        public GridRangeInfo RangeInfo
        {
            get { return HasCurrentCell ? GridRangeInfo.Cell(rowIndex, colIndex) : GridRangeInfo.Empty; }
        }

        /// <summary>Why the last validation failed; shown to the user by the grid when CurrentCellValidating cancels.</summary>
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { errorMessage = value; }
        }

        private string errorMessage = string.Empty;

        public GridCellRendererBase Renderer
        {
            get { return HasCurrentCell ? grid.GetCellRenderer(rowIndex, colIndex) : null; }
        }

        /// <summary>Makes (row, col) the current cell; CurrentCellActivating may refuse. Ends an edit first.</summary>
        public bool MoveTo(int row, int col)
        {
            if (row == rowIndex && col == colIndex)
                return true;
            if (!EndEdit())
                return false;
            GridCurrentCellActivatingEventArgs e = new GridCurrentCellActivatingEventArgs(row, col);
            if (!grid.RaiseCurrentCellActivating(e))
                return false;
            GridRangeInfo old = GridRangeInfo.Cell(rowIndex, colIndex);
            rowIndex = e.RowIndex;
            colIndex = e.ColIndex;
            grid.RefreshRange(old);
            grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
            grid.RaiseCurrentCellActivated();
            return true;
        }

        internal void Deactivate()
        {
            if (isEditing && renderer != null)
                renderer.StopEditing();
            isEditing = false;
            rowIndex = colIndex = -1;
        }

        /// <summary>Starts editing the current cell unless it is read-only or disabled.</summary>
        public void BeginEdit()
        {
            BeginEdit(null);
        }

        internal bool BeginEdit(string initialText)
        {
            if (!HasCurrentCell || isEditing)
                return false;
            GridStyleInfo style = grid.GetViewStyleInfo(rowIndex, colIndex);
            if (style.ReadOnly || !style.Enabled)
                return false;
            renderer = grid.GetCellRenderer(rowIndex, colIndex);
            isEditing = true;
            renderer.StartEditing(rowIndex, colIndex, initialText);
            grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
            return true;
        }

        /// <summary>
        /// Ends editing: a changed value is validated (CurrentCellValidating), saved into the cell (SaveCellInfo) and
        /// announced (CurrentCellAcceptedChanges). False when validation refused it.
        /// </summary>
        public bool EndEdit()
        {
            if (!isEditing || inEndEdit)
                return true;
            inEndEdit = true;
            try
            {
                if (renderer.IsModified)
                {
                    errorMessage = string.Empty;
                    if (!grid.RaiseCurrentCellValidating())
                    {
                        grid.ShowValidationError(errorMessage);
                        return false;
                    }
                    string text = renderer.EditedText;
                    grid.Model[rowIndex, colIndex].Text = text;
                    grid.RaiseCurrentCellAcceptedChanges();
                }
                renderer.StopEditing();
                isEditing = false;
                grid.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
                return true;
            }
            finally
            {
                inEndEdit = false;
            }
        }

        /// <summary>Drops what was typed; the cell keeps editing with its old value.</summary>
        public void RejectChanges()
        {
            if (isEditing && renderer != null)
                renderer.ResetEditor();
        }
    }

    /// <summary>Resizes columns by their header border.</summary>
    public class GridResizeCellsMouseController : IMouseController
    {
        private readonly GridControlBase grid;

        internal GridResizeCellsMouseController(GridControlBase grid)
        {
            this.grid = grid;
        }

        public string Name { get { return "ResizeCells"; } }
        public Cursor Cursor { get { return Cursors.VSplit; } }
        public int HitTest(MouseEventArgs e, IMouseController controller) { return grid.ResizeColumnAt(e.Location) >= 0 ? 1 : 0; }
        public void MouseDown(MouseEventArgs e) { grid.ResizeMouseDown(e); }
        public void MouseMove(MouseEventArgs e) { grid.ResizeMouseMove(e); }
        public void MouseUp(MouseEventArgs e) { grid.ResizeMouseUp(e); }
        public void CancelMode() { grid.ResizeCancel(); }
    }

    /// <summary>Moves the current cell and selects rows with the mouse.</summary>
    public class GridSelectCellsMouseController : IMouseController
    {
        private readonly GridControlBase grid;

        internal GridSelectCellsMouseController(GridControlBase grid)
        {
            this.grid = grid;
        }

        public string Name { get { return "SelectCells"; } }
        public Cursor Cursor { get { return Cursors.Default; } }
        public int HitTest(MouseEventArgs e, IMouseController controller) { int r, c; return grid.PointToRowCol(e.Location, out r, out c) ? 1 : 0; }
        public void MouseDown(MouseEventArgs e) { grid.SelectMouseDown(e); }
        public void MouseMove(MouseEventArgs e) { grid.SelectMouseMove(e); }
        public void MouseUp(MouseEventArgs e) { grid.SelectMouseUp(e); }
        public void CancelMode() { grid.SelectMouseUp(null); }
    }

    /// <summary>Hands the mouse to the cell renderer under it.</summary>
    public class GridCellMouseController : IMouseController
    {
        private readonly GridControlBase grid;

        internal GridCellMouseController(GridControlBase grid)
        {
            this.grid = grid;
        }

        public string Name { get { return "ClickCells"; } }
        public Cursor Cursor { get { return Cursors.Default; } }
        public int HitTest(MouseEventArgs e, IMouseController controller) { return 1; }
        public void MouseDown(MouseEventArgs e) { grid.CellMouseDown(e); }
        public void MouseMove(MouseEventArgs e) { grid.CellMouseMove(e); }
        public void MouseUp(MouseEventArgs e) { grid.CellMouseUp(e); }
        public void CancelMode() { grid.CellCancel(); }
    }
}
