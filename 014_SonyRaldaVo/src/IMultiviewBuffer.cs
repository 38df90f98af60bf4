/*
 * Declares a COM buffer that holds several video views. It first repeats the IBuffer2 and
 * IMediaBuffer methods, because a ComImport interface must list every vtable slot in native order.
 * The Init and Update methods allocate or resize the memory. The media methods attach timing,
 * format and timecode. The last group reads views by index and gets or sets a crosstalk
 * cancelation value.
 */
using System;
using System.Runtime.InteropServices;
namespace Sony.RaldaVo
{
	[
	ComImport,
	Guid("75D49B7E-47A9-431a-ACC8-982EBC4564B1"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
	]
	public interface IMultiviewBuffer
	{
		#region IBuffer2
		/// <summary>
		/// PreserveSig methods return the native value directly, so no failure HRESULT is checked
		/// and no exception is raised for them.
		/// </summary>
		[PreserveSig]
		int IsReadOnly();
		void MakeReadOnly();
		[PreserveSig]
		UIntPtr Alignment();
		[PreserveSig]
		UIntPtr PrefixSize();
		[PreserveSig]
		IntPtr Pointer();
		[PreserveSig]
		UIntPtr DataSize();
		[PreserveSig]
		IntPtr WritePointer();
		[PreserveSig]
		UIntPtr AvailableSize();
		void SetDataSize(
			[In] UIntPtr dataSize
			);
		void InitFromBufferInfo(
			[In]
			IBufferInfo bufferInfo
			);
		void InitFromSettings(
			[In] UIntPtr prefixSize,
			[In] UIntPtr alignment,
			[In] UIntPtr bufferSize
			);
		void InitFromSize(
			[In] UIntPtr bufferSize
			);
		/// <summary>
		/// MarshalAs Bool sends preserveContents as a 4-byte Win32 BOOL rather than a one-byte
		/// value; the same holds for the other Update methods.
		/// </summary>
		void UpdateWithBufferInfo(
			[In]
			IBufferInfo bufferInfo,
			[In, MarshalAs(UnmanagedType.Bool)] bool preserveContents
			);
		void UpdateWithSettings(
			[In] UIntPtr prefixSize,
			[In] UIntPtr alignment,
			[In] UIntPtr bufferSize,
			[In, MarshalAs(UnmanagedType.Bool)] bool preserveContents
			);
		void UpdateWithSize(
			[In] UIntPtr bufferSize,
			[In, MarshalAs(UnmanagedType.Bool)] bool preserveContents
			);
		#endregion

		#region IMediaBuffer
		[PreserveSig]
		SampleType GetSampleType();
		[PreserveSig]
		uint SampleCount();
		[PreserveSig]
		long Time();
		[PreserveSig]
		long Duration();
		void GetFormat(out IFormatInfo format);

		void GetTimecode(out ISMPTETimecode timecode);

		void SetSampleType(
			[In] SampleType sampleType
			);
		void SetSampleCount(
			[In] uint sampleCount
			);
		void SetTime(
			[In] long time
			);
		void SetDuration(
			[In] long duration
			);
		void SetFormat(
			[In]
			IFormatInfo format
			);
		void SetTimecode(
			[In]
			ISMPTETimecode timecode
			);
		void InitFromBufferInfoAndFormat(
			[In]
			IBufferInfo bufferInfo,
			[In]
			IFormatInfo format
			);
		void InitFromSettingsAndFormat(
			[In] UIntPtr prefixSize,
			[In] UIntPtr alignment,
			[In] UIntPtr bufferSize,
			[In]
			IFormatInfo format
			);
		void InitFromSizeAndFormat(
			[In] UIntPtr bufferSize,
			[In]
			IFormatInfo format
			);
		#endregion

		#region IMultiviewBuffer

		[PreserveSig]
		int ViewCount();
		/// <summary>
		/// Without PreserveSig, a failing HRESULT throws a COMException instead of filling
		/// viewBuffer.
		/// </summary>
		void GetView(
			[In] int index,
			out IVideoBuffer viewBuffer
			);
		[PreserveSig]
		double CrosstalkCancelation();
		void SetCrosstalkCancelation(
			[In] double value
			);
		#endregion
	}
}
