/*
 * Declares a native, index-addressed list of IFormatInfo items with count, lookup, add, insert and
 * remove operations. FormatCount, AddFormat, ContainsFormat and IndexOfFormat return their native
 * int directly, so the caller must check those results rather than catch an exception. GetFormat,
 * InsertFormat and the remove calls throw when the native side returns a failure HRESULT.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [Guid("24A2CFF9-B977-4e88-BD93-72638C0FAC21")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IFormatInfoList
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int FormatCount();

        void CopyToFormatInfoList([In] IFormatInfoList targetList);

        void GetFormat([In] int index, [Out] out IFormatInfo formatInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int AddFormat([In] IFormatInfo formatInfo);

        void ClearFormats();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int ContainsFormat([In] IFormatInfo formatInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IndexOfFormat([In] IFormatInfo formatInfo);

        void InsertFormat([In] int index, [In] IFormatInfo formatInfo);

        void RemoveFormat([In] IFormatInfo formatInfo);

        void RemoveFormatAt([In] int index);
    }
}
