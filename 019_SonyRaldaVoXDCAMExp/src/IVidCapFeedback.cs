/*
 * Declares a COM interface implemented outside managed code (ComImport), through which capture
 * progress and results are reported. The capture start and end calls bracket the per-media
 * notifications. Calls go through the native vtable in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IVidCapFeedback -- callbacks from the Video Capture app calls back into host
	//  ===========================================================================
	[Guid("4B3D872A-EFCF-4d28-8ED0-7EE074F835AD"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	ComImport]
	public interface IVidCapFeedback
	{
		void MediaCaptureBeginning();
		void MediaCaptureEnded();
		void MediaCaptured( Guid mediaIdentity,
			[MarshalAs(UnmanagedType.LPWStr)]String fileName);
		/// <summary>
		/// Identifies the media with a 32-bit number rather than the Guid used by MediaCaptured.
		/// </summary>
		void LeagcyMediaCaptured( UInt32 mediaIdentity,
			[MarshalAs(UnmanagedType.LPWStr)]String fileName);
		void MediaRenamedByCaptureApp( Guid mediaIdentity,
			[MarshalAs(UnmanagedType.LPWStr)]String oldFileName,
			[MarshalAs(UnmanagedType.LPWStr)]String newFileName);
	}
};
