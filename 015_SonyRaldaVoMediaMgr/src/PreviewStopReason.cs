/*
 * Tells IPreviewAdapter.PreviewStopped why playback ended; the values are fixed because they cross
 * the COM boundary.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Why a preview stopped.
    /// </summary>
    [Guid("9C6065B5-7B5A-4564-8507-1ABB29183A0E"), ComVisible(true)]
    public enum PreviewStopReason
    {
        EndOfMedia = 0,
        HostTransportStopButtonPressed = 1,
    }
}
