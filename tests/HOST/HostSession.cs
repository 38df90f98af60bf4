using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using EditorHost;
using Sony.Vegas;

namespace Tests.HOST
{
    /// <summary>
    /// One editor stand-in in a fresh application domain (the DomainManager and the Vegas object
    /// are one per domain, as in the editor). The test's own code runs inside that domain through
    /// a HostSession; only a test sets an edition there.
    /// </summary>
    public sealed class HostDomain : IDisposable
    {
        readonly AppDomain myDomain;
        public readonly HostSession Session;

        public HostDomain()
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(HostDomain).Assembly.Location);
            myDomain = AppDomain.CreateDomain("EditorHostTest", null, setup);
            Session = (HostSession)myDomain.CreateInstanceFromAndUnwrap(typeof(HostSession).Assembly.Location, typeof(HostSession).FullName);
        }

        public void Dispose()
        {
            try { AppDomain.Unload(myDomain); } catch (CannotUnloadAppDomainException) { }
        }

        /// <summary>A fresh folder for the per-user and common application data of one test.</summary>
        public static string NewAppData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "hosttest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>The per-user folder DomainManager scans for "Application Extensions" and "Script Menu".</summary>
        public static string UserFolder(string appData, string sub)
        {
            string dir = Path.Combine(Path.Combine(Path.Combine(Path.Combine(appData, Environment.SpecialFolder.LocalApplicationData.ToString()), "EditorHost"), "1.0"), sub);
            Directory.CreateDirectory(dir);
            return dir;
        }

        static string theModuleDir;

        /// <summary>
        /// Extension modules built from source: TestModule.dll (a Tools command with a parent, a View
        /// command that opens a dock view, a Web command) and EmptyModule.dll (returns no commands).
        /// </summary>
        public static void InstallModules(string appData)
        {
            if (null == theModuleDir) {
                theModuleDir = Path.Combine(Path.GetTempPath(), "hosttest-modules-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(theModuleDir);
                Compile(Path.Combine(theModuleDir, "TestModule.dll"), TestModuleSource);
                Compile(Path.Combine(theModuleDir, "EmptyModule.dll"), EmptyModuleSource);
            }
            string ext = UserFolder(appData, "Application Extensions");
            foreach (string f in Directory.GetFiles(theModuleDir, "*.dll"))
                File.Copy(f, Path.Combine(ext, Path.GetFileName(f)), true);
        }

        static void Compile(string output, string source)
        {
            CompilerParameters p = new CompilerParameters();
            p.OutputAssembly = output;
            p.ReferencedAssemblies.Add("System.dll");
            p.ReferencedAssemblies.Add("System.Drawing.dll");
            p.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            p.ReferencedAssemblies.Add(typeof(Vegas).Assembly.Location);
            CompilerResults r = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(p, source);
            if (r.Errors.HasErrors)
                throw new InvalidOperationException(r.Errors[0].ToString());
        }

        const string TestModuleSource = @"
using System;
using System.Collections;
using System.Drawing;
using Sony.Vegas;

public class TestModule : ICustomCommandModule {
    Vegas myVegas;
    CustomCommand myDockCmd;
    public void InitializeModule(Vegas vegas) { myVegas = vegas; }
    public ICollection GetCustomCommands() {
        CustomCommand parent = new CustomCommand(CommandCategory.Tools, ""TestModule"");
        CustomCommand mark = new CustomCommand(CommandCategory.Tools, ""Mark"");
        mark.Invoked += delegate { myVegas.Project.Markers.Add(new Marker(Timecode.FromSeconds(1), ""from module"")); };
        parent.AddChild(mark);
        myDockCmd = new CustomCommand(CommandCategory.View, ""TestDock"");
        myDockCmd.Invoked += delegate {
            if (!myVegas.ActivateDockView(""TestDock"")) {
                TestDock d = new TestDock();
                d.AutoLoadCommand = myDockCmd;
                myVegas.LoadDockView(d);
            }
        };
        return new CustomCommand[] { parent, myDockCmd, new CustomCommand(CommandCategory.Web, ""Upload"") };
    }
}

public class TestDock : DockableControl {
    public TestDock() : base(""TestDock"") {
        DisplayName = ""Test Dock"";
        PersistDockWindowState = true;
        DefaultDockWindowStyle = DockWindowStyle.Floating;
        DefaultFloatingSize = new Size(300, 200);
        DefaultFloatingLocation = new Point(10, 20);
    }
}
";

        const string EmptyModuleSource = @"
using System.Collections;
using Sony.Vegas;
public class EmptyModule : ICustomCommandModule {
    public void InitializeModule(Vegas vegas) { }
    public ICollection GetCustomCommands() { return null; }
}
";
    }

    /// <summary>Runs inside a HostDomain: drives the editor stand-in (headless) and 020's object model.</summary>
    public class HostSession : MarshalByRefObject
    {
        Editor myEditor;
        readonly List<string> myEvents = new List<string>();

        public override object InitializeLifetimeService() { return null; }

        public void Start(string appData, bool vegasPro)
        {
            if (vegasPro)
                SysMan.Appgrade.SetEditionForTest(SysMan.Appgrade.Edition.VegasPro, false);
            myEditor = new Editor(appData);
            myEditor.EchoLog = false;
            myEditor.Start(IntPtr.Zero, false);
        }

        Vegas Vegas { get { return myEditor.DomainManager.GetVegas(); } }

        /// <summary>The commands the editor was handed whose full name holds the text, "id category name", by id.</summary>
        public string[] Commands(string containing)
        {
            List<string> list = new List<string>();
            foreach (HostCommand c in myEditor.Commands)
                if (c.FullName.Contains(containing))
                    list.Add(string.Format("{0} {1} {2}", c.ID, c.Category, c.FullName));
            list.Sort();
            return list.ToArray();
        }

        /// <summary>The custom part of a menu as the DomainManager builds it through the host's menu handle.</summary>
        public string Menu(CommandCategory category)
        {
            UIntPtr hmenu = HostMenus.Create();
            myEditor.DomainManager.OnCustomCmdMenuPopup(category, hmenu);
            return MenuText(hmenu);
        }

        static string MenuText(UIntPtr hmenu)
        {
            StringBuilder sb = new StringBuilder();
            foreach (HostMenuItem item in HostMenus.Get(hmenu))
                sb.Append(item.IsPopup ? item.Text + "[" + MenuText(new UIntPtr(item.ID)) + "]" : item.Text + (item.IsGrayed ? "(grayed)" : "")).Append(";");
            return sb.ToString();
        }

        public bool Invoke(string nameOrID) { return myEditor.InvokeCommand(nameOrID); }
        public uint CommandID(string fullName) { return myEditor.FindCommand(fullName).ID; }
        public bool RunScript(string path) { return myEditor.Scripts.RunFile(path, null); }
        public bool RunScriptText(string text, bool compileOnly) { return myEditor.Scripts.RunText(text, ScriptHost.ScriptEngineType.CSharp, compileOnly, null); }
        public string[] CompilerErrors() { return myEditor.CompilerErrors.ToArray(); }
        public bool Undo() { return myEditor.ProjectCOM.Undo(); }
        public bool Close() { return myEditor.Close(); }

        /// <summary>The active project as 020's object model reads it.</summary>
        public string Describe()
        {
            Project p = Vegas.Project;
            StringBuilder sb = new StringBuilder();
            foreach (Track t in p.Tracks) {
                sb.AppendFormat("{0} '{1}':", t.MediaType, t.Name);
                foreach (TrackEvent e in t.Events)
                    sb.AppendFormat(" '{0}' {1}+{2}", e.Name, e.Start.ToMilliseconds(), e.Length.ToMilliseconds());
                sb.Append("; ");
            }
            foreach (Marker m in p.Markers)
                sb.AppendFormat("marker '{0}' {1}; ", m.Label, m.Position.ToMilliseconds());
            return sb.ToString();
        }

        public bool SaveProject(string path) { return Vegas.SaveProject(path); }
        public bool NewProject() { return Vegas.NewProject(false, false); }
        public bool OpenProject(string path) { return Vegas.OpenProject(path); }

        /// <summary>Opens the capture dock window as -DOCKVIEW does; true once its panel has loaded the deck.</summary>
        public bool OpenCaptureLoadsTheDeck()
        {
            myEditor.DomainManager.LoadDockView("Sony.Vegas.CaptureDockWnd");
            object controller;
            myEditor.VegasCOM.GetVideoDeviceController(out controller);
            SimulatedDeck.SimulatedDevice deck = ((SimulatedDeck.SimulatedDeviceController)controller).Devices[0];
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!deck.IsLoaded && DateTime.Now < until) {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return deck.IsLoaded;
        }

        /// <summary>The open dock windows with where they are ("name style x,y,w,h").</summary>
        public string[] DockWindows()
        {
            List<string> list = new List<string>();
            foreach (DockWindow w in myEditor.DockWindows.Windows)
                list.Add(string.Format("{0} {1} {2},{3},{4},{5}", w.View.InstanceName, w.Style, w.FloatingBounds.X, w.FloatingBounds.Y, w.FloatingBounds.Width, w.FloatingBounds.Height));
            return list.ToArray();
        }

        /// <summary>As if the user moved the floating dock window.</summary>
        public void MoveDockWindow(string instanceName, int x, int y, int w, int h)
        {
            myEditor.DockWindows.Find(instanceName).FloatingBounds = new System.Drawing.Rectangle(x, y, w, h);
        }

        public void Subscribe()
        {
            Vegas.TrackCountChanged += delegate { lock (myEvents) myEvents.Add("TrackCountChanged"); };
            Vegas.RenderProgress += delegate(object s, RenderStatusEventArgs a) { lock (myEvents) myEvents.Add("RenderProgress " + a.PercentComplete); };
            Vegas.RenderFinished += delegate(object s, RenderStatusEventArgs a) { lock (myEvents) myEvents.Add("RenderFinished " + a.Status); };
        }

        public string[] Events() { lock (myEvents) return myEvents.ToArray(); }

        public void AddVideoTrack(string name) { Vegas.Project.AddVideoTrack().Name = name; }

        public void AddEvent(int track, double start, double length)
        {
            ((VideoTrack)Vegas.Project.Tracks[track]).AddVideoEvent(Timecode.FromSeconds(start), Timecode.FromSeconds(length)).Name = "ev";
        }

        public string Render(string output) { return Program.Render(myEditor, output).ToString(); }

        /// <summary>Queues a ProgressWorker on the editor's progress manager; the thread DoWork and CompleteWork ran on.</summary>
        public string RunProgressWorker()
        {
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            ManualResetEvent done = new ManualResetEvent(false);
            string result = null;
            ProgressWorker worker = new ProgressWorker();
            worker.DoWork += delegate(object s, ProgressEventArgs a) {
                worker.Progress = 50;
                result = Thread.CurrentThread.ManagedThreadId == mainThread ? "work on caller" : "work on worker thread";
            };
            worker.CompleteWork += delegate(object s, ProgressEventArgs a) {
                result += ", completed" + (a.Cancel ? " canceled" : "");
                done.Set();
            };
            Vegas.QueueProgressWorker(worker);
            return done.WaitOne(20000) ? result : "timed out: " + result;
        }
    }
}
