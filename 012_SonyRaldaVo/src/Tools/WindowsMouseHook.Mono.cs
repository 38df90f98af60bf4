namespace Sony.RaldaVo.Tools
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// Where there are no Windows hooks (Mono), the thread's mouse messages are seen through a
    /// message filter instead and handed to MouseHookProc as the hook would hand them.
    /// </summary>
    public partial class WindowsMouseHook
    {
        private MouseMessageFilter m_messageFilter;

        private static bool HasWindowsHooks
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private bool StartMessageFilter()
        {
            if (m_messageFilter == null)
            {
                m_messageFilter = new MouseMessageFilter(this);
                Application.AddMessageFilter(m_messageFilter);
            }
            return true;
        }

        private bool StopMessageFilter()
        {
            if (m_messageFilter != null)
            {
                Application.RemoveMessageFilter(m_messageFilter);
                m_messageFilter = null;
            }
            return true;
        }

        private class MouseMessageFilter : IMessageFilter
        {
            private WindowsMouseHook m_hook;

            public MouseMessageFilter(WindowsMouseHook hook)
            {
                m_hook = hook;
            }

            public bool PreFilterMessage(ref Message m)
            {
                if (m.Msg != 0x200 && m.Msg != 0x201 && m.Msg != 0x202 && m.Msg != 0xa1)
                {
                    return false;
                }
                MouseHookStruct hs = new MouseHookStruct();
                System.Drawing.Point pt = Control.MousePosition;
                hs.pt.x = pt.X;
                hs.pt.y = pt.Y;
                hs.hwnd = m.HWnd.ToInt32();
                IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(MouseHookStruct)));
                try
                {
                    Marshal.StructureToPtr(hs, p, false);
                    return m_hook.MouseHookProc(0, new IntPtr(m.Msg), p) != 0;
                }
                finally
                {
                    Marshal.FreeHGlobal(p);
                }
            }
        }
    }
}
