using System.Drawing;
using Syncfusion.Windows.Forms.Grid;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// This is a class to define the model used for rating.
	/// </summary>
	public class GridRatingCellModel : GridStaticCellModel
	{
		/// <summary>
		/// Set by CreateRenderer; while it is null the preferred size falls back to the base
		/// model's measurement.
		/// </summary>
		private GridRatingCellRenderer m_Renderer;

		protected GridRatingCellModel( System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context )
			: base( info, context )
		{
			m_Renderer = null;
		}

		/// <summary>
		/// Define the model that is used for the rating.
		/// </summary>
		/// <param name="grid">the grid model</param>
		public GridRatingCellModel( GridModel grid )
			: base( grid )
		{
			// The star strip is drawn at a fixed width, so text floating into neighbouring cells
			// is turned off.
			AllowFloating = false;
			m_Renderer = null;
		}

		/// <summary>
		/// Create the actual rating renderer 
		/// </summary>
		/// <param name="control">the control associated with the renderer</param>
		/// <returns>base renderer</returns>
		public override GridCellRendererBase CreateRenderer(GridControlBase control)
		{
			// Each call replaces the stored renderer, so the preferred size always comes from the
			// most recently created one.
			m_Renderer = new GridRatingCellRenderer( control, this );
			return m_Renderer;
		}

		/// <summary>
		/// Compute the preffered size of the column.
		/// </summary>
		/// <param name="g">Graphics handle</param>
		/// <param name="rowIndex">the current row index</param>
		/// <param name="colIndex">the current col index</param>
		/// <param name="style">the grid style information</param>
		/// <param name="queryBounds">the query bounds</param>
		/// <returns>width, height size for cell</returns>
		protected override Size OnQueryPrefferedClientSize( Graphics g, int rowIndex, int colIndex, GridStyleInfo style, GridQueryBounds queryBounds )
		{
			// Before any renderer exists there are no star bitmaps to measure, so the base size is
			// used.
			if ( m_Renderer!=null)
			{
				return m_Renderer.PrefferedSize();
			}
			return base.OnQueryPrefferedClientSize (  g, rowIndex, colIndex, style, queryBounds );
		}

	}
}
