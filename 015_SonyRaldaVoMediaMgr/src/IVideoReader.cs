/*
 * Reads thumbnail frames from a video into a caller-owned pixel buffer and reports the outcome
 * through realHR.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Reads thumbnails from a video file.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("DD59DF04-9669-4b0d-B4AD-5784CA381F14")]
    public interface IVideoReader
    {
        /// <summary>
        /// ptrScan0 must point to a buffer of cx by cy pixels; the chosen frame's index comes back
        /// in frameIndex.
        /// </summary>
        void GetBestThumb(out int frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR);
        void GetThumbForIndex(int frameIndex, IntPtr ptrScan0, int cx, int cy, out int realHR);
    }
}
