/*
 * Imports a COM interface by its GUID so managed code can call it.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.Vegas
{
    [Guid("4A3D936C-D5DD-4632-A40E-6B8B6FD253A2"),ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShowNetRenderDialog
    {
        /// <summary>
        /// [In] marshals args one way only, from caller to callee.
        /// </summary>
        void ShowNetRenderDialog([In] INetRenderDialogArgs args);
    }
}
