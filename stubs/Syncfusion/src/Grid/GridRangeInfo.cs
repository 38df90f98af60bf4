// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;

namespace Syncfusion.Windows.Forms.Grid
{
    /// <summary>A rectangular range of cells, whole rows, whole columns or the whole table.</summary>
    [Serializable]
    public sealed class GridRangeInfo
    {
        private readonly GridRangeInfoType type;
        private readonly int top, left, bottom, right;

        public static readonly GridRangeInfo Empty = new GridRangeInfo(GridRangeInfoType.Empty, 0, 0, 0, 0);

        private GridRangeInfo(GridRangeInfoType type, int top, int left, int bottom, int right)
        {
            this.type = type;
            this.top = Math.Min(top, bottom);
            this.bottom = Math.Max(top, bottom);
            this.left = Math.Min(left, right);
            this.right = Math.Max(left, right);
        }

        public static GridRangeInfo Cell(int row, int col) { return new GridRangeInfo(GridRangeInfoType.Cells, row, col, row, col); }
        public static GridRangeInfo Cells(int top, int left, int bottom, int right) { return new GridRangeInfo(GridRangeInfoType.Cells, top, left, bottom, right); }
        public static GridRangeInfo Row(int row) { return new GridRangeInfo(GridRangeInfoType.Rows, row, 0, row, 0); }
        public static GridRangeInfo Rows(int top, int bottom) { return new GridRangeInfo(GridRangeInfoType.Rows, top, 0, bottom, 0); }
        public static GridRangeInfo Col(int col) { return new GridRangeInfo(GridRangeInfoType.Cols, 0, col, 0, col); }
        public static GridRangeInfo Cols(int left, int right) { return new GridRangeInfo(GridRangeInfoType.Cols, 0, left, 0, right); }

        public GridRangeInfoType RangeType { get { return type; } }
        public int Top { get { return top; } }
        public int Left { get { return left; } }
        public int Bottom { get { return bottom; } }
        public int Right { get { return right; } }
        public bool IsEmpty { get { return type == GridRangeInfoType.Empty; } }
        public bool IsCells { get { return type == GridRangeInfoType.Cells; } }
        public bool IsRows { get { return type == GridRangeInfoType.Rows; } }
        public bool IsCols { get { return type == GridRangeInfoType.Cols; } }
        public bool IsTable { get { return type == GridRangeInfoType.Table; } }
        public int Height { get { return bottom - top + 1; } }
        public int Width { get { return right - left + 1; } }

        private bool RowIn(int r) { return type == GridRangeInfoType.Table || type == GridRangeInfoType.Cols || (r >= top && r <= bottom); }
        private bool ColIn(int c) { return type == GridRangeInfoType.Table || type == GridRangeInfoType.Rows || (c >= left && c <= right); }

        /// <summary>True when every cell of range lies in this range.</summary>
        public bool Contains(GridRangeInfo range)
        {
            if (IsEmpty || range == null || range.IsEmpty)
                return false;
            if (IsTable)
                return true;
            switch (range.type)
            {
                case GridRangeInfoType.Table:
                    return false;
                case GridRangeInfoType.Rows:
                    return type == GridRangeInfoType.Rows && range.top >= top && range.bottom <= bottom;
                case GridRangeInfoType.Cols:
                    return type == GridRangeInfoType.Cols && range.left >= left && range.right <= right;
                default:
                    return RowIn(range.top) && RowIn(range.bottom) && ColIn(range.left) && ColIn(range.right);
            }
        }

        public bool Contains(int row, int col)
        {
            return !IsEmpty && RowIn(row) && ColIn(col);
        }

        /// <summary>The cells within rowCount x colCount that this range covers, as a cell range.</summary>
        internal GridRangeInfo ExpandRange(int minRow, int minCol, int maxRow, int maxCol)
        {
            switch (type)
            {
                case GridRangeInfoType.Empty: return Empty;
                case GridRangeInfoType.Rows: return Cells(top, minCol, bottom, maxCol);
                case GridRangeInfoType.Cols: return Cells(minRow, left, maxRow, right);
                case GridRangeInfoType.Table: return Cells(minRow, minCol, maxRow, maxCol);
                default: return this;
            }
        }

