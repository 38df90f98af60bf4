using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Distinguishes between methods to access the raw media, we've always used tape, but need to add XDCAM.
    /// </summary>
    [ComVisible(true), Guid("D322606D-5485-42e2-A26E-53609427D693")]
    public enum CaptureMediaMethod
    {
        /// <summary>
        /// Unknown stays 0 so a zeroed CaptureMediaInfo reads as no method chosen; the other values
        /// follow in order and cross COM.
        /// </summary>
        Unknown = 0,
        TapeCapture,
        XDCAM,
    }
}
