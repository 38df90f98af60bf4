/*
 * COM factory that builds an IVANCBuffer from a video description, a psf flag and a pointer-sized
 * row byte count. The psf flag is marshalled as a 4-byte Win32 BOOL.
 */
namespace Sony.RaldaVo
{
using System;
using System.Runtime.InteropServices;

[ComImport,
 Guid("261BAA9E-4177-44FD-8758-67C6B0B76F67"),
InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface ICreateVANCBuffer
{
	void CreateVANCBuffer(
			[In]  IVideoInfo videoInfo,
			[In]  [MarshalAs(UnmanagedType.Bool)]  bool psf,
			[In]  nuint rowBytes,
			out  IVANCBuffer ppBuffer);
}
}
