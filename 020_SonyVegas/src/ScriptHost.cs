/*
 * Runs user scripts for the host application. Initialize installs logging, exception handlers and
 * an assembly resolver, and wraps the COM application object. RunScriptFile, RunScriptText and
 * RunScriptData each fill the shared per-run fields (script file, source text, engine type,
 * settings XML, arguments) and then call RunScript. RunScript loads the source, applies settings
 * and picks a ScriptManager subclass by engine type. It then initializes the manager, registers
 * references, compiles, and unless asked only to compile, runs the entry point between BeginScript
 * and EndScript. Managers read the host's private fields directly, and the resolver consults the
 * active manager's reference table while a run is in progress.
 */
using IStream = System.Runtime.InteropServices.ComTypes.IStream;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.JScript;
using Microsoft.JScript.Vsa;
using Sony.Vegas;

namespace Sony.Vegas {
    /// <summary>
    /// Per-run state lives in instance fields that each public Run method overwrites before calling
    /// RunScript, so a run always sees the values set by its own entry point.
    /// </summary>
    public class ScriptHost : IScriptHost {
        /// <summary>
        /// Serves both as the TraceSource name and as the event-log source used by the listener
        /// added in Initialize.
        /// </summary>
        const string LogSourceName = "Sony.Vegas.ScriptHost";

		/// <summary>
		/// Must be called before any Run method, because myVegas is created here and RunScript
		/// later uses myVegas.Project. Each call adds another listener and another set of event
		/// handlers.
		/// </summary>
		public void Initialize(object vegasCOM, System.IntPtr hwndVegas, System.IntPtr hwndExternNotify)
		{
			// SourceLevels.All lets every TraceEvent through the switch, including the Error
			// events written by the two exception handlers below.
			myLog.Switch.Level = SourceLevels.All;
			myLog.Listeners.Add(new EventLogTraceListener(LogSourceName));

			// ThreadException covers exceptions escaping Windows Forms message loops.
			// UnhandledException covers the remaining threads of the domain. AssemblyResolve lets
			// compiled scripts find the host's assemblies and their own references.
			Application.ThreadException += new ThreadExceptionEventHandler(HandleScriptThreadException);
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(HandleUnhandledException);
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(HandleAssemblyResolve);
			// The cast throws InvalidCastException if the passed object does not implement
			// IVegasCOM. myVegas becomes the first entry-point argument and the JScript global
			// named Vegas.
			myVegas = new Vegas((IVegasCOM)vegasCOM);
			myVegas.Initialize(hwndVegas, hwndExternNotify);
			Script.Host(myVegas);
        }

        void HandleScriptThreadException(object sender, ThreadExceptionEventArgs args) {
            myLog.TraceEvent(TraceEventType.Error, 0, "Unhandled exception on main thread: {0}", args.Exception);
            // This logs the exception so a UI-thread exception is not silently swallowed by the
            // Windows Forms handler.
        }

