using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The host implements this interface, and hands it to us. It reads and writes the properties of media files.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("2CD5F3E9-665B-46f7-8B88-AD8FF09F80E6")]
    public interface IFileIOHost
    {
        /// <summary>
        /// The two arrays are returned as BSTR safe arrays and are read side by side, one
        /// description for each extension.
        /// </summary>
        void GetFileExtensionInfo( [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] extensions, [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_BSTR)] out string[] descriptions );
        /// <summary>
        /// Failures come back through realHR and not as an exception, so callers check that value
        /// after the call.
        /// </summary>
        void PopulateProperties( [MarshalAs( UnmanagedType.LPWStr)] string fileName, IItemPropertySetter setter, out int realHR );
        /// <summary>
        /// builtInProps lists the built-in properties to write; the getter supplies their values.
        /// </summary>
        void SaveProperties( [MarshalAs( UnmanagedType.LPWStr)] string fileName, IItemPropertyGetter getter, PropertyTypeEnum[] builtInProps, out int realHR );
    }
}
