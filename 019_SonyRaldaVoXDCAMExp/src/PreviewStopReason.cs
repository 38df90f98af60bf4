/*
 * Reasons passed to IPreviewAdapter.PreviewStopped when preview stops.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.XDCAMExp
{
	[ComVisible(true),
	Guid("00443F7C-B3B9-4e78-B9F8-049FC7E352C7")]
	public enum PreviewStopReason
	{
		EndOfMedia = 0,
		HostTransportStopButtonPressed = 1,
	};
};
