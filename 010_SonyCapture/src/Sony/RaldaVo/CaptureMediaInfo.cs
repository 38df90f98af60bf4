using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
	// The one shared declaration of the recapture types that 015 (media manager), 019 (disc
	// explorer) and 020 (IBatchCapture) hand to the capture panel. It stands in namespace
	// Sony.RaldaVo so that code in Sony.RaldaVo.MediaMgr and Sony.RaldaVo.XDCAMExp finds it
	// without a using; the layout and GUIDs are those the two copies declared.

	/// <summary>
	/// Information needed to recapture media.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisible(true), Guid("F29F1289-147B-419f-9665-07BAEEE1FF6D")]
	public struct CaptureMediaInfo
	{
		public const int MAX_PATH = 260;
		public const int MAX_TAPENAME = MAX_PATH;
		public const int MAX_UMID = 64;

		/// <summary>Filename copied from the original media</summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PATH)]
		public char[] fileName;

		/// <summary>Tapename copied from the original media</summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TAPENAME)]
		public char[] tapeName;

		/// <summary>Start of recapture in 100 ns units.</summary>
		public long ntStart;

		/// <summary>Length of recapture in 100 ns units.</summary>
		public long ntLength;

		/// <summary>The unique id of the original media.</summary>
		public Guid mediaIdentity;

		/// <summary>Capture method (tape, file)</summary>
		public CaptureMediaMethod captureMethod;

		/// <summary>UMID of the original media</summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_UMID)]
		public byte[] umid;
	}

	/// <summary>
	/// Method used to capture the media. Unknown stays 0 so a zeroed CaptureMediaInfo reads as
	/// no method chosen.
	/// </summary>
	[ComVisible(true), Guid("D322606D-5485-42e2-A26E-53609427D693")]
	public enum CaptureMediaMethod
	{
		Unknown = 0,
		TapeCapture,
		XDCAM,
	}

	/// <summary>
	/// Callbacks from the capture panel into the host (IVidCapFeedback of 019).
	/// </summary>
	[Guid("4B3D872A-EFCF-4d28-8ED0-7EE074F835AD"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
	public interface IVidCapFeedback
	{
		void MediaCaptureBeginning();
		void MediaCaptureEnded();
		void MediaCaptured(Guid mediaIdentity, [MarshalAs(UnmanagedType.LPWStr)] String fileName);
		void LeagcyMediaCaptured(UInt32 mediaIdentity, [MarshalAs(UnmanagedType.LPWStr)] String fileName);
		void MediaRenamedByCaptureApp(Guid mediaIdentity, [MarshalAs(UnmanagedType.LPWStr)] String oldFileName, [MarshalAs(UnmanagedType.LPWStr)] String newFileName);
	}
}
