using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Tests.P007
{
    /// <summary>
    /// Plays the user at modal dialogs a command opens on this thread: a WinForms timer looks at
    /// the open forms and hands the newest visible one to the next step in order. Message boxes
    /// and the folder picker are Mono's own forms (MessageBoxForm, CommonDialog's DialogForm):
    /// their text and dialog object are read from Mono's fields. A dialog no step takes within
    /// 3 s is closed and noted, so a test fails instead of hanging.
    /// </summary>
    public class DialogDriver : IDisposable
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        readonly List<Func<Form, bool>> mySteps = new List<Func<Form, bool>>();
        readonly Timer myTimer = new Timer();
        int myWaitTicks;

        /// <summary>Message box texts in the order shown; unexpected dialogs as "unexpected: ...".</summary>
        public readonly List<string> Shown = new List<string>();

        public DialogDriver()
        {
            myTimer.Interval = 100;
            myTimer.Tick += OnTick;
            myTimer.Start();
        }

        public int StepsLeft { get { return mySteps.Count; } }

        /// <summary>A step: true when it took the form (it is then done).</summary>
        public DialogDriver Then(Func<Form, bool> step)
        {
            mySteps.Add(step);
            return this;
        }

        /// <summary>Answers the next message box with the button of that text (Yes, No, OK).</summary>
        public DialogDriver Answer(string button)
        {
            return Then(delegate(Form form) {
                if (form.GetType().Name != "MessageBoxForm" || null == FindButton(form, button))
                    return false;
                Shown.Add((string)form.GetType().GetField("msgbox_text", Any).GetValue(form));
                FindButton(form, button).PerformClick();
                return true;
            });
        }

        /// <summary>Picks the folder in the next folder dialog and presses OK.</summary>
        public DialogDriver PickFolder(string path)
        {
            return Then(delegate(Form form) {
                FieldInfo owner = form.GetType().GetField("owner", Any);
                FolderBrowserDialog dialog = null == owner ? null : owner.GetValue(form) as FolderBrowserDialog;
                if (null == dialog)
                    return false;
                dialog.SelectedPath = path;
                FindButton(form, "OK").PerformClick();
                return true;
            });
        }

        public static Button FindButton(Control parent, string text)
        {
            foreach (Control c in parent.Controls)
                if (c is Button && c.Text == text)
                    return (Button)c;
            return null;
        }

        void OnTick(object sender, EventArgs e)
        {
            Form top = null;
            foreach (Form form in new List<Form>(EnumerateForms()))
                if (form.Visible && form.Modal)
                    top = form;
            if (null == top)
                return;
            // The step is taken off before it acts: an action that opens another modal dialog
            // returns only after that dialog was handled by a nested tick and the next step.
            if (0 < mySteps.Count) {
                Func<Form, bool> step = mySteps[0];
                mySteps.RemoveAt(0);
                if (step(top)) {
                    myWaitTicks = 0;
                    return;
                }
                mySteps.Insert(0, step);
            }
            if (++myWaitTicks < 30)
                return;
            myWaitTicks = 0;
            object text = top.GetType().GetField("msgbox_text", Any);
            Shown.Add("unexpected: " + top.Text + " " + (null == text ? "" : ((FieldInfo)text).GetValue(top)));
            top.DialogResult = DialogResult.Cancel;
        }

        static IEnumerable<Form> EnumerateForms()
        {
            foreach (Form form in Application.OpenForms)
                yield return form;
        }

        public void Dispose()
        {
            myTimer.Stop();
            myTimer.Dispose();
        }
    }
}
