using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.Capture.Controls
{
	/// <summary>
	/// General tool bar control.
	/// </summary>
	public class SpToolBar:ToolBar 
	{
		public const int WM_USER		= 0x0400;
		public const int TB_SETIMAGELIST = WM_USER + 48;
		public const int TB_SETHOTIMAGELIST = WM_USER + 52;
		public const int TB_SETDISABLEDIMAGELIST = WM_USER + 54;
		[DllImport("user32.dll", EntryPoint="SendMessage")] public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
		
		private	SpToolBarButtons	myButtons = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public SpToolBar()
		{
			ButtonClick += new ToolBarButtonClickEventHandler(buttonClickHandler);	
		}

		private void	buttonClickHandler(object sender, ToolBarButtonClickEventArgs e)
		{
			//handle the event if it is a SpToolBarButton.
			if(e.Button as SpToolBarButton != null)
			{
				(e.Button as SpToolBarButton).PerformButtonClick(sender,e);
			}
		}
		#region Properties

		/// <summary>
		/// Buttons for this tool bar
		/// </summary>
		public SpToolBarButtons ToolBarButtons
		{
			get{return myButtons;}
			set
			{
				myButtons = value;
				// A null value throws here. The managed list is assigned first, so ResetImages can
				// then replace it with the native HILStd list when one is set.
				ImageList = value.ImageList;
				ResetImages();
			}
		}
		#endregion

		#region Overloadable methods
		protected override void OnHandleCreated(EventArgs args)
		{
			base.OnHandleCreated (args);
			// Native image lists belong to the window handle. A recreated handle has none, so they
			// are sent again once the base class has created it.
			ResetImages();
		}
		#endregion

		#region public Methods
		/// <summary>
		/// Reset all hot/disabled images in the tool bar.
		/// </summary>
		public void		ResetImages()
		{
			//	check that the state is ok
			if(!IsHandleCreated)return;
			// With no handle or no buttons there is nothing to send. OnHandleCreated calls this
			// again later.
			if(myButtons == null)return;

			// A zero handle means no list of that kind, so the toolbar keeps its current one.
			if((IntPtr)0 != myButtons.HILStd)
			{
				SpToolBar.SendMessage(Handle, SpToolBar.TB_SETIMAGELIST, new System.IntPtr(0), myButtons.HILStd);
			}

			if(myButtons.HILHot != (IntPtr)0)
			{
				SpToolBar.SendMessage(Handle, SpToolBar.TB_SETHOTIMAGELIST, new System.IntPtr(0), myButtons.HILHot);
			}

			if(myButtons.HILDis != (IntPtr)0)
			{
				SpToolBar.SendMessage(Handle, SpToolBar.TB_SETDISABLEDIMAGELIST, new System.IntPtr(0), myButtons.HILDis);
			}
		}
		#endregion
	}

	/// <summary>
	/// Set standrad/hot/disbled images for sp tool bar
	/// </summary>
	public class SpToolBarButtons
	{
		/// <summary>
		/// Image list for normal,hot and disabled states.
		/// </summary>
		public ImageList	ImageList = null;

		/// <summary>
		/// Handles to hot/std/disabled image lists
		/// </summary>
		public IntPtr HILStd = new IntPtr(0), HILHot = new IntPtr(0), HILDis = new IntPtr(0);

		/// <summary>
		/// 32-bit depth keeps the images' alpha channel.
		/// </summary>
		public SpToolBarButtons()
		{
			//create image lists
			ImageList = new ImageList();
			ImageList.ColorDepth = ColorDepth.Depth32Bit;
			ImageList.ImageSize = new Size(16,16);
		}
	}
}
