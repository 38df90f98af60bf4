using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.Monitor3D
{
    /// <summary>
    /// The preview page of the device preferences: which display shows the preview, and the
    /// Monitor3DSettings options. The host hands it the settings from GetProperties through
    /// SetObjects, and Apply writes the controls back into them. Changes made by another writer
    /// (the preferences' Default button) are shown as they happen.
    /// </summary>
    public class PropertyPage : ManagedPropertyPage, IMessageRecipient
    {
        private class DisplayItem
        {
            public readonly string DeviceName;
            public readonly string Display;

            public DisplayItem(DisplayDeviceInfo info)
            {
                this.DeviceName = info.DeviceName;
                this.Display = info.PrimaryDevice ? (info.DeviceName + " " + DeviceModule.LRZ("PrimaryDisplay")) : info.DeviceName;
            }

            public override string ToString()
            {
                return this.Display;
            }
        }

        public PropertyPage(IVideoDeviceCallback callback)
            : base()
        {
            BackColor = Color.White;

            IHostApplication host = callback as IHostApplication;
            if (null != host)
            {
                IntPtr hfont = host.GetUIFont(FontID.FontInterface);
                if (IntPtr.Zero != hfont)
                {
                    this.Font = Font.FromHfont(hfont);
                }
            }

            myBiasBox.Minimum = 0;
            myBiasBox.Maximum = 15;

            foreach (DisplayDeviceInfo info in new DisplayDevices())
            {
                if (info.AttachedToDesktop && !info.MirroringDriver)
                {
                    myDisplayCombo.Items.Add(new DisplayItem(info));
                }
            }
        }

        protected override string PageTitle
        {
            get { return DeviceModule.LRZ("PageTitle"); }
        }

        protected override void OnLoad(EventArgs args)
        {
            if (myLoaded)
            {
                return;
            }
            myLoaded = true;

            base.OnLoad(args);

            myLayoutPanel.Dock = DockStyle.Fill;
            myLayoutPanel.ColumnCount = 2;
            myLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150.0f));
            myLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            myLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            Controls.Add(myLayoutPanel);

            AddLabel(DeviceModule.LRZ("lblDisplay"));
            myDisplayCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            myDisplayCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            myDisplayCombo.SelectedValueChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(myDisplayCombo);

            LoadCheckBox(myScaleToFitBox, DeviceModule.LRZ("chkScaleToFit"));
            LoadCheckBox(myDeinterlaceBox, DeviceModule.LRZ("chkDeinterlace"));
            LoadCheckBox(myAdjustLevelsBox, DeviceModule.LRZ("chkAdjustLevels"));
            LoadCheckBox(myVSyncBox, DeviceModule.LRZ("chkVSync"));
            LoadCheckBox(myHostGLSharingBox, DeviceModule.LRZ("chkHostGLSharing"));

            AddLabel(DeviceModule.LRZ("lblLatencyBias"));
            myBiasBox.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            myBiasBox.ValueChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(myBiasBox);
        }

        private void AddLabel(string text)
        {
            Label label = new Label();
            label.AutoSize = false;
            label.Text = text;
            label.Padding = new Padding(0, 6, 0, 0);
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            myLayoutPanel.Controls.Add(label);
        }

        private void LoadCheckBox(CheckBox box, string text)
        {
            box.FlatStyle = FlatStyle.System;
            box.Text = text;
            box.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            box.CheckedChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(box);
            myLayoutPanel.SetColumnSpan(box, 2);
        }

        private void HandlePageDirty(object sender, EventArgs args)
        {
            OnPageDirty();
        }

        /// <summary>
        /// Anything other than Monitor3DSettings leaves the page without settings.
        /// </summary>
        public override void SetObject(object obj)
        {
            if (null != mySettings)
            {
                mySettings.EndNotifications(this);
            }
            mySettings = obj as Monitor3DSettings;
            if (null != mySettings)
            {
                mySettings.BeginNotifications(this);
                using (IDisposable l = myIgnorePageDirty.Lock())
                {
                    ReadSettings(mySettings);
                }
            }
        }

        public override void Apply()
        {
            if (null == mySettings)
            {
                throw new ApplicationException("Apply called when mySettings is null");
            }
            WriteSettings(mySettings);

            base.Apply();
        }

        public void ReceiveMessage(IMessage msg)
        {
            // Our own writes in Apply are not read back.
            if (null == mySettings || myIgnoreSettingsMsgs.Locked)
            {
                return;
            }
            using (IDisposable l = myIgnorePageDirty.Lock())
            {
                ReadSettings(mySettings);
            }
        }

        private void ReadSettings(Monitor3DSettings settings)
        {
            // A display that is not attached now selects nothing; the device then falls back to
            // the first secondary display.
            myDisplayCombo.SelectedItem = null;
            foreach (DisplayItem item in myDisplayCombo.Items)
            {
                if (item.DeviceName == settings.DisplayID)
                {
                    myDisplayCombo.SelectedItem = item;
                    break;
                }
            }
            myScaleToFitBox.Checked = settings.ScaleToFit;
            myDeinterlaceBox.Checked = settings.EnableDeinterlace;
            myAdjustLevelsBox.Checked = settings.AdjustLevels;
            myVSyncBox.Checked = settings.EnableVSync;
            myHostGLSharingBox.Checked = settings.EnableHostGLSharing;
            myBiasBox.Value = Math.Min(settings.LatencyBias, myBiasBox.Maximum);
        }

        private void WriteSettings(Monitor3DSettings settings)
        {
            using (IDisposable l = myIgnoreSettingsMsgs.Lock())
            {
                DisplayItem display = myDisplayCombo.SelectedItem as DisplayItem;
                if (null != display)
                {
                    settings.DisplayID = display.DeviceName;
                }
                settings.ScaleToFit = myScaleToFitBox.Checked;
                settings.EnableDeinterlace = myDeinterlaceBox.Checked;
                settings.AdjustLevels = myAdjustLevelsBox.Checked;
                settings.EnableVSync = myVSyncBox.Checked;
                settings.EnableHostGLSharing = myHostGLSharingBox.Checked;
                settings.LatencyBias = (uint)myBiasBox.Value;
            }
        }

        private Monitor3DSettings mySettings;
        private bool myLoaded;
        private HandlerLock myIgnoreSettingsMsgs = new HandlerLock();

        private TableLayoutPanel myLayoutPanel = new TableLayoutPanel();
        private ComboBox myDisplayCombo = new ComboBox();
        private CheckBox myScaleToFitBox = new CheckBox();
        private CheckBox myDeinterlaceBox = new CheckBox();
        private CheckBox myAdjustLevelsBox = new CheckBox();
        private CheckBox myVSyncBox = new CheckBox();
        private CheckBox myHostGLSharingBox = new CheckBox();
        private NumericUpDown myBiasBox = new NumericUpDown();
    }
}
