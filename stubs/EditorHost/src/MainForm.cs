// Stands in for the native editor's main window: the menus (its own File/Edit/View/Tools items
// and the custom commands the DomainManager puts in them through the host's menu handles, plus
// the Script menu), a project view, a log, a status line, and the dock area where dock-window
// parts are shown.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sony.Vegas;

namespace EditorHost
{
    public class MainForm : Form
    {
        readonly Editor myEditor;
        readonly MenuStrip myMenu = new MenuStrip();
        readonly TreeView myProjectView = new TreeView();
        readonly TextBox myLog = new TextBox();
        readonly TabControl myDockArea = new TabControl();
        readonly StatusStrip myStatus = new StatusStrip();
        readonly ToolStripStatusLabel myStatusText = new ToolStripStatusLabel();
        readonly ToolStripProgressBar myProgress = new ToolStripProgressBar();

        public MainForm(Editor editor)
        {
            myEditor = editor;
            editor.MainForm = this;
            Text = "Editor Host";
            Size = new Size(1000, 700);

            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New", null, delegate { bool ok; myEditor.ProjectCOM.NewProject(true, false, out ok); });
            file.DropDownItems.Add("&Open...", null, delegate { OpenProject(); });
            file.DropDownItems.Add("&Save", null, delegate { bool ok; myEditor.ProjectCOM.SaveProject(null, ShowDialogOption.Default, false, true, out ok); });
            file.DropDownItems.Add("Save &As...", null, delegate { string path = AskSavePath(); bool ok; if (null != path) myEditor.ProjectCOM.SaveProject(path, ShowDialogOption.Never, false, true, out ok); });
            file.DropDownItems.Add("&Render As...", null, delegate { RenderAs(); });
            file.DropDownItems.Add("&Network Render...", null, delegate { string path = AskRenderPath(); if (null != path) NetRenderMenu.Show(myEditor, path); });
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, delegate { Close(); });
            myMenu.Items.Add(file);

            ToolStripMenuItem edit = CustomMenu("&Edit", CommandCategory.Edit);
            edit.DropDownItems.Insert(0, new ToolStripMenuItem("&Undo", null, delegate { myEditor.ProjectCOM.Undo(); RefreshProject(); }));
            myMenu.Items.Add(edit);
            ToolStripMenuItem view = CustomMenu("&View", CommandCategory.View);
            ToolStripMenuItem parts = new ToolStripMenuItem("&Parts");
            parts.DropDownOpening += delegate {
                parts.DropDownItems.Clear();
                foreach (string name in Parts.Factories.Keys) {
                    string partName = name;
                    parts.DropDownItems.Add(partName, null, delegate { Parts.Open(myEditor, partName); });
                }
                parts.DropDownItems.Add(new ToolStripSeparator());
                foreach (KeyValuePair<string, Action<Editor>> c in Parts.Commands) {
                    Action<Editor> command = c.Value;
                    parts.DropDownItems.Add(c.Key, null, delegate { command(myEditor); });
                }
            };
            parts.DropDownItems.Add("(none)");
            view.DropDownItems.Insert(0, parts);
            myMenu.Items.Add(view);
            ToolStripMenuItem tools = CustomMenu("&Tools", CommandCategory.Tools);
            tools.DropDownItems.Insert(0, new ToolStripMenuItem("&Run Script...", null, delegate { RunScript(); }));
            tools.DropDownItems.Insert(1, new ToolStripMenuItem("&Invoke Command...", null, delegate { InvokeByName(); }));
            tools.DropDownItems.Insert(2, new ToolStripMenuItem("Open &Dock View...", null, delegate { OpenDockView(); }));
            tools.DropDownItems.Insert(3, new ToolStripMenuItem("&Print Video to Tape...", null, delegate { myEditor.PrintToTape(); }));
            tools.DropDownItems.Insert(4, new ToolStripMenuItem("&Recapture Offline Media", null, delegate { myEditor.RecaptureOfflineMedia(); }));
            tools.DropDownItems.Insert(5, new ToolStripMenuItem("Pre&view Device...", null, delegate { myEditor.VegasCOM.ShowPreviewDevicePreferences(this); }));
            tools.DropDownItems.Insert(6, new ToolStripMenuItem("P&lay Project", null, delegate { myEditor.VegasCOM.TransportPlayFromStart(); }));
            tools.DropDownItems.Insert(7, new ToolStripMenuItem("S&top Playback", null, delegate { myEditor.VegasCOM.TransportStop(); }));
            myMenu.Items.Add(tools);
            myMenu.Items.Add(CustomMenu("&Script", CommandCategory.Script));

            myStatus.Items.Add(myStatusText);
            myStatus.Items.Add(myProgress);

            myLog.Multiline = true;
            myLog.ReadOnly = true;
            myLog.ScrollBars = ScrollBars.Vertical;
            myLog.Dock = DockStyle.Fill;

