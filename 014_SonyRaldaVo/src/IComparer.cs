/*
 * COM interface that orders two objects, each passed as an interface pointer, and returns the
 * CompareOrder directly rather than an HRESULT.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

[ComImport, Guid("E142E203-EA65-427f-A7C8-E02960B91FCF"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IComparer
{
	[PreserveSig] CompareOrder Compare(
							[In, MarshalAs(UnmanagedType.Interface)]  
							object object1,
							[In, MarshalAs(UnmanagedType.Interface)]  
							object object2);
}
}
