using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.Skins
{
	public class ToolBar : System.Windows.Forms.ToolBar
	{
		#region ToolBar instance extension (custom images)

		private const int WM_USER = 0x400;
		/// <summary>
		/// Toolbar messages for the normal, hot and disabled lists: WM_USER+48 is 0x430, +52 is
		/// 0x434, +54 is 0x436.
		/// </summary>
		private const int TB_SETIMAGELIST = (WM_USER + 48);
		private const int TB_SETHOTIMAGELIST = (WM_USER + 52);
		private const int TB_SETDISABLEDIMAGELIST = (WM_USER + 54);

		private ToolBarImageList myImages;

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

		// Override ToolBar.OnButtonClick to call PerformButtonClick method
		//  in ToolBarButton that raises the ButtonClick event
		protected override void OnButtonClick(ToolBarButtonClickEventArgs args)
		{
			// Only buttons of this derived type raise ButtonClick, and the toolbar, not the
			// button, is passed as sender.
			if (args.Button is ToolBarButton)
				((ToolBarButton) args.Button).PerformButtonClick(this, args);

			// Make sure that base class method gets called too
			base.OnButtonClick(args);
		}

		public ToolBarImageList ToolBarImageList
		{
			get { return myImages; }
			set
			{
				// value must not be null. Setting ImageList resets the native normal list, so the
				// per-state lists are sent after it.
				myImages = value;
				
				// Set the ImageList -- assigning an image list
				//  assigns same image to all 3 states
				ImageList = value.ImageList; // First set defaults
				ResetImages(); // Then set specific ones
			}
		}

		/// <summary>
		/// Native image lists belong to the window handle and are lost when it is recreated, so
		/// they are sent again once base has created it.
		/// </summary>
		protected override void OnHandleCreated(EventArgs args)
		{
			// Call base class
			base.OnHandleCreated(args);

			// Assign images if toolbar handled recreated
			ResetImages();
		}

		public void ResetImages()
		{
			// Before the handle exists this does nothing; OnHandleCreated applies the lists later.
			if (!this.IsHandleCreated) return;
			if (myImages == null) return;

			// A zero handle leaves that state's current list untouched.
			if (IntPtr.Zero != myImages.HILStd )
				SendMessage(Handle, TB_SETIMAGELIST, IntPtr.Zero, myImages.HILStd);
			if (IntPtr.Zero != myImages.HILHot)
				SendMessage(Handle, TB_SETHOTIMAGELIST, IntPtr.Zero, myImages.HILHot);
			if (IntPtr.Zero != myImages.HILDis)
				SendMessage(Handle, TB_SETDISABLEDIMAGELIST, IntPtr.Zero, myImages.HILDis);
		}

		#endregion
	}

	#region ToolBar Button

	/*
	 * ToolBarButton class
	 * 
	 * This class is a replacement for System.Windows.Forms.ToolBarButton that
	 * has its own event handling.
	 * 
	 * Because System.Windows.Forms.ToolBarButton does not raise a click event of its own,
	 * we create a new class with its own event handling. This object can then be used
	 * in System.Windows.Forms.ToolBar
	 */
	public class ToolBarButton: System.Windows.Forms.ToolBarButton
	{
		// Declare a user defined event with custom delegation 
		//   and custom event arguments derived from System.EventArgs
		public event EventHandler ButtonClick;

		// We can't override the ToolBar OnButtonClicked method since it only provides
		// a ToolBarButtonClickEventArgs. Instead we provide a special method that, when called,
		// can raise ButtonClick event. This will be called from ToolBar OnButtonClick
		// method when it is raised.
		internal void PerformButtonClick(object sender, EventArgs args)
		{
			if (ButtonClick != null) ButtonClick(sender, args);
		}
	}
	#endregion

	#region ToolBarImageList wrapper of ImageList class

	/*
	 * ToolBarImageList class
	 * 
	 * This class holds a System.Windows.Forms.ImageList together with
	 * three state handles for the Win32 API to use as the native image lists
	 * of the toolbar. This allows each button to have its own state image
	 * (like normal, hot or disabled)
	 * 
	 * We can use this object in conjuction with the ToolBar class to provide
	 * proper image support.
	 */
	public class ToolBarImageList
	{
		public ImageList ImageList;

		/// <summary>
		/// Native image list handles. Zero means the state is not overridden. This class neither
		/// creates nor frees them.
		/// </summary>
		public IntPtr HILStd = IntPtr.Zero;
		public IntPtr HILHot = IntPtr.Zero;
		public IntPtr HILDis = IntPtr.Zero;

		public ToolBarImageList()
		{
			// Build the image list
			ImageList = new ImageList();
			ImageList.ColorDepth = ColorDepth.Depth32Bit;
			ImageList.ImageSize = new Size(16, 16);
		}
	}

	#endregion
}
