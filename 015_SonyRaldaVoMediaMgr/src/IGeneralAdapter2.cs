/*
 * A COM interface, dispatched in declaration order, through which files and folders are added to
 * the current library and a renamed media file is updated.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("728FD570-0451-4d35-BB4F-CB7ED41C2121")]
    public interface IGeneralAdapter2
    {
        /// <summary>
        /// count must equal the length of fileAndFolderNames, because the marshaler sizes the
        /// native array from parameter 0.
        /// </summary>
        void AddMediaToCurrentLibrary(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.LPWStr)] string[] fileAndFolderNames);
        void UpdateMediaInCurrentLibrary( Guid mediaIdentity, [MarshalAs( UnmanagedType.LPWStr )] String oldFileName, [MarshalAs( UnmanagedType.LPWStr )] String newFileName);
    }
}
