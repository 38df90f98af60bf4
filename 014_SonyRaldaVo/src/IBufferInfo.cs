/*
 * COM interface for a buffer description. It reports the description's size, alignment and prefix
 * size, and hands out read-only or editable copies under the interface id the caller asks for.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

[ComImport, Guid("56B3B9F3-E795-4f5e-940F-7518C209C263"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IBufferInfo
{
	void CreateReadOnlyCopy(
					[In]  ref Guid riid,
					[Out, MarshalAs(UnmanagedType.Interface)]  out object copy);
	void CreateEditCopy(
					[In]  ref Guid riid,
					[Out, MarshalAs(UnmanagedType.Interface)]  out object copy);
	/// <summary>
	/// Under PreserveSig the pointer-sized value is the native return value itself, so no HRESULT
	/// is checked and no exception can be raised.
	/// </summary>
	[PreserveSig] UIntPtr BufferSize();
	[PreserveSig] UIntPtr Alignment();
	[PreserveSig] UIntPtr PrefixSize();
}
}
