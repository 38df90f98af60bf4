using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using EditorHost;
using Sony.Vegas;

namespace Tests.P006
{
    /// <summary>
    /// The editor stand-in with its DomainManager in an application domain of its own (one editor,
    /// one Vegas object per domain), a project with one video event, and part 006's upload command
    /// taken from its module. The test thread is the editor's UI thread: the progress manager's GUI
    /// steps run on it while Pump runs, and a timer on it answers the modal dialogs as planned.
    /// </summary>
    public class PublishSession : MarshalByRefObject
    {
        public static PublishSession Create(out AppDomain domain)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            domain = AppDomain.CreateDomain("P006Publish", null, setup);
            return (PublishSession)domain.CreateInstanceAndUnwrap(
                typeof(PublishSession).Assembly.FullName, typeof(PublishSession).FullName);
        }

        Editor myEditor;
        Vegas myVegas;
        Form myOwner;
        CustomCommand myCommand;
        System.Windows.Forms.Timer myTimer;
        readonly Queue<string> myPlan = new Queue<string>();
        readonly List<string> myTranscript = new List<string>();
        public string User = VideoSiteProcess.User;
        public string Password = VideoSiteProcess.Password;

        public override object InitializeLifetimeService() { return null; }

        /// <summary>
        /// Starts the editor as it started its managed half, with the site setting pointing at the
        /// stand-in, and builds a project of one 10-second video event.
        /// </summary>
        public void Start(string siteUrl, string appData)
        {
            Environment.SetEnvironmentVariable("VIDEOSITE_URL", siteUrl);
            myOwner = new Form();
            myOwner.ShowInTaskbar = false;
            IntPtr unused = myOwner.Handle;
            myEditor = new Editor(appData);
            myEditor.EchoLog = false;
            myEditor.DeviceHost.Owner = myOwner;

            DomainManager dm = new DomainManager();
            dm.Initialize(myEditor.VegasCOM);
            dm.AppInitialized(IntPtr.Zero, IntPtr.Zero);
            myEditor.DomainManager = dm;
            dm.InitCustomCommands(Editor.FirstCustomCommandID, Editor.LastCustomCommandID, false);
            myVegas = dm.GetVegas();

            Project project = myVegas.Project;
            project.Summary.Title = "Harbour at dawn";
            VideoTrack track = new VideoTrack(project, -1, null);
            project.Tracks.Add(track);
            track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(10));

