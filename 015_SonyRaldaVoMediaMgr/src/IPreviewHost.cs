using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The host implements this interface to preview media for us.
    /// </summary>
    [Guid("ADBEEA3B-B210-44ab-8727-AA0059B5191C"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
    public interface IPreviewHost
    {
        /// <summary>
        /// Returns whether the preview started; listMode is passed through to the host.
        /// </summary>
        bool Start([MarshalAs(UnmanagedType.LPWStr)] string fileName, bool listMode);
        bool Stop();
    }
}
