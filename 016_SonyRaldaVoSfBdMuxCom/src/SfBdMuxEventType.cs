/*
 * Event categories for the eType field; an ERROR event ends the mux run in CallBackProc.
 */
using System;

using System.Runtime.InteropServices;

namespace Sony.RaldaVo.SfBdMuxCom
{
    /// <summary>
    /// Video Edit-DTV BD-Muxer COM API
    /// </summary>
    [Guid("ACB26DE7-BB5F-471b-A980-E056D19C2350")]
    [ComVisible(true)]
    public enum SfBdMuxEventType
    {
        SFBDMUX_EVENTTYPE_ERROR = 0,
        SFBDMUX_EVENTTYPE_STATUS = 1,
        SFBDMUX_EVENTTYPE_WARNING = 2,
    };
}
