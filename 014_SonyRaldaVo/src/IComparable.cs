/*
 * COM interface with a single Compare call that ranks this object against another, passed as an
 * interface pointer, and returns a CompareOrder.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

[ComImport, Guid("7990A102-1AD2-4b08-B60F-CE9BECD2C835"),
 InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface IComparable
{
	[PreserveSig] CompareOrder Compare(
							[In, MarshalAs(UnmanagedType.Interface)]  
							object other);
}
}
