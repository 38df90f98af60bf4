/*
 * Builds a settings page whose controls depend on one of three device modes, and moves values
 * between those controls and a settings object. The host calls Initialize first to set the
 * culture, mode and numeric ranges, then AddVideoConfigID, AddAudioConfigID and Enable10Bit to
 * fill the choices; OnLoad then lays out only the controls for that mode. SetObject attaches a
 * settings object, subscribes to its change messages and copies its values into the controls. User
 * edits mark the page dirty, and Apply writes the controls back. Reads and writes use
 * mode-specific key names with a flag of 1, 2 or 4 for Preview, Print or Capture, and a lock makes
 * ReceiveMessage skip notifications raised by the page's own writes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo.Decklink
{
    /// <summary>
    /// One instance serves a single mode, fixed by Initialize; every layout, read and write path
    /// branches on that mode.
    /// </summary>
    public class PropertyPage : ManagedPropertyPage, IDecklinkPropertyPage, IMessageRecipient
    {
        /// <summary>
        /// Looks up a localized string in the assembly's resources for the culture last set by
        /// Initialize. ResourceManager.GetString returns null for a missing key, and the key itself
        /// is then returned, so an untranslated enum name such as "HD_1080_5994i" is shown as that
        /// identifier.
        /// </summary>
        public static string LRZ(string rezName)
        {
            string value = RC.GetString(rezName, theCultureInfo);
            return (null == value) ? rezName : value;
        }

        #region UI item classes
        /// <summary>
        /// Combo entry that pairs a video config ID with its localized text; the combo displays it
        /// through ToString, and reads and writes match on ConfigID rather than on list position.
        /// </summary>
        private class VideoFormatItem
        {
            public readonly SDIVideoConfigID ConfigID;
            public readonly string Display;

            public VideoFormatItem(SDIVideoConfigID id)
            {
                this.ConfigID = id;
                // The text is resolved once, at construction, so the culture in effect when the
                // item is added is the one shown; Initialize must therefore run before
                // AddVideoConfigID.
                this.Display = PropertyPage.VideoConfigIDToString(id);
            }

            public override string ToString()
            {
                return this.Display;
            }
        }

        /// <summary>
        /// Audio counterpart of VideoFormatItem; its text is likewise fixed when the item is
        /// created.
        /// </summary>
        private class AudioFormatItem
        {
            public readonly SDIAudioConfigID ConfigID;
            public readonly string Display;

            public AudioFormatItem(SDIAudioConfigID id)
            {
                this.ConfigID = id;
                this.Display = PropertyPage.AudioConfigIDToString(id);
            }

            public override string ToString()
            {
                return this.Display;
            }
        }

        /// <summary>
        /// Combo entry for a timecode source; selection is matched on Source, so the combo's order
        /// RS422, VITC, HANC need not follow the enum's numeric order.
        /// </summary>
        private class TimecodeSourceItem
        {
            public readonly TimecodeSource Source;
            public readonly string Display;

            public TimecodeSourceItem(TimecodeSource source)
            {
                this.Source = source;
                this.Display = PropertyPage.TimecodeSourceToString(source);
            }

            public override string ToString()
            {
                return this.Display;
            }
        }
        #endregion

        #region Construction and Initialization

        public PropertyPage()
            : base()
        {
            BackColor = Color.White;
        }

        /// <summary>
        /// Must be called before the IDs are added and before OnLoad. It sets the shared culture
        /// used by LRZ and the mode that decides which controls are built and which keys are read
        /// and written.
        /// </summary>
        public void Initialize(int lcid, DeviceMode mode)
        {
            // theCultureInfo is static, so this changes localization for every instance of the
            // page, not just this one.
            theCultureInfo = new CultureInfo(lcid);
            this.DeviceMode = mode;
            if (mode == DeviceMode.Preview)
            {
                this.Height = 220;
            }

            // These ranges bound the values ReadSettings may load: NumericUpDown.Value throws if
            // given a number outside Minimum..Maximum, so a stored bias of 20 or an offset of 150
            // would fail.
            myBiasBox.Minimum = 0;
            myBiasBox.Maximum = 15;

            myRecBox.Minimum = 0;
            myRecBox.Maximum = 15;
            // With one decimal place and a 0.5 step, the box spins through 0, 0.5, 1.0 … 15.0. The
            // decimal value is converted to a double when written.
            myRecBox.DecimalPlaces = 1;
            myRecBox.Increment = 0.5m;

            myTCOffsetBox.Minimum = -100;
            myTCOffsetBox.Maximum = 100;

            // Timecode sources exist only in Capture mode; in the other modes the combo stays
            // empty and is never placed on the page.
            if (DeviceMode.Capture == mode)
            {
                myTCSourceCombo.Items.Add(new TimecodeSourceItem(TimecodeSource.RS422));
                myTCSourceCombo.Items.Add(new TimecodeSourceItem(TimecodeSource.VITC));
                myTCSourceCombo.Items.Add(new TimecodeSourceItem(TimecodeSource.HANC));
            }
        }

        public void AddVideoConfigID(SDIVideoConfigID id)
        {
            VideoFormatItem videoItem = new VideoFormatItem(id);
            myVideoFormatCombo.Items.Add(videoItem);
        }

        public void AddAudioConfigID(SDIAudioConfigID id)
        {
            AudioFormatItem audioItem = new AudioFormatItem(id);
            myAudioFormatCombo.Items.Add(audioItem);
        }

        /// <summary>
        /// Holds myIgnorePageDirty's lock while changing the box, as SetObject does around
        /// ReadSettings. Disabling also clears the check, so WriteSettings stores false for the
        /// 10-bit key and ReadSettings leaves the box alone while it is disabled.
        /// </summary>
        public void Enable10Bit(bool enabled)
        {
            using (IDisposable l = myIgnorePageDirty.Lock())
            {
                myUse10BitCheckBox.Enabled = enabled;
                if (!enabled)
                {
                    myUse10BitCheckBox.Checked = false;
                }
            }
        }
        #endregion

        #region UI Creation and Load
        /// <summary>
        /// myLoaded keeps the layout from being built twice if OnLoad is raised again; a second
        /// pass would add every control and event handler a second time.
        /// </summary>
        protected override void OnLoad(EventArgs args)
        {
            if (myLoaded)
            {
                return;
            }
            myLoaded = true;

            base.OnLoad(args);

            myLayoutPanel.Dock = DockStyle.Fill;
            // Three columns: a fixed 120-pixel label column, a stretching middle column and a
            // fixed 110-pixel column. With AddRows, each added control takes the next free cell
            // left to right and starts a new row once the third column is filled.
            myLayoutPanel.ColumnCount = 3;
            myLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 120.0f));
            myLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100.0f));
            myLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110.0f));
            myLayoutPanel.GrowStyle = TableLayoutPanelGrowStyle.AddRows;
            myLayoutPanel.Margin = new Padding(4, 8, 4, 4);
            Controls.Add(myLayoutPanel);

            if (DeviceMode.Preview == this.DeviceMode)
            {
                OnLoadPreview();
            }
            else if (DeviceMode.Print == this.DeviceMode)
            {
                OnLoadPrint();
            }
            else if (DeviceMode.Capture == this.DeviceMode)
            {
                OnLoadCapture();
            }
        }

        /// <summary>
        /// Column spans per row add up to 3, so each row is filled before the next begins. The
        /// header spans 3, the video label 1 plus the combo 2, each radio button and the 10-bit box
        /// 3, and the bias label 2 plus the number box in the third column.
        /// </summary>
        private void OnLoadPreview()
        {
            AddLabel(LRZ("lblDefaultPreviewFormat"), 3);

            Label videoLabel = AddLabel(LRZ("lblVideo"), 1);
            videoLabel.Margin = IndentMargin;

            LoadFormatCombo(myVideoFormatCombo);

            // Both radio buttons are added directly to the same layout panel, so WinForms treats
            // them as one group and checking one unchecks the other.
            LoadButton(myPreviewFormatUnlockButton, LRZ("btnPreviewFormatUnlock"));
            myPreviewFormatUnlockButton.Margin = IndentMargin;

            LoadButton(myPreviewFormatLockButton, LRZ("btnPreviewFormatLock"));
            myPreviewFormatLockButton.Margin = IndentMargin;
            
            LoadButton(myUse10BitCheckBox, LRZ("btnUse10Bit"));
            myUse10BitCheckBox.Margin = IndentMargin;

            AddLabel(LRZ("lblPreviewBias"), 2);
            LoadNumeric(myBiasBox);
        }

        /// <summary>
        /// Rows: the header; video label and combo; audio label and combo; the 10-bit box; the
        /// timecode source label (span 2) with its combo in the 110-pixel column; and the offset
        /// label (span 2) with its number box.
        /// </summary>
        private void OnLoadCapture()
        {
            AddLabel(LRZ("lblCaptureFormat"), 3);

            Label videoLabel = AddLabel(LRZ("lblVideo"), 1);
            videoLabel.Margin = IndentMargin;

            LoadFormatCombo(myVideoFormatCombo);

            Label audioLabel = AddLabel(LRZ("lblAudio"), 1);
            audioLabel.Margin = IndentMargin;
            LoadFormatCombo(myAudioFormatCombo);

            LoadButton(myUse10BitCheckBox, LRZ("btnUse10Bit"));
            myUse10BitCheckBox.Margin = IndentMargin;

            AddLabel(LRZ("lblTimecodeSource"), 2);

            // Set up by hand here rather than through LoadFormatCombo, because this combo sits
            // alone in the third column without a column span.
            myTCSourceCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            myTCSourceCombo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            myTCSourceCombo.SelectedValueChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(myTCSourceCombo);

            AddLabel(LRZ("lblTCOffset"), 2);

            LoadNumeric(myTCOffsetBox);
        }

        /// <summary>
        /// Same grid as Capture, with the rec engage delay box in place of the timecode rows.
        /// </summary>
        private void OnLoadPrint()
        {
            AddLabel(LRZ("lblPrintFormat"), 3);

            Label videoLabel = AddLabel(LRZ("lblVideo"), 1);
            videoLabel.Margin = IndentMargin;

            LoadFormatCombo(myVideoFormatCombo);

            Label audioLabel = AddLabel(LRZ("lblAudio"), 1);
            audioLabel.Margin = IndentMargin;

            LoadFormatCombo(myAudioFormatCombo);

            LoadButton(myUse10BitCheckBox, LRZ("btnUse10Bit"));
            myUse10BitCheckBox.Margin = IndentMargin;

            AddLabel(LRZ("lblRecEngageDelay"), 2);

            LoadNumeric(myRecBox);
        }
        #endregion

        #region UI helper methods
        /// <summary>
        /// Adds the label at the next free cell. A span of 1 needs no SetColumnSpan call, because
        /// that is the default; the 6-pixel top padding lines the text up with the taller input
        /// controls beside it.
        /// </summary>
        private Label AddLabel(String labelText, int colSpan)
        {
            Label label = new Label();
            label.AutoSize = false;
            label.Text = labelText;
            label.Padding = new System.Windows.Forms.Padding(0, 6, 0, 0);
            label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            myLayoutPanel.Controls.Add(label);

            if (1 < colSpan)
            {
                myLayoutPanel.SetColumnSpan(label, colSpan);
            }

            return label;
        }

        /// <summary>
        /// Serves both the radio buttons and the checkbox, since both derive from ButtonBase.
        /// Click, not CheckedChanged, marks the page dirty, so only user clicks do so and setting
        /// Checked from code does not.
        /// </summary>
        private void LoadButton(ButtonBase btn, String text)
        {
            btn.FlatStyle = FlatStyle.System;
            btn.AutoSize = false;
            btn.Text = text;
            btn.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            btn.Click += HandlePageDirty;
            myLayoutPanel.Controls.Add(btn);
            myLayoutPanel.SetColumnSpan(btn, 3);
        }

        /// <summary>
        /// The 52-pixel left margin and right anchor push the box against the right edge of its
        /// 110-pixel column.
        /// </summary>
        private void LoadNumeric(NumericUpDown box)
        {
            box.AutoSize = false;
            box.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            box.Margin = new Padding(52, 2,  2, 2);
            box.ValueChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(box);
        }

        /// <summary>
        /// SelectedValueChanged also fires when ReadSettings sets SelectedItem from code, which is
        /// why SetObject and Enable10Bit wrap their updates in myIgnorePageDirty's lock.
        /// </summary>
        private void LoadFormatCombo(ComboBox combo)
        {
            combo.DropDownStyle = ComboBoxStyle.DropDownList;
            combo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            combo.SelectedValueChanged += HandlePageDirty;
            myLayoutPanel.Controls.Add(combo);
            myLayoutPanel.SetColumnSpan(combo, 2);
        }

        private static string VideoConfigIDToString(SDIVideoConfigID id)
        {
            return LRZ(id.ToString());
        }

        private static string AudioConfigIDToString(SDIAudioConfigID id)
        {
            return LRZ(id.ToString());
        }

        private static string TimecodeSourceToString(TimecodeSource source)
        {
            return LRZ(source.ToString());
        }

        /// <summary>
        /// Reads the stored integer, casts it to the enum and selects the matching item. If no
        /// added item has that ID, for example because the format was never passed to
        /// AddVideoConfigID, the current selection is left as it was.
        /// </summary>
        private void UpdateVideoFormatSelection(ISettingsEx settings, string name, uint flags)
        {
            int formatInt = 0;
            mySettings.GetInt32(name, flags, out formatInt);
            SDIVideoConfigID format = (SDIVideoConfigID)formatInt;
            foreach (VideoFormatItem item in myVideoFormatCombo.Items)
            {
                if (item.ConfigID == format)
                {
                    myVideoFormatCombo.SelectedItem = item;
                    break;
                }
            }
        }

        private void UpdateAudioFormatSelection(ISettingsEx settings, string name, uint flags)
        {
            int formatInt = 0;
            mySettings.GetInt32(name, flags, out formatInt);
            SDIAudioConfigID format = (SDIAudioConfigID)formatInt;
            foreach (AudioFormatItem item in myAudioFormatCombo.Items)
            {
                if (item.ConfigID == format)
                {
                    myAudioFormatCombo.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Only Capture mode fills this combo. The hard-coded flag 4 and key name match the Capture
        /// branch of ReadSettings and WriteSettings.
        /// </summary>
        private void UpdateTimecodeSourceSelection(ISettingsEx settings)
        {
            if (DeviceMode.Capture != this.DeviceMode)
            {
                return;
            }

            int sourceInt = 0;
            mySettings.GetInt32("CaptureTimecodeSource", 4, out sourceInt);
            TimecodeSource source = (TimecodeSource)sourceInt;
            foreach (TimecodeSourceItem item in myTCSourceCombo.Items)
            {
                if (item.Source == source)
                {
                    myTCSourceCombo.SelectedItem = item;
                    break;
                }
            }
        }
        #endregion

        #region Win32 Property Page management

        /// <summary>
        /// Stops notifications from the previous settings object before replacing it, so messages
        /// from the old object no longer trigger ReadSettings. An object that is not a Settings
        /// leaves mySettings null, and a later Apply then throws.
        /// </summary>
        public override void SetObject(object pUnk)
        {
            if (null != mySettings)
            {
                mySettings.EndNotifications(this);
            }
            mySettings = pUnk as Settings;
            if (null != mySettings)
            {
                mySettings.BeginNotifications(this);

                // The controls are filled while myIgnorePageDirty is locked; their change events
                // call HandlePageDirty, and loading values should not count as a user edit.
                using (IDisposable l = myIgnorePageDirty.Lock())
                {
                    ReadSettings(mySettings);
                }
            }
        }

        /// <summary>
        /// Settings are written before the base Apply runs. SetObject must have supplied a Settings
        /// object first.
        /// </summary>
        public override void Apply()
        {
            if (null == mySettings)
            {
                throw new ApplicationException("Apply called when mySettings is null");
            }
            WriteSettings(mySettings);

            base.Apply();
        }

        #endregion

        #region IMessageRecipient interface
        /// <summary>
        /// Any settings change outside the page's own writes reloads every control for the current
        /// mode, replacing unapplied edits with the stored values.
        /// </summary>
        public void ReceiveMessage(IMessage msg)
        {
            if (null == mySettings)
            {
                return;
            }
            //  if we are saving, ignore any messages
            if (this.myIgnoreSettingsMsgs.Locked)
            {
                return;
            }
            ReadSettings(mySettings);
        }
        #endregion
        #region External event handlers

        //
        //  Normal control inputs
        //
        private void HandlePageDirty(object sender, EventArgs args)
        {
            // Shared handler for every input control's change or click event.
            OnPageDirty();
        }
        #endregion

        #region Settings management

        /// <summary>
        /// Each Update helper reads one typed value by name and flag and assigns it straight to the
        /// control.
        /// </summary>
        private void UpdateCheckbox(ISettingsEx settings, CheckBox box, string name, uint flags)
        {
            bool val = false;
            settings.GetBool(name, flags, out val);
            box.Checked = val;
        }

        private void UpdateNumeric(ISettingsEx settings, NumericUpDown box, string name, uint flags)
        {
            Int32 val = 0;
            settings.GetInt32(name, flags, out val);
            box.Value = val;
        }

        private void UpdateNumericU(ISettingsEx settings, NumericUpDown box, string name, uint flags)
        {
            uint val = 0;
            settings.GetUInt32(name, flags, out val);
            box.Value = val;
        }

        /// <summary>
        /// The stored double becomes a decimal for the box; 2.5 loads as 2.5m, shown as "2.5"
        /// because DecimalPlaces is 1.
        /// </summary>
        private void UpdateNumericD(ISettingsEx settings, NumericUpDown box, string name, uint flags)
        {
            double seconds = 0;
            settings.GetDouble(name, flags, out seconds);

            box.Value = Convert.ToDecimal(seconds);
        }

        /// <summary>
        /// Chooses the key names and flag from the mode. A mode outside the three cases reads
        /// nothing.
        /// </summary>
        protected void ReadSettings(ISettingsEx settings)
        {
            uint flags;
            if (DeviceMode.Preview == this.DeviceMode)
            {
                flags = 1;

                this.UpdateVideoFormatSelection(settings, "PreviewVideoFormatID", flags);

                // The two radio buttons are set explicitly as complements, so exactly one is
                // checked whatever the stored value.
                bool locked = false;
                settings.GetBool("PreviewFormatLock", flags, out locked);
                myPreviewFormatLockButton.Checked = locked;
                myPreviewFormatUnlockButton.Checked = !locked;

                // Skipped while 10-bit is disabled, so a stored true cannot re-check a box that
                // Enable10Bit cleared.
                if (myUse10BitCheckBox.Enabled)
                {
                    UpdateCheckbox(settings, myUse10BitCheckBox, "PreviewUse10Bit", flags);
                }
                UpdateNumericU(settings, myBiasBox, "PreviewBias", flags);
            }
            else if (DeviceMode.Print == this.DeviceMode)
            {
                flags = 2;

                this.UpdateVideoFormatSelection(settings, "PrintVideoFormatID", flags);

                this.UpdateAudioFormatSelection(settings, "PrintAudioFormatID", flags);

                if (myUse10BitCheckBox.Enabled)
                {
                    UpdateCheckbox(settings, myUse10BitCheckBox, "PrintUse10Bit", flags);
                }

                UpdateNumericD(settings, myRecBox, "RecEngageDelay", flags);
            }
            else if (DeviceMode.Capture == this.DeviceMode)
            {
                flags = 4;

                this.UpdateVideoFormatSelection(settings, "CaptureVideoFormatID", flags);

                this.UpdateAudioFormatSelection(settings, "CaptureAudioFormatID", flags);

                if (myUse10BitCheckBox.Enabled)
                {
                    UpdateCheckbox(settings, myUse10BitCheckBox, "CaptureUse10Bit", flags);
                }

                UpdateTimecodeSourceSelection(settings);

                UpdateNumeric(settings, myTCOffsetBox, "CaptureTimecodeOffsetFrames", flags);
            }
        }

        /// <summary>
        /// Holds myIgnoreSettingsMsgs' lock for the whole write, so ReceiveMessage ignores the
        /// notifications each setter may raise. The try/finally releases the lock even if a setter
        /// throws.
        /// </summary>
        protected void WriteSettings(ISettingsEx settings)
        {
            HandlerLock l = this.myIgnoreSettingsMsgs.Lock();
            try
            {
                uint flags;
                if (DeviceMode.Preview == this.DeviceMode)
                {
                    flags = 1;

                    // An empty combo or one with no selection writes nothing, leaving the stored
                    // format unchanged.
                    VideoFormatItem viditem = myVideoFormatCombo.SelectedItem as VideoFormatItem;
                    if (null != viditem)
                    {
                        settings.SetInt32("PreviewVideoFormatID", flags, (int)viditem.ConfigID);
                    }
                    settings.SetBool("PreviewFormatLock", flags, myPreviewFormatLockButton.Checked);

                    settings.SetBool("PreviewUse10Bit", flags, myUse10BitCheckBox.Checked);
                    // The decimal is converted to UInt32; the box has no decimal places and a
                    // range of 0 to 15, so for example 7 is stored as 7.
                    settings.SetUInt32("PreviewBias", flags, (UInt32)myBiasBox.Value);
                }
                else if (DeviceMode.Print == this.DeviceMode)
                {
                    flags = 2;

                    VideoFormatItem viditem = myVideoFormatCombo.SelectedItem as VideoFormatItem;
                    if (null != viditem)
                    {
                        settings.SetInt32("PrintVideoFormatID", flags, (int)viditem.ConfigID);
                    }

                    AudioFormatItem aidItem = myAudioFormatCombo.SelectedItem as AudioFormatItem;
                    if (null != aidItem)
                    {
                        settings.SetInt32("PrintAudioFormatID", flags, (int)aidItem.ConfigID);
                    }

                    settings.SetBool("PrintUse10Bit", flags, myUse10BitCheckBox.Checked);

                    // A delay of 2.5 in the box is stored as the double 2.5, matching
                    // UpdateNumericD on the read side.
                    settings.SetDouble("RecEngageDelay", flags, System.Convert.ToDouble(myRecBox.Value));
                }
                else if (DeviceMode.Capture == this.DeviceMode)
                {
                    flags = 4;

                    VideoFormatItem viditem = myVideoFormatCombo.SelectedItem as VideoFormatItem;
                    if (null != viditem)
                    {
                        settings.SetInt32("CaptureVideoFormatID", flags, (int)viditem.ConfigID);
                    }

                    AudioFormatItem aidItem = myAudioFormatCombo.SelectedItem as AudioFormatItem;
                    if (null != aidItem)
                    {
                        settings.SetInt32("CaptureAudioFormatID", flags, (int)aidItem.ConfigID);
                    }

                    settings.SetBool("CaptureUse10Bit", flags, myUse10BitCheckBox.Checked);

                    TimecodeSourceItem tcSrcItem = myTCSourceCombo.SelectedItem as TimecodeSourceItem;
                    if (null != tcSrcItem)
                    {
                        settings.SetInt32("CaptureTimecodeSource", flags, (int)tcSrcItem.Source);
                    }

                    // The decimal is cast to int; the box shows whole numbers from -100 to 100, so
                    // for example -12 is stored as -12.
                    settings.SetInt32("CaptureTimecodeOffsetFrames", flags, (int)myTCOffsetBox.Value);
                }
            }
            finally
            {
                if (null != l)
                {
                    ((IDisposable)l).Dispose();
                }
            }
        }
        #endregion

        #region Member variables

        //
        //  Overall bits for settings
        //
        private Settings mySettings;
        /// <summary>
        /// Resources are looked up in the assembly that contains this code, and every instance
        /// shares them through LRZ.
        /// </summary>
        private static ResourceManager RC = new ResourceManager("DecklinkVideoProperties", Assembly.GetExecutingAssembly());
        /// <summary>
        /// Defaults to the UI culture until Initialize replaces it with the culture for the given
        /// LCID.
        /// </summary>
        protected static CultureInfo theCultureInfo = CultureInfo.CurrentUICulture;

        //  UI management flags
        private bool myLoaded;
        /// <summary>
        /// Holds -1 until Initialize sets the mode. OnLoad, ReadSettings and WriteSettings branch
        /// on this field and do nothing if it matches none of Preview, Print and Capture.
        /// </summary>
        private DeviceMode DeviceMode = (DeviceMode)(-1);

        //  UI layout
        private TableLayoutPanel myLayoutPanel = new TableLayoutPanel();

        //  UI elements
        private ComboBox myVideoFormatCombo = new ComboBox();
        /// <summary>
        /// Only Print and Capture place this combo on the page; in Preview it is never added or
        /// read.
        /// </summary>
        private ComboBox myAudioFormatCombo = new ComboBox();
        private CheckBox myUse10BitCheckBox = new CheckBox();
        private CheckBox myUsePSFCheckBox = new CheckBox();
        /// <summary>
        /// Only Preview places these radio buttons; together they hold the PreviewFormatLock value.
        /// </summary>
        private RadioButton myPreviewFormatUnlockButton = new RadioButton();
        private RadioButton myPreviewFormatLockButton = new RadioButton();

        /// <summary>
        /// Each number box is shown in one mode only: bias in Preview, rec engage delay in Print
        /// and timecode offset in Capture.
        /// </summary>
        private NumericUpDown myBiasBox = new NumericUpDown();
        private NumericUpDown myRecBox = new NumericUpDown();
        private ComboBox myTCSourceCombo = new ComboBox();
        private NumericUpDown myTCOffsetBox = new NumericUpDown();

        //  UI layout
        private Padding IndentMargin = new System.Windows.Forms.Padding(12, 2, 2, 2);

        //  Suppresses settings notifications while writing
        protected HandlerLock myIgnoreSettingsMsgs = new HandlerLock();

        #endregion
    }

    /// <summary>
    /// Values run VITC 0, HANC 1, RS422 2 and are stored as these integers under
    /// "CaptureTimecodeSource".
    /// </summary>
    public enum TimecodeSource
    {
        VITC = 0,
        HANC = (VITC + 1),
        RS422 = (HANC + 1),
    }

    /// <summary>
    /// Members are stored as their integer values through SetInt32 and matched by equality on read.
    /// Their names are also the resource keys for the text shown in the combo.
    /// </summary>
    public enum SDIAudioConfigID
    {
        Hz48000_16_2 = 842031475,
        Hz48000_16_4 = 875585907,
        Hz48000_16_6 = 909140339,
        Hz48000_16_8 = 942694771,
        Hz48000_16_10 = 808542579,
        Hz48000_16_12 = 842097011,
        Hz48000_16_14 = 875651443,
        Hz48000_16_16 = 909205875,
        Hz48000_24_2 = 842031464,
        Hz48000_24_4 = 875585896,
        Hz48000_24_6 = 909140328,
        Hz48000_24_8 = 942694760,
        Hz48000_24_10 = 808542568,
        Hz48000_24_12 = 842097000,
        Hz48000_24_14 = 875651432,
        Hz48000_24_16 = 909205864,
    };

    /// <summary>
    /// As with the audio IDs, the numbers are stored and compared as integers, and the names serve
    /// as resource keys for the combo text.
    /// </summary>
    public enum SDIVideoConfigID
    {
        SD_5994i = 959801715,
        SD_WS_5994i = 959801719,
        SD_5000i = 808806771,
        SD_WS_5000i = 808806775,
        HD_720_6000p = 808874088,
        HD_720_5994p = 959803496,
        HD_720_5000p = 808808552,
        HD_720_3000p = 808677480,
        HD_720_2997p = 959606888,
        HD_720_2500p = 892498024,
        HD_720_2400p = 875720808,
        HD_720_2397p = 858943592,
        HD_1080_6000p = 808874056,
        HD_1080_5994p = 959803464,
        HD_1080_5000p = 808808520,
        HD_1080_6000i = 808872264,
        HD_1080_5994i = 959801672,
        HD_1080_5000i = 808806728,
        HD_1080_3000p = 808677448,
        HD_1080_2997p = 959606856,
        HD_1080_2500p = 892497992,
        HD_1080_2400p = 875720776,
        HD_1080_2397p = 858943560,
        DV_5994i = 959805028,
        DV_5000i = 808810084,
        DV_WS_5994i = 959805047,
        DV_WS_5000i = 808810103,
        IMX_5994i = 959805549,
        IMX_WS_5994i = 959805559,
        HDV_1080_5000i = 808806724,
    }

    //
    //  COM interface definitions
    //
    [ComImport, Guid("5AB7FB5D-A4E7-4a33-B888-1FA66D92FC64"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDecklinkPropertyPage
    {
        /// <summary>
        /// For a ComImport interface, member order fixes each method's slot after IUnknown, so
        /// these declarations must stay in this order.
        /// </summary>
        void Initialize([In] int lcid, [In] DeviceMode mode);
        void AddVideoConfigID([In] SDIVideoConfigID id);
        void AddAudioConfigID([In] SDIAudioConfigID id);
        /// <summary>
        /// The flag crosses the boundary as a 4-byte Win32 BOOL, not a 1-byte value.
        /// </summary>
        void Enable10Bit([In, MarshalAs(UnmanagedType.Bool)] bool enabled);
    }
}
