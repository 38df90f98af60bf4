/*
 * COM interface for duplicating an object. The caller passes the interface id it wants by
 * reference and gets back either a read-only or an editable copy as that interface.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

[ComImport, Guid("6EB5F07F-E635-499e-9128-DA2DE7BF3F8C"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICopying
{
	void CreateReadOnlyCopy(
					[In]  ref Guid riid,
					[Out, MarshalAs(UnmanagedType.Interface)] 
					out object copy);
	void CreateEditCopy([In]  ref Guid riid,
					[Out, MarshalAs(UnmanagedType.Interface)] 
					out object copy);
}
}
