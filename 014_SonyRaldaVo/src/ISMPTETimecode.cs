/*
 * Declares a COM timecode interface with copy creation, field getters, comparison, and conversions
 * to BCD, frame count and time.
 */
using System;
using System.Runtime.InteropServices;
namespace Sony.RaldaVo
{
	[
	ComImport,
		Guid("B224007B-8A42-4b8c-8612-D62928B36390"),
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
		]
		public interface ISMPTETimecode
	{
		/// <summary>
		/// riid names the interface wanted on the copy, and the marshaller returns it as a generic
		/// object for the caller to cast.
		/// </summary>
		void CreateReadOnlyCopy(
			[In]
			ref Guid riid,
			[MarshalAs(UnmanagedType.Interface)]

			out object copy);

		void CreateEditCopy(
			[In]
			ref Guid riid,
			[MarshalAs(UnmanagedType.Interface)]
			out object copy);

		[PreserveSig]
		SMPTEType Type();

		[PreserveSig]
		UInt32 Hours();

		[PreserveSig]
		UInt32 Minutes();

		[PreserveSig]
		UInt32 Seconds();

		[PreserveSig]
		UInt32 Frames();

		[PreserveSig]
		CompareOrder Compare(
			[In]
			ISMPTETimecode compare);

		[PreserveSig]
		UInt32 ConvertToBCD();

		[PreserveSig]
		UInt32 ConvertToFrameCount();

		[PreserveSig]
		Int64 ConvertToTime();

		void CreateTimecodeString(
			out string tcString
			);
	}
}