            SplitContainer top = new SplitContainer();
            top.Dock = DockStyle.Fill;
            myProjectView.Dock = DockStyle.Fill;
            top.Panel1.Controls.Add(myProjectView);
            top.Panel2.Controls.Add(myLog);

            SplitContainer main = new SplitContainer();
            main.Dock = DockStyle.Fill;
            main.Orientation = Orientation.Horizontal;
            main.Panel1.Controls.Add(top);
            myDockArea.Dock = DockStyle.Fill;
            main.Panel2.Controls.Add(myDockArea);

            Controls.Add(main);
            Controls.Add(myStatus);
            Controls.Add(myMenu);
            MainMenuStrip = myMenu;
        }

        /// <summary>
        /// A menu whose custom part the DomainManager fills when it drops down (the editor's
        /// OnCustomCmdMenuPopup with a host menu handle).
        /// </summary>
        ToolStripMenuItem CustomMenu(string text, CommandCategory category)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            int fixedCount = 0;
            menu.DropDownItems.Add(new ToolStripSeparator());
            menu.DropDownOpening += delegate {
                if (0 == fixedCount)
                    fixedCount = menu.DropDownItems.Count;
                while (menu.DropDownItems.Count > fixedCount)
                    menu.DropDownItems.RemoveAt(menu.DropDownItems.Count - 1);
                if (null == myEditor.DomainManager)
                    return;
                UIntPtr hmenu = HostMenus.Create();
                try {
                    myEditor.DomainManager.OnCustomCmdMenuPopup(category, hmenu);
                    Fill(menu.DropDownItems, hmenu);
                } finally {
                    HostMenus.Free(hmenu);
                }
            };
            return menu;
        }

        void Fill(ToolStripItemCollection items, UIntPtr hmenu)
        {
            foreach (HostMenuItem item in HostMenus.Get(hmenu)) {
                if (item.IsSeparator) {
                    items.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem mi = new ToolStripMenuItem(item.Text);
                if (item.IsPopup)
                    Fill(mi.DropDownItems, new UIntPtr(item.ID));
                else {
                    uint id = item.ID;
                    mi.Enabled = !item.IsGrayed;
                    mi.Checked = item.IsChecked;
                    mi.Click += delegate { myEditor.InvokeCommand(id); };
                }
                items.Add(mi);
            }
        }

        public void AppendLog(string line)
        {
            if (InvokeRequired) {
                BeginInvoke(new MethodInvoker(delegate { AppendLog(line); }));
                return;
            }
            myLog.AppendText(line + Environment.NewLine);
        }

        public void ShowProgress(int percent, string text)
        {
            if (InvokeRequired) {
                BeginInvoke(new MethodInvoker(delegate { ShowProgress(percent, text); }));
                return;
            }
            myProgress.Value = Math.Max(0, Math.Min(100, percent));
            myStatusText.Text = text ?? "";
        }

        /// <summary>The project as a tree: tracks with their events, markers, media.</summary>
        public void RefreshProject()
        {
            if (InvokeRequired) {
                BeginInvoke(new MethodInvoker(RefreshProject));
                return;
            }
            ProjectData p = myEditor.Project;
            myProjectView.BeginUpdate();
            myProjectView.Nodes.Clear();
            TreeNode tracks = myProjectView.Nodes.Add("Tracks");
            foreach (TrackData t in p.Tracks) {
                TreeNode tn = tracks.Nodes.Add(string.Format("{0} track '{1}'", t.Type, t.Props.Get<string>("Name")));
                foreach (EventData e in t.Events)
                    tn.Nodes.Add(string.Format("'{0}' {1} +{2}", e.Props.Get<string>("Name"), ProjectCOM.FormatNanos(e.Start, RulerFormat.Time), ProjectCOM.FormatNanos(e.Length, RulerFormat.Time)));
            }
            TreeNode markers = myProjectView.Nodes.Add("Markers");
            foreach (MarkerData m in p.Markers)
                markers.Nodes.Add(string.Format("{0} '{1}' {2}", m.Type, m.Label, ProjectCOM.FormatNanos(m.Position, RulerFormat.Time)));
            TreeNode media = myProjectView.Nodes.Add("Media");
            foreach (MediaData m in p.Media)
                media.Nodes.Add(m.Path);
            myProjectView.ExpandAll();
            myProjectView.EndUpdate();
            Text = "Editor Host - " + (p.FilePath ?? "Untitled") + (p.Modified ? " *" : "");
        }

        //----------------------------------------------------------------------
        // The dock area: the seam where dock-window parts are shown.

        public Control AddDockWindow(DockWindow w)
        {
            if (DockWindowStyle.Floating == w.Style) {
                Form f = new Form();
                f.Text = w.DisplayName;
                f.StartPosition = FormStartPosition.Manual;
                if (0 < w.FloatingBounds.Width && 0 < w.FloatingBounds.Height)
                    f.Bounds = w.FloatingBounds;
                f.Owner = this;
                f.FormClosing += delegate(object s, FormClosingEventArgs a) {
                    if (a.CloseReason == CloseReason.UserClosing && myEditor.DockWindows.Windows.Contains(w))
                        a.Cancel = !myEditor.DockWindows.Close(w);
                };
                f.Show();
                return f;
            }
            TabPage page = new TabPage(w.DisplayName);
            myDockArea.TabPages.Add(page);
            myDockArea.SelectedTab = page;
            return page;
        }

        /// <summary>Docks a part's control (a part the editor creates itself) in a tab of the dock area.</summary>
        public void AddPartWindow(string title, Control ui)
        {
            // The page takes the dock area's size first: the part is first laid out at the size it is
            // docked at, as in the editor (the media manager's panes shrink to fit, and keep it).
            TabPage page = new TabPage(title);
            myDockArea.TabPages.Add(page);
            myDockArea.SelectedTab = page;
            ui.Dock = DockStyle.Fill;
            page.Controls.Add(ui);
        }

        public void RemoveDockWindow(DockWindow w)
        {
            if (w.Container is TabPage)
                myDockArea.TabPages.Remove((TabPage)w.Container);
            else if (w.Container is Form && !w.Container.IsDisposed)
                ((Form)w.Container).Close();
        }

        public void BringDockWindowToTop(DockWindow w)
        {
            if (w.Container is TabPage)
                myDockArea.SelectedTab = (TabPage)w.Container;
            else if (w.Container is Form)
                ((Form)w.Container).BringToFront();
        }

        //----------------------------------------------------------------------
        // The editor's own dialogs.

        public string AskSavePath()
        {
            using (SaveFileDialog d = new SaveFileDialog()) {
                d.Filter = "Projects (*" + ProjectData.FileExtension + ")|*" + ProjectData.FileExtension;
                return DialogResult.OK == d.ShowDialog(this) ? d.FileName : null;
            }
        }

        public string AskOpenPath(string initialDir)
        {
            using (OpenFileDialog d = new OpenFileDialog()) {
                if (null != initialDir) d.InitialDirectory = initialDir;
                return DialogResult.OK == d.ShowDialog(this) ? d.FileName : null;
            }
        }

        void OpenProject()
        {
            string path = AskOpenPath(null);
            if (null == path)
                return;
            IFileOpenCOM open;
            myEditor.ProjectCOM.CreateFileOpenCOM(out open);
            open.AddFile(path, false);
            open.OpenFiles(false, false);
            RefreshProject();
        }

        void RunScript()
        {
            string path = AskOpenPath(null);
            if (null != path)
                myEditor.Scripts.RunFile(path, null);
        }

        void RenderAs()
        {
            string path = AskRenderPath();
            if (null != path)
                Program.Render(myEditor, path);
        }

        string AskRenderPath()
        {
            using (SaveFileDialog d = new SaveFileDialog()) {
                d.Filter = "Event List (*.txt)|*.txt";
                return DialogResult.OK == d.ShowDialog(this) ? d.FileName : null;
            }
        }

        void InvokeByName()
        {
            string name = Ask("Invoke Command", "Command name or id:");
            if (!string.IsNullOrEmpty(name))
                myEditor.InvokeCommand(name);
        }

        void OpenDockView()
        {
            string name = Ask("Open Dock View", "Class name:");
            if (string.IsNullOrEmpty(name))
                return;
            try {
                myEditor.DomainManager.LoadDockView(name);
            } catch (Exception e) {
                myEditor.Write("dock view {0}: {1}", name, e.Message);
            }
        }

        string Ask(string title, string prompt)
        {
            using (Form f = new Form()) {
                f.Text = title;
                f.ClientSize = new Size(360, 80);
                f.FormBorderStyle = FormBorderStyle.FixedDialog;
                Label l = new Label();
                l.Text = prompt;
                l.SetBounds(8, 8, 340, 20);
                TextBox t = new TextBox();
                t.SetBounds(8, 30, 340, 20);
                Button ok = new Button();
                ok.Text = "OK";
                ok.DialogResult = DialogResult.OK;
                ok.SetBounds(270, 54, 80, 22);
                f.Controls.AddRange(new Control[] { l, t, ok });
                f.AcceptButton = ok;
                return DialogResult.OK == f.ShowDialog(this) ? t.Text : null;
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Parts.Tell(delegate(Parts.IHostedPart p) { p.ApplicationActivate(true); });
            myEditor.Fire(VegasEventID.AppActivated, null);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            Parts.Tell(delegate(Parts.IHostedPart p) { p.ApplicationActivate(false); });
            myEditor.Fire(VegasEventID.AppDeactivate, null);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!myEditor.Close())
                e.Cancel = true;
            base.OnFormClosing(e);
        }
    }
}
