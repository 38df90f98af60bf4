using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.Decklink;
using Sony.RaldaVo.ExternalVideoDevice;
using Xunit;

namespace Tests.P001
{
    public class PropertyPageTests
    {
        // The card's settings as its device module kept them: the keys the page reads and writes,
        // grouped by the mode flags 1 preview, 2 print, 4 capture.
        static Settings CardSettings()
        {
            Settings s = new Settings();
            s.InitInt32("PreviewVideoFormatID", 1, (int)SDIVideoConfigID.HD_1080_5994i);
            s.InitBool("PreviewFormatLock", 1, false);
            s.InitBool("PreviewUse10Bit", 1, false);
            s.InitUInt32("PreviewBias", 1, 0);
            s.InitInt32("PrintVideoFormatID", 2, (int)SDIVideoConfigID.HD_1080_5994i);
            s.InitInt32("PrintAudioFormatID", 2, (int)SDIAudioConfigID.Hz48000_16_2);
            s.InitBool("PrintUse10Bit", 2, false);
            s.InitDouble("RecEngageDelay", 2, 0.0);
            s.InitInt32("CaptureVideoFormatID", 4, (int)SDIVideoConfigID.HD_1080_5994i);
            s.InitInt32("CaptureAudioFormatID", 4, (int)SDIAudioConfigID.Hz48000_16_2);
            s.InitBool("CaptureUse10Bit", 4, false);
            s.InitInt32("CaptureTimecodeSource", 4, (int)TimecodeSource.RS422);
            s.InitInt32("CaptureTimecodeOffsetFrames", 4, 0);
            return s;
        }

        class Site : IPropertyPageSite
        {
            public int DirtyCount;
            public int OnStatusChange(PROPPAGESTATUS dwFlags) { DirtyCount++; return 0; }
            public int GetLocaleID(out IntPtr lcid) { lcid = new IntPtr(1033); return 0; }
            public int GetPageContainer(out object unknown) { unknown = null; return 1; }
            public int TranslateAccelerator(IntPtr pMsg) { return 1; }
        }

        static PropertyPage CreatePage(DeviceMode mode)
        {
            PropertyPage page = new PropertyPage();
            page.Initialize(1033, mode);
            page.AddVideoConfigID(SDIVideoConfigID.HD_1080_5994i);
            page.AddVideoConfigID(SDIVideoConfigID.HD_720_5994p);
            page.AddAudioConfigID(SDIAudioConfigID.Hz48000_16_2);
            page.AddAudioConfigID(SDIAudioConfigID.Hz48000_24_8);
            page.Enable10Bit(true);
            return page;
        }

        // Hands the settings over the way 010's device preferences do: a raw ISettings pointer
        // through SetObjects, then Activate inside a host window.
        static void Activate(IPropertyPage page, Site site, ISettings settings, Control host)
        {
            IntPtr unk = Marshal.GetComInterfaceForObject(settings, typeof(ISettings));
            try
            {
                page.SetPageSite(site);
                page.SetObjects(1, new IntPtr[] { unk });
                RECT rc = new RECT();
                rc.Rectangle = host.ClientRectangle;
                page.Activate(host.Handle, ref rc, false);
            }
            finally
            {
                Marshal.Release(unk);
            }
        }

        static T[] Find<T>(Control page) where T : Control
        {
            return page.Controls[0].Controls.OfType<T>().ToArray();
        }

        [Fact]
        public void CapturePageShowsEditsAndAppliesSettings()
        {
            Settings settings = CardSettings();
            settings.SetInt32("CaptureVideoFormatID", 4, (int)SDIVideoConfigID.HD_720_5994p);
            settings.SetInt32("CaptureTimecodeSource", 4, (int)TimecodeSource.VITC);
            settings.SetInt32("CaptureTimecodeOffsetFrames", 4, 3);

            using (Form host = new Form())
            {
                host.Show();
                PropertyPage page = CreatePage(DeviceMode.Capture);
                Site site = new Site();
                Activate(page, site, settings, host);
                Application.DoEvents();

                ComboBox[] combos = Find<ComboBox>(page);        // video, audio, timecode source
                NumericUpDown offset = Find<NumericUpDown>(page).Single();
                Assert.Equal("HD_720_5994p", combos[0].Text);
                Assert.Equal("VITC (video)", combos[2].Text);
                Assert.Equal(3m, offset.Value);
                Assert.Contains(Find<Label>(page), l => l.Text == "Capture format");
                Assert.Equal(1, ((IPropertyPage)page).IsPageDirty());   // S_FALSE: reading is no edit

                combos[0].SelectedIndex = 0;
                combos[1].SelectedIndex = 1;
                offset.Value = -12;
                Assert.Equal(0, ((IPropertyPage)page).IsPageDirty());
                Assert.Equal(1, site.DirtyCount);

                ((IPropertyPage)page).Apply();
                Assert.Equal((int)SDIVideoConfigID.HD_1080_5994i, settings.GetInt32("CaptureVideoFormatID", 4));
                Assert.Equal((int)SDIAudioConfigID.Hz48000_24_8, settings.GetInt32("CaptureAudioFormatID", 4));
                Assert.Equal(-12, settings.GetInt32("CaptureTimecodeOffsetFrames", 4));
                Assert.Equal((int)TimecodeSource.VITC, settings.GetInt32("CaptureTimecodeSource", 4));
                Assert.Equal(1, ((IPropertyPage)page).IsPageDirty());
                ((IPropertyPage)page).Deactivate();
            }
        }

        [Fact]
        public void PreviewPageFollowsAnotherWritersChange()
        {
            Settings settings = CardSettings();
            using (Form host = new Form())
            {
                host.Show();
                PropertyPage page = CreatePage(DeviceMode.Preview);
                Activate(page, new Site(), settings, host);
                RadioButton locked = Find<RadioButton>(page)[1];
                Assert.False(locked.Checked);

                // The device (or another page) changes the store: the page re-reads it.
                settings.SetBool("PreviewFormatLock", 1, true);
                settings.SetUInt32("PreviewBias", 1, 4);
                Assert.True(locked.Checked);
                Assert.Equal(4m, Find<NumericUpDown>(page).Single().Value);

                // Its own Apply writes the preview group only.
                Find<CheckBox>(page).Single().Checked = true;
                ((IPropertyPage)page).Apply();
                Assert.True(settings.GetBool("PreviewUse10Bit", 1));
                Assert.False(settings.GetBool("CaptureUse10Bit", 4));
            }
        }

        [Fact]
        public void ApplyWithoutSettingsThrows()
        {
            PropertyPage page = CreatePage(DeviceMode.Print);
            Assert.Throws<ApplicationException>(() => page.Apply());
        }
    }
}
