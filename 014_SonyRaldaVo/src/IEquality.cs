/*
 * Declares a one-method COM interface that compares a native object with another interface pointer
 * and returns the native int result without HRESULT checking.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [Guid("CED4BB50-4A7E-42ce-ABB2-83EAE3BFB0FF")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface IEquality
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int IsEqual([In][MarshalAs(UnmanagedType.Interface)] object other);
    }
}
