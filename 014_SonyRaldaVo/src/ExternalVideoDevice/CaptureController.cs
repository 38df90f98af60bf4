#region $Header$

//+-------------------------------------------------------------------------
//
// FILE     CaptureController.cs
//
// NOTES
//			This class supports the capture media controller.
//
#endregion $Header$

using System;
using Sony.RaldaVo;

namespace Sony.RaldaVo.ExternalVideoDevice
{
	/// <summary>
	/// The <b>CaptureController</b> controls the capture context.
	/// </summary>
	/// 
	public class CaptureController : VideoDeviceCategory, IVideoCaptureNotify
	{
		#region Public Constants

		/// <summary>
		/// Fallback returned by CaptureFileExtension only when the native GetCaptureFileExtension
		/// call throws.
		/// </summary>
		public const string DefaultCaptureFileExtension = ".avi";

		#endregion Public Constants

		#region Constructors

		/// <summary>
		/// Constructs an instance of this class.
		/// </summary>
		/// <param name="controller">Reference to an <see cref="IVideoDeviceController" /> object.</param>
		/// 
		public CaptureController(IVideoDeviceController controller) : base(controller)
		{
			#region Initialize Instance Variables

			// Fills myCaptureController through the out parameter, which has to happen before
			// InitDeviceCategory below; otherwise that call would receive a null field.
			controller.GetCaptureController(out this.myCaptureController);

			#endregion Initialize Instance Variables


			#region Register Interface

			InitDeviceCategory(this.myCaptureController);

			#endregion Register Interface
		}

		#endregion Constructors

		#region Dispose Pattern

		/// <summary>
		/// Managed cleanup runs only when disposing is true, and the base class Dispose is called
		/// afterwards in either case.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				#region Release Managed Resources

				// This must come before the field is set to null. The PreviewWindow setter
				// forwards only while myCaptureController is non-null, so swapping these two
				// assignments would skip passing IntPtr.Zero to the native controller.
				this.PreviewWindow = System.IntPtr.Zero;
				this.myCaptureController = null;

				#endregion Release Managed Resources
			}

			#region Allow Base Class to Dispose

			base.Dispose (disposing);

