// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>
    /// The grid's data: counts, sizes, stored cell styles, base styles, cell models and the selection.
    /// What is not stored is asked for through the Query* events of the grid that shows the model.
    /// </summary>
    public class GridModel
    {
        internal GridControlBase control;
        private int rowCount, colCount;
        private readonly Dictionary<long, GridStyleInfo> data = new Dictionary<long, GridStyleInfo>();
        private readonly GridBaseStylesMap baseStylesMap;
        private readonly GridStyleInfo tableStyle = new GridStyleInfo();
        private readonly GridModelRowColSizeIndexer colWidths;
        private readonly GridModelRowColSizeIndexer rowHeights;
        private readonly GridModelRowColOperations rows = new GridModelRowColOperations();
        private readonly GridModelRowColOperations cols = new GridModelRowColOperations();
        private readonly GridModelOptions options = new GridModelOptions();
        private readonly GridCellModelCollection cellModels;
        private readonly GridModelSelections selections;

        public GridModel()
        {
            tableStyle.model = this;
            baseStylesMap = new GridBaseStylesMap(this);
            GridBaseStyle standard = new GridBaseStyle("Standard");
            GridBaseStyle header = new GridBaseStyle("Header");
            header.StyleInfo.CellType = "Header";
            header.StyleInfo.BackColor = SystemColors.Control;
            header.StyleInfo.HorizontalAlignment = GridHorizontalAlignment.Center;
            header.StyleInfo.VerticalAlignment = GridVerticalAlignment.Middle;
            GridBaseStyle rowHeader = new GridBaseStyle("Row Header");
            rowHeader.StyleInfo.BaseStyle = "Header";
            GridBaseStyle colHeader = new GridBaseStyle("Column Header");
            colHeader.StyleInfo.BaseStyle = "Header";
            baseStylesMap.AddRange(new GridBaseStyle[] { standard, header, rowHeader, colHeader });
            colWidths = new GridModelRowColSizeIndexer(this, false);
            rowHeights = new GridModelRowColSizeIndexer(this, true);
            rows.HeaderCount = 0;
            cols.HeaderCount = 0;
            cellModels = new GridCellModelCollection(this);
            selections = new GridModelSelections(this);
        }

        public GridBaseStylesMap BaseStylesMap { get { return baseStylesMap; } }
        public GridStyleInfo TableStyle { get { return tableStyle; } }
        public GridModelRowColSizeIndexer ColWidths { get { return colWidths; } }
        public GridModelRowColSizeIndexer RowHeights { get { return rowHeights; } }
        public GridModelRowColOperations Rows { get { return rows; } }
        public GridModelRowColOperations Cols { get { return cols; } }
        public GridModelOptions Options { get { return options; } }
        public GridCellModelCollection CellModels { get { return cellModels; } }
        public GridModelSelections Selections { get { return selections; } }

        internal int defaultRowHeight = 17;
        internal int defaultColWidth = 64;

        public int RowCount
        {
            get
            {
                GridRowColCountEventArgs e = new GridRowColCountEventArgs(rowCount);
                if (control != null)
                    control.RaiseQueryRowCount(e);
                return e.Handled ? e.Count : rowCount;
            }
            set
            {
                rowCount = Math.Max(0, value);
                Refresh();
            }
        }

        public int ColCount
        {
            get
            {
                GridRowColCountEventArgs e = new GridRowColCountEventArgs(colCount);
                if (control != null)
                    control.RaiseQueryColCount(e);
                return e.Handled ? e.Count : colCount;
            }
            set
            {
                colCount = Math.Max(0, value);
                Refresh();
            }
        }

        private static long Key(int row, int col)
        {
            return ((long)row << 32) | (uint)col;
        }

        /// <summary>
        /// The cell's style: the stored values, then what QueryCellInfo supplies. Changing a value of the
        /// returned style raises SaveCellInfo and, unless handled, stores the value with the cell.
        /// </summary>
        public GridStyleInfo this[int rowIndex, int colIndex]
        {
            get
            {
                GridStyleInfo style = new GridStyleInfo();
                style.model = this;
                style.implicitBase = rowIndex == 0 && colIndex > 0 ? "Column Header" : colIndex == 0 && rowIndex > 0 ? "Row Header" : rowIndex == 0 && colIndex == 0 ? "Header" : "Standard";
                GridStyleInfo stored;
                style.suppressChanged++;
                if (data.TryGetValue(Key(rowIndex, colIndex), out stored))
                    style.CopyFrom(stored);
                if (control != null)
                    control.RaiseQueryCellInfo(new GridQueryCellInfoEventArgs(rowIndex, colIndex, style));
                style.suppressChanged--;
                style.changed = delegate(GridStyleInfo s, string key) { SaveCellValue(rowIndex, colIndex, s, key); };
                return style;
            }
            set
            {
                GridStyleInfo style = this[rowIndex, colIndex];
                style.suppressChanged++;
                style.CopyFrom(value);
                style.suppressChanged--;
                SaveCellValue(rowIndex, colIndex, style, null);
            }
        }

        private void SaveCellValue(int rowIndex, int colIndex, GridStyleInfo style, string key)
        {
            GridSaveCellInfoEventArgs e = new GridSaveCellInfoEventArgs(rowIndex, colIndex, style);
            if (control != null)
                control.RaiseSaveCellInfo(e);
            if (!e.Handled)
            {
                GridStyleInfo stored;
                if (!data.TryGetValue(Key(rowIndex, colIndex), out stored))
                {
                    stored = new GridStyleInfo();
                    data[Key(rowIndex, colIndex)] = stored;
                }
                if (key == null)
                {
                    foreach (string k in style.Keys)
                        stored.SetRaw(k, style.GetRaw(k));
                }
                else
                    stored.SetRaw(key, style.GetRaw(key));
            }
            if (control != null)
                control.RefreshRange(GridRangeInfo.Cell(rowIndex, colIndex));
        }

        internal void OnStylesChanged()
        {
            Refresh();
        }

        internal void Refresh()
        {
            if (control != null)
                control.OnModelChanged();
        }

        internal void RaiseColWidthsChanged(GridRowColSizeChangedEventArgs e)
        {
            if (control != null)
                control.RaiseColWidthsChanged(e);
        }

        internal void RaiseRowHeightsChanged(GridRowColSizeChangedEventArgs e)
        {
            if (control != null)
                control.RaiseRowHeightsChanged(e);
        }

        internal int QuerySize(bool isRow, int index, int stored)
        {
            GridRowColSizeEventArgs e = new GridRowColSizeEventArgs(index, stored);
            if (control != null)
            {
                if (isRow)
                    control.RaiseQueryRowHeight(e);
                else
                    control.RaiseQueryColWidth(e);
            }
            return e.Handled ? e.Size : stored;
        }
    }

    /// <summary>Row or column options of the model.</summary>
    public class GridModelRowColOperations
    {
        private int frozenCount;
        private int headerCount;

        /// <summary>Rows (columns) after the header that do not scroll.</summary>
        public int FrozenCount
        {
            get { return frozenCount; }
            set { frozenCount = Math.Max(0, value); }
        }

        /// <summary>Index of the last header row (column); 0 means one header.</summary>
        public int HeaderCount
        {
            get { return headerCount; }
            set { headerCount = Math.Max(0, value); }
        }
    }

    public class GridModelOptions
    {
        private GridControllerOptions controllerOptions = GridControllerOptions.All;
        private GridResizeCellsBehavior resizeRowsBehavior = GridResizeCellsBehavior.ResizeSingle;
        private GridResizeCellsBehavior resizeColsBehavior = GridResizeCellsBehavior.ResizeSingle;

        public GridControllerOptions ControllerOptions
        {
            get { return controllerOptions; }
            set { controllerOptions = value; }
        }

        public GridResizeCellsBehavior ResizeRowsBehavior
        {
            get { return resizeRowsBehavior; }
            set { resizeRowsBehavior = value; }
        }

        public GridResizeCellsBehavior ResizeColsBehavior
        {
            get { return resizeColsBehavior; }
            set { resizeColsBehavior = value; }
        }
    }

    /// <summary>Column widths (or row heights) by index: QueryColWidth answers first, then set sizes, then the default.</summary>
    public class GridModelRowColSizeIndexer
    {
        private readonly GridModel model;
        private readonly bool isRow;
        private readonly Dictionary<int, int> dictionary = new Dictionary<int, int>();

        internal GridModelRowColSizeIndexer(GridModel model, bool isRow)
        {
            this.model = model;
            this.isRow = isRow;
        }

        /// <summary>The sizes set through this indexer.</summary>
        public Dictionary<int, int> Dictionary { get { return dictionary; } }

        public int DefaultSize
        {
            get { return isRow ? model.defaultRowHeight : model.defaultColWidth; }
            set
            {
                if (isRow) model.defaultRowHeight = value; else model.defaultColWidth = value;
                model.Refresh();
            }
        }

        internal int GetStored(int index)
        {
            int v;
            return dictionary.TryGetValue(index, out v) ? v : DefaultSize;
        }

        public int this[int index]
        {
            get { return Math.Max(0, model.QuerySize(isRow, index, GetStored(index))); }
            set
            {
                SetSize(index, value);
                RaiseChanged(index, index);
            }
        }

        private void SetSize(int index, int value)
        {
            dictionary[index] = Math.Max(0, value);
        }

        private void RaiseChanged(int from, int to)
        {
            for (int i = from; i <= to; i++)
                if (!dictionary.ContainsKey(i))
                    dictionary[i] = this[i];
            int[] values = new int[to - from + 1];
            for (int i = from; i <= to; i++)
                values[i - from] = GetStored(i);
            GridRowColSizeChangedEventArgs e = new GridRowColSizeChangedEventArgs(isRow ? GridRangeInfo.Rows(from, to) : GridRangeInfo.Cols(from, to), values);
            if (isRow)
                model.RaiseRowHeightsChanged(e);
            else
                model.RaiseColWidthsChanged(e);
            model.Refresh();
        }

        /// <summary>Sets the sizes of the rows (columns) in range so their cells' contents fit.</summary>
        public void ResizeToFit(GridRangeInfo range, GridResizeToFitOptions options)
        {
            if (range == null || range.IsEmpty)
                return;
            int rowCount = model.RowCount, colCount = model.ColCount;
            GridRangeInfo cells = range.ExpandRange(0, 0, rowCount, colCount);
            int from = isRow ? cells.Top : cells.Left;
            int to = isRow ? cells.Bottom : cells.Right;
            int changedFrom = int.MaxValue, changedTo = int.MinValue;
            using (Bitmap bmp = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                for (int i = from; i <= to; i++)
                {
                    int best = 0;
                    // A cell range measures its own cells; whole rows/columns measure every cell across.
                    int oFrom = isRow ? cells.Left : cells.Top;
                    int oTo = isRow ? cells.Right : cells.Bottom;
                    if (!range.IsCells)
                    {
                        oFrom = 0;
                        oTo = isRow ? colCount : rowCount;
                    }
                    bool withHeader = (options & (GridResizeToFitOptions.IncludeHeaders | GridResizeToFitOptions.IgnoreWidthsSmallerThanHeader)) != 0;
                    for (int o = withHeader && oFrom > 0 ? -1 : oFrom; o <= oTo; o = o < 0 ? oFrom : o + 1)
                    {
                        int header = o < 0 ? 0 : o;
                        int r = isRow ? i : header, c = isRow ? header : i;
                        GridStyleInfo style = model[r, c];
                        GridCellModelBase cm = model.CellModels[style.CellType];
                        if (cm == null)
                            continue;
                        Size s = cm.QueryPrefferedClientSize(g, r, c, style, isRow ? GridQueryBounds.Height : GridQueryBounds.Width);
                        int size = (isRow ? s.Height : s.Width) + 6;
                        if (size > best)
                            best = size;
                    }
                    if (best == 0)
                        continue;
                    if ((options & GridResizeToFitOptions.NoShrinkSize) != 0 && best < this[i])
                        continue;
                    SetSize(i, best);
                    changedFrom = Math.Min(changedFrom, i);
                    changedTo = Math.Max(changedTo, i);
                }
            }
            if (changedTo >= changedFrom)
                RaiseChanged(changedFrom, changedTo);
        }
    }

    /// <summary>The cell models by cell type name.</summary>
    public class GridCellModelCollection
    {
        private readonly GridModel model;
        private readonly Dictionary<string, GridCellModelBase> models = new Dictionary<string, GridCellModelBase>(StringComparer.OrdinalIgnoreCase);

        internal GridCellModelCollection(GridModel model)
        {
            this.model = model;
        }

        private GridCellModelBase Builtin(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "textbox": return new GridTextBoxCellModel(model);
                case "static": return new GridStaticCellModel(model);
                case "header": return new GridHeaderCellModel(model);
                case "columnheadercell": return new GridSortColumnHeaderCellModel(model);
                case "progressbar": return new GridProgressBarCellModel(model);
                default: return null;
            }
        }

        /// <summary>The model for the cell type; unknown names give the text box model.</summary>
        public GridCellModelBase this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                    name = "TextBox";
                GridCellModelBase m;
                if (models.TryGetValue(name, out m))
                    return m;
                m = Builtin(name);
                if (m == null)
                    return this["TextBox"];
                models[name] = m;
                return m;
            }
        }

        public void Add(string name, GridCellModelBase cellModel)
        {
            models[name] = cellModel;
            if (model.control != null)
                model.control.CellRenderers.Remove(name);
            model.Refresh();
        }

        public bool ContainsKey(string name)
        {
            return models.ContainsKey(name) || Builtin(name) != null;
        }
    }

    /// <summary>The selected ranges of the grid.</summary>
    public class GridModelSelections
    {
        private readonly GridModel model;
        private readonly GridRangeInfoList ranges = new GridRangeInfoList();

        internal GridModelSelections(GridModel model)
        {
            this.model = model;
        }

        public GridRangeInfoList Ranges { get { return ranges; } }

        public int Count { get { return ranges.Count; } }

        private bool Changing(GridRangeInfo range, GridSelectionReason reason)
        {
            GridSelectionChangingEventArgs e = new GridSelectionChangingEventArgs(range, reason);
            if (model.control != null)
                model.control.RaiseSelectionChanging(e);
            return !e.Cancel;
        }

        private void Changed(GridRangeInfo range, GridSelectionReason reason)
        {
            if (model.control != null)
            {
                model.control.RaiseSelectionChanged(new GridSelectionChangedEventArgs(range, reason));
                model.control.Invalidate();
            }
        }

        public void Add(GridRangeInfo range)
        {
            AddRange(range, GridSelectionReason.SelectRange);
        }

        internal bool AddRange(GridRangeInfo range, GridSelectionReason reason)
        {
            if (range == null || range.IsEmpty)
                return false;
            if (!Changing(range, reason))
                return false;
            ranges.Add(range);
            Changed(range, reason);
            return true;
        }

        public void Clear()
        {
            ClearRanges(GridSelectionReason.Clear);
        }

        internal bool ClearRanges(GridSelectionReason reason)
        {
            if (ranges.Count == 0)
                return true;
            if (!Changing(GridRangeInfo.Empty, reason))
                return false;
            ranges.Clear();
            Changed(GridRangeInfo.Empty, reason);
            return true;
        }

        /// <summary>Takes the rows of range out of the selection.</summary>
        internal bool RemoveRows(int top, int bottom, GridSelectionReason reason)
        {
            GridRangeInfo range = GridRangeInfo.Rows(top, bottom);
            if (!Changing(range, reason))
                return false;
            GridRangeInfoList kept = new GridRangeInfoList();
            foreach (GridRangeInfo r in ranges)
            {
                if (!r.IsRows || r.Bottom < top || r.Top > bottom)
                {
                    if (!r.IsRows && r.IntersectsWith(range))
                        continue;
                    kept.Add(r);
                    continue;
                }
                if (r.Top < top) kept.Add(GridRangeInfo.Rows(r.Top, top - 1));
                if (r.Bottom > bottom) kept.Add(GridRangeInfo.Rows(bottom + 1, r.Bottom));
            }
            ranges.Clear();
            ranges.AddRange(kept);
            Changed(range, reason);
            return true;
        }

        /// <summary>The selected ranges; false when nothing is selected.</summary>
        public bool GetSelectedRanges(out GridRangeInfoList rangeList, bool considerCurrentCell)
        {
            rangeList = ranges.Clone();
            if (rangeList.Count == 0 && considerCurrentCell && model.control != null && model.control.CurrentCell.HasCurrentCell)
                rangeList.Add(GridRangeInfo.Cell(model.control.CurrentCell.RowIndex, model.control.CurrentCell.ColIndex));
            return rangeList.Count > 0;
        }

        /// <summary>
        /// The selected rows as row ranges: row ranges as they are, the rows of cell ranges, all data rows for
        /// a table range. With considerCurrentCell and nothing selected, the current cell's row.
        /// </summary>
        public GridRangeInfoList GetSelectedRows(bool considerCurrentCell, bool fullRowsOnly)
        {
            GridRangeInfoList list = new GridRangeInfoList();
            int rowCount = model.RowCount;
            int headerRows = model.Rows.HeaderCount + 1;
            foreach (GridRangeInfo r in ranges)
            {
                switch (r.RangeType)
                {
                    case GridRangeInfoType.Rows:
                        list.Add(r);
                        break;
                    case GridRangeInfoType.Table:
                        if (rowCount >= headerRows)
                            list.Add(GridRangeInfo.Rows(headerRows, rowCount));
                        break;
                    case GridRangeInfoType.Cells:
                        if (!fullRowsOnly || (r.Left <= 1 && r.Right >= model.ColCount))
                            list.Add(GridRangeInfo.Rows(r.Top, r.Bottom));
                        break;
                }
            }
            if (list.Count == 0 && considerCurrentCell && model.control != null && model.control.CurrentCell.HasCurrentCell)
                list.Add(GridRangeInfo.Row(model.control.CurrentCell.RowIndex));
            return list;
        }
    }
}
