using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Xunit;

namespace Tests.P012
{
    [Collection("P012 UI")]
    public class MessageBoxClickTests
    {
        /// <summary>True when a click in the middle of the control lands in the form and on that control.</summary>
        static bool Clickable(Form form, Control control)
        {
            Point p = form.PointToClient(control.PointToScreen(new Point(control.Width / 2, control.Height / 2)));
            if (!form.ClientRectangle.Contains(p))
                return false;
            Control hit = form;
            for (Control child; null != (child = hit.GetChildAtPoint(p)); hit = child)
                p = child.PointToClient(hit.PointToScreen(p));
            return hit == control;
        }

        [Fact]
        public void TheButtonsAndTheCheckboxOfTheBoxLieWhereTheMouseReachesThem()
        {
            using (Form owner = new Form())
            {
                owner.Show();
                List<string> reached = new List<string>();
                Timer timer = new Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f is MessageBoxCustomForm && f.Visible)
                        {
                            timer.Stop();
                            foreach (string text in new[] { "Yes", "No", "Cancel" })
                                reached.Add(text + " " + Clickable(f, UiPump.Find<System.Windows.Forms.Button>(f, text)));
                            reached.Add("checkbox " + Clickable(f, UiPump.Find<CheckBox>(f, null)));
                            UiPump.Find<System.Windows.Forms.Button>(f, "No").PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
                bool doNotAsk = false;

                MessageBoxCustomResult result = MessageBoxCustom.Show(owner, "Delete the selected tags?", "Delete Tags",
                    "the tags: Holiday", "Don't ask me again", ref doNotAsk,
                    MessageBoxCustomButtons.YesNoCancel, MessageBoxCustomIcon.Question, MessageBoxCustomMode.Modal);
                timer.Dispose();

                Assert.Equal(new[] { "Yes True", "No True", "Cancel True", "checkbox True" }, reached.ToArray());
                Assert.Equal(MessageBoxCustomResult.No, result);
            }
        }
    }
}
