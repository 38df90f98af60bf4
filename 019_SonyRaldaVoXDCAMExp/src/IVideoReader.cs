/*
 * Declares a COM interface that draws a cx-by-cy thumbnail into a caller-supplied pixel buffer. It
 * either picks a frame itself and reports it through frameIndex or uses the frame given. Failure
 * is reported through realHR instead of as an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IVideoReader
	//  ===========================================================================
	[ComVisible(true),
	Guid("4E84A73C-588A-4e32-A3F8-CC1E38E0B878"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IVideoReader
	{
		void GetBestThumb(out Int64 frameIndex, IntPtr ptrScan0, Int32 cx, Int32 cy, out Int32 /*HRESULT*/ realHR);
		void GetThumbForIndex(Int64 frameIndex, IntPtr ptrScan0, Int32 cx, Int32 cy, out Int32 /*HRESULT*/ realHR);
	};
};
