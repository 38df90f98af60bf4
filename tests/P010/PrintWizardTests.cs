using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SimulatedDeck;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P010
{
    public class PrintWizardTests
    {
        /// <summary>
        /// The wizard with a project of a fixed length; Next is pressed by a timer inside the
        /// modal loop, and each page's title is noted.
        /// </summary>
        class TestPrintWizard : Sony.Capture.PrintWizard
        {
            public readonly List<string> Pages = new List<string>();
            ISMPTETimecode myStart;

            protected override bool AllowMultichannelMapping() { return false; }
            protected override long GetSelectionTime() { return 0; }
            protected override long GetProjectTime() { return 10 * 10000000L; }
            protected override void InitTestPatternOptions() { myAllowTestPattern = false; }
            protected override DialogResult ShowMultichannelMappingDialog(IWin32Window parentWindow) { return DialogResult.Cancel; }
            protected override string ShowSelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet) { return null; }
            protected override IWin32Window GetOwnerWindow() { return null; }
            protected override string GetShortAppName() { return "Editor"; }
            protected override ISMPTETimecode PreferredStartTime { get { return myStart; } set { myStart = value; } }
            protected override SMPTEType GetCurrentAppSmpteType() { return SMPTEType.EBU; }

            public void PressNext()
            {
                if (null == ActivePage)
                    return;
                Pages.Add(Text);
                HandleNextClick(this, EventArgs.Empty);
            }
        }

        [Fact]
        public void WizardWalksPagesWithSimulatedDeckAndFinishes()
        {
            SimulatedDeviceHost host = new SimulatedDeviceHost();
            SimulatedDevice deck = new SimulatedDevice(Guid.NewGuid(), "Simulated deck");
            SimulatedDeviceController controller = new SimulatedDeviceController(host, deck);

            using (TestPrintWizard wizard = new TestPrintWizard())
            using (Timer timer = new Timer())
            {
                wizard.SelectedDeviceID = deck.DeviceID;
                timer.Interval = 100;
                timer.Tick += delegate { if (wizard.Visible) wizard.PressNext(); };
                timer.Start();

                wizard.DoDialog(controller);
                timer.Stop();

                Assert.Equal(DialogResult.OK, wizard.DialogResult);
                Assert.Equal(4, wizard.Pages.Count);
                Assert.Same(deck, controller.Print.Selected);
                Assert.True(controller.Print.IsLoaded());
                Assert.Equal(PrintMode.ManualPre, wizard.PrintModeToUse);
            }
        }
    }
}
