using System;
using EditorHost;
using Sony.Vegas;

namespace Tests.HOST
{
    /// <summary>
    /// One editor (the host stand-in with its DomainManager) in an application domain of its own:
    /// the editor and the DomainManager allow one instance per domain, and the edition starts unset
    /// in every new domain. The parts' sessions derive from it.
    /// </summary>
    public abstract class EditorDomainSession : MarshalByRefObject
    {
        protected Editor myEditor;
        protected Vegas myVegas;

        public static T Create<T>(string domainName, out AppDomain domain) where T : EditorDomainSession
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            domain = AppDomain.CreateDomain(domainName, null, setup);
            return (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }

        public override object InitializeLifetimeService() { return null; }

        /// <summary>Starts the editor as it started its managed half; a test may set the Pro edition first.</summary>
        public void Start(bool pro, string appData)
        {
            if (pro)
                SysMan.Appgrade.SetEditionForTest(SysMan.Appgrade.Edition.VegasPro, false);
            myEditor = new Editor(appData);
            myEditor.EchoLog = false;
            myEditor.Start(IntPtr.Zero, false);
            myVegas = myEditor.DomainManager.GetVegas();
        }
    }
}
