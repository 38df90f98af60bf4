/*
 * Raises managed events for this thread's left-button-down, left-button-up, mouse-move and
 * non-client left-button-down messages, and lets their handlers swallow the message. Start either
 * installs a thread-local WH_MOUSE hook around MouseHookProc or, when HasWindowsHooks is false,
 * hands over to StartMessageFilter. Stop undoes whichever path Start took. MouseHookProc turns the
 * native MouseHookStruct into a Point and raises the matching event, then either returns 1 to
 * consume the message or passes it on. The hook handle in m_hHook is the state shared by Start,
 * Stop and the callback.
 */
namespace Sony.RaldaVo.Tools
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security;

    [SuppressUnmanagedCodeSecurity]
    public partial class WindowsMouseHook
    {
        public event MouseUpEventHandler OnUp;
        public event MouseDownEventHandler OnDown;
        public event MouseMoveEventHandler OnMove;
        public event NCMouseDownEventHandler OnNCDown;
        /// <summary>
        /// Zero whenever no native hook is installed. Start checks it so it never hooks twice, and
        /// MouseHookProc checks it to tell a native call from a filter-fed one.
        /// </summary>
        private IntPtr m_hHook = IntPtr.Zero;
        /// <summary>
        /// Keeps the delegate passed to SetWindowsHookEx reachable, so the garbage collector cannot
        /// reclaim it while native code still calls through it.
        /// </summary>
        private HookProc m_MouseHookProcedure;
        private const int WH_MOUSE = 7;

        [DllImport("user32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
        private static extern int CallNextHookEx(IntPtr hHook, int nCode, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Native code passes nCode 0 (HC_ACTION) when a message is ready; any other code skips the
        /// events and goes straight to chaining.
        /// </summary>
        private int MouseHookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // Read once so chaining uses the handle that was active on entry, even if a handler
            // calls Stop and zeroes the field.
            IntPtr hHook = this.m_hHook;
            MouseHookStruct p = (MouseHookStruct) Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
            bool handled = false;
            if (nCode == 0)
            {
                // wParam carries the message id: 0x201 is left down, 0x202 left up, 0x200 move and
                // 0xA1 non-client left down. Any other id is only passed on.
                switch (wParam.ToInt32())
                {
                    case 0x201:
                    {
                        if (this.OnDown != null)
                        {
                            MouseDownEventArgs e = new MouseDownEventArgs();
                            e.pt = new Point(p.pt.x, p.pt.y);
                            this.OnDown(this, e);
                            // All subscribers share one args object, so Handled ends up as
                            // whatever the last handler left it.
                            handled = e.Handled;
                        }
                        break;
                    }
                    case 0x202:
                    {
                        if (this.OnUp != null)
                        {
                            MouseUpEventArgs upArgs = new MouseUpEventArgs();
                            upArgs.pt = new Point(p.pt.x, p.pt.y);
                            this.OnUp(this, upArgs);
                            handled = upArgs.Handled;
                        }
                        break;
                    }
                    case 0x200:
                    {
                        if (this.OnMove != null)
                        {
                            MouseMoveEventArgs moveArgs = new MouseMoveEventArgs();
                            moveArgs.pt = new Point(p.pt.x, p.pt.y);
                            this.OnMove(this, moveArgs);
                            handled = moveArgs.Handled;
                        }
                        break;
                    }
                    case 0xa1:
                    {
                        if (this.OnNCDown != null)
                        {
                            NCMouseDownEventArgs ncDownArgs = new NCMouseDownEventArgs();
                            ncDownArgs.pt = new Point(p.pt.x, p.pt.y);
                            this.OnNCDown(this, ncDownArgs);
                            handled = ncDownArgs.Handled;
                        }
                        break;
                    }
                    default:
                    {
                        break;
                    }
                }
            }
            // A nonzero return from a WH_MOUSE hook stops the message from reaching its window and
            // also skips the rest of the hook chain.
            if (handled)
            {
                return 1;
            }
            if (hHook == IntPtr.Zero)
            {
                return 0; // fed by the managed message filter: there is no hook chain
            }
            return CallNextHookEx(hHook, nCode, wParam, lParam);
        }

        [DllImport("user32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
        public bool Start()
        {
            bool succeeded = true;
            if (!HasWindowsHooks)
            {
                return StartMessageFilter();
            }
            // A second Start while already hooked returns true without installing another hook.
            if (this.m_hHook == IntPtr.Zero)
            {
                this.m_MouseHookProcedure = new HookProc(this.MouseHookProc);
                int currentThreadId = (int) NativeWin32.GetCurrentThreadId();
                // A zero module handle with the current thread id limits the hook to windows owned
                // by this thread.
                this.m_hHook = SetWindowsHookEx(WH_MOUSE, this.m_MouseHookProcedure, IntPtr.Zero, currentThreadId);
                if (this.m_hHook == IntPtr.Zero)
                {
                    succeeded = false;
                }
            }
            return succeeded;
        }

        public bool Stop()
        {
            bool succeeded = true;
            if (!HasWindowsHooks)
            {
                return StopMessageFilter();
            }
            if (this.m_hHook != IntPtr.Zero)
            {
                // The handle is cleared even when unhooking fails, so a later Start installs a
                // fresh hook.
                succeeded = UnhookWindowsHookEx(this.m_hHook);
                this.m_hHook = IntPtr.Zero;
            }
            return succeeded;
        }

        [DllImport("user32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto)]
        private static extern bool UnhookWindowsHookEx(IntPtr hHook);

        private delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        public class MouseDownEventArgs : WindowsMouseHook.MouseHookEventArgs
        {
        }

        public delegate void MouseDownEventHandler(object sender, WindowsMouseHook.MouseDownEventArgs e);

        /// <summary>
        /// A handler sets Handled to true to consume the message; pt holds the cursor position in
        /// screen coordinates.
        /// </summary>
        public class MouseHookEventArgs : EventArgs
        {
            public bool Handled;
            public Point pt;
        }

        /// <summary>
        /// Mirrors the leading fields of the native MOUSEHOOKSTRUCT that is read from lParam; only
        /// pt is used.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class MouseHookStruct
        {
            public WindowsMouseHook.POINT pt = new WindowsMouseHook.POINT();
            public int hwnd;
            public int wHitTestCode;
            public int dwExtraInfo;
        }

        public class MouseMoveEventArgs : WindowsMouseHook.MouseHookEventArgs
        {
        }

        public delegate void MouseMoveEventHandler(object sender, WindowsMouseHook.MouseMoveEventArgs e);

        public class MouseUpEventArgs : WindowsMouseHook.MouseHookEventArgs
        {
        }

        public delegate void MouseUpEventHandler(object sender, WindowsMouseHook.MouseUpEventArgs e);

        public class NCMouseDownEventArgs : WindowsMouseHook.MouseHookEventArgs
        {
        }

        public delegate void NCMouseDownEventHandler(object sender, WindowsMouseHook.NCMouseDownEventArgs e);

        [StructLayout(LayoutKind.Sequential)]
        private class POINT
        {
            public int x;
            public int y;
        }
    }
}
