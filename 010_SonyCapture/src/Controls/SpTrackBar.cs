using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.Capture.Controls
{
	/// <summary>
	/// Windows Native Track Bar.
	/// </summary>
	public class SpTrackBar:System.Windows.Forms.TrackBar
	{
		#region Constants
		//	message consts
		private const int WM_USER = 0x0400;
		private const int TBM_GETTHUMBRECT = WM_USER +25;
		#endregion

		#region Nested Structures & enums
		/// <summary>
		/// Rectangle structure
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]  
			private struct Rect
		{
			/// <summary>
			/// Field order must match the Win32 RECT that the control writes into.
			/// </summary>
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}
		#endregion

		#region Property Fields
		private Rectangle thumbRect;
		#endregion

		#region Properties

		/// <summary>
		/// Thumb rectangle.
		/// </summary>
		public Rectangle ThumbRect
		{
			get
			{
				// Queried on every read, since the thumb moves with the value, size and orientation.
				//	allocate unmanaged memory for the rectangle structur
				int size = Marshal.SizeOf(typeof(Rect));
				IntPtr lParam = Marshal.AllocHGlobal(size);

				//	call the track bar to get the thumb rectangle
				Message msg = Message.Create(this.Handle, TBM_GETTHUMBRECT, IntPtr.Zero, lParam);
				// Reading Handle creates the window if needed, so the native control can fill
				// lParam.
				WndProc(ref msg);

				//	convert the pointer to a rectangle structure and then to a rectangle
				Rect rectangle = (Rect) Marshal.PtrToStructure(lParam, typeof(Rect));
				// RECT stores right and bottom edges. For example, Left 10 and Right 21 give a
				// width of 11.
				thumbRect = new Rectangle(rectangle.Left, rectangle.Top, 
					rectangle.Right - rectangle.Left, 
					rectangle.Bottom - rectangle.Top);

				//free the hglobal memory
				Marshal.FreeHGlobal(lParam);

				return thumbRect;
			}

		}
		#endregion
	}
}
