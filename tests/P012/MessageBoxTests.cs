using System;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Xunit;

namespace Tests.P012
{
    [Collection("P012 UI")]
    public class MessageBoxTests
    {
        [Fact]
        public void TheCustomMessageBoxAnswersWithTheButtonPressedAndTheCheckbox()
        {
            using (Form owner = new Form())
            {
                owner.Show();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms)
                    {
                        if (f is MessageBoxCustomForm)
                        {
                            timer.Stop();
                            UiPump.Find<CheckBox>(f, "Do not ask again").Checked = true;
                            UiPump.Find<System.Windows.Forms.Button>(f, "No").PerformClick();
                            return;
                        }
                    }
                };
                timer.Start();
                bool doNotAsk = false;

                MessageBoxCustomResult result = MessageBoxCustom.Show(owner, "Remove the items?", "Media",
                    null, "Do not ask again", ref doNotAsk,
                    MessageBoxCustomButtons.YesNo, MessageBoxCustomIcon.Question, MessageBoxCustomMode.Inline);
                timer.Dispose();

                Assert.Equal(MessageBoxCustomResult.No, result);
                Assert.True(doNotAsk);
            }
        }

        [Fact]
        public void LocalisedStringsComeFromTheCallingAssemblyOrFallBackToTheirId()
        {
            long nanos = SfNano.SFNANOS_PER_HOUR + 2 * SfNano.SFNANOS_PER_MINUTE + 3 * SfNano.SFNANOS_PER_SECOND + 4 * SfNano.SFNANOS_PER_MILLISECOND;

            // SfNano reads its format from the kernel's own string table.
            Assert.Equal("01:02:03.004", new SfNano(nanos).ToString());
            // This assembly has no such string: the id comes back.
            Assert.Equal("noSuchString", ResourceFactory.GetInstance().GetString("noSuchString", 42));
        }
    }
}
