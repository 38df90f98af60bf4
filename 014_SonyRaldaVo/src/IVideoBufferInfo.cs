/*
 * Declares a COM interop view of video buffer geometry: total size, alignment, prefix, scan
 * offset, row stride and row count. IVideoBuffer.InitFromVideoBufferInfo takes it as input.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("6F42BEE3-3055-47c5-AD7D-CA87A4881CD4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoBufferInfo
    {
        /// <summary>
        /// Both copy methods take an interface ID and return the copy as an object, which the
        /// caller then casts to that interface.
        /// </summary>
        void CreateReadOnlyCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object copy);
        void CreateEditCopy([In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out object copy);
        [PreserveSig]
        nuint BufferSize();
        [PreserveSig]
        nuint Alignment();
        [PreserveSig]
        nuint PrefixSize();
        [PreserveSig]
        nuint ScanOffset();
        [PreserveSig]
        nint RowBytes();
        [PreserveSig]
        uint RowCount();
    }
}
