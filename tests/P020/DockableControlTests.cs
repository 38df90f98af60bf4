using System;
using System.Collections.Generic;
using System.IO;
using Sony.Vegas;
using Xunit;

namespace Tests.P020
{
    /// <summary>The editor stand-in in a domain of its own, with a dock view whose dock window notes what it is told.</summary>
    public class DockViewDisposeSession : Tests.HOST.EditorDomainSession
    {
        class NotedDockWindow : IDockWindow
        {
            public readonly List<string> Told = new List<string>();
            public void BringToTop() { }
            public void DockViewHandleCreated(IntPtr handle) { Told.Add("created"); }
            public void DockViewHandleDestroyed() { Told.Add("destroyed"); }
            public void SaveFocus(IntPtr handle) { }
            public void SetFocusToMainTrackView() { }
        }

        /// <summary>Makes a dock view's handle, disposes the view, and returns what its dock window was told.</summary>
        public string[] DisposeAViewWithAHandle()
        {
            NotedDockWindow window = new NotedDockWindow();
            DockableControl view = new DockableControl("DisposedDock");
            view.DockWindow = window;
            view.CreateControl();
            view.Dispose();
            return window.Told.ToArray();
        }
    }

    public class DockableControlTests
    {
        [Fact]
        public void Disposing_a_view_with_a_handle_tells_its_dock_window_the_handle_is_gone()
        {
            string appData = Path.Combine(Path.GetTempPath(), "P020-" + Guid.NewGuid().ToString("N"));
            AppDomain domain;
            DockViewDisposeSession session = Tests.HOST.EditorDomainSession.Create<DockViewDisposeSession>("P020DockDispose", out domain);
            try {
                session.Start(false, appData);
                Assert.Equal(new[] { "created", "destroyed" }, session.DisposeAViewWithAHandle());
            } finally {
                AppDomain.Unload(domain);
                if (Directory.Exists(appData))
                    Directory.Delete(appData, true);
            }
        }
    }
}
