using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The host implements this interface, and hands to us. 
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("7C4D8A98-5270-4cf8-AE65-DE2077A0666D")]
    public interface IGeneralHost
    {
        /// <returns>
        /// S_OK - we had to add new media to the set
        /// S_FALSE - this media was already in the set
        /// </returns>
        int AddMedia( [MarshalAs(UnmanagedType.LPWStr)]string fileName);
        void RegisterPluginsIfNeeded();
    }
}
