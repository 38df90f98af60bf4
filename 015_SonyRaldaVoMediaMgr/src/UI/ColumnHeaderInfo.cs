/*
 * Describes one grid column: the property type it shows, its width, header text, cell alignment
 * and whether it sorts. The property type object, alignment and sortability are marked
 * NonSerialized, so persisted state carries only the GUID, enum, width and text, and the loader
 * resolves the rest again.
 */
using System;
using Sony.RaldaVo.MediaMgr;
using Syncfusion.Windows.Forms.Grid;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Information about a grid column header
	/// </summary>
	[Serializable]
	public class ColumnHeaderInfo
	{
		public Guid PropertyTypeGuid;

		[NonSerialized]
		public PropertyType PropertyType;

		public PropertyTypeEnum PropertyTypeEnum;

		public int Width;

		public string Text;

		[NonSerialized]
		public Syncfusion.Windows.Forms.Grid.GridHorizontalAlignment CellTextAlign;

		[NonSerialized]
		public bool Sortable;
		public ColumnHeaderInfo()
		{
		}
		public ColumnHeaderInfo(PropertyType pt, int width, string text, bool sortable)
		{
			this.PropertyType = pt;
			this.PropertyTypeEnum = pt.PropertyTypeEnum;
			this.PropertyTypeGuid = pt.GUID;
			this.Width = width;
			this.Text = text;
			this.Sortable = sortable;
			// Int64 and Double values align right; every other value type aligns left, and callers
			// may override this afterwards.
			if(pt.ValueType == ValueType.Int64)
				this.CellTextAlign =  GridHorizontalAlignment.Right;
			else if(pt.ValueType == ValueType.Double)
				this.CellTextAlign =  GridHorizontalAlignment.Right;
			else
				this.CellTextAlign =  GridHorizontalAlignment.Left;
		}

	}
}
