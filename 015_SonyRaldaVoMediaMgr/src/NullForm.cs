using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr 
{
	/// <summary>
	/// An invisible form whose window handle is created on construction.
	/// </summary>
	public class NullForm : Form 
	{
		//////////////////////////////////////////////////////
		//	Constructors
		//////////////////////////////////////////////////////
		#region Constructors

		// the constructor
		public NullForm() {
			// Zero size and hidden so it never shows on screen.
			this.Size = new Size (0, 0);
			this.Visible = false;
			// Reading Handle forces the window handle to exist now, so messages can reach it
			// before it is shown.
			IntPtr ip = this.Handle;
		}

		#endregion

	} // end class NullForm
}
