/*
 * Declares the read-only COM view of a format description: copying, format type, class and code,
 * and two comparisons. The first seven members of IEditAudioInfo and IEditVideoInfo repeat these
 * in the same order and with the same signatures.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [Guid("25CC9E86-67D3-4e47-BB11-EBA437A1FD8D")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFormatInfo
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void CreateEditCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void GetFormatType([Out] out Guid formatType);

        void GetFormatClass([Out] out Guid formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        uint FormatCode();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEqual([In] IFormatInfo formatClass);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEquivalent([In] IFormatInfo formatClass);
    }
}
