namespace Sony.RaldaVo.ExternalVideoDevice
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	using System.Threading;

	/// <summary>
	/// Common class for all external device classes.
	/// Provides basic device category functionaly.
	/// </summary>
	public class VideoDeviceCategory : IDisposable, IVideoDeviceNotify
	{
		/// <summary>
		/// The device controller for this category object
		/// </summary>
		protected IVideoDeviceController myDeviceController;

		/// <summary>
		/// The device category for this category object
		/// </summary>
		protected IVideoDeviceCategory myDeviceCategory;

		/// <summary>
		/// The device callback for this category object
		/// </summary>
		protected IVideoDeviceCallback myCallback;

		/// <summary>
		/// The SMPTE timecode factory for this category object
		/// </summary>
		protected ICreateSMPTETimecode myCreateSMPTETimecode;


		/// <summary>
		/// List of device categories for this category object
		/// </summary>
		protected ArrayList deviceList;

		/// <summary>
		/// True if resouces no longer needed
		/// </summary>
		protected bool disposed;

		/// <summary>
		/// Modify lock count
		/// </summary>
		protected uint myModifyLockCount;

		/// <summary>Raised when device information is available</summary>
		public event DeviceInfoEventHandler DeviceAvailableEvent;

		/// <summary>Raised when device information is not available</summary>
		public event DeviceInfoEventHandler DeviceUnavailableEvent;

		/// <summary>Raised when the deck mode changes</summary>
		public event DeckModeEventHandler DeckModeChangedEvent;

		/// <summary>Raised when device list changes</summary>
		public event DeviceInfoEventHandler SubDeviceListChangedEvent;

		/// <summary>
		/// The event invocation object
		/// </summary>
		protected AsyncInvocation eventInvoker = new AsyncInvocation();


		/// <summary>
		/// Delegate type for thread-safe device updating
		/// </summary>
		public delegate void DeviceUpdateDelegate( DeviceInfoEventArgs args );


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="controller">device controller for device category</param>
		public VideoDeviceCategory( IVideoDeviceController controller )
		{
			myDeviceController = controller;
			/* Get callbacks from device controller */
			controller.GetCallback( out myCallback );
			// This explicit cast throws if the callback does not implement ICreateSMPTETimecode. A
			// null callback gives a null factory, and the CreateTimecode methods then fail when
			// they use it.
			myCreateSMPTETimecode = (ICreateSMPTETimecode) myCallback;
		}

		/// <summary>
		/// Initializer
		/// </summary>
		/// <parameter name="categoryController">device category to initialize</parameter>
		protected void InitDeviceCategory(IVideoDeviceCategory categoryController)
		{
			myDeviceCategory = categoryController;
			/* Init stuff */
			myDeviceCategory.BeginNotifications(this);
			LoadDeviceList();
		}

		/// <summary>
		/// Destructor
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Cleanup has already been done here, so the finalizer is not needed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose object
		/// </summary>
		/// <param name="disposing">true if disposing right now</param>
		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls do nothing.
			if (disposed)
				return;

			// On the finalizer path only the disposed flag is set, and the interface objects are
			// not touched.
			if (disposing)
			{
				/* Clean up any resources here */
				if (myDeviceCategory != null)
				{
					// Each call has its own try, so a failing Unload does not stop
					// EndNotifications.
					try
					{
						myDeviceCategory.Unload();
					}
					catch (Exception)
					{
					}
					/* Clean up interface pointers */
					try
					{
						myDeviceCategory.EndNotifications(this);
					}
					catch (Exception)
					{
					}
					myDeviceCategory = null;
				}
				if (myCallback != null)
				{
					myCallback = null;
				}    
				if (myDeviceController != null)
				{
					myDeviceController = null;
				}    
			}
			disposed = true;
		}

		/// <summary>
		/// Destructor
		/// </summary>
		~VideoDeviceCategory()
		{
			Dispose(false);
		}


		/// <summary>
		/// The device callback for this category object
		/// </summary>
		public IVideoDeviceCallback Callback
		{
			// This returns null after Dispose.
			get { return myCallback; }
		}


		/// <summary>
		/// Load up device list
		/// </summary>
		protected void LoadDeviceList()
		{
			// The list is built only once and then cached, so later device changes do not show up
			// here. If enumeration throws, the empty or partial list stays in place and is never
			// retried.
			if (deviceList == null)
			{
				deviceList = new ArrayList();
				try
				{
					/* Get enumerator */
					IEnumVideoDeviceInfo pEnum = null;
					myDeviceCategory.EnumDevices(out pEnum);
					// An enumerator that does not also implement IEnumerable leaves the list
					// empty.
					if ((pEnum != null) && (pEnum is IEnumerable))
					{
						/* Get category enumerator and build list */
						foreach (IVideoDeviceInfo device in (pEnum as IEnumerable))
           					deviceList.Add(new DeviceInfo(device));
					}
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Returns a list of devices in the device category
		/// </summary>
		public ArrayList Devices
		{
			get 
			{
				// If InitDeviceCategory has not run, the category is null. LoadDeviceList then
				// catches the failure and caches an empty list.
				if (deviceList == null)
				{
					LoadDeviceList();
				}
				return deviceList;
			}
		}

		/// <summary>
		/// Returns DeviceInfo object for device with device runtimeID
		/// </summary>
		/// <param name="runtimeID">hardware device ID for device in category</param>
		/// <returns>DeviceInfo object for device, or null if device does not exist</returns>
		public DeviceInfo FindDeviceByRuntimeID( uint runtimeID )
		{
			IVideoDeviceInfo device = null;
			// Each call wraps the result in a new DeviceInfo, so two lookups of the same device
			// give different objects.
			myDeviceCategory.FindDeviceByRuntimeID( runtimeID, out device );
			if (device != null)
				return new DeviceInfo(device);
			return null;
		}

		/// <summary>
		/// Returns DeviceInfo object for device with device ID
		/// </summary>
		/// <param name="deviceID">Runtime device ID for device in category</param>
		/// <returns>DeviceInfo object for device, or null if device does not exist</returns>
		public DeviceInfo FindDeviceByID( Guid deviceID )
		{
			IVideoDeviceInfo device = null;
			// The Guid parameter is a local copy, so passing it by ref leaves the caller's value
			// unchanged.
			myDeviceCategory.FindDeviceByClassID( ref deviceID, out device );
			if (device != null)
			{
				return new DeviceInfo(device);
			}
			return null;
		}

		/// <summary>
		/// Returns true if a device has been selected
		/// </summary>
		public bool HasSelectedDevice
		{
			get { return myDeviceCategory.HasSelectedDevice(); }
		}

		/// <summary>
		/// Returns currently selected device, or null if no device selected
		/// </summary>
		public DeviceInfo SelectedDevice
		{
			get 
			{
				IVideoDeviceInfo device = null;
				myDeviceCategory.GetSelectedDevice( out device );
				if (device != null)
					return new DeviceInfo( device );
				return null;
			}
		}

		/// <summary>
		/// Select a new device by passing in a DeviceInfo object representing the device to select
		/// </summary>
		/// <param name="device">DeviceInfo object for device to select</param>
		public void SelectDevice(DeviceInfo device)
		{
			IVideoDeviceInfo pInfo = null;
			// A null DeviceInfo forwards a null selection to the device category.
			if (device != null)
				pInfo = device.device;
			myDeviceCategory.SelectDevice( pInfo );
		}

		/// <summary>
		/// Returns true if a device is loaded
		/// </summary>
		public bool IsLoaded
		{
			get { return myDeviceCategory.IsLoaded(); }
		}
		/// <summary>
		/// Unload a device
		/// </summary>
		public void Unload()
		{
			myDeviceCategory.Unload();
		}

		/// <summary>
		/// Prevent anyone from using device while setting parameters
		/// </summary>
		public void Lock()
		{
			myDeviceCategory.Lock();
		}

		/// <summary>
		/// Release lock
		/// </summary>
		public void Unlock()
		{
			myDeviceCategory.Unlock();
		}

		/// <summary>
		/// Returns true if object is holding the modify lock
		/// </summary>
		public bool HoldingModifyLock
		{
			get { return (0 < myModifyLockCount); }
		}

		/// <summary>
		/// Take modify lock
		/// </summary>
		public void LockModify()
		{
			// The modify lock is counted. Only the first LockModify in a nested series reaches the
			// device category; later calls just raise the count.
			if ( myModifyLockCount == 0 )
				myDeviceCategory.LockModify();
			myModifyLockCount++;
		}

		/// <summary>
		/// Release modify lock
		/// </summary>
		public void UnlockModify()
		{
			// If no lock is held, the call is ignored, so extra UnlockModify calls cannot drive
			// the count below zero or unlock the device category.
			if ( myModifyLockCount == 0 )
				return;
			myModifyLockCount--;
			// Only the release that brings the count back to zero unlocks the device category.
			if ( myModifyLockCount == 0 )
				myDeviceCategory.UnlockModify();
		}

		/// <summary>
		/// Returns true if the device controller is available for modification
		/// </summary>
		public bool CanModify
		{
			get { return myDeviceCategory.CanModify(); }
		}

		/// <summary>
		/// Get device modification lock object, unlocked when object goes out of scope
		/// </summary>
		public ModLocker ModifyLocker
		{
			// Each read of this property creates a new ModLocker, and that takes the modify lock
			// at once. Dispose it, as in a using block, or the count never returns to zero.
			get { return new ModLocker(this); }
		}

		/// <summary>
		/// Disable any player built with device
		/// </summary>
		public void Disable()
		{
			myDeviceCategory.Disable();
		}

		/// <summary>
		/// Enable use of device with player
		/// </summary>
		public void Enable()
		{
			myDeviceCategory.Enable();
		}

		/// <summary>
		/// Returns true if a device is disabled
		/// </summary>
		public bool IsDisabled
		{
			get { return myDeviceCategory.IsDisabled(); }
		}

		/// <summary>
		/// Cancel notifications for a certain delegate target.
		/// </summary>
		/// <param name="control">target windows control</param>
		public void CancelNotifications(Control control)
		{
			eventInvoker.CancelInvocations(control);
		}


		/// <summary>
		/// Device notification callback
		/// </summary>
		/// <param name="msg">device message</param>
		public void DeviceMessage(IMessage msg)
		{
			try
			{
				// The message code is converted through int to DeviceMessageType. Codes that match
				// no case are ignored, and exceptions are swallowed so the notification never
				// throws back to its sender.
				DeviceMessageType msgType = (DeviceMessageType)(int)msg.What();
				switch (msgType)
				{
					case DeviceMessageType.DeviceAvailable:
						// Events are raised through eventInvoker, so CancelNotifications can
						// cancel invocations for a given control.
						eventInvoker.InvokeEvent(DeviceAvailableEvent, this, new DeviceInfoEventArgs(msg));
						break;

					case DeviceMessageType.DeviceUnavailable:
						eventInvoker.InvokeEvent(DeviceUnavailableEvent, this, new DeviceInfoEventArgs(msg));
						break;

					case DeviceMessageType.SubDeviceListChanged:
						eventInvoker.InvokeEvent(SubDeviceListChangedEvent, this, new DeviceInfoEventArgs(msg));
						break;

					case DeviceMessageType.DeckModeChanged:
						eventInvoker.InvokeEvent(DeckModeChangedEvent, this, new DeckModeEventArgs(msg));
						break;
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Create SMPTE timecode object based on curren deck format
		/// </summary>
		/// <param name="tc">timecode to be used as a template</param>
		/// <returns>a SMPTE timecode object</returns>
		public ISMPTETimecode CreateTimecode(ISMPTETimecode tc)
		{
			ISMPTETimecode rc = null;
			// A null template returns null without calling the factory.
			if (tc != null)
				myCreateSMPTETimecode.CreateReadOnlyFromTimecode(tc,out rc);
			return rc;
		}

		/// <summary>
		/// Get timecode string in given SMPTE format
		/// </summary>
		/// <param name="type">SMPTE frame rate/mode type</param>
		/// <param name="szTC">timecode string</param>
		/// <returns>a SMPTE timecode object</returns>
		public ISMPTETimecode CreateTimecode(SMPTEType type,string szTC)
		{
			ISMPTETimecode rc = null;
			// A null or empty string returns null without calling the factory.
			if ((szTC != null) && (0 < szTC.Length))
				myCreateSMPTETimecode.CreateReadOnlyFromTimecodeString(type,szTC,out rc);
			return rc;
		}

		/// <summary>
		/// Get timecode object in given SMPTE format
		/// </summary>
		/// <param name="type">SMPTE frame rate/mode type</param>
		/// <param name="time">time in REFERENCE_TIME units</param>
		/// <returns>a SMPTE timecode object</returns>
		public ISMPTETimecode CreateTimecode(SMPTEType type, long time)
		{
			ISMPTETimecode rc = null;
			myCreateSMPTETimecode.CreateReadOnlyFromTime(type,time,out rc);
			return rc;
		}

		/// <summary>
		/// Get empty edit timecode object
		/// </summary>
		/// <returns>a edit SMPTE timecode object</returns>
		public IEditSMPTETimecode CreateEditTimecode()
		{
			IEditSMPTETimecode rc = null;
			myCreateSMPTETimecode.CreateEdit(out rc);
			return rc;
		}

		/// <summary>
		/// Get edit timecode object in same timecode format as timecode object
		/// </summary>
		/// <param name="tc">timecode to be used as a template</param>
		/// <returns>a edit SMPTE timecode object</returns>
		public IEditSMPTETimecode CreateEditTimecode(ISMPTETimecode tc)
		{
			IEditSMPTETimecode rc = null;
			if (tc != null)
				myCreateSMPTETimecode.CreateEditFromTimecode(tc,out rc);
			return rc;
		}

		/// <summary>
		/// Get timecode object in given SMPTE format
		/// </summary>
		/// <param name="type">SMPTE frame rate/mode type</param>
		/// <param name="szTC">timecode string</param>
		/// <returns>a edit SMPTE timecode object</returns>
		public IEditSMPTETimecode CreateEditTimecode(SMPTEType type, string szTC)
		{
			IEditSMPTETimecode rc = null;
			myCreateSMPTETimecode.CreateEditFromTimecodeString(type,szTC,out rc);
			return rc;
		}

		/// <summary>
		/// Get current VTR timecode from the given deck control
		/// </summary>
		/// <param name="deckControl">deck control to read the timecode from</param>
		/// <param name="tc">SMPTE timecode object to use for result, create with CreateEditTimecode()</param>
		/// <returns>negative values = error, otherwise the deck control's result</returns>
		public int GetCurrentTimecode(IDeckControl deckControl, IEditSMPTETimecode tc)
		{
			// A missing deck control or timecode object returns -1, which the contract treats as
			// an error.
			if (deckControl == null)
				return -1;
			if (tc == null)
				return -1;
			return deckControl.GetTimecode(tc);
		}


		/// <summary>
		/// Edit lock class object
		/// </summary>
		public class ModLocker : IDisposable
		{
			/// <summary>
			/// Target of lock
			/// </summary>
			private VideoDeviceCategory myTarget;


			/// <summary>
			/// Constructor locks resource
			/// </summary>
			/// <param name="c">Target of lock</param>
			public ModLocker(VideoDeviceCategory c) 
			{
				myTarget = c;
				// With a null target the locker neither locks nor unlocks.
				if (myTarget != null)
					myTarget.LockModify();
			}

			/// <summary>
			/// Destructor
			/// </summary>
			public void Dispose()
			{
				if (myTarget != null)
				{
					myTarget.UnlockModify();
					// Clearing the target makes a second Dispose do nothing, so one locker
					// releases the lock only once.
					myTarget = null;
				}
			}
		}
	}
}
