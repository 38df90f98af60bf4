using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// We implement this interface; the host tells us through it when a preview stopped.
    /// </summary>
    [Guid("DA62AC0D-B34C-4892-8BF3-42C946B4BCE7"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IPreviewAdapter
    {
        /// <summary>
        /// The host calls this; reason tells whether the media ended or the host's stop button was
        /// pressed.
        /// </summary>
        void PreviewStopped(PreviewStopReason reason);
    }
}
