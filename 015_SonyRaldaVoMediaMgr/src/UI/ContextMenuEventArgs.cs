using System;
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// For context menu handling and queries. Where was the menu invoked.
	/// </summary>
	public class ContextMenuEventArgs : System.EventArgs
	{
		/// <summary>
		/// The mouse position where the menu was invoked
		/// </summary>
		public Point MousePosition;
		/// <summary>
		/// Which column was this click on?
		/// </summary>
		public int Column;
		/// <summary>
		/// Which row was this click on
		/// </summary>
		public int Row;
	}
}
