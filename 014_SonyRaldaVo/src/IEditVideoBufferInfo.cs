/*
 * Declares the editable view of a native video buffer description. It holds the generic size,
 * alignment and prefix plus a scan offset, row bytes and a row count. It can be filled from raw
 * settings, from another buffer description, or from a video format through the Init methods that
 * take IVideoInfo.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [Guid("1B16E9A8-E5C7-415f-861C-FC47A321E924")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEditVideoBufferInfo
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void CreateEditCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr BufferSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr Alignment();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr PrefixSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr ScanOffset();

        /// <summary>
        /// RowBytes is a signed pointer-sized value while the other sizes are unsigned, so a
        /// negative value can pass through marshalling here.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        IntPtr RowBytes();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint RowCount();

        void SetPrefixSize([In] UIntPtr prefixSize);

        void SetAlignment([In] UIntPtr alignment);

        void SetScanOffset([In] UIntPtr scanOffset);

        void SetRowBytes([In] IntPtr rowBytes);

        void SetRowCount([In] uint rowCount);

        void InitFromVideoBufferInfo([In] IVideoBufferInfo bufferInfo);

        void InitFromVideoInfo([In] IVideoInfo videoInfo);

        /// <summary>
        /// prefixSize, alignment and scanOffset are all UIntPtr, so swapping them still compiles
        /// but hands the wrong values to the native side.
        /// </summary>
        void InitFromSettings([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] UIntPtr scanOffset, [In] IntPtr rowBytes, [In] uint rowCount);

        void InitFromRowSettings([In] IntPtr rowBytes, [In] uint rowCount);

        void InitFromBufferInfo([In] IBufferInfo bufferInfo, [In] IntPtr rowBytes, [In] uint rowCount);

        void InitFromBufferInfoAndFormat([In] IBufferInfo bufferInfo, [In] IVideoInfo videoInfo);

        void InitFromSettingsAndFormat([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] IVideoInfo videoInfo);
    }
}
