/*
 * Declares the COM interface through which the plug-in calls back into the host application.
 * Through it the plug-in adds media to projects, opens media, formats times as text and reads or
 * updates used regions of media. The host also creates the XDCAM FTP object here and supplies
 * streams and custom colors. As an IUnknown-based interface, its declared method order is its
 * vtable layout and must not change. Methods that return text fill a caller-supplied StringBuilder
 * up to the given character count rather than returning a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.InteropServices.ComTypes;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IGeneralHost
	//  ===========================================================================
	[ComVisible(true),
	Guid("AF374E20-F151-4e7c-B913-032A0A308D80"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IGeneralHost
	{
		// adds a media to the host project
		void AddMedia([MarshalAs(UnmanagedType.LPWStr)]String  fileName);
		/// <summary>
		/// The caller must give formattedNanos a capacity of at least cch characters, since the
		/// native side writes into that buffer.
		/// </summary>
		void FormatNanosAsPosition(Int64 nanos, StringBuilder formattedNanos, Int32 cch);
		void FormatNanosAsLength(Int64 nanos, StringBuilder formattedNanos, Int32 cch);
		bool UpdatingMediaMetaBegin();
		void UpdatingMediaMetaEnd();
		void OpenProject([MarshalAs(UnmanagedType.LPWStr)]String fileName);
		/// <summary>
		/// SizeParamIndex = 0 makes the marshaler take the array length from count, so count must
		/// match the number of clips passed.
		/// </summary>
		void OpenMediaInTrimmer(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ClipInfo[] mediaClips);
		void AddMediaToProjectMedia([MarshalAs(UnmanagedType.LPWStr)]String fileName);
		void CreateXDCAMFtpObject([MarshalAs(UnmanagedType.LPWStr)]String ipAddress,
			[MarshalAs(UnmanagedType.LPWStr)]String username,
			[MarshalAs(UnmanagedType.LPWStr)]String password,
			out IFtpXDCAM ftp);
		void ConformProjectMedia();
		/// <summary>
		/// Returns a bool instead of throwing, with its results delivered through the out values
		/// and the fileName buffer. That buffer must hold cchFileName characters.
		/// </summary>
		bool GetUsedRegion(uint mediaId, int ixUsedRegion, out Int64 ixStartFrame, out Int64 frameCount, StringBuilder fileName, int cchFileName);
		void UpdateUsedRegion(uint mediaId, int ixUsedRegion,  Int64 ixStartFrame, Int64 frameCount, [MarshalAs(UnmanagedType.LPWStr)]String fileName);
		void GetIStreamForFile([MarshalAs(UnmanagedType.LPWStr)]String filePath, out IStream stream);
		void GetMediaInfo([MarshalAs(UnmanagedType.LPWStr)]String fileName, StringBuilder info, Int32 cch);
		void OpenMediaByHostAppPreference(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ClipInfo[] mediaClips);
		void GetUsingCustomAppColors(out UInt32 val);
		void GetCustomAppColor(UInt32 syscolor, out UInt32 argb);
	};

};