        void HandleUnhandledException(object sender, UnhandledExceptionEventArgs args) {
            // Logging is wrapped so that a failure inside the listener is dropped rather than
            // raised from the unhandled-exception handler itself.
            try {
                myLog.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", args.ExceptionObject);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Resolution order: the four fixed host assembly names (compared ignoring case), then the
        /// current manager's reference table, then a .dll or .exe beside the script file. Returning
        /// null tells the runtime that this handler could not supply the assembly.
        /// </summary>
        protected Assembly HandleAssemblyResolve(object sender, ResolveEventArgs args) {
            // Assembly.Load below can raise AssemblyResolve again; while the lock taken here is
            // held, nested calls return null at once instead of recursing.
            if (LockHandleAssemblyResolve.Locked)
                return null;

            Assembly asm = null;
            // The lock is taken before the try so that the finally releases it on every path,
            // including the early returns for the fixed names.
            Sony.RaldaVo.HandlerLock l = LockHandleAssemblyResolve.Lock();

            try {
                AssemblyName asmName = new AssemblyName(args.Name);
                string name = asmName.Name;
                // Scripts reference the host's own assemblies by name; map those
                // names to the assemblies already loaded in this process.
                if (string.Compare("Sony.Vegas", name, true) == 0) {
                    asm = Assembly.GetExecutingAssembly();
                    return asm;
                } else if (string.Compare("Sony.RaldaVo.Skins", name, true) == 0) {
                    asm = Assembly.GetAssembly(typeof(Sony.RaldaVo.Skins.Main));
                    return asm;
                } else if (string.Compare("Sony.RaldaVo.clrshared", name, true) == 0) {
                    asm = Assembly.GetAssembly(typeof(Sony.RaldaVo.Kernel.HelpManager));
                    return asm;
                } else if (string.Compare("Sony.RaldaVo.ExternalVideoDevice", name, true) == 0) {
                    asm = Assembly.GetAssembly(typeof(Sony.RaldaVo.ObjectList));
                    return asm;
                }

                string path = null;
                // The table is only present during RunScript. Its values are whatever was
                // registered: a bare file name such as System.dll, or a full path from an assembly
                // reference resolver.
                if (myScriptManager == null ||
                    !myScriptManager.PathForAssemblyName(asmName.Name, out path)) {
                    if (myScriptFile != null) {
                        // Example: script C:\s\a.cs asking for Foo tries C:\s\Foo.dll, then
                        // C:\s\Foo.exe. Text and data runs with no script file skip this step.
                        string basePath = Path.Combine(Path.GetDirectoryName(myScriptFile), asmName.Name);
                        string tmp = basePath + ".dll";
                        if (File.Exists(tmp))
                            path = tmp;
                        else {
                            tmp = basePath + ".exe";
                            if (File.Exists(tmp))
                                path = tmp;
                        }
                    }
                }
                if (string.IsNullOrEmpty(path))
                    // Not found.
                    return null;
                // The found path is attached as the CodeBase, so Assembly.Load can load the
                // requested identity from that file.
                asmName.CodeBase = path;
                asm = Assembly.Load(asmName);
            } finally {
                if (l != null)
                    l.Dispose();
            }
            return asm;
        }

        /// <summary>
        /// How a script file is run; the codes are those of <see cref="EngineType"/>.
        /// </summary>
        public enum ScriptEngineType { Unknown = 0, VBScript = 1, JScript = 2, CSharp = 3, Precompiled = 4 }

        /// <summary>
        /// Chosen from the file extension or from the Data element's language attribute; RunScript
        /// uses it to decide which manager to create.
        /// </summary>
        private ScriptEngineType myScriptEngineType;
        /// <summary>
        /// Non-null only while RunScript is in progress; HandleAssemblyResolve reads it to map a
        /// simple assembly name to a path.
        /// </summary>
        private ScriptManager myScriptManager;
        /// <summary>
        /// Null for text runs and for data runs without a ScriptFile element. When set, it is the
        /// base directory for local references, print output and the resolver's .dll/.exe probe.
        /// </summary>
        private string myScriptFile;
        /// <summary>
        /// Either passed in directly or read from the script file by LoadScriptText; precompiled
        /// runs never read it.
        /// </summary>
        private string mySourceText;
        /// <summary>
        /// Raw argument text; the ScriptArgs setter stores an empty string in place of null.
        /// </summary>
        private string myScriptArgsString;
        /// <summary>
        /// The same list instance is kept across runs; the ScriptArgs setter clears and refills it.
        /// </summary>
        private ScriptArgs myScriptArgs = new ScriptArgs();
        /// <summary>
        /// Settings loaded from a file beside the script or from a Config element; null means every
        /// option keeps its default.
        /// </summary>
        private System.Xml.XmlDocument myScriptSettings;
        private Vegas myVegas;
        TraceSource myLog = new TraceSource(LogSourceName);
        /// <summary>
        /// The guard HandleAssemblyResolve checks and takes to stop re-entry.
        /// </summary>
        Sony.RaldaVo.HandlerLock LockHandleAssemblyResolve = new Sony.RaldaVo.HandlerLock();

        /// <summary>
        /// Marks a compile failure whose details have already gone through CompilerError, so
        /// RunScript rethrows it without the extra ErrMsg report that other exceptions receive.
        /// </summary>
        protected class CompilationException : ApplicationException {
            public CompilationException(string msg)
                : base(msg) {
                // no-op.
            }
        }

        /// <summary>
        /// Base for every engine: it keeps the reference table and the reflective entry-point call.
        /// RunScript drives the lifecycle as constructor, SetScriptOptions, Init,
        /// AddAssemblyReference calls, Compile, Run and finally Dispose.
        /// </summary>
        protected abstract class ScriptManager : IDisposable {
            protected const string DefaultMainClassName = "EntryPoint";
            protected const string DefaultMainMethodName = "FromVegas";

            protected ScriptHost myHost;
            /// <summary>
            /// Keys are lower-cased item names and values are assembly names or paths; the first
            /// registration of a key wins.
            /// </summary>
            protected Dictionary<string, string> myAssemblyReferences = new Dictionary<string,string>();
            protected bool disposed = false;

            public ScriptManager(ScriptHost host) {
                myHost = host;
            }

            public virtual void SetScriptOptions(XmlElement settings) {
                // no-op.
            }

            public virtual void Init() {
                // Any reference added before Init is lost here, which is why RunScript adds
                // references only after calling Init.
                myAssemblyReferences.Clear();
            }

            /// <summary>
            /// Returns false for a key already present, ignoring case, so adding "System" after
            /// "system" is skipped. Derived classes then also skip forwarding that duplicate to
            /// their compiler.
            /// </summary>
            public virtual bool AddAssemblyReference(string itemName, string assemblyName) {
                string key = itemName.ToLower();
                if (myAssemblyReferences.ContainsKey(key))
                    return false;
                myAssemblyReferences[key] = assemblyName;
                return true;
            }

            public bool PathForAssemblyName(string itemName, out string path) {
                string key = itemName.ToLower();
                // When the name is absent, path comes back null and the method returns false.
                return myAssemblyReferences.TryGetValue(key, out path);
            }

            public abstract void Compile();

            public abstract void Run();

            /// <summary>
            /// Finds the class, creates it with its default constructor, and calls the first
            /// matching public instance method. Every lookup failure is raised as an
            /// ApplicationException.
            /// </summary>
            protected void Run(Assembly asm, string className, string methodName) {
                Type t = asm.GetType(className, false);
                // Example: the assembly exports MyNs.EntryPoint, so GetType("EntryPoint") returns
                // null and the loop picks it up by simple name. This fallback runs only for the
                // default class name, and only public types are searched; the first match in array
                // order wins.
                if (null == t && DefaultMainClassName == className) {
                    // We didn't find the type. If we're looking for "EntryPoint", then look for
                    // any type matching the name, even a type within another namespace.
                    Type[] types = asm.GetExportedTypes();
                    foreach (Type tt in types)
                        if (tt.Name == className) {
                            t = tt;
                            break;
                        }
                }
                if (null == t)
                    throw new ApplicationException(string.Format(Vegas.LRZ("errCreateMainClass"), className));

                // CreateInstance returns null when the type name does not resolve, which is
                // checked next.
                object mainClassInstance = asm.CreateInstance(t.FullName);
                if (mainClassInstance == null)
                    throw new ApplicationException(string.Format(Vegas.LRZ("errCreateMainClass"), className));
                MethodInfo mi = null;
                Type[] argTypes = null;
                // Signatures are tried from four parameters down to one. If a class defines both
                // FromVegas(Vegas) and FromVegas(Vegas, string), the two-parameter overload is
                // called. Parameter types must match exactly.
                foreach (Type[] types in EntryPointArgTypes) {
                    foreach (BindingFlags bf in EntryPointBindingFlags) {
                        mi = t.GetMethod(methodName, bf, null, System.Reflection.CallingConventions.Standard, types, null);
                        if (null != mi) {
                            argTypes = types;
                            break;
                        }
                    }
                    // argTypes is set only when a method is found, so this also ends the outer
                    // loop on success.
                    if (null != argTypes)
                        break;
                }
                if (null == mi)
                    throw new ApplicationException(Vegas.LRZ("errEntryPointNotFound"));
                // Arguments are filled by position to match the chosen signature.
                object[] args = GetEntryPointArgs(argTypes);
                mi.Invoke(mainClassInstance, args);
            }

            /// <summary>
            /// The order is significant because Run takes the first signature that matches; the
            /// longest comes first.
            /// </summary>
            static Type[][] EntryPointArgTypes = new Type[][] {
                new Type[] { typeof(Vegas), typeof(string), typeof(System.Xml.XmlDocument), typeof(ScriptArgs) },
                new Type[] { typeof(Vegas), typeof(string), typeof(System.Xml.XmlDocument) },
                new Type[] { typeof(Vegas), typeof(string) },
                new Type[] { typeof(Vegas) },
            };
            static BindingFlags[] EntryPointBindingFlags = new BindingFlags[] {
                BindingFlags.Public | BindingFlags.Instance,
            };

            /// <summary>
            /// Example: a two-entry argTypes array yields { myVegas, myScriptFile }, in the same
            /// order as EntryPointArgTypes. Null argTypes yields null.
            /// </summary>
            private object[] GetEntryPointArgs(Type[] argTypes) {
                if (null == argTypes)
                    return null;

                int count = argTypes.Length;
                object[] objArgs = new object[count];
                if (1 <= count)
                    objArgs[0] = myHost.myVegas;
                if (2 <= count)
                    objArgs[1] = myHost.myScriptFile;
                if (3 <= count)
                    objArgs[2] = myHost.myScriptSettings;
                if (4 <= count)
                    objArgs[3] = myHost.myScriptArgs;
                return objArgs;
            }

            public void Dispose() {
                this.Dispose(true);
                // This object will be cleaned up by the Dispose method.
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Sets the disposed flag, so later calls, including the one from the finalizer, return
            /// early.
            /// </summary>
            protected virtual void Dispose(bool disposing) {
                if (disposed)
                    return;
                // Normally, we'd take this opportunity to dispose of child
                // resources, but we don't have any. Just setting the parent
                // reference to null is enough to clean us up.
                disposed = true;
            }

            /// <summary>
            /// The finalizer passes false, so subclasses skip releasing managed objects when
            /// collected without Dispose.
            /// </summary>
            ~ScriptManager() {
                Dispose(false);
            }
        }

        /// <summary>
        /// Missing elements leave the current values unchanged. Since nothing else assigns these
        /// two fields, a value set here carries into later runs on the same host. bool.Parse throws
        /// FormatException for text other than true or false.
        /// </summary>
        protected void SetCommonScriptOptions(System.Xml.XmlElement settings) {
            System.Xml.XmlElement elt = settings["UseCodeDomCompiler"];
            if (null != elt) {
                UseCodeDomCompiler = bool.Parse(elt.InnerText);
            }

            elt = settings["IncludeDebugInformation"];
            if (null != elt) {
                GenerateDebugInfo = bool.Parse(elt.InnerText);
            }
        }

        /// <summary>
        /// Keys are lower-case simple names. Values are bare file names, which each compiler
        /// resolves through its own search.
        /// </summary>
        private void AddStandardReferences() {
            myScriptManager.AddAssemblyReference("mscorlib", "mscorlib.dll");
            myScriptManager.AddAssemblyReference("system", "System.dll");
            myScriptManager.AddAssemblyReference("system.drawing", "System.Drawing.dll");
            myScriptManager.AddAssemblyReference("system.windows.forms", "System.Windows.Forms.dll");
            myScriptManager.AddAssemblyReference("system.xml", "System.Xml.dll");
        }

        private void AddCustomReferences() {
            // Builds the path of the host assembly file beside the executing assembly, so scripts
            // compile against the copy actually loaded.
            string psDit = FixUpLocalAsmPath("Sony.Vegas.dll");
            myScriptManager.AddAssemblyReference("Sony.Vegas", psDit);
        }

        /// <summary>
        /// Example: with the executing assembly at D:\app\x.dll and argument y.dll, the result is
        /// D:\app\y.dll.
        /// </summary>
        protected string FixUpLocalAsmPath(string assemblyName) {
			string path;
			Assembly me = Assembly.GetExecutingAssembly();
			path = System.IO.Path.GetDirectoryName(me.Location);
			return System.IO.Path.Combine(path, assemblyName);
        }

        /// <summary>
        /// Each AssemblyReference element anywhere in the settings document becomes one reference.
        /// The resolver is chosen per element, and names already registered (standard or custom)
        /// are skipped.
        /// </summary>
        private void AddScriptReferences() {
            if (null == myScriptSettings)
                return;
            XmlNodeList refNodes = myScriptSettings.GetElementsByTagName("AssemblyReference");
            foreach (System.Xml.XmlElement refElt in refNodes) {
                AssemblyReferenceResolver refResolver = CreateAssemblyReferenceResolver(refElt);
                refResolver.ResolveAssemblyReference(refElt);
                myScriptManager.AddAssemblyReference(refResolver.ItemName, refResolver.AssemblyName);
            }
        }

        /// <summary>
        /// A resolver attribute takes precedence over IsLocal. IsLocal="true" in any case maps to
        /// the local resolver. Unknown resolver values and missing attributes both fall back to the
        /// plain resolver.
        /// </summary>
        private AssemblyReferenceResolver CreateAssemblyReferenceResolver(System.Xml.XmlElement refElt) {
            string AssemblyResolver = null;
            if (refElt.HasAttribute("resolver")) {
                AssemblyResolver = refElt.GetAttribute("resolver");
            } else if (refElt.HasAttribute("IsLocal")) {
                string s = refElt.GetAttribute("IsLocal");
                if (!string.IsNullOrEmpty(s) && s.ToLower() == "true")
                    AssemblyResolver = "local";
            }
            if (string.IsNullOrEmpty(AssemblyResolver))
                return new AssemblyReferenceResolver();
            switch (AssemblyResolver.ToLower()) {
                case "appdir":
                    return new AppDirAssemblyReferenceResolver();
                case "local":
                    return new LocalAssemblyReferenceResolver(myScriptFile);
            }
            return new AssemblyReferenceResolver();
        }

        protected class AssemblyReferenceResolver {
            /// <summary>
            /// Stores the element text directly in the field, bypassing the AssemblyName setter, so
            /// a bare name such as System.Data.dll stays bare. The subclasses assign through the
            /// setter and get full paths.
            /// </summary>
            public virtual void ResolveAssemblyReference(XmlElement refElt) {
                myAssemblyName = refElt.InnerText;
            }

            string myAssemblyName = string.Empty;

            public virtual string AssemblyName {
                get { return myAssemblyName; }
                set {
                    if (null == value) {
                        myAssemblyName = string.Empty;
                        return;
                    }
                    // GetFullPath turns the combined path into an absolute one and collapses
                    // segments such as "..".
                    myAssemblyName = Path.GetFullPath(value);
                }
            }

            /// <summary>
            /// Example: C:\a\Foo.Bar.dll gives Foo.Bar, which becomes the table key and the name
            /// HandleAssemblyResolve looks up.
            /// </summary>
            public string ItemName {
                get { return Path.GetFileNameWithoutExtension(AssemblyName); }
            }
        }

        protected class LocalAssemblyReferenceResolver : AssemblyReferenceResolver {
            protected string myScriptFile = string.Empty;

            public LocalAssemblyReferenceResolver(string scriptFile) {
                myScriptFile = scriptFile;
            }

            public override void ResolveAssemblyReference(XmlElement refElt) {
                // Relative element text is taken against the script file's directory; for example,
                // lib\Foo.dll beside C:\s\a.cs becomes C:\s\lib\Foo.dll.
                AssemblyName = Path.Combine(Path.GetDirectoryName(myScriptFile), refElt.InnerText);
            }
        }

        protected class AppDirAssemblyReferenceResolver : AssemblyReferenceResolver {
            public override void ResolveAssemblyReference(XmlElement refElt) {
                // Relative element text is taken against the directory of the executing host
                // assembly.
                string asmDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                AssemblyName = Path.Combine(asmDir, refElt.InnerText);
            }
        }

        /// <summary>
        /// Drives a VSA JScript engine. A subclass must assign myVsaEngine before Init, otherwise
        /// Init throws. References and globals become engine items, and the whole source goes into
        /// one code item.
        /// </summary>
        protected class VSAManager : ScriptManager {
            const string SCRIPT_ITEM_NAME = "__ScriptText__";

            protected IJSVsaEngine myVsaEngine;
            /// <summary>
            /// Supplies global instances to the engine and receives its compiler errors.
            /// </summary>
            protected SfVsaSite myVsaSite;

            public VSAManager(ScriptHost host)
                : base(host) {
                myVsaSite = new SfVsaSite(host);
            }

            public override void SetScriptOptions(System.Xml.XmlElement settings) {
                // Only the debug flag is applied here; the settings element itself is not read.
                // RunScript calls this before Init, so the engine must already exist by then.
                myVsaEngine.GenerateDebugInfo = myHost.GenerateDebugInfo;
            }

            public override bool AddAssemblyReference(string itemName, string assemblyName) {
                // Only references new to the table become engine Reference items, which keeps the
                // table and the engine's item list in step.
                if (base.AddAssemblyReference(itemName, assemblyName)) {
                    IJSVsaItem asmRef = myVsaEngine.Items.CreateItem(itemName, JSVsaItemType.Reference, JSVsaItemFlag.None);
                    IJSVsaReferenceItem jsRefItem = (IJSVsaReferenceItem)asmRef;
                    jsRefItem.AssemblyName = assemblyName;
                    return true;
                }
                return false;
            }

            public override void Init() {
                base.Init();

                if (null == myVsaEngine)
                    throw new ApplicationException(Vegas.LRZ("errNoScriptEng"));
                myVsaEngine.RootMoniker = "Sony.Vegas://Script";
                myVsaEngine.RevokeCache();
                myVsaEngine.Site = myVsaSite;
                myVsaEngine.InitNew();
                // Default namespace for script compilations
                myVsaEngine.RootNamespace = "Sony.Vegas";

                // References the engine already holds after InitNew are copied into the table
                // through the base method. That way, a later AddAssemblyReference for the same
                // name does not create a second engine item.
                IJSVsaReferenceItem jsRefItem;
                foreach (IJSVsaItem item in myVsaEngine.Items) {
                    if (JSVsaItemType.Reference == item.ItemType) {
                        jsRefItem = item as IJSVsaReferenceItem;
                        if (null != jsRefItem)
                            base.AddAssemblyReference(jsRefItem.Name, jsRefItem.AssemblyName);
                    }
                }

                // Globals are declared before compiling so the script source can refer to them by
                // name.
                AddGlobalVariables();

                IJSVsaCodeItem codeItem = (IJSVsaCodeItem)
                    myVsaEngine.Items.CreateItem(SCRIPT_ITEM_NAME, JSVsaItemType.Code, JSVsaItemFlag.None);
                if (null == codeItem)
                    throw new ApplicationException(Vegas.LRZ("errFailCreateScriptItem"));

                // The whole script source goes into this single code item.
                codeItem.SourceText = myHost.mySourceText;
            }

            public override void Compile() {
                // A still-running engine is reset first, so Compile starts from a stopped engine.
                if (myVsaEngine.IsRunning)
                    myVsaEngine.Reset();
                // If the first Compile throws, it is tried once more, and an exception from the
                // second attempt propagates. Success is then judged only by IsCompiled. Errors
                // reach the site's OnCompilerError.
                try {
                    myVsaEngine.Compile();
                } catch {
                    myVsaEngine.Compile();
                }
                if (!myVsaEngine.IsCompiled)
                    throw new CompilationException(Vegas.LRZ("errFailCompileScript"));
            }

            protected virtual void AddGlobalVariables() {
                AddGlobalObject("ScriptFile", "System.String", myHost.ScriptFile);
                AddGlobalObject("ScriptArgList", "Sony.Vegas.ScriptArgs", myHost.myScriptArgs);
                AddGlobalObject("RawScriptArgs", "System.String", myHost.myScriptArgsString);
            }

            /// <summary>
            /// Each global has two halves: an engine item declaring its name and type string, and
            /// the instance the site returns from GetGlobalInstance. Reusing a name makes the
            /// site's Hashtable.Add throw ArgumentException.
            /// </summary>
            protected void AddGlobalObject(string name, string type, object obj) {
                // NOTE: Assume type is in script assembly.
                IJSVsaItems items = myVsaEngine.Items;
                IJSVsaGlobalItem globalItem = (IJSVsaGlobalItem)
                    items.CreateItem(name, JSVsaItemType.AppGlobal, JSVsaItemFlag.None);
                globalItem.TypeString = type;
                myVsaSite.AddGlobalInstance(name, obj);
            }

            public override void Run() {
                myVsaEngine.Run();
            }

            protected override void Dispose(bool disposing) {
                if (disposed)
                    return;

                // The engine is closed only on an explicit Dispose, not from the finalizer.
                if (disposing && null != myVsaEngine) {
                    myVsaEngine.Close();
                    myVsaEngine = null;
                }

                base.Dispose(disposed);
            }
        }

        /// <summary>
        /// Compiles with the CodeDom JScript provider first; only if that throws does it compile
        /// with the VSA engine, and Run follows whichever path succeeded. Settings, Init and every
        /// reference are passed to both managers.
        /// </summary>
        protected class JScriptManager : VSAManager {
            private System.IO.StreamWriter myScriptOutputStream;
            private ScriptManager myOtherManager;
            /// <summary>
            /// Stays true unless the CodeDom compile throws.
            /// </summary>
            bool myRunOther = true;

            public JScriptManager(ScriptHost host)
                : base(host) {
                myVsaEngine = new VsaEngine();
                // hasFallback is true, so this inner manager does not report its own compile
                // errors.
                myOtherManager = new CodeDomScriptManager(host, true);
            }

            public override void SetScriptOptions(System.Xml.XmlElement settings) {
                System.Xml.XmlElement elt = settings["PrintOption"];
                if (null != elt) {
                    // Example: script C:\s\a.js with PrintOption out.txt writes to C:\s\out.txt.
                    // Empty text returns early, which also skips passing the settings on to the
                    // CodeDom manager.
                    string path = elt.InnerText;
                    if (path == null || path.Length == 0)
                        return;
                    if (!Path.IsPathRooted(path) && null != myHost.ScriptFile)
                        path = Path.Combine(Path.GetDirectoryName(myHost.ScriptFile), path);
                    // The writer uses AutoFlush so printed text reaches the file as each line is
                    // written.
                    myScriptOutputStream = new System.IO.StreamWriter(path);
                    myScriptOutputStream.AutoFlush = true;
                }
                myOtherManager.SetScriptOptions(settings);
            }

            public override void Init() {
                base.Init();
                // Set after base.Init, so the VSA path always builds with debug information
                // whatever SetScriptOptions chose.
                myVsaEngine.GenerateDebugInfo = true;
                if (null != myScriptOutputStream) {
                    // If you use the 'print' function to print strings, you'd
                    // need to use this mechanism to override the output
                    myVsaEngine.SetOption("print", true);
                    // ScriptStream.Out is static, so print output from the VSA engine is
                    // redirected for the whole process.
                    ScriptStream.Out = myScriptOutputStream;
                }
                myOtherManager.Init();
            }

            protected override void AddGlobalVariables() {
                AddGlobalObject("Vegas", "Sony.Vegas.Vegas", myHost.myVegas);
                base.AddGlobalVariables();
                // Vegas is declared before the base globals and ScriptSettings after them; each
                // name must be unique within one run.
                AddGlobalObject("ScriptSettings", "System.Xml.XmlDocument,System.Xml", myHost.myScriptSettings);
            }

            public override bool AddAssemblyReference(string itemName, string assemblyName) {
                // The inner manager's return value is ignored; the result reflects only this
                // manager's table.
                myOtherManager.AddAssemblyReference(itemName, assemblyName);
                return base.AddAssemblyReference(itemName, assemblyName);
            }

            /// <summary>
            /// A CodeDom failure is silent because of the fallback flag. The VSA compile then
            /// reports errors through the site, and throws CompilationException if it also fails.
            /// </summary>
            public override void Compile() {
                try {
                    myOtherManager.Compile();
                } catch (Exception) {
                    myRunOther = false;
                    base.Compile();   // This immediate step will give better error messages on failure
                }
            }

            public override void Run() {
                if (myRunOther) {
                    myOtherManager.Run();
                    return;
                }
                base.Run();
            }

            protected override void Dispose(bool disposing) {
                if (disposed)
                    return;

                // The print stream is closed only on an explicit Dispose; the inner manager is
                // disposed either way.
                if (disposing && null != myScriptOutputStream) {
                    myScriptOutputStream.Close();
                    myScriptOutputStream = null;
                }
                myOtherManager.Dispose();
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Compiles the source text with the CodeDom provider matching the engine type into an
        /// in-memory assembly, then calls FromVegas on MainClass.
        /// </summary>
        protected class CodeDomScriptManager : ScriptManager {
            CodeDomProvider myProvider;
            CompilerParameters myParameters = new CompilerParameters();
            CompilerResults myResults;
            /// <summary>
            /// When true, compile errors are not forwarded, leaving reporting to the fallback
            /// compiler.
            /// </summary>
            bool myHasFallback = false;

            public CodeDomScriptManager(ScriptHost host, bool hasFallback)
                : this(host) {
                myHasFallback = hasFallback;
            }

            public CodeDomScriptManager(ScriptHost host)
                : base(host) {
                // The engine type must be set before construction; Precompiled and Unknown throw
                // NotSupportedException.
                switch (myHost.myScriptEngineType) {
                    case ScriptEngineType.CSharp:
                        myProvider = new Microsoft.CSharp.CSharpCodeProvider();
                        break;

                    case ScriptEngineType.JScript:
                        myProvider = CreateJScriptCodeProvider();
                        break;

                    case ScriptEngineType.VBScript:
                        myProvider = new Microsoft.VisualBasic.VBCodeProvider();
                        break;

                    default:
                        throw new NotSupportedException(Vegas.LRZ("errScriptLangNotSupported"));
                }
                // By default this builds an in-memory library without debug information, with
                // warnings not treated as errors and EntryPoint as the main class.
                myParameters.GenerateExecutable = false;
                myParameters.GenerateInMemory = true;
                myParameters.IncludeDebugInformation = false;
                myParameters.MainClass = ScriptManager.DefaultMainClassName;
                myParameters.TreatWarningsAsErrors = false;
            }

            public override void SetScriptOptions(System.Xml.XmlElement settings) {
                // The debug flag comes from the host field that SetCommonScriptOptions set from
                // IncludeDebugInformation.
                myParameters.IncludeDebugInformation = myHost.GenerateDebugInfo;

                System.Xml.XmlElement elt = null;
                elt = settings["CompilerOptions"];
                if (null != elt) {
                    myParameters.CompilerOptions = elt.InnerText;
                }
                elt = settings["MainClass"];
                if (null != elt) {
                    // A non-default MainClass turns off Run's namespace-free search, so it must be
                    // the exact full type name.
                    myParameters.MainClass = elt.InnerText;
                }
                elt = settings["TreatWarningsAsErrors"];
                if (null != elt) {
                    myParameters.TreatWarningsAsErrors = bool.Parse(elt.InnerText);
                }
                elt = settings["WarningLevel"];
                if (null != elt) {
                    // Example: <WarningLevel>4</WarningLevel> sets level 4. int.Parse and
                    // bool.Parse throw on text they cannot parse.
                    myParameters.WarningLevel = int.Parse(elt.InnerText);
                }
            }

            public override bool AddAssemblyReference(string itemName, string assemblyName) {
                if (base.AddAssemblyReference(itemName, assemblyName)) {
                    // The compiler receives the value as registered, a bare file name or a full
                    // path.
                    myParameters.ReferencedAssemblies.Add(assemblyName);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// All the source is compiled as one in-memory unit. Any error counts as failure, while
            /// warnings alone do not. The details are reported only when
            /// there is no fallback manager to try next.
            /// </summary>
            public override void Compile() {
                myResults = myProvider.CompileAssemblyFromSource(myParameters, new string[] { myHost.mySourceText });
                if (myResults.Errors.HasErrors) {
                    if (!myHasFallback) {
                        // Every entry is sent to CompilerError with its IsWarning flag, including
                        // warnings mixed in with the errors. The end column is passed as -1.
                        foreach (CompilerError err in myResults.Errors) {
                            StringBuilder desc = new StringBuilder();
                            if (null != myHost.myScriptFile)
                                desc.Append(myHost.myScriptFile);
                            if (0 < err.Line) {
                                desc.Append(string.Format("({0})", err.Line));
                            }
                            if (0 < desc.Length)
                                desc.Append(" : ");
                            desc.Append(err.ErrorText);
                            Vegas.COM.CompilerError(err.ErrorNumber, err.IsWarning, myHost.myScriptFile,
                                                    err.Line, err.Column, -1, err.ErrorText, desc.ToString());
                        }
                    }
                    // Thrown whether or not details were reported, so JScriptManager catches it
                    // and falls back.
                    throw new CompilationException(Vegas.LRZ("errFailCompileScript"));
                }
            }

            public override void Run() {
                // Depends on Compile having succeeded; CompiledAssembly supplies the in-memory
                // result.
                Run(myResults.CompiledAssembly, myParameters.MainClass, ScriptManager.DefaultMainMethodName);
            }

            protected override void Dispose(bool disposing) {
                if (disposed)
                    return;

                if (disposing && null != myProvider) {
                    myProvider.Dispose();
                    myProvider = null;
                }

                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Compile does nothing; Run loads the script file itself as an assembly with LoadFrom and
        /// calls EntryPoint.FromVegas.
        /// </summary>
        protected class PrecompiledScriptManager : ScriptManager {
            public PrecompiledScriptManager(ScriptHost host)
                : base(host) {
                // no-op.
            }

            public override void Compile() {
                // no-op.
            }

            public override void Run() {
                Assembly asm = Assembly.LoadFrom(myHost.ScriptFile);
                Run(asm, ScriptManager.DefaultMainClassName, ScriptManager.DefaultMainMethodName);
            }
        }

        /// <summary>
        /// The site the VSA engine calls back into. It stores global and event-source objects by
        /// name and forwards compiler errors to the host.
        /// </summary>
        protected class SfVsaSite : BaseVsaSite {
            ScriptHost myHost;
            Hashtable myGlobals = new Hashtable();
            Hashtable myEvents = new Hashtable();

            internal SfVsaSite(ScriptHost host) {
                myHost = host;
            }

            internal void AddGlobalInstance(string name, object obj) {
                // Hashtable.Add throws on a repeated name. Each manager builds its own site, so
                // each run starts with an empty set.
                myGlobals.Add(name, obj);
            }

            public override object GetGlobalInstance(string name) {
                // The Hashtable indexer returns null for a name that was never added.
                return myGlobals[name];
            }

            internal void AddEventSourceInstance(string eventSourceName, object instance) {
                myEvents[eventSourceName] = instance;
            }

            public override object GetEventSourceInstance(string itemName, string eventSourceName) {
                return myEvents[eventSourceName];
            }

            public override bool OnCompilerError(IJSVsaError err) {
                // Builds the same "file(line) : description" text as the CodeDom path. Severity 0
                // is reported as an error and any other value as a warning.
                StringBuilder desc = new StringBuilder();
                if (null != myHost.myScriptFile)
                    desc.Append(myHost.myScriptFile);
                if (0 < err.Line) {
                    desc.Append(string.Format("({0})", err.Line));
                }
                if (0 < desc.Length)
                    desc.Append(" : ");
                desc.Append(err.Description);
                bool isWarning = (err.Severity != 0);
                Vegas.COM.CompilerError(err.Number.ToString(), isWarning, myHost.myScriptFile,
                                        err.Line, err.StartColumn, err.EndColumn, err.Description, desc.ToString());
                return true;
            }
        }

        public ScriptHost() {
            // no-op
        }

        /// <summary>
        /// The setter has side effects: it derives the engine type and reloads the settings, and it
        /// can throw if a settings file fails to load.
        /// </summary>
        protected string ScriptFile {
            get {
                return myScriptFile;
            }
            set {
                myScriptFile = value;
                myScriptEngineType = ScriptEngineTypeForFile(myScriptFile, 0);
                LoadScriptSettings();
            }
        }

        /// <summary>
        /// recursionLevel allows one shortcut hop. Example: a.lnk pointing at b.cs recurses at
        /// level 1 and yields CSharp; a shortcut pointing at another shortcut reaches level 2 and
        /// yields Unknown. Extensions are lower-cased first, so .CS also counts as C#.
        /// </summary>
        internal static ScriptEngineType ScriptEngineTypeForFile(string filename, int recursionLevel) {
            if (recursionLevel > 1)
                return ScriptEngineType.Unknown;
            if (string.IsNullOrEmpty(filename))
                return ScriptEngineType.Unknown;
            string ext = Path.GetExtension(filename);
            if (string.IsNullOrEmpty(ext))
                return ScriptEngineType.Unknown;
            switch (ext.ToLower()) {
                case ".js":
                    return ScriptEngineType.JScript;
                case ".vb":
                    return ScriptEngineType.VBScript;
                case ".cs":
                    return ScriptEngineType.CSharp;
                case ".dll":
                case ".exe":
                    return ScriptEngineType.Precompiled;
                case ".lnk":
                    // The buffer is given 260 characters of capacity to receive the shortcut
                    // target.
                    StringBuilder sb = new StringBuilder(260);
                    if (ParseScriptShortcut(filename, sb, null, false)) {
                        return ScriptEngineTypeForFile(sb.ToString(), recursionLevel + 1);
                    }
                    break;
                default:
                    return ScriptEngineType.Unknown;
            }
            return ScriptEngineType.Unknown;
        }

        /// <summary>
        /// Loads the .lnk through the IPersistFile face of the shell-link object, resolves it, and
        /// copies its target and arguments into the caller's buffers. Either buffer may be null to
        /// skip it. Failure returns false, or with throwOnError reports two messages and rethrows.
        /// </summary>
        internal static bool ParseScriptShortcut(string lnkFile, StringBuilder targetPath,
                                                 StringBuilder args, bool throwOnError) {
            try {
                object comObj = null;
                Vegas.COM.GetShellLink(out comObj);
                System.Runtime.InteropServices.ComTypes.IPersistFile persist = (System.Runtime.InteropServices.ComTypes.IPersistFile)comObj;
                IShellLinkW link = (IShellLinkW)comObj;
                persist.Load(lnkFile, 0);
                link.Resolve(IntPtr.Zero, 262145u);
                if (null != targetPath) {
                    // GetPath writes at most Capacity characters, so the buffer is first grown to
                    // at least 260.
                    if (260 > targetPath.Capacity)
                        targetPath.Capacity = 260;
                    link.GetPath(targetPath, targetPath.Capacity, IntPtr.Zero, 4u);
                }
                if (null != args) {
                    if (1024 < args.Capacity)
                        args.Capacity = 1024;
                    link.GetArguments(args, args.Capacity);
                }
            } catch (Exception e) {
                if (throwOnError) {
                    Vegas.COM.ErrMsg(Vegas.LRZ("errFailResolveScriptShortcut"));
                    Vegas.COM.ErrMsg(e.ToString());
                    throw e;
                }
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Looks first for the script path plus .config (a.cs.config), then for the base name plus
        /// .xml in the same folder (a.xml). If neither exists, the settings stay null. A load or
        /// parse failure leaves them null and throws an ApplicationException wrapping the cause.
        /// </summary>
        private void LoadScriptSettings() {
            myScriptSettings = null;
            bool configLoaded = false;
            string configFile = myScriptFile + ".config";
            if (File.Exists(configFile)) {
                configLoaded = true;
            } else {
                string scriptDir = Path.GetDirectoryName(myScriptFile);
                string scriptFileRoot = Path.GetFileNameWithoutExtension(myScriptFile);
                string scriptDataFile = scriptFileRoot + ".xml";
                configFile = Path.Combine(scriptDir, scriptDataFile);
                if (File.Exists(configFile)) {
                    configLoaded = true;
                }
            }
            if (configLoaded) {
                try {
                    myScriptSettings = new System.Xml.XmlDocument();
                    myScriptSettings.Load(configFile);
                } catch (Exception e) {
                    myScriptSettings = null;
                    throw new ApplicationException(string.Format(Vegas.LRZ("errLoadScriptConfig"), configFile), e);
                }
            }
        }

        public void RunScriptFile(string szScriptFile, string szArgs) {
            StringBuilder args = new StringBuilder(1024);
            // Example: C:\s\a.cs?x=1 with szArgs y=2 gives script C:\s\a.cs and arguments x=1&y=2.
            // argIx must be above zero, so a leading '?' is not taken as the separator.
            int argIx = szScriptFile.IndexOf('?');
            if (argIx > 0) {
                ScriptFile = szScriptFile.Substring(0, argIx);
                args.Append(szScriptFile.Substring(argIx + 1));
            } else if (0 == string.Compare(Path.GetExtension(szScriptFile), ".lnk")) {
                StringBuilder targetPath = new StringBuilder(260);
                // throwOnError is true, so a broken shortcut is reported and thrown before
                // ScriptFile is assigned.
                ParseScriptShortcut(szScriptFile, targetPath, args, true);
                ScriptFile = targetPath.ToString();
            } else {
                ScriptFile = szScriptFile;
            }
            // Shortcut or '?' arguments come first, and szArgs follows after an '&'.
            if (!string.IsNullOrEmpty(szArgs)) {
                if (0 < args.Length)
                    args.Append("&");
                args.Append(szArgs);
            }
            ScriptArgs = args.ToString();
            RunScript(false);
        }

        /// <summary>
        /// Clears the file and settings so LoadScriptText uses the passed text and no settings
        /// apply. fCompileOnly compiles without running.
        /// </summary>
        public void RunScriptText(string szScriptText, ScriptEngineType eType, bool fCompileOnly, string szArgs) {
            myScriptSettings = null;
            myScriptFile = null;
            myScriptEngineType = eType;
            mySourceText = szScriptText;
            ScriptArgs = szArgs;
            RunScript(fCompileOnly);
        }

        public void RunScriptData(System.Xml.XmlElement cmdElt) {
            myScriptSettings = null;
            // The Config element's outer XML becomes a settings document whose root is Config
            // itself.
            XmlElement configElt = cmdElt["Config"];
            if (null != configElt) {
                myScriptSettings = new XmlDocument();
                myScriptSettings.LoadXml(configElt.OuterXml);
            }

            myScriptFile = null;
            XmlElement scriptNameElt = cmdElt["ScriptFile"];
            if (null != scriptNameElt) {
                // Assigned to the field rather than the ScriptFile property, so the Config element
                // stays the only settings source and nothing is loaded from beside the file.
                myScriptFile = scriptNameElt.InnerText;
                myScriptEngineType = ScriptEngineTypeForFile(myScriptFile, 0);
            } else {
                XmlElement dataElt = cmdElt["Data"];
                if (null == dataElt)
                    throw new ApplicationException(Vegas.LRZ("errDataEltNotFound"));
                // GetAttribute returns an empty string when the attribute is missing, which falls
                // to the default case and selects JScript.
                string scriptEngine = dataElt.GetAttribute("language");
                switch (scriptEngine.ToLower()) {
                    case "jscript":
                    case "javascript":
                    case "js":
                        myScriptEngineType = ScriptEngineType.JScript;
                        break;

                    case "vbscript":
                    case "vb":
                        myScriptEngineType = ScriptEngineType.VBScript;
                        break;

                    case "csharp":
                    case "cs":
                    case "c#":
                        myScriptEngineType = ScriptEngineType.CSharp;
                        break;

                    default:
                        myScriptEngineType = ScriptEngineType.JScript;
                        break;
                }
                // The source is the first child's text, typically a text or CDATA node inside
                // Data.
                mySourceText = dataElt.FirstChild.InnerText;
                if (string.IsNullOrEmpty(mySourceText))
                    throw new ApplicationException(Vegas.LRZ("errNoScriptText"));
            }

            RunScript(false);
        }

        /// <summary>
        /// Order matters here. The source is loaded first, then the common options that pick the
        /// manager, then per-manager options before Init, because Init clears the reference table
        /// and the references must be added after it. The manager is always disposed in the finally
        /// block, even when compiling or running fails.
        /// </summary>
        // The JScript engine types are named only in these two helpers, so a runtime without the
        // JScript assembly (Mono) fails only when a JScript script is run, not for C# scripts.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ScriptManager CreateJScriptManager() {
            return new JScriptManager(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static CodeDomProvider CreateJScriptCodeProvider() {
            return new Microsoft.JScript.JScriptCodeProvider();
        }

        /// <summary>
        /// CompilationException details were already reported, so it is rethrown as is. Every other
        /// exception is shown through ErrMsg and then rethrown.
        /// </summary>
        private void RunScript(bool fCompileOnly) {
            try {
                LoadScriptText();
                System.Xml.XmlElement settings = null;
                if (null != myScriptSettings)
                    settings = myScriptSettings.DocumentElement;
                if (null != settings) {
                    SetCommonScriptOptions(settings);
                }

                // Precompiled is checked before UseCodeDomCompiler. With UseCodeDomCompiler set,
                // JScript and VB go to CodeDom; without it, a .vb script reaches the final else
                // and throws NotSupportedException.
                if (ScriptEngineType.Precompiled == myScriptEngineType)
                    myScriptManager = new PrecompiledScriptManager(this);
                else if (UseCodeDomCompiler)
                    myScriptManager = new CodeDomScriptManager(this);
                else if (ScriptEngineType.CSharp == myScriptEngineType)
                    myScriptManager = new CodeDomScriptManager(this);
                else if (ScriptEngineType.JScript == myScriptEngineType)
                    myScriptManager = CreateJScriptManager();
                else
                    throw new NotSupportedException(Vegas.LRZ("errScriptLangNotSupported"));
                if (null != settings) {
                    myScriptManager.SetScriptOptions(settings);
                }

                // References are added in the order standard, custom, then script-specified. Since
                // the first registration wins, a script reference sharing a simple name with an
                // earlier one is ignored.
                myScriptManager.Init();
                AddStandardReferences();
                AddCustomReferences();
                AddScriptReferences();
                // Compiling happens before BeginScript, so a compile failure never enters or exits
                // script mode.
                myScriptManager.Compile();

                if (!fCompileOnly) {
                    BeginScript();
                    try {
                        // The manager's Run sits inside a using block on an UndoBlock, which is
                        // disposed even when the entry point throws. EndScript in the finally
                        // pairs OnExitScript with OnEnterScript on every path.
                        using (new UndoBlock(myVegas.Project, null)) {
                            myScriptManager.Run();
                        }
                    } finally {
                        EndScript();
                    }
                }
            } catch (CompilationException e) {
                throw e;
            } catch (Exception e) {
                Vegas.COM.ErrMsg(e.ToString());
                throw e;
            } finally {
                // Disposing and clearing the manager here also stops HandleAssemblyResolve from
                // consulting its reference table after the run.
                if (null != myScriptManager) {
                    myScriptManager.Dispose();
                    myScriptManager = null;
                }
            }
        }

        public void FireEvent(VegasEventID id, object comArgs) {
            try {
                // The COM argument's runtime wrapper is released after firing, even when a handler
                // throws.
                myVegas.FireEvent(id, comArgs);
            } finally {
                if (null != comArgs && Marshal.IsComObject(comArgs)) {
                    Marshal.ReleaseComObject(comArgs);
                }
            }
        }

        private void BeginScript() {
            // Arguments, file and settings are handed over before OnEnterScript is signalled.
            Script.SetArgs(myScriptArgsString, myScriptArgs, myScriptFile, myScriptSettings);
            Vegas.COM.OnEnterScript();
        }

        private void EndScript() {
            // Clears the event table, so event handlers registered during the run do not stay
            // attached after the script ends.
            myVegas.ClearEventTable();
            Vegas.COM.OnExitScript();
        }

        /// <summary>
        /// Precompiled runs only need the file to exist, and text runs need mySourceText to be
        /// non-null. File runs read the whole file and replace any earlier source text. The reader
        /// is closed in the finally block on every path.
        /// </summary>
        private void LoadScriptText() {
            StreamReader sr = null;
            try {
                if (ScriptEngineType.Precompiled == myScriptEngineType) {
                    if (!File.Exists(myScriptFile))
                        throw new ApplicationException(string.Format(Vegas.LRZ("errNoScriptFile"), myScriptFile));
                    if (null == myScriptFile)
                        throw new ApplicationException(Vegas.LRZ("errScriptAsmNotSpec"));
                } else if (null == myScriptFile) {
                    if (null == mySourceText)
                        throw new ApplicationException(Vegas.LRZ("errNoScriptText"));
                } else if (!File.Exists(myScriptFile)) {
                    throw new ApplicationException(string.Format(Vegas.LRZ("errNoScriptFile"), myScriptFile));
                } else {
                    sr = File.OpenText(myScriptFile);
                    mySourceText = sr.ReadToEnd();
                }
            } finally {
                if (null != sr)
                    sr.Close();
            }

        }

        protected string ScriptArgs {
            get { return myScriptArgsString; }
            // Splits on '&', trims each piece and adds it as one argument. Example: "a=1& &b"
            // gives "a=1", "" and "b", so an empty piece in the middle is kept but an empty last
            // piece is dropped. Null stores "" and leaves the list empty.
            set {
                myScriptArgs.Clear();
                myScriptArgsString = value;
                string argString = value;
                if (argString == null) {
                    myScriptArgsString = "";
                    return;
                }
                // Chew away at the command line args to get them resolved.
                int argIx = argString.IndexOf('&');
                while (argIx >= 0) {
                    ScriptArg scriptArg = new ScriptArg(argString.Substring(0, argIx).Trim());
                    myScriptArgs.Add(scriptArg);
                    argString = argString.Substring(argIx + 1);
                    argIx = argString.IndexOf('&');
                }
                argString = argString.Trim();
                if (argString.Length > 0) {
                    ScriptArg scriptArg = new ScriptArg(argString);
                    myScriptArgs.Add(scriptArg);
                }
            }
        }

        /// <summary>
        /// Set only by SetCommonScriptOptions from the settings, and never reset between runs.
        /// </summary>
        protected bool UseCodeDomCompiler = false;
        protected bool GenerateDebugInfo = false;
    }
}
