/*
 * Carries what the grid needs to draw one cell, with defaults of read-only, empty text and window
 * text color.
 */
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Descibes how to draw a cell
	/// </summary>
	public class RowItemInfo
	{
		public bool ReadOnly;
		public string Text;
		public string CellType;
		public object Tag;
		public Image Image;
		public Color TextColor;
		string m_toolTipText;

		public RowItemInfo()
		{
			ReadOnly = true;
			Text = string.Empty;
			CellType = string.Empty;
			Tag = null;
			Image = null;
			TextColor = SystemColors.WindowText;
		}
		public string ToolTipText
		{
			get
			{
				// With no tooltip set, the cell text serves as the tooltip.
				if(m_toolTipText == null)
					return Text;
				return m_toolTipText;
			}
			set
			{
				m_toolTipText = value;
			}
		}
	}
}
