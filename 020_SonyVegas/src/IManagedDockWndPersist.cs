/*
 * An IUnknown-based COM interface that pairs load and save calls for a dock window's style, info
 * value, floating size and normal rectangle. The Load calls take ref parameters, so the caller's
 * values go in and whatever the implementation writes comes back. The Save calls pass values in
 * only.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal=System.Runtime.InteropServices.Marshal;

using Sony.Vegas;



namespace Sony.Vegas
{
    [Guid("D8711C9F-3A63-4593-85CC-21CE46302138")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IManagedDockWndPersist
    {
        void LoadDockStyle(ref uint dockStyle);
        void SaveDockStyle([In]uint dockStyle);
        void LoadDockInfo(ref ulong dockInfo);
        void SaveDockInfo([In]ulong dockInfo);
        void LoadFloatingSize(ref int width, ref int height);
        void SaveFloatingSize([In]int width, [In]int height);
        void LoadNormalRect(ref int left, ref int top, ref int right, ref int bottom);
        void SaveNormalRect([In]int left, [In]int top, [In]int right, [In]int bottom);
    }
}
