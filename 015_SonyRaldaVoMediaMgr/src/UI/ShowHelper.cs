using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Shows or hides a window of this process by handle, as the Win32 ShowWindow call does, but
	/// through WinForms so that it works wherever WinForms does. Every show command (such as
	/// SW_SHOWNA, 8) makes the window visible; SW_HIDE (0) hides it.
	/// </summary>
	internal sealed class ShowHelper
	{
		private const int SW_HIDE = 0;

		private ShowHelper()
		{
		}

		public static bool ShowWindow(IntPtr hWnd, int nCmdShow)
		{
			Control control = Control.FromHandle(hWnd);
			if (control == null)
			{
				return false;
			}
			bool wasVisible = control.Visible;
			control.Visible = (nCmdShow != SW_HIDE);
			return wasVisible;
		}
	}
}
