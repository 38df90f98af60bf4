namespace Sony.RaldaVo.Tools
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Windows.Forms;

    /// <summary>
    /// Wraps one native tooltips_class32 window owned by the parent handle. One tracked balloon is
    /// shown at a time, for the tool set by the last SetToolTip call. SuppressUnmanagedCodeSecurity
    /// skips the runtime stack walk on each User32 call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public partial class BalloonToolTip : IDisposable
    {
        //to show multiple balloon tooltip by using the win32 api
        //we need to create a TOOLTIPS_CLASS children window of the
        //main window, then add different tool to that window,
        //and popup the balloon by calling it.
        private const string TOOLTIPS_CLASS = "tooltips_class32";
        private const int WS_POPUP = unchecked((int)0x80000000);
        private const int WM_USER = 0x400;
        private const int SWP_NOSIZE = 0x0001;
        private const int SWP_NOMOVE = 0x0002;
        private const int SWP_NOACTIVATE = 0x0010;
        private const int SWP_NOZORDER = 0x0004;
        private const int TTS_ALWAYSTIP = 0x01;
        private const int TTS_NOPREFIX = 0x02;
        private const int TTS_BALLOON = 0x40;
        private const int TTS_CLOSE = 0x80;
        private const int TTM_ACTIVATE = WM_USER + 1;
        private const int TTM_SETDELAYTIME = WM_USER + 3;
        private const int TTM_TRACKPOSITION = WM_USER + 18;
        private const int TTM_SETMAXTIPWIDTH = WM_USER + 24;
        private const int TTM_TRACKACTIVATE = WM_USER + 17;
        private const int TTM_ADDTOOL = WM_USER + 50;
        private const int TTM_DELTOOL = WM_USER + 51;
        private const int TTM_SETTITLE = WM_USER + 33;

        private const int TTF_IDISHWND = 0x0001;
        private const int TTF_SUBCLASS = 0x0010;
        private const int TTF_TRACK = 0x0020;
        private const int TTF_ABSOLUTE = 0x0080;
        private const int TTF_TRANSPARENT = 0x0100;
        private const int TTF_CENTERTIP = 0x0002;
        private const int TTF_PARSELINKS = 0x1000;

        private const uint TTDT_AUTOMATIC = 0;
        private const uint TTDT_RESHOW = 1;
        private const uint TTDT_AUTOPOP = 2;
        private const uint TTDT_INITIAL = 3;

        [DllImport("User32", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("User32", SetLastError = true)]
        private static extern bool GetClientRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("User32", SetLastError = true)]
        private static extern bool ClientToScreen(IntPtr hWnd, ref POINT lpPoint);

        [DllImport("User32", SetLastError = true)]
        private static extern IntPtr SendMessageW(IntPtr hWnd, uint Msg, UIntPtr wParam,
            IntPtr lParam);

        //TTM_SETDELAYTIME  
        //WPARAM (BOOL) TTDT_AUTOMATIC, TTDT_AUTOPOP, TTDT_INITIAL, or TTDT_RESHOW  

        private int m_automaticDelay = SystemInformation.DoubleClickTime;

        /// <summary>
        /// These defaults follow the AutomaticDelay rule below. With a 500 ms double-click time,
        /// initial is 500, reshow is 100 and auto-pop is 5000.
        /// </summary>
        private int m_initialDelay = SystemInformation.DoubleClickTime;

        private int m_reshowDelay = SystemInformation.DoubleClickTime / 5;

        private int m_autoPopDelay = SystemInformation.DoubleClickTime * 10;

        /// <summary>
        /// Milliseconds a shown balloon stays before ActiveTimeoutHandler hides it. It is read only
        /// when Active turns true, so a change takes effect on the next show.
        /// </summary>
        private int m_activeTimeout = 5000;

        /// <summary>
        /// Pixel width sent with TTM_SETMAXTIPWIDTH, so longer text wraps onto several lines
        /// instead of one wide line.
        /// </summary>
        private int m_maxWidth = 250;

        private readonly IntPtr HWND_TOP = IntPtr.Zero;

        private readonly IntPtr HWND_BOTTOM = new IntPtr(1);

        private readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        private readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);

        /// <summary>
        /// Set by Dispose so that a timer tick arriving later does not touch the destroyed window.
        /// </summary>
        private bool m_disposed;

        private IntPtr m_hwndParent;


        private bool m_active;

        /// <summary>
        /// POINT structure used for marshalling COM interop calls.
        /// </summary>
        struct POINT
        {
            /// <summary>
            /// x
            /// </summary>
            public int x;
            /// <summary>
            /// y
            /// </summary>
            public int y;
        }

        /// <summary>
        /// RECT structure used for marshalling COM interop calls.
        /// </summary>
        struct RECT
        {
            /// <summary>
            /// left
            /// </summary>
            public int left;
            /// <summary>
            /// top
            /// </summary>
            public int top;
            /// <summary>
            /// right
            /// </summary>
            public int right;
            /// <summary>
            /// bottom
            /// </summary>
            public int bottom;
        }

        /// <summary>
        /// https://msdn.microsoft.com/en-us/library/bb760256(v=vs.85).aspx
        /// </summary>
        struct TOOLINFO
        {
            /// <summary>
            /// Size of this structure, in bytes.
            /// </summary>
            public int cbSize;
            /// <summary>
            /// Flags that control the tool. For a list of possible flag values, see Tool Information Flags. This member can be a combination of the possible values.
            /// </summary>
            public int uFlags;
            /// <summary>
            /// Handle to the window that contains the tool.
            /// </summary>
            public IntPtr hwnd;
            /// <summary>
            /// Application-defined identifier of the tool.
            /// </summary>
            public IntPtr uId;
            /// <summary>
            /// Bounding rectangle coordinates of the tool, in client coordinates of the window identified by the hwnd member.
            /// </summary>
            public RECT rect;
            /// <summary>
            /// Handle to the instance of the application that contains the string resource for the tool
            /// </summary>
            public IntPtr hinst;
            /// <summary>
            /// Address of the buffer that contains the text for the tool, or the string resource identifier. If this member contains a buffer, the application is responsible for setting this value before calling this method.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string lpszText;
            /// <summary>
            /// Application-defined value to associate with the tool.
            /// </summary>
            public uint lParam;
        }

        /// <summary>
        /// Tooltip window that reports when the user presses the left mouse button 
        /// while the cursor is over the balloon tooltip. 
        /// </summary>
        class ToolTipWindow : NativeWindow
        {
            private const int WM_LBUTTONDOWN = 0x0201;

            public event EventHandler LeftButtonDown;

            protected override void WndProc(ref Message m)
            {
                // The event is raised before default handling. base.WndProc still runs, so the
                // control processes the click as usual.
                if (m.Msg == WM_LBUTTONDOWN)
                {
                    if (LeftButtonDown != null)
                    {
                        LeftButtonDown(this, EventArgs.Empty);
                    }
                }
                base.WndProc(ref m);
            }
        }


        /// <summary>
        /// Creates the native tooltip window at once. hwndParent must be a valid window handle, and
        /// it becomes the owner of the tooltip.
        /// </summary>
        public BalloonToolTip(IntPtr hwndParent)
        {
            m_hwndParent = hwndParent;
            if (!HasNativeToolTips)
                return;
            m_toolTipWindow = new ToolTipWindow();
            m_toolTipWindow.LeftButtonDown +=
                LeftButtonDownHandler;
            CreateParams cp = new CreateParams();
            cp.Parent = m_hwndParent;
            cp.ClassName = TOOLTIPS_CLASS;
            // TTS_BALLOON gives the bubble shape and TTS_CLOSE adds a close button. TTS_NOPREFIX
            // keeps ampersands literal, and TTS_ALWAYSTIP shows the tip even when the parent is
            // inactive.
            cp.Style = WS_POPUP | TTS_ALWAYSTIP | TTS_NOPREFIX | TTS_BALLOON | TTS_CLOSE;
            m_toolTipWindow.CreateHandle(cp);
            // With NOMOVE, NOSIZE and NOACTIVATE only the z-order changes. The tooltip goes to the
            // top without taking focus.
            SetWindowPos(m_toolTipWindow.Handle, HWND_TOP,
                0, 0, 0, 0,
                SWP_NOACTIVATE | SWP_NOMOVE |
                SWP_NOSIZE);
        }

        private ToolTipWindow m_toolTipWindow;

        /// <summary>
        /// Used to clean up the tooltip from being displayed indefinitly
        /// </summary>
        private System.Windows.Forms.Timer m_activeTimer;

        private IntPtr m_hwndTool;

        /// <summary>
        /// Runs once per show, ActiveTimeout ms after it, on the UI thread, because this is a
        /// Windows Forms timer.
        /// </summary>
        private void ActiveTimeoutHandler(object sender, EventArgs e)
        {
            // Clean up the timer
            m_activeTimer.Stop();
            m_activeTimer.Tick -= new EventHandler(ActiveTimeoutHandler);
            // The field is cleared first so the Active setter below finds no timer to stop.
            m_activeTimer = null;

            // Kill the tool tip
            if (!m_disposed)
            {
                // After Dispose the tooltip window is gone, so hiding is skipped.
                Active = false;
            }
        }

        /// <summary>
        /// Controls wether the tool tip is displayed or not.  Set to true to display tool tip.  Set to false to hide existing tool tip.
        /// </summary>
        public bool Active
        {
            get
            {
                return m_active;
            }
            set
            {
                if (m_active != value)
                {
                    m_active = value;
                    if (!HasNativeToolTips)
                        ShowManagedToolTip(m_active);
                    else
                    {

                    // TTM_TRACKACTIVATE finds the tool by hwnd and uId, which must equal the
                    // values given to TTM_ADDTOOL in SetToolTip. Before any SetToolTip call both
                    // are zero.
                    TOOLINFO ti = new TOOLINFO();
                    ti.cbSize = Marshal.SizeOf(ti);
                    ti.hwnd = m_hwndTool;
                    ti.uId = m_hwndTool;

                    // The struct is copied to unmanaged memory because SendMessageW takes lParam
                    // as a raw pointer.
                    IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(ti));

                    try
                    {
                        Marshal.StructureToPtr(ti, p, false);
                        try
                        {
                            // Win32 interop expects BOOL type, so go ahead and make the conversion now, else marshalling will fail since it 
                            // won't know how to marshal the Boolean type.
                            uint activeBool = m_active ? (uint)1 : (uint)0;
                            SendMessageW(m_toolTipWindow.Handle, TTM_TRACKACTIVATE, new UIntPtr(activeBool), p);
                        }
                        finally
                        {
                            // DestroyStructure frees the unmanaged string StructureToPtr made for
                            // lpszText. It must run before FreeHGlobal releases the block holding
                            // that pointer.
                            Marshal.DestroyStructure(p, typeof(TOOLINFO));
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(p);
                    }
                    }

                    // Try to clean up if still active
                    if (m_activeTimer != null)
                    {
                        // Any earlier timer is discarded on every change, so a hide or a new show
                        // restarts the countdown.
                        m_activeTimer.Stop();
                        m_activeTimer.Tick -= new EventHandler(ActiveTimeoutHandler);
                        m_activeTimer = null;
                    }

                    // If active, then let's start a timer so we can fail gracefully in case 
                    // we never get canceled due to some failure.
                    if (m_active == true && m_activeTimeout > 0)
                    {
                        // Each show gets a fresh timer, so the balloon is hidden even if no click
                        // or caller ever sets Active to false.
                        m_activeTimer = new System.Windows.Forms.Timer();
                        m_activeTimer.Interval = m_activeTimeout;
                        m_activeTimer.Tick += new EventHandler(ActiveTimeoutHandler);
                        m_activeTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Amount of time to wait when the cursor hovers over the tooltip (milliseconds).
        /// </summary>
        public int AutomaticDelay
        {
            get
            {
                return m_automaticDelay;
            }
            set
            {
                // Mirrors the native TTDT_AUTOMATIC rule so the getters stay in step. A value of
                // 400 gives initial 400, auto-pop 4000 and reshow 80.
                m_automaticDelay = value;
                m_initialDelay = value;
                m_autoPopDelay = m_initialDelay * 10;
                m_reshowDelay = m_initialDelay / 5;
                SendMessageW(m_toolTipWindow.Handle, TTM_SETDELAYTIME,
                    new UIntPtr(TTDT_AUTOMATIC), new IntPtr(m_automaticDelay));
            }
        }
        /// <summary>
        ///  How long should the cursor stationary before the tooltip appears (milliseconds).
        /// </summary>
        public int AutoPopDelay
        {
            get
            {
                return m_autoPopDelay;
            }
            set
            {
                // AutoPopDelay, InitialDelay and ReshowDelay each change only their own value. A
                // later AutomaticDelay set overwrites all three.
                m_autoPopDelay = value;
                SendMessageW(m_toolTipWindow.Handle, TTM_SETDELAYTIME,
                    new UIntPtr(TTDT_AUTOPOP), new IntPtr(m_autoPopDelay));
            }
        }
        /// <summary>
        /// How long does the cursor need to be stationary before the tip appears (in milliseconds).
        /// </summary>
        public int InitialDelay
        {
            get
            {
                return m_initialDelay;
            }
            set
            {
                m_initialDelay = value;
                SendMessageW(m_toolTipWindow.Handle, TTM_SETDELAYTIME,
                    new UIntPtr(TTDT_INITIAL), new IntPtr(m_initialDelay));
            }
        }
        /// <summary>
        /// How long between tip appearances (milliseconds).
        /// </summary>
        public int ReshowDelay
        {
            get
            {
                return m_reshowDelay;
            }
            set
            {
                m_reshowDelay = value;
                SendMessageW(m_toolTipWindow.Handle, TTM_SETDELAYTIME,
                                new UIntPtr(TTDT_RESHOW), new IntPtr(m_reshowDelay));
            }
        }
        /// <summary>
        /// How long should we display the tip for (milliseconds)?  If zero, then tip never times out.
        /// </summary>
        public int ActiveTimeout
        {
            get
            {
                return m_activeTimeout;
            }
            set
            {
                m_activeTimeout = value;
            }
        }


        /// <summary>
        /// Set the tool tip associated with a tool represented by this control.
        /// </summary>
        /// <param name="tool">
        /// Tool the tool tip is associated with.
        /// </param>
        /// <param name="tipPositionInScreenCoords">
        /// The position on the screen (in screen coordinates) that we want to display the tip (i.e., the end of the balloon tooltip 
        /// will appear at the location specified here).
        /// </param>
        /// <param name="title">
        /// The title (recall that this is a balloon tooltip).
        /// </param>
        /// <param name="message">
        /// The body of the tooltip (a.k.a., the "tooltip" and NOT the balloon tooltip title).
        /// </param>
        /// <param name="icon">
        /// Icon associated with the tooltip.
        /// </param>
        public void SetToolTip(Control tool, System.Drawing.Point tipPositionInScreenCoords, string title, string message, BalloonToolTipIcon icon)
        {
            SetToolTip(tool.Handle, tipPositionInScreenCoords, title, message, icon);
        }

        /// <summary>
        /// Set the tool tip associated with a tool represented by this control.
        /// </summary>
        /// <param name="hwndTool">
        /// Hwnd for the tool the tool tip is associated with.
        /// </param>
        /// <param name="tipPositionInScreenCoords">
        /// The position on the screen (in screen coordinates) that we want to display the tip (i.e., the end of the balloon tooltip 
        /// will appear at the location specified here).
        /// </param>
        /// <param name="title">
        /// The title (recall that this is a balloon tooltip).
        /// </param>
        /// <param name="message">
        /// The body of the tooltip (a.k.a., the "tooltip" and NOT the balloon tooltip title).
        /// </param>
        /// <param name="icon">
        /// Icon associated with the tooltip.
        /// </param>
        public void SetToolTip(IntPtr hwndTool, System.Drawing.Point tipPositionInScreenCoords, string title, string message, BalloonToolTipIcon icon)
        {
            // Remembered so that Active addresses this same tool. A later call replaces it.
            m_hwndTool = hwndTool;
            if (!HasNativeToolTips)
            {
                SetManagedToolTip(tipPositionInScreenCoords, title, message, icon);
                return;
            }

            // send TTM_ADDTOOL 
            TOOLINFO ti = new TOOLINFO();
            ti.cbSize = Marshal.SizeOf(ti);
            // TTF_IDISHWND makes uId the tool's window handle. TTF_TRACK means the tip appears
            // only through TTM_TRACKACTIVATE, at the TTM_TRACKPOSITION point. TTF_SUBCLASS lets
            // the tooltip see the tool's mouse messages.
            ti.uFlags = TTF_SUBCLASS | TTF_IDISHWND | TTF_TRACK | TTF_TRANSPARENT | TTF_PARSELINKS;
            ti.hwnd = m_hwndTool;
            ti.uId = m_hwndTool;
            ti.lpszText = message;

            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(ti));
            try
            {
                Marshal.StructureToPtr(ti, p, false);
                try
                {
                    SendMessageW(m_toolTipWindow.Handle, TTM_DELTOOL, UIntPtr.Zero, p);
                    SendMessageW(m_toolTipWindow.Handle, TTM_ADDTOOL, UIntPtr.Zero, p);
                }
                finally
                {
                    Marshal.DestroyStructure(p, typeof(TOOLINFO));
                }
            }
            finally
            {
                Marshal.FreeHGlobal(p);
                p = IntPtr.Zero;
            }

            // send TTM_SETMAXTIPWIDTH 
            SendMessageW(m_toolTipWindow.Handle, TTM_SETMAXTIPWIDTH,
                         UIntPtr.Zero, new IntPtr(m_maxWidth));

            // send TTM_SETTITLE 
            p = Marshal.StringToHGlobalUni(title);
            try
            {
                // The icon value is passed as wParam, so BalloonToolTipIcon numbers are used as
                // the native icon ids. The tooltip keeps its own copy of the title, so the buffer
                // is freed right after.
                SendMessageW(m_toolTipWindow.Handle, TTM_SETTITLE, new UIntPtr((uint)icon),
                    p);
            }
            finally
            {
                Marshal.FreeHGlobal(p);
                p = IntPtr.Zero;
            }

            // send TTM_TRACKPOSITION 
            int value = MAKELONG(tipPositionInScreenCoords.X,
                tipPositionInScreenCoords.Y);
            // X goes in the low 16 bits of lParam and Y in the high 16 bits. The point is used
            // while the tool is tracked.
            SendMessageW(m_toolTipWindow.Handle, TTM_TRACKPOSITION,
                         UIntPtr.Zero, new IntPtr(value));


        }

        /// <summary>
        /// A click anywhere on the balloon hides it.
        /// </summary>
        private void LeftButtonDownHandler(object sender, EventArgs e)
        {
            Active = false;
        }

        private int MAKELONG(int loWord, int hiWord)
        {
            // Example: (100, 50) gives 0x00320064. Masking the low word stops a negative X from
            // filling the high word, so (-10, 50) gives 0x0032FFF6.
            return ((hiWord << 16) | (loWord & 0xffff));
        }

        /// <summary>
        /// A second Dispose is harmless because the window field is cleared. A pending timer keeps
        /// running, but its handler sees m_disposed.
        /// </summary>
        public void Dispose()
        {
            DisposeManagedToolTip();
            if (m_toolTipWindow != null)
            {
                m_toolTipWindow.DestroyHandle();
                m_toolTipWindow = null;
            }
            m_disposed = true;
        }
    }
}
