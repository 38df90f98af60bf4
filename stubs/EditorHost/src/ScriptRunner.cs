// Stands in for the native editor's script runs: a second application domain ("ScriptDomain",
// based in the editor's folder) holding 020's ScriptHost behind a MarshalByRefObject shim (the
// ScriptHost itself cannot cross the domain boundary); the host object goes in by reference.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using Sony.Vegas;

namespace EditorHost
{
    public class ScriptRunner
    {
        readonly Editor myEditor;
        AppDomain myDomain;
        ScriptShim myShim;

        public ScriptRunner(Editor editor)
        {
            myEditor = editor;
        }

        /// <summary>The last run's failure (compile errors are in Editor.CompilerErrors), or null.</summary>
        public string LastError;

        ScriptShim Shim()
        {
            if (null != myShim)
                return myShim;
            ReadUIntPtrFromOtherDomains();
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ApplicationName = "Vegas Script";
            myDomain = AppDomain.CreateDomain("ScriptDomain", null, setup);
            myShim = (ScriptShim)myDomain.CreateInstanceFromAndUnwrap(typeof(ScriptShim).Assembly.Location, typeof(ScriptShim).FullName);
            IntPtr hwnd = null != myEditor.MainForm && myEditor.MainForm.IsHandleCreated ? myEditor.MainForm.Handle : IntPtr.Zero;
            myShim.Initialize(myEditor.VegasCOM, hwnd);
            return myShim;
        }

        public bool RunFile(string scriptFile, string args)
        {
            myEditor.Write("run script {0}", scriptFile);
            return Done(Shim().RunScriptFile(scriptFile, args));
        }

        public bool RunText(string text, ScriptHost.ScriptEngineType type, bool compileOnly, string args)
        {
            myEditor.Write("run script text ({0})", type);
            return Done(Shim().RunScriptText(text, type, compileOnly, args));
        }

        bool Done(string error)
        {
            LastError = error;
            if (null != error)
                myEditor.Write("script failed: {0}", error);
            else
                myEditor.Write("script done");
            if (0 != (myEditor.VegasCOM.TakeScriptExitFlags() & ScriptExitFlags.UnloadScriptDomain))
                Unload();
            myEditor.UpdateUI();
            return null == error;
        }

        /// <summary>
        /// Mono's UIntPtr lacks the constructor that deserializes it, so a script's call that hands
        /// the host one (the byte count of the custom data setters) failed on arrival; this
        /// domain's remoting reads it through a surrogate (.NET needs none and has no such field).
        /// </summary>
        static void ReadUIntPtrFromOtherDomains()
        {
            FieldInfo field = typeof(RemotingServices).GetField("_deserializationFormatter", BindingFlags.Static | BindingFlags.NonPublic);
            if (null == field)
                return;
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(UIntPtr), new StreamingContext(StreamingContextStates.All), new UIntPtrSurrogate());
            ((IFormatter)field.GetValue(null)).SurrogateSelector = selector;
        }

        class UIntPtrSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) { info.AddValue("pointer", ((UIntPtr)obj).ToUInt64()); }
            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) { return new UIntPtr(info.GetUInt64("pointer")); }
        }

        public void FireEvent(VegasEventID id, object comArgs)
        {
            if (null != myShim)
                myShim.FireEvent(id, comArgs);
        }

        public void Unload()
        {
            if (null == myDomain)
                return;
            AppDomain domain = myDomain;
            myDomain = null;
            myShim = null;
            AppDomain.Unload(domain);
        }
    }

    /// <summary>Lives in the script domain and forwards to the ScriptHost there.</summary>
    public class ScriptShim : HostObject
    {
        ScriptHost myHost;

        public void Initialize(object vegasCOM, IntPtr hwndVegas)
        {
            myHost = new ScriptHost();
            myHost.Initialize(vegasCOM, hwndVegas, IntPtr.Zero);
        }

        /// <summary>Returns null, or what went wrong (exceptions of the script domain stay there).</summary>
        public string RunScriptFile(string scriptFile, string args)
        {
            try {
                myHost.RunScriptFile(scriptFile, args);
                return null;
            } catch (Exception e) {
                return Describe(e);
            }
        }

        public string RunScriptText(string text, ScriptHost.ScriptEngineType type, bool compileOnly, string args)
        {
            try {
                myHost.RunScriptText(text, type, compileOnly, args);
                return null;
            } catch (Exception e) {
                return Describe(e);
            }
        }

        static string Describe(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && null != e.InnerException)
                e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }

        public void FireEvent(VegasEventID id, object comArgs)
        {
            myHost.FireEvent(id, comArgs);
        }
    }
}
