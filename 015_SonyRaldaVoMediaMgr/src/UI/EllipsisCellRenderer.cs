using System.Windows.Forms;
using System.Drawing;
using Syncfusion.Windows.Forms.Grid;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This class implements a cell renderer that paints
	/// the cell value and an ellipsis button on the right side.
	/// You can use this class together with <see cref="EllipsisCellButton"/>
	/// to implement a ButtonEdit style cell in the Syncfusion grid.
	/// </summary>
	public class EllipsisCellRenderer : GridTextBoxCellRenderer
	{
		/// <summary>
		/// Constructs a new EllipsisCellRenderer object.
		/// </summary>
		public EllipsisCellRenderer(GridControlBase grid, GridTextBoxCellModel cellModel)
			: base(grid, cellModel)
		{
			// Add the ellipsis button.
			base.AddButton(new EllipsisCellButton(this));
		}

		/// <summary>
		/// OnPrepareViewStyleInfo properly sets the various
		/// GridStyleInfo properties that are relevant to
		/// this cell renderer.
		/// </summary>
		public override void OnPrepareViewStyleInfo(GridPrepareViewStyleInfoEventArgs e)
		{
			// ShowButtons is set to Show rather than only on the current cell, so every cell using
			// this renderer paints its ellipsis button.
			e.Style.ShowButtons = GridShowButtons.Show;

			e.Style.Clickable = true;
			e.Style.TextAlign = GridTextAlign.Left;
			e.Style.VerticalAlignment = GridVerticalAlignment.Middle;
			e.Style.WrapText = false;
		}

		/// <summary>
		/// Layout the button bound within the inner bound of the grid cell.
		/// </summary>
		protected override Rectangle OnLayout(int rowIndex, int colIndex, GridStyleInfo style, Rectangle innerBounds, Rectangle[] buttonsBounds)
		{
			// Rectangle representing the area where the single (first) button bound will reside
			// (RHS vertical strip)
			Rectangle btnbound = Rectangle.FromLTRB(innerBounds.Right - 20, innerBounds.Top, innerBounds.Right, innerBounds.Bottom);
			// The button takes a 20x20 box centred in the 20-pixel strip at the right edge. For
			// example, an inner area 100 wide by 24 high gives a strip from x=80 to x=100, with
			// the button centred vertically in it.
			buttonsBounds[0] = GridUtil.CenterInRect(btnbound, new Size(20, 20));

			// Shrink the inner bounds Width by width of used button area and return it
			// (inner bounds minus RHS vertical strip)
			innerBounds.Width -= 20;
			// The text area loses the same 20 pixels, so text is laid out clear of the button.
			return innerBounds;
		}
	}
}
