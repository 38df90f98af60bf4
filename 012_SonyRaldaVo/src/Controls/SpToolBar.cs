using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security;

namespace Sony.RaldaVo.Controls
{
	/// <summary>
	/// Sony's derivation of the system-provided ToolBar control.
	/// 
	/// Currently exists to resolve the following problem with passing
	/// level two imagelists for display modes other than 256-color:
	/// http://support.microsoft.com/default.aspx/kb/q133354/
	/// 
	/// GDIPlus directly supports the 256 level two image lists (unless they are
	/// grayscale), but does NOT directly support anything beyond that number (or
	/// grayscale).
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	public class SpToolBar : ToolBar
	{
		/// <summary>
		/// Same values as the base class's private constants, exposed here as public.
		/// </summary>
		public const int WM_USER = 0x400;
		public const int TB_SETIMAGELIST = (WM_USER + 48);
		public const int TB_SETHOTIMAGELIST = (WM_USER + 52);
		public const int TB_SETDISABLEDIMAGELIST = (WM_USER + 54);

		[DllImport("user32.dll")]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam);

		private SpToolBarButtons myButtons;

		public SpToolBar()
		{
			// By default, you get the system-supplied events, which are just non-strong
			// typed versions of the SpToolBarButton event.  The following line resets them
			// to the actual strong-typed events, which allows for access to a special
			// class that will enable triggering of events to the buttons.  That's a clearly
			// ghetto line of logic.... but in order for it to be done differently, they'd
			// have had to write down two toolbar events, instead of one.
			ButtonClick += new ToolBarButtonClickEventHandler( buttonClickHandler );
		}

		/// <summary>
		/// Only SpToolBarButton instances get their own ButtonClick. The sender passed on is the
		/// toolbar.
		/// </summary>
		private void buttonClickHandler(object sender, ToolBarButtonClickEventArgs e)
		{
			if( e.Button is SpToolBarButton )
			{
				(e.Button as SpToolBarButton).PerformButtonClick( sender, e );
			}
		}

		public SpToolBarButtons ToolBarButtons
		{
			get { return myButtons; }
			set
			{
				// value must not be null, because value.ImageList is read right away.
				myButtons = value;
				ImageList = value.ImageList;
				// The managed ImageList is set first. ResetImages then sends any nonzero native
				// handles, which take effect after it.
				ResetImages();
			}
		}

		protected override void OnHandleCreated(EventArgs args)
		{
			base.OnHandleCreated(args);
			// Runs after the base handle setup, so a recreated handle gets the native lists again.
			ResetImages();
		}

		public void ResetImages()
		{
			// It's best to set these once, and fetch them from the ToolBarButtons
			// each time.  This allows for ActiveX-level drag/drop events to manipulate
			// the image objects, and other manipulation without the async and unsafe
			// issues from working with sibling controls.

			// Prevent toolbar from resetting images (with potential error handling) until
			// after we've been instanced
			if( !IsHandleCreated )
			{
				// Before the handle exists there is no native toolbar to send to. OnHandleCreated
				// calls this again.
				return;
			}

			// For some odd reason, the ToolBarButtons getters can from time to time
			// come back as null.  This breaks production, but cannot for the life of
			// me be reproduced.  I suspect it has something to do with the object being
			// an ActiveX host, which makes typing things dicey, and since the property
			// getter is typed, and the internal member is typed, since all this
			// nonsense is typed... well that's my best guess.
			if( myButtons == null )
			{
				return;
			}
			
			// On some dev machines image list handles are sometimes corrupt, which results
			// in endless toolbar flicking (well, corrupt on _this_ machine).  Oddly, the image lists
			// appear to be ok at other times, and these handles are useful for eliminating
			// toolbar flickering on systems with larger bit-depths.  What to do, what to do...
			if( IntPtr.Zero != myButtons.HILStd )
			{
				SendMessage(Handle, TB_SETIMAGELIST, new IntPtr(0), myButtons.HILStd);
			}
			if( IntPtr.Zero != myButtons.HILHot )
			{
				SendMessage(Handle, TB_SETHOTIMAGELIST, new IntPtr(0), myButtons.HILHot);
			}
			if( IntPtr.Zero != myButtons.HILDis )
			{
				SendMessage(Handle, TB_SETDISABLEDIMAGELIST, new IntPtr(0), myButtons.HILDis);
			}
		}
	}


	public class SpToolBarButton : ToolBarButton
	{
		// Private vars
		private event EventHandler buttonClick;

		// Events
		public event EventHandler ButtonClick
		{
			add { buttonClick += value; }
			remove { buttonClick -= value; }
		}


		// Public method to fire button event
		public void PerformButtonClick(object sender, EventArgs args)
		{
			if( buttonClick != null )
			{
				buttonClick( sender, args );
			}
		}
	}

	
	/// <summary>
	/// Holds a 32-bit, 16x16 ImageList. Each HIL field left at IntPtr.Zero is never sent.
	/// </summary>
	public class SpToolBarButtons
	{
		public ImageList ImageList;
		public IntPtr HILStd = IntPtr.Zero;
		public IntPtr HILHot = IntPtr.Zero;
		public IntPtr HILDis = IntPtr.Zero;

		public SpToolBarButtons()
		{
			ImageList = new ImageList();
			ImageList.ColorDepth = ColorDepth.Depth32Bit;
			ImageList.ImageSize = new Size(16, 16);
		}
	}
}
