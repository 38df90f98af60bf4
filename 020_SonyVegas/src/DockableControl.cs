using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;

namespace Sony.Vegas
{
    //==========================================================================
    /// <summary>
    /// Base class that implements the IDockView interface.
    /// Plugins should derive from this class to create custom dockable controls
    /// that will work with the Vegas docking framework.
    /// </summary>
    public class DockableControl : UserControl, IDockView
    {
        //======================================================================
        /// <summary>
        /// Read-only reference to Vegas.
        /// </summary>
        protected readonly Vegas myVegas = null;

        //======================================================================
        /// <summary>
        /// Construct a new dockable control.
        /// </summary>
        /// <param name="instanceName">
        /// The unique instance name for this docking view.
        /// </param>
        public DockableControl(string instanceName)
        {
            // Every instance binds to the host at construction, so a control built outside the
            // host domain fails here before any window or field is set up.
            if (DomainManager.VegasDomainManager == null)
            {
                throw new ApplicationException();
            }
            // The host reference is read once and kept for the life of the control; OwnerWindow
            // and DefaultFloatingLocation both go through it.
            myVegas = DomainManager.VegasDomainManager.GetVegas();
            myInstanceName = instanceName;
        }

        //======================================================================
        // Window Creation
        //

        /// <summary>
        /// Provide custom parenting if needed.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // CreateParams is read when the handle is created, so the parent is applied only
                // if AttachedToWindow ran before handle creation; a later parent change does not
                // re-parent an existing handle.
                CreateParams oCreateParams = base.CreateParams;
                if (myParentWindow != null)
                {
                    // Creating the handle directly as a child of the host window avoids creating
                    // it top-level and re-parenting it afterwards.
                    oCreateParams.Parent = myParentWindow.Handle;
                }
                return oCreateParams;
            }
        }

        /// <summary>
        /// This is sort of a hack so we can tell the dock window about the 
        /// the handle to the control as early as possible, before any child 
        /// controls are created.
        /// </summary>
        protected override void OnHandleCreated(EventArgs args)
        {
            // The dock window is told about the handle before base.OnHandleCreated runs, so it
            // knows the handle before any child control or HandleCreated subscriber reacts.
            try
            {
                if (myDockWindow != null)
                {
                    myDockWindow.DockViewHandleCreated(Handle);
                }
            }
            finally
            {
                // The base call sits in finally so that a failing COM call still lets the
                // HandleCreated event and the normal control setup run.
                base.OnHandleCreated(args);
            }
        }

        //======================================================================
        /// <summary>
        /// Release references to COM objects when this gets disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Base disposal destroys the handle first, so OnHandleDestroyed still tells the dock
            // window. The COM reference is then released on both the disposing and finalizer paths,
            // and the field is cleared so a second Dispose or a later handle event cannot reach a
            // released object.
            base.Dispose(disposing);
            if (myDockWindow != null)
            {
                // ReleaseComObject decrements the runtime callable wrapper count; any other holder
                // of the same IDockWindow sees a released wrapper after this.
                if (Marshal.IsComObject(myDockWindow))
                    Marshal.ReleaseComObject(myDockWindow);
                myDockWindow = null;
            }
        }

        /// <summary>
        /// This is sort of a hack so we can tell the dock window that the
        /// window handle is about to die, which it doesn't get a chance to
        /// learn about through the normal window messages.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs args)
        {
            // The dock window is told before base.OnHandleDestroyed, while Handle still refers to
            // the live window.
            try
            {
                if (myDockWindow != null)
                {
                    myDockWindow.DockViewHandleDestroyed();
                }
            }
            finally
            {
                // The base call sits in finally so HandleDestroyed subscribers still run when the
                // COM call throws.
                base.OnHandleDestroyed(args);
            }
        }

        //======================================================================
        /// <summary>
        /// Returns the unique instance name as provided in the constructor.
        /// </summary>
        public string InstanceName
        {
            get
            {
                return myInstanceName; // low-level property
            }
        }
        /// <summary>
        /// Unique instance name as provided in the constructor.
        /// </summary>
        protected readonly string myInstanceName = null;

        /// <summary>
        /// Virtual DockableControl display name.
        /// If not overridden then the instance name will be used.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                // use the instance name if no display name is available
                if (string.IsNullOrEmpty(myDisplayName))
                {
                    // Both null and empty fall back to the instance name, so setting DisplayName
                    // to "" restores the default.
                    return InstanceName;
                }
                return myDisplayName;
            }
            set
            {
                myDisplayName = value;
            }
        }
        /// <summary>
        /// Virtual display name.
        /// </summary>
        private string myDisplayName = null;

        //======================================================================
        /// <summary>
        /// Low-level property to get and set the reference to the IDockWindow.
        /// </summary>
        public IDockWindow DockWindow
        {
            get
            {
                return myDockWindow;
            }
            set
            {
                // Assigning a new value does not release the COM object held before; only Dispose
                // releases a reference.
                myDockWindow = value;
            }
        }
        /// <summary>
        /// Reference to the docking window.
        /// </summary>
        private IDockWindow myDockWindow = null;

        //----------------------------------------------------------------------
        /// <summary>
        /// If possible... bring the window to the top of the z-order.
        /// </summary>
        protected void BringToTop()
        {
            if (myDockWindow != null)
            {
                myDockWindow.BringToTop();
            }
        }

        //======================================================================
        /// <summary>
        /// Virtual default dock window style.
        /// </summary>
        public virtual DockWindowStyle DefaultDockWindowStyle
        {
            get
            {
                return myDefaultDockWindowStyle;
            }
            set
            {
                myDefaultDockWindowStyle = value;
            }
        }
        /// <summary>
        /// New controls float unless a derived class overrides this or sets the property before the
        /// host reads it.
        /// </summary>
        private DockWindowStyle myDefaultDockWindowStyle = DockWindowStyle.Floating;

        /// <summary>
        /// Virtual default floating size.
        /// </summary>
        public virtual Size DefaultFloatingSize
        {
            get
            {
                // Size.Empty is the "not set" marker, so an explicit 0x0 size cannot be requested
                // and falls back to DefaultSize.
                if (!myDefaultFloatingSize.IsEmpty)
                {
                    return myDefaultFloatingSize;
                }
                return DefaultSize;
            }
            set
            {
                myDefaultFloatingSize = value;
            }
        }
        private Size myDefaultFloatingSize = System.Drawing.Size.Empty;

        /// <summary>
        /// Virtual default floating location.
        /// </summary>
        public virtual Point DefaultFloatingLocation
        {
            get
            {
                // Point.Empty doubles as "not set", so an explicit location of (0,0) is replaced
                // by the centred position.
                if (!myDefaultFloatingLocation.IsEmpty)
                {
                    return myDefaultFloatingLocation;
                }
                Size oDefaultSize = DefaultFloatingSize;

                // obtain the work area for the monitor of the main window
                Screen oScreen = null;
                // The main window may be missing or not yet have a handle, so the monitor lookup
                // falls back to the primary screen.
                IWin32Window oWindow = myVegas.MainWindow;
                if (oWindow != null && IntPtr.Zero != oWindow.Handle)
                {
                    oScreen = Screen.FromHandle(oWindow.Handle);
                }
                if (oScreen == null)
                {
                    oScreen = Screen.PrimaryScreen;
                }
                Rectangle oWorkArea = oScreen.WorkingArea;

                // center it
                int nLeft = oWorkArea.Left + (oWorkArea.Width - oDefaultSize.Width) / 2;
                // Centring example: with a work area at (0,0) sized 1920x1040 and a 400x300 panel,
                // the result is ((1920-400)/2, (1040-300)/2) = (760, 370); a panel larger than the
                // work area gets a negative offset.
                int nTop = oWorkArea.Top + (oWorkArea.Height - oDefaultSize.Height) / 2;
                return new Point(nLeft, nTop);
            }
            set
            {
                myDefaultFloatingLocation = value;
            }
        }
        private Point myDefaultFloatingLocation = System.Drawing.Point.Empty;

        /// <summary>
        /// Overridable modal window flag property.
        /// </summary>
        public virtual bool HasModalDockWindow
        {
            get
            {
                return myHasModalDockWindow;
            }
            set
            {
                myHasModalDockWindow = value;
            }
        }
        private bool myHasModalDockWindow = false;

        /// <summary>
        /// Overridable persist dialog state property.
        /// If true, Vegas will restore the dialog on restart.
        /// The default value is false.
        /// </summary>
        public virtual bool PersistDockWindowState
        {
            get
            {
                return myPersistDockWindowState;
            }
            set
            {
                myPersistDockWindowState = value;
            }
        }
        private bool myPersistDockWindowState = false;

        /// <summary>
        /// The command that's required for plugins with persisted state.
        /// </summary>
        public virtual CustomCommand AutoLoadCommand
        {
            get
            {
                return myAutoLoadCommand;
            }
            set
            {
                myAutoLoadCommand = value;
            }
        }
        private CustomCommand myAutoLoadCommand;

        //======================================================================
        /// <summary>
        /// The parent window.  This will be Vegas in the docked case, 
        /// or possibly Vegas in the floating case (but not always)
        /// </summary>
        public System.Windows.Forms.IWin32Window ParentWindow
        {
            get
            {
                return myParentWindow;
            }
        }

        /// <summary>
        /// Parent window.  This will be Vegas in the docked case, 
        /// or possibly Vegas in the floating case (but not always)
        /// </summary>
        private System.Windows.Forms.IWin32Window myParentWindow = null;

        /// <summary>
        /// Returns the owner window for the docked window.  Will always be the main 
        /// Vegas window, even when the dockable control is docked.
        /// </summary>
        public System.Windows.Forms.IWin32Window OwnerWindow
        {
            get
            {
                // This reads the host's main window on every call; it is not the cached parent,
                // which may differ when floating.
                return myVegas.MainWindow;
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Saves the focus.  Optionally pass a control that should be restored.
        /// </summary>
        public void SaveFocus()
        {
            SaveFocus(this);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Saves the focus.  Optionally pass a control that should be restored.
        /// </summary>
        public void SaveFocus(System.Windows.Forms.Control focusControl)
        {
            // Focus is saved only once the control is attached and the target has a handle; before
            // that the call does nothing.
            if (myDockWindow != null && myParentWindow != null &&
                focusControl != null && focusControl.IsHandleCreated)
            {
                myDockWindow.SaveFocus(focusControl.Handle);
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Low-level API to set the focus to the main track view.
        /// </summary>
        public void SetFocusToMainTrackView()
        {
            if (myDockWindow != null)
            {
                myDockWindow.SetFocusToMainTrackView();
            }
        }

        //======================================================================
        /// <summary>
        /// Occurs when the window is docked or the docking style changes.
        /// </summary>
        public event EventHandler ParentWindowChanged;

        //----------------------------------------------------------------------
        /// <summary>
        /// Low-level method used to raise the ParentWindowChanged event.
        /// </summary>
        protected void OnParentWindowChanged(EventArgs args)
        {
            if (ParentWindowChanged != null)
            {
                ParentWindowChanged(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// Virtual function called when the user double clicks the caption bar 
        /// or presses the keyboard shortcut to restore or maximize the docking window.
        /// </summary>
        public event CaptionDoubleClickEventHandler CaptionDoubleClick;
        /// <summary>
        /// Low-level method used to raise the CaptionDoubleClick event.
        /// </summary>
        protected virtual void OnCaptionDoubleClick(
            CaptionDoubleClickEventArgs args)
        {
            if (CaptionDoubleClick != null)
            {
                CaptionDoubleClick(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// Virtual function called when the window is moved.
        /// </summary>
        public event EventHandler WindowMove;
        /// <summary>
        /// Low-level method used to raise the WindowMove event.
        /// </summary>
        protected virtual void OnWindowMove(EventArgs args)
        {
            if (WindowMove != null)
            {
                WindowMove(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// Destroys the window for this control.
        /// </summary>
        public void Close()
        {
            // Close posts WM_CLOSE to the parent frame instead of destroying this control, so
            // closing is asynchronous and still goes through the host's Closing/Closed
            // notifications. Before AttachedToWindow it does nothing.
            if (myParentWindow != null)
            {
                NativeMethods.PostMessage(myParentWindow.Handle,
                    NativeMethods.WM_CLOSE, new IntPtr(), new IntPtr());
            }
        }

        //======================================================================
        /// <summary>
        /// Occurs before the dock view is being closed.
        /// </summary>
        /// <remarks>
        /// Set the cancel flag to prevent the dock view from closing.
        /// </remarks>
        public event System.ComponentModel.CancelEventHandler Closing;
        /// <summary>
        /// Low-level method used to raise the Closing event.
        /// </summary>
        protected virtual void OnClosing(System.ComponentModel.CancelEventArgs args)
        {
            if (Closing != null)
            {
                Closing(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// Occurs after the dock window has been closed.
        /// </summary>
        public event EventHandler Closed;
        /// <summary>
        /// Low-level method used to raise the Closed event.
        /// </summary>
        protected virtual void OnClosed(EventArgs args)
        {
            if (Closed != null)
            {
                Closed(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// Occurs before the dock view is being closed because the application
        /// window is closing.
        /// </summary>
        /// <remarks>
        /// Set the cancel flag to prevent the app window from closing.
        /// </remarks>
        public event System.ComponentModel.CancelEventHandler AppWindowClosing;
        /// <summary>
        /// Low-level method used to raise the AppWindowClosing event.
        /// </summary>
        protected virtual void OnAppWindowClosing(
            System.ComponentModel.CancelEventArgs args)
        {
            if (AppWindowClosing != null)
            {
                AppWindowClosing(this, args);
            }
        }
        /// <summary>
        /// Helper class to include app window handle in event args.
        /// </summary>
        protected class AppWindowClosingEventArgs : CancelEventArgs
        {
            public readonly IntPtr AppWindowHandle = IntPtr.Zero;

            /// <summary>
            /// Constructs a new app window event args.
            /// </summary>
            public AppWindowClosingEventArgs(IntPtr hwndApp)
            {
                AppWindowHandle = hwndApp;
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Call this method in your overloaded version of the 
        /// OnAppWindowClosing event if you decide not to cancel the closing.
        /// </summary>
        public void ResumeCloseAppWindow(CancelEventArgs args)
        {
            // The cast throws InvalidCastException unless args is the AppWindowClosingEventArgs
            // built by InvokeAppWindowClosing, so only pass on the args received in
            // OnAppWindowClosing.
            AppWindowClosingEventArgs oArgs = (AppWindowClosingEventArgs)args;
            // Re-posting WM_CLOSE to the application window restarts its close after a handler
            // first cancelled and later decided to let it proceed.
            NativeMethods.PostMessage(oArgs.AppWindowHandle,
                NativeMethods.WM_CLOSE, new IntPtr(), new IntPtr());
        }

        //======================================================================
        /// <summary>
        /// Occurs after the app window has been closed.
        /// </summary>
        public event EventHandler AppWindowClosed;
        /// <summary>
        /// Low-level method used to raise the AppWindowClosed event.
        /// </summary>
        protected virtual void OnAppWindowClosed(EventArgs args)
        {
            if (AppWindowClosed != null)
            {
                AppWindowClosed(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// The low-level dock window ID.  Don't change this.
        /// </summary>
        public virtual uint DockWindowID
        {
            get
            {
                return myDockWindowID;
            }
            set
            {
                myDockWindowID = value;
            }
        }
        /// <summary>
        /// The low-level dock window ID.
        /// </summary>
        private uint myDockWindowID = 0;

        //----------------------------------------------------------------------
        /// <summary>
        /// This can be used by plugin developers when the CreateDockWindow
        /// method can complete successfully before the window has been actually
        /// created, which is sometimes the case with floating windows.  Use
        /// the AttachedToWindow method in this case to inform your class
        /// when it's safe to start attached to the parent window.
        /// </summary>
        public void AttachedToWindow(IntPtr hwndParent)
        {
            // A zero handle detaches without raising ParentWindowChanged, so subscribers learn
            // only of attachments.
            if (IntPtr.Zero == hwndParent)
            {
                myParentWindow = null;
                return;
            }
            // The wrapper holds only the raw handle; the window itself belongs to the host.
            myParentWindow = new Win32Window(hwndParent);
            OnParentWindowChanged(EventArgs.Empty);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.
        /// </summary>
        public void InvokeClosed()
        {
            OnClosed(EventArgs.Empty);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.
        /// </summary>
        public int InvokeAppWindowClosing(IntPtr hwndApp)
        {
            AppWindowClosingEventArgs oArgs =
                new AppWindowClosingEventArgs(hwndApp);
            OnAppWindowClosing(oArgs);
            // The host expects an int flag: 1 cancels the application close and 0 allows it.
            return oArgs.Cancel ? 1 : 0;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.
        /// </summary>
        public void InvokeAppWindowClosed()
        {
            OnAppWindowClosed(EventArgs.Empty);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.  
        /// </summary>
        public int InvokeCaptionDoubleClick(out int newWidth, out int newHeight)
        {
            // The out sizes are zeroed first so they are defined on the -1 and 1 returns, which
            // carry no size.
            newWidth = 0;
            newHeight = 0;

            CaptionDoubleClickEventArgs oArgs =
                new CaptionDoubleClickEventArgs(this.Size);
            OnCaptionDoubleClick(oArgs);
            // Result codes: -1 means leave the size alone, 1 means use the host's generic resize,
            // and 0 means apply newWidth x newHeight. NoSizeChange is checked first, but setting
            // GenericSizeChange or ControlSize already clears it.
            if (oArgs.NoSizeChange)
            {
                return -1;
            }
            if (oArgs.GenericSizeChange)
            {
                return 1;
            }
            newWidth = oArgs.ControlSize.Width;
            newHeight = oArgs.ControlSize.Height;
            return 0;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.  
        /// </summary>
        public void InvokeWindowMove()
        {
            OnWindowMove(EventArgs.Empty);
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.  
        /// </summary>
        public void InvokeCreateControl()
        {
            // CreateControl is skipped once a handle exists so that repeated host calls do not run
            // creation twice.
            if (!IsHandleCreated)
            {
                this.CreateControl();
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.  
        /// </summary>
        public int InvokeClosing()
        {
            CancelEventArgs oArgs = new CancelEventArgs();
            OnClosing(oArgs);
            // 1 vetoes the close, matching InvokeAppWindowClosing.
            return oArgs.Cancel ? 1 : 0;
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// This function is for low-level use only.  
        /// </summary>
        public void InvokeLoaded()
        {
            OnLoaded(EventArgs.Empty);
        }

        //======================================================================
        /// <summary>
        /// Occurs after the window has been loaded into the client application.
        /// </summary>
        public event EventHandler Loaded;
        /// <summary>
        /// Low-level method used to raise the Loaded event.
        /// </summary>
        protected virtual void OnLoaded(EventArgs args)
        {
            if (Loaded != null)
            {
                Loaded(this, args);
            }
        }

        //======================================================================
        /// <summary>
        /// This function is called when the dock window has just been focused on.
        /// </summary>
        public virtual void SetFocus()
        {
            // derived class should do something meaningful here
        }

        //======================================================================
        /// <summary>
        /// This function is called when the dock window is about to lose focus. 
        /// </summary>
        public virtual void KillFocus()
        {
            // derived class should do something meaningful here
        }
    }

    //==========================================================================
    /// <summary>
    /// Event arguments for the CaptionDoubleClick event.
    /// By default the docking window uses a generic resizing algorithm when 
    /// you double click the caption bar.  However, if you'd prefer to "handle"
    /// this operation yourself, call the GenericSizeChange property to turn 
    /// off the default resize behavior, then set your control's size
    /// and it will accordingly the size next time.
    /// </summary>
    public class CaptionDoubleClickEventArgs : EventArgs
    {
        //======================================================================
        /// <summary>
        /// Constructor.
        /// Requires the control's current size.
        /// </summary>
        public CaptionDoubleClickEventArgs(Size size)
        {
            // Starting from the current size means a handler that sets no size but clears
            // NoSizeChange makes the host keep the same dimensions.
            myControlSize = size;
        }

        //======================================================================
        /// <summary>
        /// Returns true if no size change will occur when this function returns.
        /// </summary>
        public bool NoSizeChange
        {
            get
            {
                return myNoSizeChange;
            }
        }

        /// <summary>
        /// Set this to true to cause the generic size change to occur.
        /// </summary>
        public bool GenericSizeChange
        {
            get
            {
                return myGenericSizeChange;
            }
            set
            {
                if (value)
                {
                    // Choosing the generic resize implies a size change, so NoSizeChange is
                    // cleared together with it.
                    myNoSizeChange = false;
                    myGenericSizeChange = true;
                }
                else
                {
                    // Clearing this flag does not restore NoSizeChange; once cleared, it stays
                    // false.
                    myGenericSizeChange = false;
                }
            }
        }

        //----------------------------------------------------------------------
        /// <summary>
        /// Property that you may set to a new size to use instead of
        /// the generic size change.
        /// </summary>
        public Size ControlSize
        {
            get
            {
                return myControlSize;
            }
            set
            {
                // Any assignment counts as a size change, even one equal to the current size.
                myNoSizeChange = false;
                myControlSize = value;
            }
        }

        /// <summary>
        /// The default is true, so a handler that touches nothing leaves the window size unchanged.
        /// </summary>
        private bool myNoSizeChange = true;
        private bool myGenericSizeChange = false;
        private Size myControlSize = Size.Empty;
    }
}
