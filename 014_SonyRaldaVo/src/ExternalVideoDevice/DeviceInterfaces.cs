using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.ExternalVideoDevice
{
	/// <summary>
	/// The host's device controller: hands out the callback and the capture and print contexts.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceController
	{
		void GetCallback(out IVideoDeviceCallback callback);
		void GetCaptureController(out ICaptureController captureController);
		void GetPrintController(out IPrintController printController);
	}

	/// <summary>
	/// Services the host offers to devices. Implementations also offer ICreateSMPTETimecode,
	/// ICreateVideoInfo and IHostApplication, which callers reach by casting.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceCallback
	{
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IHostApplication
	{
		[PreserveSig]
		IntPtr GetUIFont([In] FontID fontID);
		void GetVidCapFeedback([MarshalAs(UnmanagedType.IUnknown)] out object feedback);
		void QueueProgmanEvent([In, MarshalAs(UnmanagedType.IUnknown)] object worker);
		void ShowErrMsgBox([In] IntPtr hwndOwner, [In] uint style, [In] string message, [In, MarshalAs(UnmanagedType.Bool)] bool isWarning);
		void AddErrorDetailsString([In] int errorCode, [In] string details);
	}

	/// <summary>
	/// One category of devices (capture or print): enumeration, selection, loading, locks.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceCategory
	{
		void BeginNotifications([In] IVideoDeviceNotify notify);
		void EndNotifications([In] IVideoDeviceNotify notify);
		void EnumDevices(out IEnumVideoDeviceInfo enumDevices);
		void FindDeviceByClassID([In] ref Guid deviceID, out IVideoDeviceInfo device);
		void FindDeviceByRuntimeID([In] uint runtimeID, out IVideoDeviceInfo device);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool HasSelectedDevice();
		void GetSelectedDevice(out IVideoDeviceInfo device);
		void SelectDevice([In] IVideoDeviceInfo device);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsLoaded();
		void Unload();
		void Lock();
		void Unlock();
		void LockModify();
		void UnlockModify();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool CanModify();
		void Disable();
		void Enable();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsDisabled();
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ICaptureController : IVideoDeviceCategory
	{
		void Load();
		void SetPreviewWindow([In] IntPtr hwnd);
		void GetVideoDisplay(out IVideoDisplay display);
		void SimulateDeviceAspectRatio([In, MarshalAs(UnmanagedType.Bool)] bool simulate);
		void GetCaptureFileExtension(out string extension);
		void SetHandlerPrefs([In] IMessage prefs);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsCapturing();
		void StartCapture([In] string directory, [In] string baseFileName, [In] string tapeName, [In] string comment, [In] string rating, [In] ISMPTETimecode tcIn, [In] ISMPTETimecode tcOut);
		void StopCapture([In] StopCaptureFlags flags);
		void CompactBufferPools();
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D06"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPrintController : IVideoDeviceCategory
	{
		void Load(out IVideoInfo videoFormat, out IAudioInfo audioFormat);
		void GetPrintCapabilities([In] PrintModeFlags mask, out PrintModeFlags caps);
	}

	/// <summary>
	/// Receives the messages of a device category (DeviceMessageType).
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D07"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceNotify
	{
		void DeviceMessage([In] IMessage msg);
	}

	/// <summary>
	/// Receives the messages of a capture controller (CaptureMessageType).
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D08"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoCaptureNotify
	{
		void CaptureMessage([In] IMessage msg);
	}

	/// <summary>
	/// Enumerates devices; implementations are also IEnumerable of IVideoDeviceInfo.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D09"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumVideoDeviceInfo : System.Collections.IEnumerable
	{
		[PreserveSig]
		int Next([In] uint count, out IVideoDeviceInfo device, out uint fetched);
		void Skip([In] uint count);
		void Reset();
		void Clone(out IEnumVideoDeviceInfo clone);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceInfo
	{
		[PreserveSig]
		uint RuntimeID();
		void GetDeviceDescription(out string description);
		void GetModuleClassID(out Guid moduleID);
		void GetDeviceClassID(out Guid deviceID);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsHotSwappable();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool SupportsCapture();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool SupportsPreview();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool SupportsPrint();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsAvailable();
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsBroken();
		void GetDeckControl(out IDeckControl deckControl);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.Bool)]
		bool IsSuperDevice();
		[PreserveSig]
		ulong SubDeviceID();
		void GetSubDevices([In] IObjectList subDevices);
		void GetSubDevice(out IVideoSubDevice subDevice);
		void SetSubDevice([In] IVideoSubDevice subDevice);
		void GetPropPages([In] DeviceMode mode, [In] IObjectList pages);
		void GetProps([In] DeviceModeFlags modeFlags, out ISettings settings);
		void SetProps([In] DeviceModeFlags modeFlags, [In] ISettings settings);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoSubDevice
	{
		[PreserveSig]
		ulong GetID();
		[PreserveSig]
		SignalType GetDefaultSignalType();
		void GetDescription(out string description);
	}

	/// <summary>
	/// Deck transport. GetTimecode fills the given timecode and returns a negative value on error.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDeckControl
	{
		void GetDeckCapabilities([In] DeckCapabilities mask, out DeckCapabilities caps);
		void GetDeckMode(out DeckMode mode);
		[PreserveSig]
		int GetTimecode([In] IEditSMPTETimecode tc);
		void Play();
		void Stop();
		void Pause();
		void Record();
		void FastForward();
		void Rewind();
		void StepForward();
		void StepReverse();
		void Shuttle([In] ShuttleRate rate);
		void Jog([In] int frames);
		void Seek([In] ISMPTETimecode tc);
		void Eject();
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IAVCDeckControl
	{
		[PreserveSig]
		AVCPlayCaps ForwardPlayCaps();
		[PreserveSig]
		AVCPlayCaps ReversePlayCaps();
	}

	/// <summary>
	/// The capture preview drawn into the preview window.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDisplay
	{
		void GetDisplayRect(out RECT rect);
		void Paint([In] IntPtr hdc, [In] ref RECT clipRect);
		void OnSizeChanged([In] ref RECT clientRect);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D0F"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPrintUI
	{
		void DoDialog([In] IVideoDeviceController controller);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D10"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISortedDisplayModeList
	{
		void AddDisplayMode([In] uint width, [In] uint height, [In] uint refresh, [In] uint modeIndex);
		void FindBestFit([In] uint width, [In] uint height, [In] uint refresh, out uint modeIndex);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D11"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IDisplayIdentifier
	{
		void SetAdapterInfo([In] string displayName, [In] uint displayID, [In, MarshalAs(UnmanagedType.Bool)] bool supported);
		void ShowDisplayIDWindows([In] IntPtr hwndParent);
		void HideDisplayIDWindows();
	}

	/// <summary>
	/// A device module's device, as the host's device manager sees it.
	/// </summary>
	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D12"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDevice
	{
		void GetClassID(out Guid classID);
		void GetCapabilities(out DeviceCapabilities caps);
		void GetDescription(out string description);
		[PreserveSig]
		int IsAvailable();
		void IsLoaded(out DeviceMode mode);
		void Unload();
		void GetDeckControl(out IDeckControl deckControl);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D13"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoPreviewDevice
	{
		void LoadPreview([In] IVideoInfo videoInfo, [In] IEditVideoInfo deviceVideoInfo);
		void GetPreviewCapabilities(out PreviewCapabilities caps);
		void GetLatencyStats(out long bias, out uint safePreroll);
		void PreviewFrame([In] IMediaBuffer mediaBuffer, [In] OutputFrameFlags flags);
		void SetDiscontinuity();
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D14"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IMultiviewDevice
	{
		void GetMultiviewCapabilities([In] DeviceMode deviceMode, out MultiviewModes modes);
		void GetMultiviewMode([In] DeviceMode deviceMode, out MultiviewModes mode);
		void SetMultiviewMode([In] DeviceMode deviceMode, [In] MultiviewModes mode);
	}

	[ComImport, Guid("0C3E6F21-8B44-4D1A-9A63-1E2F7B5C9D15"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoDeviceProperties
	{
		void GetProperties([In] DeviceModeFlags modeMask, out ISettings settings);
		void SetProperties([In] DeviceModeFlags modeMask, [In] ISettings settings);
		[PreserveSig]
		int GetPropertyPages([In] DeviceMode mode, [In] IObjectList pageList);
	}
}
