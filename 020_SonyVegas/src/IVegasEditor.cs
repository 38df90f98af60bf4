/*
 * The COM interface through which EditorManager names, initializes, activates and notifies
 * editors.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Marshal=System.Runtime.InteropServices.Marshal;

namespace Sony.Vegas
{
    [Guid("C3DCA211-EBAB-4f42-B991-811A256404A7")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVegasEditor
	{
        #region LifeTimeEvents
        void GetEditorName(out string editorName);
        void GetEditorID(out uint editorID);

        /// <summary>
        /// Returns the raw int result instead of throwing on failure, like the other PreserveSig
        /// members.
        /// </summary>
        [PreserveSig]
        int IsModalDockWindow();

        void Initialize([In]IDockWindow dockWindow);

        void AttachedToWindow([In]IntPtr hwnd);

        /// <summary>
        /// The bool is marshaled as a four-byte Win32 BOOL.
        /// </summary>
        void AppActivate([In, MarshalAs(UnmanagedType.Bool)]bool activated);

        /// <summary>
        /// EditorManager.AppWindowClosing stops asking editors at the first result of 1.
        /// </summary>
        [PreserveSig]
        int InvokeAppWindowClosing([In]IntPtr hwndApp);

        void InvokeAppWindowClosed();

        void SetFocus();

        void KillFocus();

        #endregion

        #region EditorWindowNotifications
        void HandleChange([In]uint appChange, [In]uint projChange);

        [PreserveSig]
        int InvokeCaptionDoubleClick(out int newWidth, out int newHeight);

        void InvokeWindowMove();

        void InvokeSkinChanged();

        [PreserveSig]
        int InvokeClosing();

        void InvokeClosed();

        #endregion
    }
}
