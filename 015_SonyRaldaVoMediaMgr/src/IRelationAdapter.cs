using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// We implement this interface; the host uses it to record relations between files.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true), Guid("AEC4B1C8-4F9F-4e30-84BF-69816D7B6B85")]
    public interface IRelationAdapter
    {
        /// <summary>
        /// The sources string may hold several names, and targetName is the file or project they
        /// relate to.
        /// </summary>
        void CreateRelation(RelationType type, [MarshalAs(UnmanagedType.LPWStr)] string sources, [MarshalAs(UnmanagedType.LPWStr)] string targetName);
        void ConvertVirtualItemToPhysicalItem([MarshalAs(UnmanagedType.LPWStr)] string virtualID, [MarshalAs(UnmanagedType.LPWStr)] string newname);
    }
}
