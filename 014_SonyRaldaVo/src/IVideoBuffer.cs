/*
 * Declares a COM interop view of a native video frame buffer. Its first members repeat the shared
 * buffer members of IVANCBuffer in the same order, because vtable position rather than name
 * decides which native method runs. After them come image geometry, the video description,
 * attached ancillary data and several more initialisers. PreserveSig members return native values
 * directly, and the void members throw when the native HRESULT reports failure.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("6A5F0BDD-BD65-4851-A0A6-B0EF1CDD4B2A")]
    public interface IVideoBuffer
    {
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
        /// <summary>
        /// ImageBits and WritableImageBits return raw native addresses, and the runtime does no
        /// bounds checking on memory reached through them.
        /// </summary>
        [PreserveSig]
        nint ImageBits();
        /// <summary>
        /// RowBytes is a signed native-sized integer, unlike the unsigned sizes above, so check its
        /// sign before casting it to nuint.
        /// </summary>
        [PreserveSig]
        nint RowBytes();
        [PreserveSig]
        int RowCount();
        [PreserveSig]
        nint WritableImageBits();
        [PreserveSig]
        int GetOpenGLTexture();
        void GetVideoInfo(out IVideoInfo videoInfo);
        void SetVideoInfo([In] IVideoInfo videoInfo);
        /// <summary>
        /// GetVANCData and SetVANCData read or attach an IVANCBuffer on this buffer.
        /// </summary>
        void GetVANCData(out IVANCBuffer vanc);
        void SetVANCData([In] IVANCBuffer vanc);
        void InitFromBufferInfoAndVideoInfo([In] IBufferInfo bufferInfo, [In] IVideoInfo videoInfo);
        void InitFromVideoBufferInfo([In] IVideoBufferInfo bufferInfo, [In] IVideoInfo videoInfo);
        void InitFromSettingsAndVideoInfo([In] nuint prefixSize, [In] nuint alignment, [In] nuint bufferSize, [In] IVideoInfo videoInfo);
        /// <summary>
        /// InitFromVideoSettings is the only initialiser here that takes explicit scanOffset,
        /// rowBytes and rowCount values. Its rowCount is a uint, matching
        /// IVideoBufferInfo.RowCount, while RowCount above returns an int.
        /// </summary>
        void InitFromVideoSettings([In] nuint prefixSize, [In] nuint alignment, [In] nuint scanOffset, [In] nint rowBytes, [In] uint rowCount, [In] IVideoInfo videoInfo);
        void InitFromSizeAndVideoInfo([In] nuint bufferSize, [In] IVideoInfo videoInfo);
        void InitFromVideoInfo([In] IVideoInfo videoInfo);
    }
}
