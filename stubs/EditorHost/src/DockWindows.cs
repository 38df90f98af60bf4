// Stands in for the native editor's dock windows: a managed dock view (020's IDockView, usually a
// DockableControl) is shown docked in a tab of the main window or floating in its own window; its
// place is read from and written to the DomainManager's saved dock window states.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.Vegas;

namespace EditorHost
{
    public class DockWindow : HostObject, IDockWindow
    {
        readonly DockWindows myOwner;
        public readonly IDockView View;
        public readonly string DisplayName;
        public readonly uint ID;
        public DockWindowStyle Style;
        public Rectangle FloatingBounds;
        public Control Container;

        public DockWindow(DockWindows owner, IDockView view, string displayName, uint id)
        {
            myOwner = owner;
            View = view;
            DisplayName = displayName;
            ID = id;
        }

        public void BringToTop() { myOwner.BringToTop(this); }
        public void DockViewHandleCreated(IntPtr handle) { }
        public void DockViewHandleDestroyed() { }
        public void SaveFocus(IntPtr handle) { }
        public void SetFocusToMainTrackView() { }
    }

    public class DockWindows
    {
        readonly Editor myEditor;
        public readonly List<DockWindow> Windows = new List<DockWindow>();

        public DockWindows(Editor editor)
        {
            myEditor = editor;
        }

        /// <summary>
        /// The place where the editor makes a dock window for a view (IVegasCOM.CreateDockWindow):
        /// the saved state (or the view's default) decides docked or floating and the size.
        /// </summary>
        public DockWindow Create(IDockView view, string displayName, uint id)
        {
            DockWindow w = new DockWindow(this, view, displayName, id);
            uint style = 0;
            ulong info = 0;
            int fw = 0, fh = 0, l = 0, t = 0, r = 0, b = 0;
            if (0 == myEditor.DomainManager.GetDockWindowState(view, ref style, ref info, ref fw, ref fh, ref l, ref t, ref r, ref b)) {
                w.Style = (DockWindowStyle)style;
                w.FloatingBounds = new Rectangle(l, t, r - l, b - t);
                myEditor.Write("dock window {0} restored: {1} {2}", view.InstanceName, w.Style, w.FloatingBounds);
            } else {
                DockWindowStyle ws;
                myEditor.DomainManager.GetDefaultDockWindowState(view, out ws, out l, out t, out fw, out fh);
                w.Style = ws;
                w.FloatingBounds = new Rectangle(l, t, fw, fh);
            }
            view.DockWindow = w;
            if (null != myEditor.MainForm)
                w.Container = myEditor.MainForm.AddDockWindow(w);
            else {
                w.Container = new Panel();
                w.Container.Bounds = w.FloatingBounds;
            }
            Windows.Add(w);
            view.AttachedToWindow(w.Container.Handle);
            Control c = view as Control;
            if (null != c) {
                c.Dock = DockStyle.Fill;
                w.Container.Controls.Add(c);
            }
            view.InvokeCreateControl();
            // The editor tells a dock view when focus enters and leaves its window, and a window
            // just opened takes the focus.
            w.Container.Enter += delegate { view.SetFocus(); };
            w.Container.Leave += delegate { view.KillFocus(); };
            w.Container.Select();
            view.SetFocus();
            myEditor.Write("dock window {0} opened ({1})", view.InstanceName, displayName);
            return w;
        }

        public DockWindow Find(string instanceName)
        {
            return Windows.Find(delegate(DockWindow w) { return w.View.InstanceName == instanceName; });
        }

        public void BringToTop(DockWindow w)
        {
            if (null != myEditor.MainForm)
                myEditor.MainForm.BringDockWindowToTop(w);
        }

        /// <summary>Closes a dock window as the user would: the view may refuse.</summary>
        public bool Close(DockWindow w)
        {
            if (1 == w.View.InvokeClosing())
                return false;
            Destroy(w);
            return true;
        }

        /// <summary>The window goes (the user closed it, or the editor closes): its view is told and freed.</summary>
        public void Destroy(DockWindow w)
        {
            w.View.InvokeClosed();
            Windows.Remove(w);
            if (null != myEditor.MainForm)
                myEditor.MainForm.RemoveDockWindow(w);
            myEditor.DomainManager.FreeDockView(w.View);
        }

        /// <summary>Hands the DomainManager the place of every open dock window (before SavePrefs).</summary>
        public void SaveStates()
        {
            foreach (DockWindow w in Windows) {
                Rectangle r = w.FloatingBounds;
                if (DockWindowStyle.Floating == w.Style && null != w.Container && w.Container.TopLevelControl is Form && w.Container.TopLevelControl != myEditor.MainForm)
                    r = w.Container.TopLevelControl.Bounds;
                myEditor.DomainManager.SetDockWindowState(w.View, (uint)w.Style, 0, r.Width, r.Height, r.Left, r.Top, r.Right, r.Bottom);
            }
        }
    }
}
