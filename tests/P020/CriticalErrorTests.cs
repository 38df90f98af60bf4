using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sony.Vegas;
using Tests.P007;
using Xunit;

namespace Tests.P020
{
    /// <summary>The editor stand-in in a domain of its own, for what a dock view meets: a paint that fails once, a dispose.</summary>
    public class DockViewSession : Tests.HOST.EditorDomainSession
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

        static T Field<T>(object o, string name) { return Tests.P019.DialogDriver.Field<T>(o, name); }

        /// <summary>
        /// Opens the dock window and paints it; at the critical-error dialog notes its message and
        /// whether OK and Show Details lie inside it below the choices, picks Don't Quit and presses OK.
        /// Then notes whether the dock window is still open, and paints it again.
        /// </summary>
        public string[] ErrorInADockWindow()
        {
            List<string> seen = new List<string>();
            DockableControl view = new DockableControl("FaultyDock");
            bool thrown = false;
            view.Paint += delegate {
                if (!thrown) {
                    thrown = true;
                    throw new InvalidOperationException("fault in a dock window");
                }
            };
            using (DialogDriver driver = new DialogDriver()) {
                driver.Then(delegate(Form form) {
                    if (form.GetType().Name != "CriticalErrorDialog")
                        return false;
                    RadioButton dontQuit = Field<RadioButton>(form, "dontQuit");
                    int choicesEnd = form.PointToClient(dontQuit.PointToScreen(new Point(0, dontQuit.Height))).Y;
                    seen.Add(Field<Label>(form, "info").Text);
                    foreach (string name in new[] { "ok", "showDetails" }) {
                        Point corner = form.PointToClient(Field<Button>(form, name).PointToScreen(Point.Empty));
                        seen.Add(name + " shown: " + (form.ClientRectangle.Contains(corner) && corner.Y > choicesEnd));
                    }
                    dontQuit.Checked = true;
                    Field<Button>(form, "ok").PerformClick();
                    return true;
                });
                myVegas.LoadDockView(view);
                view.Refresh();
                seen.AddRange(driver.Shown);
            }
            seen.Add("open: " + myEditor.DockWindows.Windows.Exists(w => w.View == view));
            view.Refresh();
            return seen.ToArray();
        }
    }

    public class CriticalErrorTests
    {
        static string[] InEditor(string name, Func<DockViewSession, string[]> job)
        {
            string appData = Path.Combine(Path.GetTempPath(), "P020-" + Guid.NewGuid().ToString("N"));
            AppDomain domain;
            DockViewSession session = Tests.HOST.EditorDomainSession.Create<DockViewSession>(name, out domain);
            try {
                session.Start(false, appData);
                return job(session);
            } finally {
                AppDomain.Unload(domain);
                if (Directory.Exists(appData))
                    Directory.Delete(appData, true);
            }
        }

        [Fact]
        public void AnErrorInADockWindowShowsTheCriticalErrorDialogAndTheEditorCarriesOn()
        {
            Assert.Equal(new[] { "fault in a dock window", "ok shown: True", "showDetails shown: True", "open: True" },
                InEditor("P020CriticalError", s => s.ErrorInADockWindow()));
        }

        [Fact]
        public void Disposing_a_view_with_a_handle_tells_its_dock_window_the_handle_is_gone()
        {
            Assert.Equal(new[] { "created", "destroyed" }, InEditor("P020DockDispose", s => s.DisposeAViewWithAHandle()));
        }
    }
}
