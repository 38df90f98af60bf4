/*
 * Declares the host's COM preview interface for starting, stopping and querying playback of a
 * file. The two Start overloads occupy separate vtable slots in declaration order, so their order
 * must be kept.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IPreviewHost
	//  ===========================================================================
	[ComVisible(true),
	Guid("C62F7672-70FF-4b29-8113-6B8A760D3F91"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPreviewHost
	{
		bool Start([MarshalAs(UnmanagedType.LPWStr)] String fileName, bool listMode);
		bool Start([MarshalAs(UnmanagedType.LPWStr)] String fileName, bool listMode, Int64 ntStart, Int64 ntLength);
		bool Stop();
		bool IsPreviewing();
	};
};
