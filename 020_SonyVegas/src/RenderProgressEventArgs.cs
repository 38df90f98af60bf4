using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace Sony.Vegas
{
    /// <summary>Event arguments for scripting progress reporting</summary>
    [ComVisible(false)]
    public class RenderProgressEventArgs : EventArgs
    {
        private int myPercentComplete;

        /// <summary>Create an event args for progress reporting, with the given percent-complete ([0,100])</summary>
        public RenderProgressEventArgs(int percentComplete)
        {
            // The value is stored as given; the [0,100] range is not enforced here.
            myPercentComplete = percentComplete;
        }
        /// <summary>The render progress, expressed as a percent-complete ([0,100])</summary>
        public int PercentComplete
        {
            get { return myPercentComplete; }
        }
    }

    /// <summary>Scripting Language Parser Support</summary>
    [ComVisible(false)]
    internal class SfVsaSite : Microsoft.Vsa.BaseVsaSite
    {
        private System.Collections.Hashtable myGlobals = new System.Collections.Hashtable();
        private System.Collections.Hashtable myEvents = new System.Collections.Hashtable();

        /// <summary>Create a parser site</summary>
        internal SfVsaSite()
        {
        }

        /// <summary>A a new instance that will be visible globally to the script</summary>
        internal void AddGlobalInstance(string name, object obj)
        {
            // Hashtable.Add throws on a duplicate name, so each global can be registered only once
            // per site.
            myGlobals.Add(name, obj);
        }

        /// <summary>Callback override to get the instance</summary>
        public override object GetGlobalInstance(string name)
        {
            // An unknown name yields null rather than an exception.
            return myGlobals[name];
        }

        /// <summary>Add an event source</summary>
        internal void AddEventSourceInstance(string eventSourceName, object instance)
        {
            // Unlike globals, a repeated event source name replaces the earlier instance.
            myEvents[eventSourceName] = instance;
        }

        /// <summary>Callback override to companion the event source name with the original object instance</summary>
        public override object GetEventSourceInstance(string itemName, string eventSourceName)
        {
            return myEvents[eventSourceName];
        }

        /// <summary>Callback override to implement error reporting</summary>
        public override bool OnCompilerError(Microsoft.Vsa.IVsaError error)
        {
            // The line number and description are joined into one message, for example
            // "Compilation error on line 12:" followed by a blank line and the description.
            StringBuilder buffer = new StringBuilder("Compilation error on line ");
            buffer.Append(error.Line);
            buffer.Append(":\r\n\r\n");
            buffer.Append(error.Description);
            buffer.Append("\r\n\r\n");

            // report the error
            Vegas.COM.ErrMsg(buffer.ToString());

            // Returning false tells the script engine to stop compiling after this first error, so
            // the user sees one message box per failed compile.
            return false;
        }
    }

    /// <summary>Encapsulates the main Vegas window HWND in a managed object that can be presented to .NET controls</summary>
    [ComVisible(false)]
    public class VegasMainWindow : IWin32Window
    {
        private IntPtr myHandle;

        /// <summary>Create a wrapper for a main window HWND</summary>
        internal VegasMainWindow(Int64 hwnd64)
        {
            // it's okay to downcast here
            myHandle = new IntPtr(hwnd64);
        }

        /// <summary>Access the wrapped main window HWND</summary>
        public IntPtr Handle
        {
            // On a 32-bit process the handle was built from a 64-bit value; it must fit in 32 bits
            // or the IntPtr constructor throws.
            get { return myHandle; }
        }
    }

    /// <summary>Derivits of this class manage the UI for a window that Vegas presents in its client area</summary>
    [ComVisible(false)]
    public class DockableContainerControl : UserControl, IVegasEditor
    {
        /// <summary>Create an editor with the given vegas data model as backing</summary>
        public DockableContainerControl(Vegas vegas)
        {
            myVegas = vegas;
        }

        /// <summary>Collect and present in a dockable child window</summary>
        public virtual void Init()
        {
            // Name must be set before Init, since CreateControl below raises OnHandleCreated,
            // which registers under this name.
            if (null == Name) throw new System.Exception("control name must be set before intialization");
            if (Name == string.Empty) throw new System.Exception("control name must not be an empty string");

            // don't call Control.Show because we don't want twice layout
            this.CreateControl();

            // present ourselves in a dockable container window
            Int64 parentHwnd = 0;
            // The application wraps our handle in a dock window and reports that window's handle
            // back; zero means it could not create one.
            Vegas.COM.MakeDockWindow(this.Handle.ToInt64(), Name, out parentHwnd);

            // sanity check
            if (0 == parentHwnd) throw new System.Exception("failed to create dockable window");

            // Kept so derived editors can reach the dock window that hosts them.
            myParentHwnd = (IntPtr)parentHwnd;
        }

        /// <summary>Intercepts global messaging</summary>
        protected override void WndProc(ref System.Windows.Forms.Message msg)
        {
            base.WndProc(ref msg);
        }

        /// <summary>Override to register this editor with the editor manager</summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Registration is keyed by Name, which is why Init rejects a null or empty name; a
            // second control with the same name would collide in the editor manager.
            myVegas.EditorManager.Add(this.Name, this);
        }

        /// <summary>Override to unregister this editor from the editor manager</summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Unregister before the base call so the editor manager never holds a control whose
            // handle is being torn down.
            myVegas.EditorManager.Remove(this.Name);
            base.OnHandleDestroyed(e);
        }

        /// <summary>Handle Vegas project state changes</summary>
        public virtual void HandleChange(uint appChange, uint projChange)
        {
            // subclasses should override to handle project and track selection changes
        }

        /// <summary>Handle to the Vegas owner instance</summary>
        protected Vegas myVegas;

        /// <summary>Handle to the parent docking window</summary>
        protected IntPtr myParentHwnd;
    }

    /// <summary>Delegate for scripting render progress</summary>
    [ComVisible(false)]
    public delegate void RenderProgressEventHandler(object sender, RenderProgressEventArgs args);
}
