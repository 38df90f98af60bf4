/*
 * A COM interface, dispatched through IUnknown in declaration order, through which a video reader
 * is requested for a named file.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Provides video readers for media files.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("E6F72B3F-AABB-4a9b-BCC8-46378C1215E0")]
    public interface IFileIOHost2
    {
        /// <summary>
        /// The outcome code comes back through realHR as an out value.
        /// </summary>
        void GetIVideoReader([MarshalAs(UnmanagedType.LPWStr)] string fileName, out IVideoReader reader, out int realHR);
    }
}
