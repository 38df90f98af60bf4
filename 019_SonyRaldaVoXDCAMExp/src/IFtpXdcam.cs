/*
 * Declares a COM interface for file transfer and disc file operations on a remote XDCAM device,
 * with paths passed as null-terminated UTF-16 strings. Because it is an IUnknown-based interface,
 * the order of the declared methods fixes the vtable slots the native side calls through.
 * Reordering, inserting or removing a method breaks every existing native caller. The two
 * GetRequestResult overloads each occupy their own slot in that order. Status, cancellation and
 * result calls sit beside the request methods, which return nothing themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	[ComVisible(true),
	Guid("D0358747-3296-4396-9C16-2B6F52541FC8"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFtpXDCAM
	{
		void GetTransferStatus(out long cbTransferred, out long cbTotalToTransfer);
		void CancelRequest();
		void GetRequestResult(out Int32 /*HRESULT*/ hrResult);
		void WaitForRequestStatusChange(Int32 dwTimeoutInMilliseconds);
		/// <summary>
		/// The file info comes back as a raw unmanaged pointer plus a count. The marshaler does not
		/// convert it, so the caller must read the entries from fileInfoArray itself.
		/// </summary>
		void GetRequestResult(out Int32 /*HRESULT*/ hrResult, out Int32 fileInfoCount, out IntPtr fileInfoArray);
		void GetFile([MarshalAs(UnmanagedType.LPWStr)] String localFile, [MarshalAs(UnmanagedType.LPWStr)] String remoteFile);
		void GetPartialFile([MarshalAs(UnmanagedType.LPWStr)] String localFile, [MarshalAs(UnmanagedType.LPWStr)] String remoteFile, Int64 ixStartFrame, Int64 cFrames);
		void PutFile([MarshalAs(UnmanagedType.LPWStr)] String localFile, [MarshalAs(UnmanagedType.LPWStr)] String remoteFile);
		void GetFileSizeInBytes([MarshalAs(UnmanagedType.LPWStr)] String remoteFile);
		void EnumDirectoryFiles([MarshalAs(UnmanagedType.LPWStr)] String relativeDiscPath, [MarshalAs(UnmanagedType.LPWStr)] String searchPattern);
		void CreateDirectory([MarshalAs(UnmanagedType.LPWStr)] String remoteDir);
		void RemoveDirectory([MarshalAs(UnmanagedType.LPWStr)] String remoteDir);
		void DeleteFile([MarshalAs(UnmanagedType.LPWStr)] String remoteFile);
	};
};
