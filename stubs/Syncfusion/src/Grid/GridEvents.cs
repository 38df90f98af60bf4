// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Grid
{
    public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);
    public delegate void GridSaveCellInfoEventHandler(object sender, GridSaveCellInfoEventArgs e);
    public delegate void GridRowColCountEventHandler(object sender, GridRowColCountEventArgs e);
    public delegate void GridRowColSizeEventHandler(object sender, GridRowColSizeEventArgs e);
    public delegate void GridRowColSizeChangedEventHandler(object sender, GridRowColSizeChangedEventArgs e);
    public delegate void GridSelectionChangingEventHandler(object sender, GridSelectionChangingEventArgs e);
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);
    public delegate void GridDrawCellEventHandler(object sender, GridDrawCellEventArgs e);
    public delegate void GridCurrentCellActivatingEventHandler(object sender, GridCurrentCellActivatingEventArgs e);
    public delegate void GridResizingColumnsEventHandler(object sender, GridResizingColumnsEventArgs e);
    public delegate void GridCellButtonClickedEventHandler(object sender, GridCellButtonClickedEventArgs e);
    public delegate void GridCutPasteEventHandler(object sender, GridCutPasteEventArgs e);
    public delegate void GridPrepareViewStyleInfoEventHandler(object sender, GridPrepareViewStyleInfoEventArgs e);

    /// <summary>Asks for a cell's style; the handler fills e.Style and may set Handled.</summary>
    public class GridQueryCellInfoEventArgs : HandledEventArgs
    {
        private readonly int rowIndex, colIndex;
        private GridStyleInfo style;

        public GridQueryCellInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.style = style;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public GridStyleInfo Style { get { return style; } set { style = value; } }
    }

    /// <summary>A cell's style was changed; a handler that stores it sets Handled.</summary>
    public class GridSaveCellInfoEventArgs : HandledEventArgs
    {
        private readonly int rowIndex, colIndex;
        private readonly GridStyleInfo style;

        public GridSaveCellInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.style = style;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public GridStyleInfo Style { get { return style; } }
    }

    public class GridRowColCountEventArgs : HandledEventArgs
    {
        private int count;

        public GridRowColCountEventArgs(int count)
        {
            this.count = count;
        }

        public int Count { get { return count; } set { count = value; } }
    }

    public class GridRowColSizeEventArgs : HandledEventArgs
    {
        private readonly int index;
        private int size;

        public GridRowColSizeEventArgs(int index, int size)
        {
            this.index = index;
            this.size = size;
        }

        public int Index { get { return index; } }
        public int Size { get { return size; } set { size = value; } }
    }

    public class GridRowColSizeChangedEventArgs : EventArgs
    {
        private readonly GridRangeInfo range;
        private readonly int[] values;

        public GridRowColSizeChangedEventArgs(GridRangeInfo range, int[] values)
        {
            this.range = range;
            this.values = values;
        }

        public GridRangeInfo Range { get { return range; } }
        public int From { get { return range.IsRows ? range.Top : range.Left; } }
        public int To { get { return range.IsRows ? range.Bottom : range.Right; } }
        public int[] Values { get { return values; } }
    }

    public class GridSelectionChangingEventArgs : CancelEventArgs
    {
        private readonly GridRangeInfo range;
        private readonly GridSelectionReason reason;

        public GridSelectionChangingEventArgs(GridRangeInfo range, GridSelectionReason reason)
        {
            this.range = range;
            this.reason = reason;
        }

        /// <summary>The range that is about to be selected; Empty when the selection is about to be cleared.</summary>
        public GridRangeInfo Range { get { return range; } }
        public GridSelectionReason Reason { get { return reason; } }
    }

    public class GridSelectionChangedEventArgs : EventArgs
    {
        private readonly GridRangeInfo range;
        private readonly GridSelectionReason reason;

        public GridSelectionChangedEventArgs(GridRangeInfo range, GridSelectionReason reason)
        {
            this.range = range;
            this.reason = reason;
        }

        public GridRangeInfo Range { get { return range; } }
        public GridSelectionReason Reason { get { return reason; } }
    }

    public class GridCellClickEventArgs : CancelEventArgs
    {
        private readonly int rowIndex, colIndex;
        private readonly MouseEventArgs mouseEventArgs;

        public GridCellClickEventArgs(int rowIndex, int colIndex, MouseEventArgs e)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            mouseEventArgs = e;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public MouseEventArgs MouseEventArgs { get { return mouseEventArgs; } }
    }

    /// <summary>A cell was drawn (CellDrawn); handlers may draw over it.</summary>
    public class GridDrawCellEventArgs : HandledEventArgs
    {
        private readonly Graphics graphics;
        private readonly Rectangle bounds;
        private readonly int rowIndex, colIndex;
        private readonly GridStyleInfo style;
        private readonly GridCellRendererBase renderer;

        public GridDrawCellEventArgs(Graphics graphics, GridCellRendererBase renderer, Rectangle bounds, int rowIndex, int colIndex, GridStyleInfo style)
        {
            this.graphics = graphics;
            this.renderer = renderer;
            this.bounds = bounds;
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.style = style;
        }

        public Graphics Graphics { get { return graphics; } }
        public Rectangle Bounds { get { return bounds; } }
        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public GridStyleInfo Style { get { return style; } }
        public GridCellRendererBase Renderer { get { return renderer; } }
    }

    public class GridCurrentCellActivatingEventArgs : CancelEventArgs
    {
        private int rowIndex, colIndex;

        public GridCurrentCellActivatingEventArgs(int rowIndex, int colIndex)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
        }

        public int RowIndex { get { return rowIndex; } set { rowIndex = value; } }
        public int ColIndex { get { return colIndex; } set { colIndex = value; } }
    }

    public class GridResizingColumnsEventArgs : CancelEventArgs
    {
        private readonly GridRangeInfo columns;
        private readonly GridResizeCellsReason reason;
        private int width;

        public GridResizingColumnsEventArgs(GridRangeInfo columns, GridResizeCellsReason reason, int width)
        {
            this.columns = columns;
            this.reason = reason;
            this.width = width;
        }

        public GridRangeInfo Columns { get { return columns; } }
        public GridResizeCellsReason Reason { get { return reason; } }
        public int Width { get { return width; } set { width = value; } }
    }

    public class GridCellButtonClickedEventArgs : HandledEventArgs
    {
        private readonly int rowIndex, colIndex, buttonIndex;
        private readonly GridCellButton button;

        public GridCellButtonClickedEventArgs(int rowIndex, int colIndex, int buttonIndex, GridCellButton button)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.buttonIndex = buttonIndex;
            this.button = button;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public int ButtonIndex { get { return buttonIndex; } }
        public GridCellButton Button { get { return button; } }
    }

    /// <summary>Asks whether a clipboard operation may run; a handler that refuses sets Handled and Result false.</summary>
    public class GridCutPasteEventArgs : HandledEventArgs
    {
        private bool result;

        public GridCutPasteEventArgs()
        {
        }

        public bool Result { get { return result; } set { result = value; } }
    }

    public class GridPrepareViewStyleInfoEventArgs : EventArgs
    {
        private readonly int rowIndex, colIndex;
        private readonly GridStyleInfo style;

        public GridPrepareViewStyleInfoEventArgs(int rowIndex, int colIndex, GridStyleInfo style)
        {
            this.rowIndex = rowIndex;
            this.colIndex = colIndex;
            this.style = style;
        }

        public int RowIndex { get { return rowIndex; } }
        public int ColIndex { get { return colIndex; } }
        public GridStyleInfo Style { get { return style; } }
    }
}
