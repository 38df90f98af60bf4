// Stand-in for the editor's video device controller and its capture and print device categories
// (part 014's IVideoDeviceController, ICaptureController, IPrintController): device lists,
// selection, loading, the modify lock, and the messages to the managed controllers.
using System;
using System.Collections;
using System.Collections.Generic;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace SimulatedDeck
{
    /// <summary>
    /// The editor's device controller: hands out the host callback and the two categories over
    /// one list of simulated devices.
    /// </summary>
    public class SimulatedDeviceController : IVideoDeviceController
    {
        protected IVideoDeviceCallback myCallback;
        protected List<SimulatedDevice> myDevices;
        protected SimulatedCaptureController myCapture;
        protected SimulatedPrintController myPrint;

        public SimulatedDeviceController(IVideoDeviceCallback callback, params SimulatedDevice[] devices)
        {
            myCallback = callback;
            myDevices = new List<SimulatedDevice>(devices);
            myCapture = new SimulatedCaptureController(myDevices);
            myPrint = new SimulatedPrintController(myDevices);
        }

        public IList<SimulatedDevice> Devices { get { return myDevices; } }
        public SimulatedCaptureController Capture { get { return myCapture; } }
        public SimulatedPrintController Print { get { return myPrint; } }

        public void GetCallback(out IVideoDeviceCallback callback) { callback = myCallback; }
        public void GetCaptureController(out ICaptureController captureController) { captureController = myCapture; }
        public void GetPrintController(out IPrintController printController) { printController = myPrint; }
    }

    /// <summary>
    /// Enumerates devices; it is also the IEnumerable of IVideoDeviceInfo the managed side walks.
    /// </summary>
    public class SimulatedDeviceEnumerator : IEnumVideoDeviceInfo
    {
        protected List<IVideoDeviceInfo> myDevices;
        protected int myIndex;

        public SimulatedDeviceEnumerator(IEnumerable<IVideoDeviceInfo> devices)
        {
            myDevices = new List<IVideoDeviceInfo>(devices);
        }

        public int Next(uint count, out IVideoDeviceInfo device, out uint fetched)
        {
            device = null;
            fetched = 0;
            if (myIndex >= myDevices.Count)
                return NativeConstants.S_FALSE;
            device = myDevices[myIndex++];
            fetched = 1;
            return NativeConstants.S_OK;
        }

        public void Skip(uint count) { myIndex += (int)count; }
        public void Reset() { myIndex = 0; }
        public void Clone(out IEnumVideoDeviceInfo clone) { clone = new SimulatedDeviceEnumerator(myDevices); }

        public IEnumerator GetEnumerator()
        {
            return new List<IVideoDeviceInfo>(myDevices.ToArray()).GetEnumerator();
        }
    }

    /// <summary>
    /// One device category: its clients (notify sinks), the selected device, whether it is loaded,
    /// its locks and whether it is disabled.
    /// </summary>
    public abstract class SimulatedDeviceCategory : IVideoDeviceCategory
    {
        protected static readonly List<SimulatedDeviceCategory> theCategories = new List<SimulatedDeviceCategory>();

        protected List<SimulatedDevice> myDevices;
        protected List<IVideoDeviceNotify> myNotifies = new List<IVideoDeviceNotify>();
        protected SimulatedDevice mySelected;
        protected bool myLoaded;
        protected int myLockCount;
        protected int myModifyLockCount;
        protected bool myDisabled;

        protected SimulatedDeviceCategory(List<SimulatedDevice> devices)
        {
            myDevices = devices;
            lock (theCategories)
                theCategories.Add(this);
        }

        public SimulatedDevice Selected { get { return mySelected; } }
        public int ModifyLockCount { get { return myModifyLockCount; } }

        /// <summary>
        /// Tells every category that lists the device that it came or went.
        /// </summary>
        internal static void PostAvailability(SimulatedDevice device, bool available)
        {
            SimulatedDeviceCategory[] categories;
            lock (theCategories)
                categories = theCategories.ToArray();

            foreach (SimulatedDeviceCategory category in categories)
            {
                if (!category.myDevices.Contains(device))
                    continue;
                Message msg = new Message((uint)(available ? DeviceMessageType.DeviceAvailable : DeviceMessageType.DeviceUnavailable));
                msg.AddGuid("ID", device.DeviceID);
                SimulatedDeviceCategory target = category;
                device.PostFromDevice(delegate { target.PostDeviceMessage(msg); });
            }
        }

        internal void PostDeviceMessage(IMessage msg)
        {
            IVideoDeviceNotify[] notifies;
            lock (myNotifies)
                notifies = myNotifies.ToArray();
            foreach (IVideoDeviceNotify notify in notifies)
                notify.DeviceMessage(msg);
        }

        public void BeginNotifications(IVideoDeviceNotify notify)
        {
            lock (myNotifies)
                myNotifies.Add(notify);
        }

        public void EndNotifications(IVideoDeviceNotify notify)
        {
            lock (myNotifies)
                myNotifies.Remove(notify);
        }

        public void EnumDevices(out IEnumVideoDeviceInfo enumDevices)
        {
            enumDevices = new SimulatedDeviceEnumerator(myDevices);
        }

        public void FindDeviceByClassID(ref Guid deviceID, out IVideoDeviceInfo device)
        {
            device = null;
            foreach (SimulatedDevice d in myDevices)
                if (d.DeviceID == deviceID)
                    device = d;
        }

        public void FindDeviceByRuntimeID(uint runtimeID, out IVideoDeviceInfo device)
        {
            device = null;
            foreach (SimulatedDevice d in myDevices)
                if (d.RuntimeID() == runtimeID)
                    device = d;
        }

        public bool HasSelectedDevice() { return null != mySelected; }
        public void GetSelectedDevice(out IVideoDeviceInfo device) { device = mySelected; }

        /// <summary>
        /// Selecting another device unloads the current one.
        /// </summary>
        public void SelectDevice(IVideoDeviceInfo device)
        {
            SimulatedDevice next = device as SimulatedDevice;
            if (next == mySelected)
                return;
            Unload();
            mySelected = next;
        }

        public bool IsLoaded() { return myLoaded; }

        public void Unload()
        {
            if (!myLoaded)
                return;
            myLoaded = false;
            if (null != mySelected)
                mySelected.Unload();
        }

        /// <summary>
        /// Loads the selected device; throws when none is selected, the category is disabled or
        /// the device fails.
        /// </summary>
        protected void LoadSelected()
        {
            if (myDisabled)
                throw new InvalidOperationException("The device category is disabled.");
            if (null == mySelected)
                throw new InvalidOperationException("No device is selected.");
            if (myLoaded)
                return;
            mySelected.Load(this);
            myLoaded = true;
        }

        public void Lock() { myLockCount++; }
        public void Unlock() { if (0 < myLockCount) myLockCount--; }
        public void LockModify() { myModifyLockCount++; }
        public void UnlockModify() { if (0 < myModifyLockCount) myModifyLockCount--; }

        /// <summary>
        /// A category can be changed unless it is disabled or in use by a running capture.
        /// </summary>
        public virtual bool CanModify() { return !myDisabled; }

        public void Disable() { myDisabled = true; }
        public void Enable() { myDisabled = false; }
        public bool IsDisabled() { return myDisabled; }
    }

    public class SimulatedCaptureController : SimulatedDeviceCategory, ICaptureController
    {
        protected IntPtr myPreviewWindow;
        protected bool mySimulateAspect;
        protected IMessage myHandlerPrefs;

        public SimulatedCaptureController(List<SimulatedDevice> devices) : base(devices)
        {
        }

        public IntPtr PreviewWindow { get { return myPreviewWindow; } }
        public IMessage HandlerPrefs { get { return myHandlerPrefs; } }

        internal void PostCaptureMessage(IMessage msg)
        {
            IVideoDeviceNotify[] notifies;
            lock (myNotifies)
                notifies = myNotifies.ToArray();
            foreach (IVideoDeviceNotify notify in notifies)
            {
                IVideoCaptureNotify captureNotify = notify as IVideoCaptureNotify;
                if (null != captureNotify)
                    captureNotify.CaptureMessage(msg);
            }
        }

        public override bool CanModify()
        {
            return base.CanModify() && !IsCapturing();
        }

        public void Load() { LoadSelected(); }
        public void SetPreviewWindow(IntPtr hwnd) { myPreviewWindow = hwnd; }

        public void GetVideoDisplay(out IVideoDisplay display)
        {
            display = mySelected;
        }

        public void SimulateDeviceAspectRatio(bool simulate) { mySimulateAspect = simulate; }

        public void GetCaptureFileExtension(out string extension)
        {
            extension = SimulatedDevice.CaptureFileExtension;
        }

        public void SetHandlerPrefs(IMessage prefs) { myHandlerPrefs = prefs; }

        public bool IsCapturing()
        {
            return myLoaded && null != mySelected && mySelected.IsCapturing;
        }

        public void StartCapture(string directory, string baseFileName, string tapeName, string comment, string rating, ISMPTETimecode tcIn, ISMPTETimecode tcOut)
        {
            if (!myLoaded || null == mySelected)
                throw new InvalidOperationException("No capture device is loaded.");
            mySelected.StartCapture(directory, baseFileName, tapeName, tcIn, tcOut);
        }

        public void StopCapture(StopCaptureFlags flags)
        {
            if (null != mySelected)
                mySelected.StopCapture(flags);
        }

        public void CompactBufferPools() { }
    }

    public class SimulatedPrintController : SimulatedDeviceCategory, IPrintController
    {
        public SimulatedPrintController(List<SimulatedDevice> devices) : base(devices)
        {
        }

        /// <summary>
        /// The simulated deck reports no stream formats, so a print goes out in the project's.
        /// </summary>
        public void Load(out IVideoInfo videoFormat, out IAudioInfo audioFormat)
        {
            LoadSelected();
            videoFormat = null;
            audioFormat = null;
        }

        public void GetPrintCapabilities(PrintModeFlags mask, out PrintModeFlags caps)
        {
            caps = mask & (PrintModeFlags.Manual | PrintModeFlags.Crash | PrintModeFlags.Preview);
        }
    }
}