        /// <summary>The part of this range that also lies in range (Empty when none).</summary>
        public GridRangeInfo IntersectRange(GridRangeInfo range)
        {
            if (IsEmpty || range == null || range.IsEmpty)
                return Empty;
            if (IsTable) return range;
            if (range.IsTable) return this;
            if (type == GridRangeInfoType.Rows && range.type == GridRangeInfoType.Rows)
            {
                int t = Math.Max(top, range.top), b = Math.Min(bottom, range.bottom);
                return t <= b ? Rows(t, b) : Empty;
            }
            if (type == GridRangeInfoType.Cols && range.type == GridRangeInfoType.Cols)
            {
                int l = Math.Max(left, range.left), r = Math.Min(right, range.right);
                return l <= r ? Cols(l, r) : Empty;
            }
            int t2 = Math.Max(type == GridRangeInfoType.Cols ? int.MinValue : top, range.type == GridRangeInfoType.Cols ? int.MinValue : range.top);
            int b2 = Math.Min(type == GridRangeInfoType.Cols ? int.MaxValue : bottom, range.type == GridRangeInfoType.Cols ? int.MaxValue : range.bottom);
            int l2 = Math.Max(type == GridRangeInfoType.Rows ? int.MinValue : left, range.type == GridRangeInfoType.Rows ? int.MinValue : range.left);
            int r2 = Math.Min(type == GridRangeInfoType.Rows ? int.MaxValue : right, range.type == GridRangeInfoType.Rows ? int.MaxValue : range.right);
            if (t2 > b2 || l2 > r2)
                return Empty;
            return Cells(t2, l2, b2, r2);
        }

        public bool IntersectsWith(GridRangeInfo range)
        {
            return !IntersectRange(range).IsEmpty;
        }

        public override bool Equals(object obj)
        {
            GridRangeInfo o = obj as GridRangeInfo;
            return o != null && o.type == type && o.top == top && o.left == left && o.bottom == bottom && o.right == right;
        }

        public override int GetHashCode()
        {
            return ((int)type * 397) ^ (top * 31) ^ (left * 17) ^ (bottom * 13) ^ right;
        }

        public override string ToString()
        {
            switch (type)
            {
                case GridRangeInfoType.Empty: return "Empty";
                case GridRangeInfoType.Table: return "T";
                case GridRangeInfoType.Rows: return "R" + top + (bottom != top ? ":R" + bottom : "");
                case GridRangeInfoType.Cols: return "C" + left + (right != left ? ":C" + right : "");
                default: return "R" + top + "C" + left + ((bottom != top || right != left) ? ":R" + bottom + "C" + right : "");
            }
        }
    }

    /// <summary>A list of ranges.</summary>
    [Serializable]
    public class GridRangeInfoList : CollectionBase
    {
        public GridRangeInfo this[int index]
        {
            get { return (GridRangeInfo)List[index]; }
            set { List[index] = value; }
        }

        public int Add(GridRangeInfo range)
        {
            return List.Add(range);
        }

        public void AddRange(GridRangeInfoList ranges)
        {
            foreach (GridRangeInfo r in ranges)
                Add(r);
        }

        public bool Contains(GridRangeInfo range)
        {
            return List.Contains(range);
        }

        public int IndexOf(GridRangeInfo range)
        {
            return List.IndexOf(range);
        }

        public void Remove(GridRangeInfo range)
        {
            List.Remove(range);
        }

        /// <summary>True when one of the ranges contains all of range.</summary>
        public bool AnyRangeContains(GridRangeInfo range)
        {
            foreach (GridRangeInfo r in List)
                if (r.Contains(range))
                    return true;
            return false;
        }

        public bool AnyRangeIntersects(GridRangeInfo range)
        {
            foreach (GridRangeInfo r in List)
                if (r.IntersectsWith(range))
                    return true;
            return false;
        }

        /// <summary>The first range that contains the cell, or Empty.</summary>
        public GridRangeInfo FindRange(int row, int col)
        {
            foreach (GridRangeInfo r in List)
                if (r.Contains(row, col))
                    return r;
            return GridRangeInfo.Empty;
        }

        public GridRangeInfoList Clone()
        {
            GridRangeInfoList copy = new GridRangeInfoList();
            foreach (GridRangeInfo r in List)
                copy.Add(r);
            return copy;
        }

        public GridRangeInfo[] ToArray()
        {
            GridRangeInfo[] a = new GridRangeInfo[Count];
            InnerList.CopyTo(a);
            return a;
        }
    }
}
