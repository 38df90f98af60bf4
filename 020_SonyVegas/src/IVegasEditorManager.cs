/*
 * The COM interface that EditorManager implements, through which native code looks up, creates,
 * initializes, frees and notifies editors. AppWindowClosing keeps its int result through
 * PreserveSig, while failures in the other methods reach the COM caller as HRESULTs.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace Sony.Vegas
{
    [Guid("D2FA2060-4F7D-4104-980D-738C122C1D32")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVegasEditorManager
	{
		void GetEditor([In]string editorName, out IVegasEditor editor, out IntPtr dockWnd);

        void LoadEditor([In]string assemblyName, [In]string className);

        void InitEditor([In]IVegasEditor editor, [In]IntPtr dockWnd, [In]IDockWindow dockWindow, out IntPtr hwndEditor);

        void FreeEditor([In]IVegasEditor editor);

        void OnSkinChanged();

        [PreserveSig]
        int AppWindowClosing([In]IntPtr hwndApp);

        void AppWindowClosed();

	}
}