            myTimer = new System.Windows.Forms.Timer();
            myTimer.Interval = 50;
            myTimer.Tick += HandleTick;
            myTimer.Start();
        }

        /// <summary>The commands the module hands out, as "category:name:display name".</summary>
        public string[] ModuleCommands()
        {
            ICustomCommandModule module = new Sony.Vegas.Publish.PublishModule();
            module.InitializeModule(myVegas);
            List<string> result = new List<string>();
            foreach (CustomCommand cmd in module.GetCustomCommands()) {
                result.Add(cmd.Category + ":" + cmd.Name + ":" + cmd.DisplayName);
                if (null == myCommand)
                    myCommand = cmd;
            }
            return result.ToArray();
        }

        /// <summary>Plans how the next dialogs are answered (see HandleTick), then invokes the command and pumps.</summary>
        public void Invoke(params string[] plan)
        {
            if (null == myCommand)
                ModuleCommands();
            foreach (string step in plan)
                myPlan.Enqueue(step);
            myCommand.InvokeCommand();
            Pump();
        }

        public string[] Transcript { get { return myTranscript.ToArray(); } }

        public string[] Categories()
        {
            object[] cats = (object[])Field(myCommand, "MediaCategories");
            if (null == cats)
                return null;
            List<string> result = new List<string>();
            foreach (object cat in cats)
                result.Add(Field(cat, "Term") + "=" + Field(cat, "Label"));
            return result.ToArray();
        }

        public string UploadFile { get { return (string)Field(myCommand, "UploadFile"); } }

        /// <summary>Runs the UI thread until the progress manager and the planned dialogs are done.</summary>
        public void Pump()
        {
            DateTime end = DateTime.Now.AddSeconds(60);
            int idle = 0;
            while (DateTime.Now < end && idle < 10) {
                Application.DoEvents();
                Thread.Sleep(20);
                idle = myEditor.DeviceHost.ProgressManager.IsBusy ? 0 : idle + 1;
            }
        }

        //----------------------------------------------------------------------
        // The dialogs, answered by plan: "upload" (fill the password, pick a category when none,
        // tags, private; OK), "upload-empty-title" (clear the title, note OK and the label, type a
        // title, note them again, cancel), "error:<button text>" (note the message, press it).
        // The upload status dialog is noted once its work completes, then closed.

        void HandleTick(object sender, EventArgs args)
        {
            foreach (Form form in new ArrayList(Application.OpenForms)) {
                if (!form.Visible)
                    continue;
                string type = form.GetType().Name;
                if ("UploadStatusDialog" == type && (bool)Field(form, "IsWorkComplete") && !myNoted.Contains(form)) {
                    myNoted.Add(form);
                    myTranscript.Add(string.Format("status: {0} | edit {1} | {2}", ((Label)Field(form, "ProgressLabel")).Text,
                        ((Button)Field(form, "EditButton")).Enabled ? "enabled" : "disabled", ((Button)Field(form, "CloseButton")).Text));
                    ((Button)Field(form, "CloseButton")).PerformClick();
                    continue;
                }
                string step = 0 == myPlan.Count ? "" : myPlan.Peek();
                if ("YouTubeErrorDialog" == type && !step.StartsWith("error:")) {
                    AnswerError(form, "Cancel"); // not planned: noted and cancelled
                    continue;
                }
                if ("YouTubeUploadDialog" == type && step.StartsWith("upload")) {
                    myPlan.Dequeue();
                    AnswerUpload(form, step);
                } else if ("YouTubeErrorDialog" == type && step.StartsWith("error:")) {
                    myPlan.Dequeue();
                    AnswerError(form, step.Substring(6));
                }
            }
        }
        readonly List<Form> myNoted = new List<Form>();

        void AnswerUpload(Form dlg, string step)
        {
            ComboBox combo = (ComboBox)Field(dlg, "CategoryCombo");
            myTranscript.Add(string.Format("upload: title '{0}' | {1} categories | size '{2}'",
                ((TextBox)Field(dlg, "TitleEntry")).Text, combo.Items.Count, ((Label)Field(dlg, "UploadSizeLabel")).Text));
            Button ok = (Button)Field(dlg, "OKButton");
            ((TextBox)Field(dlg, "UsernameEntry")).Text = User;
            ((TextBox)Field(dlg, "PasswordEntry")).Text = Password;
            if (0 > combo.SelectedIndex)
                combo.SelectedIndex = combo.FindStringExact("Travel & Events");
            ((TextBox)Field(dlg, "KeywordsEntry")).Text = "harbour, dawn ,boats";
            ((TextBox)Field(dlg, "DescriptionEntry")).Text = "Boats leaving the harbour.";
            ((RadioButton)Field(dlg, "PrivateButton")).Checked = true;
            if ("upload-empty-title" == step) {
                TextBox title = (TextBox)Field(dlg, "TitleEntry");
                title.Text = "";
                Label label = (Label)title.Tag;
                myTranscript.Add(string.Format("empty title: ok {0}, label {1}", ok.Enabled, label.ForeColor == Color.Red ? "red" : "plain"));
                title.Text = "Harbour";
                myTranscript.Add(string.Format("title typed: ok {0}, label {1}", ok.Enabled, label.ForeColor == Color.Red ? "red" : "plain"));
                ((Button)Field(dlg, "CancelUploadButton")).PerformClick();
                return;
            }
            myTranscript.Add("upload: ok " + ok.Enabled);
            ((Button)Field(dlg, ok.Enabled ? "OKButton" : "CancelUploadButton")).PerformClick();
        }

        void AnswerError(Form dlg, string buttonText)
        {
            List<string> buttons = new List<string>();
            Button press = null;
            foreach (Button b in AllButtons(dlg)) {
                buttons.Add(b.Text);
                if (b.Text == buttonText)
                    press = b;
            }
            myTranscript.Add(string.Format("error: {0} | {1} | {2}", dlg.Text, ((string)Prop(dlg, "ErrorMessage")).Replace("\n", " / "), string.Join(",", buttons.ToArray())));
            if (null != press)
                press.PerformClick();
            else
                dlg.Close();
        }

        static IEnumerable<Button> AllButtons(Control parent)
        {
            foreach (Control c in parent.Controls) {
                if (c is Button)
                    yield return (Button)c;
                foreach (Button b in AllButtons(c))
                    yield return b;
            }
        }

        static object Field(object o, string name)
        {
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        static object Prop(object o, string name)
        {
            return o.GetType().GetProperty(name).GetValue(o, null);
        }
    }
}
