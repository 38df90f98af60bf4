using System;
using System.Collections;
using System.Collections.Generic;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Tests.P014
{
    // Test doubles for the host's side of the device interfaces.
    class FakeSubDevice : IVideoSubDevice
    {
        public ulong ID;
        public string Description;
        public ulong GetID() { return ID; }
        public SignalType GetDefaultSignalType() { return default(SignalType); }
        public void GetDescription(out string description) { description = Description; }
    }

    class FakeDevice : IVideoDeviceInfo
    {
        public Guid ClassID = Guid.NewGuid();
        public string Description = "Deck";
        public uint Runtime = 7;
        public List<FakeSubDevice> Subs;       // null: not a super device
        public IVideoSubDevice Selected;

        public uint RuntimeID() { return Runtime; }
        public void GetDeviceDescription(out string description) { description = Description; }
        public void GetModuleClassID(out Guid moduleID) { moduleID = Guid.Empty; }
        public void GetDeviceClassID(out Guid deviceID) { deviceID = ClassID; }
        public bool IsHotSwappable() { return false; }
        public bool SupportsCapture() { return true; }
        public bool SupportsPreview() { return false; }
        public bool SupportsPrint() { return true; }
        public bool IsAvailable() { return true; }
        public bool IsBroken() { return false; }
        public void GetDeckControl(out IDeckControl deckControl) { deckControl = null; }
        public bool IsSuperDevice() { return Subs != null; }
        public ulong SubDeviceID() { return Selected == null ? 0 : Selected.GetID(); }
        public void GetSubDevices(IObjectList subDevices) { foreach (FakeSubDevice s in Subs) subDevices.AddObject(s); }
        public void GetSubDevice(out IVideoSubDevice subDevice) { subDevice = Selected; }
        public void SetSubDevice(IVideoSubDevice subDevice) { Selected = subDevice; }
        public void GetPropPages(DeviceMode mode, IObjectList pages) { }
        public void GetProps(DeviceModeFlags modeFlags, out ISettings settings) { settings = null; }
        public void SetProps(DeviceModeFlags modeFlags, ISettings settings) { }
    }

    class FakeEnum : IEnumVideoDeviceInfo, IEnumerable
    {
        readonly List<IVideoDeviceInfo> myDevices;
        public FakeEnum(List<IVideoDeviceInfo> devices) { myDevices = devices; }
        public int Next(uint count, out IVideoDeviceInfo device, out uint fetched) { throw new NotSupportedException(); }
        public void Skip(uint count) { throw new NotSupportedException(); }
        public void Reset() { }
        public void Clone(out IEnumVideoDeviceInfo clone) { clone = new FakeEnum(myDevices); }
        public IEnumerator GetEnumerator() { return myDevices.GetEnumerator(); }
    }

    // One category object serves as both capture and print controller; it records the calls.
    class FakeCategory : ICaptureController, IPrintController
    {
        public readonly List<IVideoDeviceInfo> Devices = new List<IVideoDeviceInfo>();
        public readonly List<string> Calls = new List<string>();
        public IVideoDeviceNotify Notify;
        public PrintModeFlags Supported = PrintModeFlags.AutoEdit | PrintModeFlags.Preview;

        public void BeginNotifications(IVideoDeviceNotify notify) { Notify = notify; }
        public void EndNotifications(IVideoDeviceNotify notify) { Notify = null; }
        public void EnumDevices(out IEnumVideoDeviceInfo enumDevices) { enumDevices = new FakeEnum(Devices); }
        public void FindDeviceByClassID(ref Guid deviceID, out IVideoDeviceInfo device) { device = null; }
        public void FindDeviceByRuntimeID(uint runtimeID, out IVideoDeviceInfo device) { device = null; }
        public bool HasSelectedDevice() { return false; }
        public void GetSelectedDevice(out IVideoDeviceInfo device) { device = null; }
        public void SelectDevice(IVideoDeviceInfo device) { }
        public bool IsLoaded() { return false; }
        public void Unload() { Calls.Add("Unload"); }
        public void Lock() { }
        public void Unlock() { }
        public void LockModify() { Calls.Add("LockModify"); }
        public void UnlockModify() { Calls.Add("UnlockModify"); }
        public bool CanModify() { return true; }
        public void Disable() { }
        public void Enable() { }
        public bool IsDisabled() { return false; }

        public void Load() { }
        public void SetPreviewWindow(IntPtr hwnd) { }
        public void GetVideoDisplay(out IVideoDisplay display) { display = null; }
        public void SimulateDeviceAspectRatio(bool simulate) { }
        public void GetCaptureFileExtension(out string extension) { throw new InvalidOperationException(); }
        public void SetHandlerPrefs(IMessage prefs) { }
        public bool IsCapturing() { return false; }
        public void StartCapture(string directory, string baseFileName, string tapeName, string comment, string rating, ISMPTETimecode tcIn, ISMPTETimecode tcOut) { Calls.Add("StartCapture"); }
        public void StopCapture(StopCaptureFlags flags) { Calls.Add("StopCapture"); }
        public void CompactBufferPools() { }

        public void Load(out IVideoInfo videoFormat, out IAudioInfo audioFormat) { videoFormat = null; audioFormat = null; }
        public void GetPrintCapabilities(PrintModeFlags mask, out PrintModeFlags caps) { caps = Supported & mask; }
    }

    class FakeCallback : SMPTETimecodeFactory, IVideoDeviceCallback
    {
    }

    class FakeController : IVideoDeviceController
    {
        public readonly FakeCategory Category = new FakeCategory();
        public readonly FakeCallback Callback = new FakeCallback();
        public void GetCallback(out IVideoDeviceCallback callback) { callback = Callback; }
        public void GetCaptureController(out ICaptureController captureController) { captureController = Category; }
        public void GetPrintController(out IPrintController printController) { printController = Category; }
    }
}
