// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;

namespace Syncfusion.Windows.Forms.Grid
{
    public enum GridBorderStyle { None, Solid, Dotted, Dashed, DashDot, DashDotDot, NotSet }
    public enum GridHorizontalAlignment { Left, Center, Right }
    public enum GridVerticalAlignment { Top, Middle, Bottom }
    public enum GridTextAlign { Default, Left, Right }
    public enum GridShowButtons { Hide, Show, ShowCurrentRow, ShowCurrentCell }
    public enum GridDirectionType { None, Up, Down, Left, Right }
    public enum GridRefreshCurrentCellBehavior { None, RefreshCell, RefreshRow, Validate }
    public enum GridRangeInfoType { Empty, Cells, Rows, Cols, Table, Row = Rows }
    public enum GridScrollbarMode { Disabled, Enabled, Automatic, Shared, ThumbTrack }
    public enum GridImageSizeMode { Normal, SizeToFit, CenterImage }
    public enum GridCellActivateAction { None, SetCurrent, SelectAll, ClickOnCell, DblClickOnCell, PositionCaret }
    public enum GridResizeCellsReason { MouseDown, DblClicking, DoubleClick, MouseMove, MouseUp, Cancel }
    public enum GridSelectionReason { Clear, SetCurrentCell, ArrowKey, MouseDown, MouseMove, MouseUp, SelectRange, Keyboard, ShiftKey }

    [Flags]
    public enum GridRangeOptions { None = 0, MergeCoveredCells = 1, MergeFloatedCells = 2, MergeAllSpannedCells = 3 }

    [Flags]
    public enum GridSelectionFlags
    {
        None = 0, Row = 1, Column = 2, Table = 4, Cell = 8, Multiple = 16, Shift = 32, Keyboard = 64, AlphaBlend = 128,
        Any = Row | Column | Table | Cell | Multiple | Shift | Keyboard
    }

    [Flags]
    public enum GridControllerOptions
    {
        None = 0, ClickCells = 1, DragSelectRowOrColumn = 2, OleDataSource = 4, OleDropTarget = 8, ResizeCells = 16,
        SelectCells = 32, DragColumnHeader = 64, ExcelLikeSelection = 128,
        All = ClickCells | DragSelectRowOrColumn | OleDataSource | OleDropTarget | ResizeCells | SelectCells | DragColumnHeader
    }

    [Flags]
    public enum GridResizeCellsBehavior { None = 0, ResizeSingle = 1, InsideGrid = 2, OnlyHeader = 4, AllowDragOutside = 8, IgnoreHeaders = 16 }

    [Flags]
    public enum GridResizeToFitOptions { None = 0, NoShrinkSize = 1, ResizeCoveredCells = 2, IncludeHeaders = 4, IgnoreWidthsSmallerThanHeader = 8 }

    public enum GridQueryBounds { Width, Height }
}
