/*
 * Declares the editable view of a native buffer description holding a buffer size, an alignment
 * and a prefix size. Each value is marshalled as UIntPtr, so its width follows the process
 * bitness. A Set call changes one value, while the Init calls replace them together.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo
{
    [ComImport]
    [Guid("19F4029B-0C24-476d-ADC6-34BE7DA04AA3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEditBufferInfo
    {
        void CreateReadOnlyCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        void CreateEditCopy([In] ref Guid riid, [Out][MarshalAs(UnmanagedType.Interface)] out object copy);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr BufferSize();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr Alignment();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        UIntPtr PrefixSize();

        void SetBufferSize([In] UIntPtr bufferSize);

        void SetAlignment([In] UIntPtr alignment);

        void SetPrefixSize([In] UIntPtr prefixSize);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        void Reset();

        void InitFromBufferInfo([In] IBufferInfo bufferInfo);

        /// <summary>
        /// The arguments run prefix, alignment, size, the reverse of the getter order. All three
        /// are UIntPtr, so a swap still compiles but passes the wrong values.
        /// </summary>
        void InitFromSettings([In] UIntPtr prefixSize, [In] UIntPtr alignment, [In] UIntPtr bufferSize);

        void InitFromSize([In] UIntPtr bufferSize);
    }
}
