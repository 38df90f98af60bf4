/*
 * Declares a native media buffer that carries both memory and sample metadata. The memory side has
 * a prefix, an alignment, data and write pointers, and sizes; the Init calls set it up and the
 * UpdateWith calls resize it. The sample side holds a type, count, time, duration, format and
 * timecode. The AndFormat Init calls set both sides in one step.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("45F502F9-7A6D-4e11-B1B0-8E4BC14C0375")]
    public interface IMediaBuffer
    {
        /// <summary>
        /// IsReadOnly returns a raw int under PreserveSig, while MakeReadOnly returns nothing and
        /// throws if its HRESULT reports failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsReadOnly();

        void MakeReadOnly();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr Alignment();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr PrefixSize();

        /// <summary>
        /// Pointer and WritePointer return raw native addresses as IntPtr with no length attached.
        /// The extent of valid memory comes only from DataSize and AvailableSize.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IntPtr Pointer();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr DataSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        IntPtr WritePointer();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr AvailableSize();

        void SetDataSize([In] UIntPtr dataSize);

        void InitFromBufferInfo([In] IBufferInfo bufferInfo);

        void InitFromSettings([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] UIntPtr bufferSize);

        void InitFromSize([In] UIntPtr bufferSize);

        /// <summary>
        /// preserveContents is marshalled as a 4-byte Win32 BOOL, so true arrives as a nonzero int
        /// rather than a one-byte bool.
        /// </summary>
        void UpdateWithBufferInfo([In] IBufferInfo bufferInfo, [In][MarshalAs(UnmanagedType.Bool)] bool preserveContents);

        void UpdateWithSettings([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] UIntPtr bufferSize, [In][MarshalAs(UnmanagedType.Bool)] bool preserveContents);

        void UpdateWithSize([In] UIntPtr bufferSize, [In][MarshalAs(UnmanagedType.Bool)] bool preserveContents);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        SampleType GetSampleType();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint SampleCount();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        long Time();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        long Duration();

        void GetFormat([Out] out IFormatInfo format);

        void GetTimecode([Out] out ISMPTETimecode timecode);

        void SetSampleType([In] SampleType sampleType);

        void SetSampleCount([In] uint sampleCount);

        void SetTime([In] long time);

        void SetDuration([In] long duration);

        void SetFormat([In] IFormatInfo format);

        void SetTimecode([In] ISMPTETimecode timecode);

        void InitFromBufferInfoAndFormat([In] IBufferInfo bufferInfo, [In] IFormatInfo format);

        void InitFromSettingsAndFormat([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] UIntPtr bufferSize, [In] IFormatInfo format);

        void InitFromSizeAndFormat([In] UIntPtr bufferSize, [In] IFormatInfo format);
    }
}
