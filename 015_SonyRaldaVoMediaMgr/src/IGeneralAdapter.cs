using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// We implement this interface and hand it to the host, which calls it on application events.
    /// </summary>
    [Guid("86265D18-3746-469f-ACB5-0A5677C3CFFF"), ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGeneralAdapter
    {
        /// <summary>
        /// hasActivated is true when the host application gains activation and false when it loses
        /// it.
        /// </summary>
        void ApplicationActivate(bool hasActivated);
    }
}
