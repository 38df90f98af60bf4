using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	//  ===========================================================================
	//  IPreviewAdapter --  Interface that the xdcam exp plugin implements for the host
	//  ===========================================================================
	[ComVisible(true),
	Guid("94D45183-23DF-4a70-8529-1A322B18F34A"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IPreviewAdapter
	{
		/// <summary>
		/// Called by the host when preview ends, and reason says whether media ran out or the user
		/// stopped it.
		/// </summary>
		void PreviewStopped(PreviewStopReason reason);
	};
};
