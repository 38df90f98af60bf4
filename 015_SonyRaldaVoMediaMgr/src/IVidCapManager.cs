/*
 * A COM capture interface that checks whether a file can be recaptured, reporting the method, and
 * recaptures lists of CaptureMediaInfo records.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("3FD14EB5-9F58-40a0-A378-FF00BAF09194")]
    public interface IVidCapManager
    {
        bool CanMediaBeRecaptured([MarshalAs(UnmanagedType.LPWStr)] String fileName, out CaptureMediaMethod method);
        /// <summary>
        /// count must equal the length of mediaList, since the marshaler sizes the array from
        /// parameter 0.
        /// </summary>
        void RecaptureMedia(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] CaptureMediaInfo[] mediaList);
        void CaptureMedia();
    }
}
