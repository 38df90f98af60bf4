/*
 * Keeps a table of registered editors, keyed by the name each editor reports. Editor classes are
 * loaded by reflection from *.dll files in the Editors folder of the installation directory, from
 * a named assembly and class, or from a Type. Each loaded class is built with the Vegas object and
 * handed to Vegas.COM.MakeDockWindow. It enters the table only in InitEditor, which also
 * initializes it and returns its window handle. GetEditor looks entries up, FreeEditor removes and
 * disposes them, and the remaining methods pass notifications on to the registered editors.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

using Sony.Vegas;

namespace Sony.Vegas
{
    public class EditorManager : IVegasEditorManager
    {
        private Hashtable myEditors = new Hashtable();
        private DomainManager myDomainManager = null;

        internal EditorManager(DomainManager domainManager)
        {
            myDomainManager = domainManager;
        }

        public void Add(IVegasEditor editor, IntPtr pDockWnd)
        {
            string name;

            editor.GetEditorName(out name);
            // Hashtable.Add throws on a null or already registered name, so two editors reporting
            // the same name can't both be held.
            myEditors.Add(name, new EditorEntry(editor, pDockWnd));
        }

        public void Remove(IVegasEditor editor)
        {
            try
            {
                string name;

                editor.GetEditorName(out name);
                // Removing an absent name does nothing, and any exception, such as one from
                // GetEditorName, is swallowed.
                myEditors.Remove(name);
            }
            catch(Exception)
            {}
        }

        public void GetEditor(String name, out IVegasEditor editor, out IntPtr pDockWnd)
        {
            EditorEntry entry = myEditors[name] as EditorEntry;
            
            // An unknown name yields a null editor and IntPtr.Zero rather than an exception.
            if (null == entry)
            {
                editor = null;
                pDockWnd = IntPtr.Zero;
                return;
            }

            editor = entry.Editor;
            pDockWnd = entry.DockWnd;
        }

        public void LoadEditors()
        {
            Vegas vegas = myDomainManager.GetVegas();

            string dir= Path.Combine(vegas.InstallationDirectory, @"Editors");

            if (!Directory.Exists(dir))
                return;

            string[]files = Directory.GetFiles(dir, @"*.dll");
            foreach (string file in files)
            {
                // Each DLL gets its own try, so one failing file doesn't stop the rest; the error
                // is dropped.
                try
                {
                    LoadEditors(file);
                }
                catch(Exception)
                {}
            }
        }

        /// <summary>
        /// Qualifying types are classes whose IsNotPublic is false and that implement an interface
        /// named IVegasEditor. An exception for one type ends the loop for the rest of that
        /// assembly.
        /// </summary>
        public void LoadEditors(String assemblyPath)
        {
            Assembly asm = Assembly.LoadFile(assemblyPath);

            foreach (Type type in asm.GetTypes())
            {
                if (!type.IsClass)
                    continue;
                if (type.IsNotPublic)
                    continue;
                Type iface = type.GetInterface("IVegasEditor");
                if (null == iface)
                    continue;

                LoadEditor(type);
            }
        }

        public void LoadEditor(string assemblyName, string className)
        {
            Assembly asm = null;

            try
            {
                // A rooted path goes to LoadFrom and anything else to Assembly.Load as a simple
                // name. A load failure or an unknown className returns without loading anything.
                if (Path.IsPathRooted(assemblyName))
                {
                    asm = Assembly.LoadFrom(assemblyName);
                }
                else
                {
                    AssemblyName an = new AssemblyName();
                    an.Name = assemblyName;
                    asm = Assembly.Load(an);
                }
            }
            catch(Exception)
            {}

            if (null == asm)
                return;

            Type type = asm.GetType(className);
            if (null == type)
                return;

            LoadEditor(type);
        }

        public void LoadEditor(Type editorType)
        {
            Type[]paramTypes =  { typeof(Vegas) };
            ConstructorInfo ctor = editorType.GetConstructor(paramTypes);

            // Only a public constructor taking a single Vegas parameter is accepted; otherwise the
            // localized errConstructorNotFound text is formatted with the type's full name.
            if (null == ctor)
                throw new ApplicationException(string.Format(Vegas.LRZ("errConstructorNotFound"),editorType.FullName));

            object[]cparams =  { myDomainManager.GetVegas() };
            try
            {
                // A constructor exception arrives wrapped in TargetInvocationException, and a
                // class not implementing IVegasEditor fails the cast; both are rethrown.
                IVegasEditor editor = (IVegasEditor)ctor.Invoke(cparams);
                LoadEditor(editor);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public void LoadEditor(IVegasEditor editor)
        {
            if (null == editor)
                throw new ArgumentNullException();

            // The editor is not added to myEditors here; only InitEditor does that.
            Sony.Vegas.Vegas.COM.MakeDockWindow(editor);
        }

        public void InitEditor(IVegasEditor editor, IntPtr pDockWnd, IDockWindow dockWindow, out IntPtr hwndEditor)
        {
            try
            {
                // Registering before Initialize lets the catch undo it by name if Initialize or
                // Show fails.
                Add(editor, pDockWnd);
                editor.Initialize(dockWindow);

                // Only a Windows Forms Control yields a handle, and it is shown first if hidden;
                // other editors return IntPtr.Zero.
                System.Windows.Forms.Control control = editor as System.Windows.Forms.Control;

                if (null != control)
                {
                    if (!control.Visible)
                    {
                        control.Show();
                    }

                    hwndEditor = control.Handle;
                }
                else
                {
                    hwndEditor = IntPtr.Zero;
                }

            }
            catch(Exception ex)
            {
                Remove(editor);
                hwndEditor = IntPtr.Zero;
                throw ex;
            }
        }

        public void FreeEditor(IVegasEditor editor)
        {
            try
            {
                Remove(editor);

                IDisposable disp = editor as IDisposable;
                if (null != disp)
                    disp.Dispose();
            }
            catch(Exception)
            {}
        }

        public void OnSkinChanged()
        {
            foreach(EditorEntry entry in myEditors.Values)
            {
                try
                {
                    entry.Editor.InvokeSkinChanged();
                }
                catch(Exception)
                {}
            }
        }

        /// <summary>
        /// Stops at the first editor that answers 1 and returns 1; otherwise returns the last
        /// answer, or 0 when there are no editors. For example, answers of 0 then 1 return 1
        /// without asking a third editor. An editor that throws leaves the previous answer in
        /// place.
        /// </summary>
        public int AppWindowClosing(IntPtr hwndApp)
        {
            int canClose = 0;
            foreach(EditorEntry entry in myEditors.Values)
            {
                try
                {
                    canClose = entry.Editor.InvokeAppWindowClosing(hwndApp);
                    if (1 == canClose)
                        break;
                }
                catch(Exception)
                {}
            }

            return canClose;
        }

        public void AppWindowClosed()
        {
            foreach(EditorEntry entry in myEditors.Values)
            {
                try
                {
                    entry.Editor.InvokeAppWindowClosed();
                }
                catch(Exception)
                {}
            }
        }

        /// <summary>
        /// There is no try here or in AppActivate, so an editor's exception ends the loop and
        /// reaches the caller.
        /// </summary>
        internal void HandleChanges(uint appChange, uint projChange)
        {
            foreach(EditorEntry entry in myEditors.Values)
            {
                entry.Editor.HandleChange(appChange, projChange);
            }
        }

        internal void AppActivate(bool activated)
        {
            foreach(EditorEntry entry in myEditors.Values)
            {
                entry.Editor.AppActivate(activated);
            }
        }

        private class EditorEntry
        {
            public IVegasEditor Editor = null;
            public IntPtr DockWnd = IntPtr.Zero;

            public EditorEntry(IVegasEditor editor, IntPtr pDockWnd)
            {
                Editor = editor;
                DockWnd = pDockWnd;
            }
        }
    }
}
