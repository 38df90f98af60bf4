using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary> 
    /// We implement this interface; the host uses it to create and initialize us. 
    /// </summary>
    [Guid("EF474DB5-807D-4ea7-9A54-9C41D91CEA49"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IInstantiate
    {
        /// <summary>
        /// Part of the COM contract: the method order fixes the vtable layout, so do not reorder or
        /// insert members.
        /// </summary>
        void Initialize(int hostAppID, bool resetConfig, int userLCID);

        void Terminate();

        void SetAppFrame(IntPtr hwndAppFrame);

        /// <returns>
        /// return migth be NULL if COM (us) has any errors.
        /// </returns>
        IPreviewAdapter HandShakeIPreviewHost(IPreviewHost comObject);
        /// <summary>
        /// Unlike the other handshakes, nothing is handed back to the host.
        /// </summary>
        void HandShakeIFileIOHost(IFileIOHost comObject);

        /// <returns>
        /// return migth be NULL if COM (us) has any errors.
        /// </returns>
        IRelationAdapter HandShakeIRelationHost();

        /// <returns>
        /// return migth be NULL if COM (us) has any errors.
        /// </returns>
        IGeneralAdapter HandShakeIGeneralHost(IGeneralHost comObject);
        /// <summary>
        /// rMe is passed by reference, so the call can write a value back to the host.
        /// </summary>
        void CreateUI(ref IntPtr rMe);
        void DestroyUI();
        bool QueryDestroyUI();
    }
}