			#endregion Allow Base Class to Dispose
		}

		#endregion Dispose Pattern


		#region Device Control

		/// <summary>
		/// Loads the controller.
		/// </summary>
		/// 
		public void Load()
		{
			this.myCaptureController.Load();
		}

		#endregion Device Control

		#region Preview Control

		/// <summary>
		/// Write-only; Dispose sets it to a zero handle. The null check makes a set after the
		/// controller has been released do nothing, instead of throwing a NullReferenceException.
		/// </summary>
		public IntPtr PreviewWindow
		{
			set
			{
				if(this.myCaptureController != null)
				{
					this.myCaptureController.SetPreviewWindow(value);
				}
			}
		}

		/// <summary>
		/// Each get calls the native GetVideoDisplay again and returns what it puts in the out
		/// parameter; nothing is cached on this object.
		/// </summary>
		public IVideoDisplay VideoDisplay
		{
			get
			{
				IVideoDisplay display = null;

				myCaptureController.GetVideoDisplay(out display);

				return display;
			}
		}

		/// <summary>
		/// Forwards without the null check that PreviewWindow has, so it must only be set between
		/// construction and Dispose.
		/// </summary>
		public bool SimulateDeviceAspectRatio
		{
			set
			{
				this.myCaptureController.SimulateDeviceAspectRatio(value);
			}
		}

		#endregion Preview Control

		#region Capture File Control

		/// <summary>
		/// Only an exception selects the .avi fallback. If GetCaptureFileExtension returns normally
		/// with a null or empty string, that value is returned unchanged. After Dispose the null
		/// field throws inside the try, so the getter then yields .avi.
		/// </summary>
		public string CaptureFileExtension
		{
			get
			{
				string extension = null;

				try
				{
					this.myCaptureController.GetCaptureFileExtension(out extension);
				}
				catch(Exception)
				{
					// In the event that the extension is not set, use an 
					// AVI file as the default extension.

					extension = CaptureController.DefaultCaptureFileExtension;
				}

				return extension;
			}
		}

		/// <summary>
		/// Write-only; the IMessage goes straight to SetHandlerPrefs and no reference is kept here.
		/// </summary>
		public IMessage CaptureHandlerPrefs
		{
			set
			{
				this.myCaptureController.SetHandlerPrefs(value);
			}
		}

		#endregion Capture File Control

		#region Capture Control

		/// <summary>
		/// Asks the native controller on every read rather than tracking StartCapture and
		/// StopCapture calls locally.
		/// </summary>
		public bool IsCapturing
		{
			get
			{
				return this.myCaptureController.IsCapturing();
			}
		}

		/// <summary>
		/// When myModifyLockCount is positive, the native modify lock is lifted for the
		/// StartCapture call and reapplied once it returns; with a count of zero the call goes
		/// straight through. For example, a count of 2 still gives exactly one UnlockModify,
		/// StartCapture, LockModify sequence, since only the sign of the count matters.
		/// </summary>
		public void StartCapture(string directory, string baseFileName, string tapeName, string comment, string rating, ISMPTETimecode tcIn, ISMPTETimecode tcOut)
		{
			if(0 < myModifyLockCount)
			{
				this.myCaptureController.UnlockModify();
			}

			this.myCaptureController.StartCapture(directory, baseFileName, tapeName, comment, rating, tcIn, tcOut);

			if(0 < myModifyLockCount)
			{
				this.myCaptureController.LockModify();
			}
		}

		/// <summary>
		/// Uses the same unlock, call, relock bracket as StartCapture, keyed on the same
		/// myModifyLockCount check.
		/// </summary>
		public void StopCapture(StopCaptureFlags flags)
		{
			if(0 < myModifyLockCount)
			{
				this.myCaptureController.UnlockModify();
			}

			this.myCaptureController.StopCapture(flags);

			if(0 < myModifyLockCount)
			{
				this.myCaptureController.LockModify();
			}
		}

		public void CompactBufferPools()
		{
			this.myCaptureController.CompactBufferPools();
		}

		#endregion Capture Control

		#region Notification

		/// <summary>
		/// Maps msg.What() onto CaptureMessageType. Each recognized value wraps msg in its matching
		/// EventArgs type and passes it, with the handler field for that event, to eventInvoker.
		/// The exception is CaptureStatus, which only updates the stored memory load. Values that
		/// match no case leave the switch and are ignored. Any Exception thrown while decoding or
		/// dispatching is caught and discarded, so nothing propagates back to the caller of
		/// CaptureMessage.
		/// </summary>
		public void CaptureMessage(IMessage msg)
		{
			try
			{
				// Get the type of notification.

				CaptureMessageType what = (CaptureMessageType)msg.What();

				// Handle each notification.

				switch(what)
				{
					case CaptureMessageType.CaptureFormatChanged:
					{
						CaptureFormatChangedEventArgs e = new CaptureFormatChangedEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureFormatChangedEventHandler, this, e);

						break;
					}

					case CaptureMessageType.PreviewFormatChanged:
					{
						VideoInfoEventArgs e = new VideoInfoEventArgs(msg);

						eventInvoker.InvokeEvent(this.myPreviewVideoInfoEventHandler, this, e);

						break;
					}

					case CaptureMessageType.FileBeginning:
					{
						CaptureFileEventArgs e = new CaptureFileEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureFileBeginningEventHandler, this, e);

						break;
					}

					case CaptureMessageType.FileEnded:
					{
						CaptureFileEventArgs e = new CaptureFileEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureFileEndedEventHandler, this, e);

						break;
					}

					case CaptureMessageType.ClipBeginning:
					{
						CaptureClipEventArgs e = new CaptureClipEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureClipBeginningEventHandler, this, e);

						break;
					}

					case CaptureMessageType.ClipEnded:
					{
						CaptureClipEventArgs e = new CaptureClipEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureClipEndedEventHandler, this, e);

						break;
					}

					case CaptureMessageType.FrameDropped:
					{
						FrameCountEventArgs e = new FrameCountEventArgs(msg);

						eventInvoker.InvokeEvent(myFrameCountEventHandler, this, e);

						break;
					}

					case CaptureMessageType.CaptureFailed:
					{
						CaptureErrorEventArgs e = new CaptureErrorEventArgs(msg);

						eventInvoker.InvokeEvent(this.myCaptureErrorEventHandler, this, e);

						break;
					}

					// Raises no event. The reported status is stored under
					// myCaptureStatusUpdateLock and read back through
					// CurrentBufferQueueMemoryLoad.
					case Sony.RaldaVo.ExternalVideoDevice.CaptureMessageType.CaptureStatus:
					{
						OnCaptureStatusUpdate(msg);

						break;
					}

					case CaptureMessageType.TimecodeChanged:
					{
						TimecodeChangedEventArgs e = new TimecodeChangedEventArgs(msg);

						eventInvoker.InvokeEvent(this.myTimecodeChangedEventHandler, this, e);

						break;
					}
				} // switch (what)
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// The accessors use a compare-and-swap loop. They read the field, build a new delegate
		/// with Delegate.Combine, and then CompareExchange installs it only if the field still
		/// holds the value that was read. If another thread changed the field in the meantime,
		/// CompareExchange returns that newer delegate, the references differ, and the loop retries
		/// from it, so a concurrent subscription is not overwritten. Every event below repeats this
		/// pattern on its own field.
		/// </summary>
		public event CaptureFormatChangedEventHandler CaptureFormatChangedEvent
		{
			add
			{
				CaptureFormatChangedEventHandler current = myCaptureFormatChangedEventHandler;
				CaptureFormatChangedEventHandler previous;

				do
				{
					previous = current;
					// With no subscribers, previous is null and Combine simply returns value; a
					// null value leaves the list as it was.
					CaptureFormatChangedEventHandler combined = (CaptureFormatChangedEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFormatChangedEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			// Delegate.Remove drops the last occurrence of value. Removing a handler that is not
			// subscribed returns the list unchanged, and removing the only handler leaves the
			// field null.
			remove
			{
				CaptureFormatChangedEventHandler current = myCaptureFormatChangedEventHandler;
				CaptureFormatChangedEventHandler previous;

				do
				{
					previous = current;
					CaptureFormatChangedEventHandler reduced = (CaptureFormatChangedEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFormatChangedEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// Raised from CaptureMessage for PreviewFormatChanged messages, using the same
		/// compare-and-swap accessors.
		/// </summary>
		public event VideoInfoEventHandler PreviewFormatChangedEvent
		{
			add
			{
				VideoInfoEventHandler current = myPreviewVideoInfoEventHandler;
				VideoInfoEventHandler previous;

				do
				{
					previous = current;
					VideoInfoEventHandler combined = (VideoInfoEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myPreviewVideoInfoEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				VideoInfoEventHandler current = myPreviewVideoInfoEventHandler;
				VideoInfoEventHandler previous;

				do
				{
					previous = current;
					VideoInfoEventHandler reduced = (VideoInfoEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myPreviewVideoInfoEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// File beginning and file ended are separate events with separate fields, though they
		/// share the CaptureFileEventHandler type.
		/// </summary>
		public event CaptureFileEventHandler CaptureFileBeginningEvent
		{
			add
			{
				CaptureFileEventHandler current = myCaptureFileBeginningEventHandler;
				CaptureFileEventHandler previous;

				do
				{
					previous = current;
					CaptureFileEventHandler combined = (CaptureFileEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFileBeginningEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				CaptureFileEventHandler current = myCaptureFileBeginningEventHandler;
				CaptureFileEventHandler previous;

				do
				{
					previous = current;
					CaptureFileEventHandler reduced = (CaptureFileEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFileBeginningEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		public event CaptureFileEventHandler CaptureFileEndedEvent
		{
			add
			{
				CaptureFileEventHandler current = myCaptureFileEndedEventHandler;
				CaptureFileEventHandler previous;

				do
				{
					previous = current;
					CaptureFileEventHandler combined = (CaptureFileEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFileEndedEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				CaptureFileEventHandler current = myCaptureFileEndedEventHandler;
				CaptureFileEventHandler previous;

				do
				{
					previous = current;
					CaptureFileEventHandler reduced = (CaptureFileEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureFileEndedEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		public event CaptureClipEventHandler CaptureClipBeginningEvent
		{
			add
			{
				CaptureClipEventHandler current = myCaptureClipBeginningEventHandler;
				CaptureClipEventHandler previous;

				do
				{
					previous = current;
					CaptureClipEventHandler combined = (CaptureClipEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureClipBeginningEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				CaptureClipEventHandler current = myCaptureClipBeginningEventHandler;
				CaptureClipEventHandler previous;

				do
				{
					previous = current;
					CaptureClipEventHandler reduced = (CaptureClipEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureClipBeginningEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		public event CaptureClipEventHandler CaptureClipEndedEvent
		{
			add
			{
				CaptureClipEventHandler current = myCaptureClipEndedEventHandler;
				CaptureClipEventHandler previous;

				do
				{
					previous = current;
					CaptureClipEventHandler combined = (CaptureClipEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureClipEndedEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				CaptureClipEventHandler current = myCaptureClipEndedEventHandler;
				CaptureClipEventHandler previous;

				do
				{
					previous = current;
					CaptureClipEventHandler reduced = (CaptureClipEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myCaptureClipEndedEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// Exposed under the name CaptureFrameDropped and raised for FrameDropped messages with a
		/// FrameCountEventArgs.
		/// </summary>
		public event FrameCountEventHandler CaptureFrameDropped
		{
			add
			{
				FrameCountEventHandler current = myFrameCountEventHandler;
				FrameCountEventHandler previous;

				do
				{
					previous = current;
					FrameCountEventHandler combined = (FrameCountEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myFrameCountEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				FrameCountEventHandler current = myFrameCountEventHandler;
				FrameCountEventHandler previous;

				do
				{
					previous = current;
					FrameCountEventHandler reduced = (FrameCountEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myFrameCountEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// Raised from CaptureMessage for CaptureFailed messages, with a CaptureErrorEventArgs
		/// built from the message.
		/// </summary>
		public event CaptureErrorEventHandler CaptureFailed
		{
			add
			{
				CaptureErrorEventHandler current = this.myCaptureErrorEventHandler;
				CaptureErrorEventHandler previous;

				do
				{
					previous = current;
					CaptureErrorEventHandler combined = (CaptureErrorEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref this.myCaptureErrorEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				CaptureErrorEventHandler current = this.myCaptureErrorEventHandler;
				CaptureErrorEventHandler previous;

				do
				{
					previous = current;
					CaptureErrorEventHandler reduced = (CaptureErrorEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref this.myCaptureErrorEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// Raised for TimecodeChanged messages. Its accessors follow the same retry loop on
		/// myTimecodeChangedEventHandler.
		/// </summary>
		public event TimecodeChangedEventHandler TimecodeChanged
		{
			add
			{
				TimecodeChangedEventHandler current = myTimecodeChangedEventHandler;
				TimecodeChangedEventHandler previous;

				do
				{
					previous = current;
					TimecodeChangedEventHandler combined = (TimecodeChangedEventHandler)System.Delegate.Combine(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myTimecodeChangedEventHandler, combined, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
			remove
			{
				TimecodeChangedEventHandler current = myTimecodeChangedEventHandler;
				TimecodeChangedEventHandler previous;

				do
				{
					previous = current;
					TimecodeChangedEventHandler reduced = (TimecodeChangedEventHandler)System.Delegate.Remove(previous, value);
					current = System.Threading.Interlocked.CompareExchange(ref myTimecodeChangedEventHandler, reduced, previous);
				}
				while(!object.ReferenceEquals(current, previous));
			}
		}

		/// <summary>
		/// Monitor.Enter(object, ref bool) sets locked to true only once the lock is actually held,
		/// so the finally block releases only a lock that was taken. FindDouble reads the
		/// MemoryLoad value at index 0 from the message straight into the field while the lock is
		/// held, pairing with the getter below.
		/// </summary>
		protected void OnCaptureStatusUpdate (IMessage msg)
		{
			bool locked=false;

			try
			{
				System.Threading.Monitor.Enter (myCaptureStatusUpdateLock, ref locked);

				msg.FindDouble("MemoryLoad", 0, out myCurrentBufferQueueMemoryLoad);
			}
			finally
			{
				if (locked)
				{
					System.Threading.Monitor.Exit (myCaptureStatusUpdateLock);
				}
			}
		}

		/// <summary>
		/// Copies the field inside the same lock used by OnCaptureStatusUpdate. A double read is
		/// not guaranteed atomic on every platform, so the lock keeps a reader from seeing a
		/// half-written value. The copy is returned after the lock is released.
		/// </summary>
		public double CurrentBufferQueueMemoryLoad
		{
			get
			{
				double currentBufferQueueMemoryLoad;
				bool locked=false;

				try
				{
					System.Threading.Monitor.Enter (myCaptureStatusUpdateLock, ref locked);

					currentBufferQueueMemoryLoad = myCurrentBufferQueueMemoryLoad;
				}
				finally
				{
					if (locked)
					{
						System.Threading.Monitor.Exit (myCaptureStatusUpdateLock);
					}
				}

				return currentBufferQueueMemoryLoad;
			}
		}
		#endregion Notification

		#region Instance Variables
		#region Interfaces

		/// <summary>
		/// Obtained in the constructor and set to null by Dispose. Only the PreviewWindow setter
		/// checks it for null before use.
		/// </summary>
		protected ICaptureController myCaptureController;

		#endregion Interfaces

		/// <summary>
		/// Backing delegates for the custom event accessors. Each is null while nobody is
		/// subscribed and is replaced only through the Interlocked loops, never changed in place.
		/// </summary>
		private CaptureFormatChangedEventHandler	myCaptureFormatChangedEventHandler;
		private VideoInfoEventHandler				myPreviewVideoInfoEventHandler;
		private CaptureFileEventHandler				myCaptureFileBeginningEventHandler;
		private CaptureFileEventHandler				myCaptureFileEndedEventHandler;
		private CaptureClipEventHandler				myCaptureClipBeginningEventHandler;
		private CaptureClipEventHandler				myCaptureClipEndedEventHandler;
		private FrameCountEventHandler				myFrameCountEventHandler;
		private CaptureErrorEventHandler			myCaptureErrorEventHandler;
		private TimecodeChangedEventHandler			myTimecodeChangedEventHandler;

		/// <summary>
		/// Last MemoryLoad value from a CaptureStatus message, and 0 until the first one arrives.
		/// In this class it is read and written only under myCaptureStatusUpdateLock.
		/// </summary>
		protected double							myCurrentBufferQueueMemoryLoad;

		/// <summary>
		/// Dedicated lock object that guards only myCurrentBufferQueueMemoryLoad.
		/// </summary>
		protected object myCaptureStatusUpdateLock = new object();

		#endregion Instance Variables
	}
}
