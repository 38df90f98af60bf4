using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// A pane laid over one control while a worker that needs it runs: it takes the clicks and
	/// the keyboard focus so the covered control cannot be used, shows a wait cursor and greys
	/// the area. It follows the covered control's bounds, starts hidden, and tells the worker
	/// manager when it is disposed so the other panes go too.
	/// </summary>
	public class UIPlexyGlass : Control
	{
		private Control m_covered;
		private WorkerManager m_manager;

		public UIPlexyGlass(Control parent, Control covered, WorkerManager manager)
		{
			m_covered = covered;
			m_manager = manager;

			SetStyle(ControlStyles.Selectable | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			this.Cursor = Cursors.WaitCursor;
			this.Visible = false;
			this.Bounds = CoveredBounds(parent);
			parent.Controls.Add(this);

			m_covered.LocationChanged += new EventHandler(covered_BoundsChanged);
			m_covered.SizeChanged += new EventHandler(covered_BoundsChanged);
		}

		/// <summary>
		/// The covered control's bounds in the coordinates of the parent the glass sits in.
		/// </summary>
		private Rectangle CoveredBounds(Control parent)
		{
			if (m_covered.Parent == parent || m_covered.Parent == null)
			{
				return m_covered.Bounds;
			}
			Point topLeft = parent.PointToClient(m_covered.Parent.PointToScreen(m_covered.Location));
			return new Rectangle(topLeft, m_covered.Size);
		}

		private void covered_BoundsChanged(object sender, EventArgs e)
		{
			if (Parent != null)
			{
				this.Bounds = CoveredBounds(Parent);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (HatchBrush brush = new HatchBrush(HatchStyle.Percent50, SystemColors.ControlDark, SystemColors.Control))
			{
				e.Graphics.FillRectangle(brush, ClientRectangle);
			}
		}

		/// <summary>
		/// Keys typed while the glass has the focus go nowhere.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_covered.LocationChanged -= new EventHandler(covered_BoundsChanged);
				m_covered.SizeChanged -= new EventHandler(covered_BoundsChanged);
				m_manager.PlexyDisposing(this);
			}
			base.Dispose(disposing);
		}
	}
}
