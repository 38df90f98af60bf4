/*
 * Wraps a native object through which an audio format is read and edited: format class, format
 * code, sample rate, bits per sample and channel count. Members marked PreserveSig hand back the
 * native return value as is, while the rest have their HRESULT turned into an exception on
 * failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    /// <summary>
    /// Member order fixes the vtable slots after IUnknown's three methods, so members must not be
    /// reordered, inserted or removed.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E61C5CDF-2986-43ee-B15E-BD03AA0D9B22")]
    public interface IEditAudioInfo
    {
        /// <summary>
        /// riid is passed as a pointer to the requested IID, such as typeof(IAudioInfo).GUID, and
        /// the copy comes back as a runtime-callable wrapper that is cast to that interface.
        /// </summary>
        void CreateReadOnlyCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] [Out] out object copy);

        void CreateEditCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] [Out] out object copy);

        void GetFormatType([Out] out Guid formatType);

        void GetFormatClass([Out] out Guid formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint FormatCode();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEqual([In] IFormatInfo formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEquivalent([In] IFormatInfo formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint SampleRate();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint BitsPerSample();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint NumChannels();

        void SetFormatClass([In] ref Guid fcc);

        void SetFormatCode([In] uint fcc);

        void SetSampleRate([In] uint sampleRate);

        void SetBitsPerSample([In] uint bitsPerSample);

        void SetNumChannels([In] uint numChannels);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Reset();

        void InitFromFormat([In] IFormatInfo pFormat);

        void InitFromAudioInfo([In] IAudioInfo pAudioInfo);

        void InitFromSettings([In] uint formatCode, [In] uint sampleRate, [In] uint bitsPerSample, [In] uint numChannels);

        void InitFromFCCAndAudioInfo([In] uint formatCode, [In] IAudioInfo pAudioInfo);
    }
}
