using System;

namespace Sony.RaldaVo.Tools
{
    /// <summary>
    /// Helper class implementing IWin32Window interface from Windows Forms,
    /// required by several .NET Framework methods to wrap P/Invoke handle
    /// for usage with .NET managed code.
    /// </summary>
	public class Win32WindowWrapper : System.Windows.Forms.IWin32Window
    {
        IntPtr m_hwnd;

        /// <summary>
        /// Handle returns exactly the value passed here, so dialogs parent to that native window.
        /// </summary>
        public Win32WindowWrapper(IntPtr hwnd)
        {
            m_hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get { return m_hwnd; }
        }
    }
}
