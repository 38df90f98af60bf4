using System;
using System.Runtime.InteropServices ;
using System.Windows.Forms ;
using System.Runtime.CompilerServices ;
using Sony.RaldaVo.Kernel ;

namespace Sony.RaldaVo.XDCAMExp
{
	// CaptureMediaInfo and CaptureMediaMethod are declared once in 010 (Sony.Capture, namespace Sony.RaldaVo).

	/// <summary>
	/// For Vegas use only. Contains file and timeing information for a clip.
	/// </summary>
	[Guid("9008F81B-6A08-41af-9D0F-863280E0ABAF")]
	[ComVisible(true)]
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct ClipInfo
	{
		/// <summary>
		/// Maximum length of a path.
		/// </summary>
		public const int MAX_PATH = 260;

		/// <summary>
		/// Filename of media clip containing this avfile
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=MAX_PATH)]
		public char [] fileName;

		/// <summary>
		/// Start time of media clip
		/// </summary>
		public long ntStart;

		/// <summary>
		/// Length of media clip
		/// </summary>
		public long ntLength;
	}

	/// <summary>
	/// An enum for returning when a clip with the same filename already exists on XDCAM.
	/// </summary>
	public enum ClipOverwriteQueryResult
	{
		/// <summary>
		/// The result is unknown.
		/// </summary>
		Unknown,

		/// <summary>
		/// Overwrite the existing clip.
		/// </summary>
		Overwrite,

		/// <summary>
		/// Rename the clip to something else.
		/// </summary>
		Rename,
	};

	/// <summary>
	/// For Vegas use only.
	/// </summary>
	public enum FrameType
	{
		/// <summary>
		/// Interlaced media
		/// </summary>
		Interlaced,

		/// <summary>
		/// Progressive media.
		/// </summary>
		Progressive,
	}

	/// <summary>
	/// For Vegas use only. Contains FTP file information.
	/// </summary>
	[Guid("8B060288-4CD4-452d-8602-66E9B9F18910")]
	[ComVisible(true)]
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct FtpFileInfo
	{
		/// <summary>
		/// Maximum length of a path.
		/// </summary>
		public const int MAX_PATH = 260;

		/// <summary>
		/// File name.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst=MAX_PATH)]
		public char [] fileName;

		/// <summary>
		/// File size in bytes.
		/// </summary>
		public long fileSizeInBytes;
	}

	/// <summary>
	/// Vegas use only.
	/// </summary>
	[Guid("FAA6E062-5AE0-4a3d-B3C8-AB618FA3E695")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IFileIOHost
	{
		/// <summary>
		/// For Vegas use only.
		/// </summary>
		/// <param name="fileName">File in question.</param>
		/// <param name="reader">Video reader COM object for file.</param>
		/// <param name="realHR">HRESULT code of the reader lookup.</param>
		void GetIVideoReader( 
			[MarshalAs(UnmanagedType.LPWStr)]string fileName,
			out IVideoReader reader,
			out int realHR);
	
		/// <summary>
		/// For vegas use only.
		/// </summary>
		/// <param name="fileName">File in question.</param>
		/// <param name="umid">Data type containing UMID as binary data.</param>
		/// <returns>True if file contains UMID, else false.</returns>
		bool GetUMID( 
			[MarshalAs(UnmanagedType.LPWStr)]string fileName,
			out RawUmid umid); 
	
		/// <summary>
		/// For Vegas use only.
		/// </summary>
		/// <param name="fileName">File in question.</param>
		/// <param name="pData">returned pointer to the data buffer.</param>
		/// <param name="cbData">size of the returned data buffer.</param>
		/// <returns>True if the data was returned, otherwise false.</returns>
		/// <remarks>You need to call Marshal.FreeCoTaskMem() on the returned buffer</remarks>
		bool GetEmbeddedXML( 
			[MarshalAs(UnmanagedType.LPWStr)] string fileName,
			out IntPtr pData,
			out int cbData); 
	}

	/// <summary>
	/// Vegas use only.
	/// </summary>
	public interface IFileTransferMgr : IDisposable
	{
		/// <summary>
		/// Enumerates all files in the specified directory.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General")</param>
		/// <param name="searchPattern">The search pattern. (such as "*.*")</param>
		/// <returns>List of filesnames.</returns>
		string []EnumDirectoryFiles(
			string relativeDiscPath,
			string searchPattern);

		/// <summary>
		/// Gets the file size in bytes.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General/foo.xml")</param>
		/// <returns>The file size in bytes.</returns>
		long GetFileSizeInBytes(
			string relativeDiscPath);

		/// <summary>
		/// Gets the disc file.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General/foo.xml")</param>
		/// <param name="localFullPath">The local full path.(such as "C:/temp/foo.xml")</param>
		/// <param name="callback">The callback class.</param>
		void GetDiscFile(
			string relativeDiscPath,
			string localFullPath,
			TransferProgressCallback callback);

		/// <summary>
		/// Gets a partial disc file.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General/foo.xml")</param>
		/// <param name="localFullPath">The local full path.(such as "C:/temp/foo.xml")</param>
		/// <param name="ixStartFrame">The index of the starting frame.</param>
		/// <param name="cFrames">The number of frames to transfer.</param>
		/// <param name="callback">The callback class.</param>
		/// <returns>The result of partial file transfer.</returns>
		PartialFileTransferResult GetPartialDiscFile(
			string relativeDiscPath,
			string localFullPath,
			ref long ixStartFrame,
			ref long cFrames,
			TransferProgressCallback callback);

		/// <summary>
		/// Puts a file to disc.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General/foo.xml")</param>
		/// <param name="localFullPath">The local full path.(such as "C:/temp/foo.xml")</param>
		/// <param name="callback">The callback class.</param>
		void PutFileToDisc(
			string relativeDiscPath,
			string localFullPath,
			TransferProgressCallback callback);

		/// <summary>
		/// Deletes a disc file.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path. (such as "/BPAV/General/foo.xml")</param>
		void DeleteDiscFile(
			string relativeDiscPath);

		/// <summary>
		/// Creates a directory.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path.(such as "/BPAV/General")</param>
		void CreateDirectory(
			string relativeDiscPath);

		/// <summary>
		/// Deletes a directory.
		/// </summary>
		/// <param name="relativeDiscPath">The relative disc path.(such as "/BPAV/General")</param>
		void DeleteDirectory(
			string relativeDiscPath);
	}
}
