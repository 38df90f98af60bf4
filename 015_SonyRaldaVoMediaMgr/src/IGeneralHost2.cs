/*
 * A COM host interface, dispatched through IUnknown in declaration order, that formats nanosecond
 * times into caller buffers and opens projects or adds media to them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
namespace Sony.RaldaVo.MediaMgr
{
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("4CE66198-3990-4cdc-9EAC-BDBE0483EBAA")]
    public interface IGeneralHost2
    {
        /// <summary>
        /// cch gives the capacity of formattedNanos, which the marshaler passes as a writable
        /// native string buffer.
        /// </summary>
        void FormatNanosAsPosition(long nanos, StringBuilder formattedNanos, int cch);
        void FormatNanosAsLength(long nanos, StringBuilder formattedNanos, int cch);
        bool UpdatingMediaMetaBegin();
        void UpdatingMediaMetaEnd();
        void OpenProject([MarshalAs(UnmanagedType.LPWStr)] string fileName);
        void AddMediaToProjectMedia([MarshalAs(UnmanagedType.LPWStr)] string fileName);
    }
}
