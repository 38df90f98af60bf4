using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Xunit;

namespace Tests.P012
{
    [Collection("P012 UI")]
    public class ControlTests
    {
        [Fact]
        public void AHotSplitterResizesItsControlWithinItsParent()
        {
            using (Panel parent = new Panel())
            {
                parent.Size = new System.Drawing.Size(800, 400);
                Panel left = new Panel();
                left.Dock = DockStyle.Left;
                HotSplitter splitter = new HotSplitter();
                splitter.Dock = DockStyle.Left;
                parent.Controls.Add(splitter);
                parent.Controls.Add(left);
                splitter.ControlToResize = left;

                splitter.SplitPosition = 300;
                Assert.Equal(300, left.Width);
                splitter.SplitPosition = 5000;
                Assert.Equal(800 - splitter.Width, splitter.SplitPosition);
                Assert.Equal(800 - splitter.Width, left.Width);
            }
        }

        /// <summary>Shows a prompt box "Search" on the form, with the focus on a text box beside it.</summary>
        internal static PromptTextBox ShowPromptBoxUnfocused(Form form)
        {
            PromptTextBox box = new PromptTextBox();
            box.PromptText = "Search";
            box.TabIndex = 1;
            TextBox other = new TextBox();
            other.TabIndex = 0;
            form.Controls.Add(box);
            form.Controls.Add(other);
            form.Show();
            other.Focus();
            Application.DoEvents();
            return box;
        }

        [Fact]
        public void APromptTextBoxShowsItsPromptOnlyWhileEmpty()
        {
            using (Form form = new Form())
            {
                PromptTextBox box = ShowPromptBoxUnfocused(form);

                Assert.Equal(string.Empty, box.Text);
                Assert.Equal(box.PromptColor, box.ForeColor);
                box.Focus();
                Application.DoEvents();
                box.Text = "clips";
                Assert.Equal("clips", box.Text);
                Assert.Equal(5, box.TextLength);
                box.Blank();
                Assert.Equal(string.Empty, box.Text);
                Assert.Equal(0, box.TextLength);
            }
        }

        [Fact]
        public void TheWorkingDirListKeepsOneFolderTicked()
        {
            string a = Path.Combine(Path.GetTempPath(), "p012wd-a");
            string b = Path.Combine(Path.GetTempPath(), "p012wd-b");
            Directory.CreateDirectory(a);
            Directory.CreateDirectory(b);
            using (Form form = new Form())
            {
                WorkingDirList list = new WorkingDirList();
                form.Controls.Add(list);
                form.Show();
                list.SetWorkingDirs(new List<WorkingDir> { new WorkingDir(a), new WorkingDir(b) }, 0);
                ListView view = UiPump.Find<ListView>(list, null);

                Assert.Equal(2, view.Items.Count);
                Assert.EndsWith(" GB", view.Items[0].SubItems[1].Text);
                view.Items[1].Checked = true;
                Application.DoEvents();
                Assert.Equal(1, list.SelectedWorkingDir);
                Assert.False(view.Items[0].Checked);
            }
        }

        [Fact]
        public void TheSuiteToolBarAndTrackBarPaint()
        {
            using (Form form = new Form())
            {
                Sony.RaldaVo.Controls.ToolBar toolBar = new Sony.RaldaVo.Controls.ToolBar();
                toolBar.Buttons.Add(new ToolBarButton("Add"));
                Sony.RaldaVo.Controls.TrackBar trackBar = new Sony.RaldaVo.Controls.TrackBar();
                trackBar.Dock = DockStyle.Bottom;
                Sony.RaldaVo.Controls.Splitter splitter = new Sony.RaldaVo.Controls.Splitter();
                form.Controls.Add(trackBar);
                form.Controls.Add(splitter);
                form.Controls.Add(toolBar);
                Exception paintError = null;
                System.Threading.ThreadExceptionEventHandler onError = (s, e) => paintError = e.Exception;
                Application.ThreadException += onError;
                try
                {
                    form.Show();
                    form.Refresh();
                    Application.DoEvents();
                }
                finally
                {
                    Application.ThreadException -= onError;
                }

                Assert.Null(paintError);
                trackBar.Value = 5;
                Assert.Equal(5, trackBar.Value);
                Assert.True(toolBar.Height > 0);
            }
        }
    }
}
