/*
 * Declares a COM interop view of a native buffer that holds vertical ancillary lines, together
 * with the buffer members shared with IVideoBuffer: memory layout, sample timing, format and
 * timecode. Calls reach the native object through IUnknown vtable slots in declaration order, so
 * every member must keep its position and signature. Members marked PreserveSig return the native
 * value directly. The other members have their HRESULT turned into an exception when it reports
 * failure.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("8FA07283-C848-4FD1-907B-68E4D6FF725A")]
    public interface IVANCBuffer
    {
        /// <summary>
        /// IsReadOnly returns the raw native int, because PreserveSig skips any conversion to bool.
        /// </summary>
        [PreserveSig]
        int IsReadOnly();
        void MakeReadOnly();
        [PreserveSig]
        nuint Alignment();
        [PreserveSig]
        nuint PrefixSize();
        [PreserveSig]
        nint Pointer();
        [PreserveSig]
        nuint DataSize();
        [PreserveSig]
        nint WritePointer();
        [PreserveSig]
        nuint AvailableSize();
        void SetDataSize([In] nuint dataSize);
        void InitFromBufferInfo([In] IBufferInfo bufferInfo);
        void InitFromSettings([In] nuint prefixSize, [In] nuint alignment, [In] nuint bufferSize);
        void InitFromSize([In] nuint bufferSize);
        /// <summary>
        /// preserveContents is marshalled as a four-byte Win32 BOOL, so the native side receives a
        /// 32-bit integer rather than a single byte.
        /// </summary>
        void UpdateWithBufferInfo([In] IBufferInfo bufferInfo, [In, MarshalAs(UnmanagedType.Bool)] bool preserveContents);
        void UpdateWithSettings([In] nuint prefixSize, [In] nuint alignment, [In] nuint bufferSize, [In, MarshalAs(UnmanagedType.Bool)] bool preserveContents);
        void UpdateWithSize([In] nuint bufferSize, [In, MarshalAs(UnmanagedType.Bool)] bool preserveContents);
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
        void SetSampleType([In] SampleType sampleType);
        void SetSampleCount([In] uint sampleCount);
        void SetTime([In] long time);
        void SetDuration([In] long duration);
        void SetFormat([In] IFormatInfo format);
        void SetTimecode([In] ISMPTETimecode timecode);
        void InitFromBufferInfoAndFormat([In] IBufferInfo bufferInfo, [In] IFormatInfo format);
        void InitFromSettingsAndFormat([In] nuint prefixSize, [In] nuint alignment, [In] nuint bufferSize, [In] IFormatInfo format);
        void InitFromSizeAndFormat([In] nuint bufferSize, [In] IFormatInfo format);
        [PreserveSig]
        uint VANCLineCount();
        [PreserveSig]
        nuint VANCRowBytes();
        [PreserveSig]
        nuint VANCActiveRowBytes();
        /// <summary>
        /// lineNumber is passed by reference, so the native side reads the caller's value and can
        /// write a new one back into the same variable.
        /// </summary>
        void EnumVANCLines(ref uint lineNumber);
        /// <summary>
        /// The line address comes back as an out nuint, unlike Pointer and WritePointer above,
        /// which return nint.
        /// </summary>
        void GetPointerForVANCLine([In] uint lineNumber, out nuint ptr);
        void FillBlack();
        void FillRowBlack([In] uint lineNumber);
    }
}
