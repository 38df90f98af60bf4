/*
 * Three modal WinForms dialogs that read and return settings through their callers.
 * UICaptureFolders loads the controller's UIState capture folders and active index into a
 * WorkingDirList. It writes them back only when OK is clicked, and it stores the dialog size every
 * time it closes. UIClipOverwriteQuery needs NewClip and ExistingClip set before it loads, and it
 * reports a choice to overwrite or rename plus an apply-to-all flag. UICustomMarkerFilter links
 * each checkbox to a Marker.MarkerType flag through its Tag, and converts between the checked
 * boxes and one combined bitmask.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.ExternalVideoDevice;
using System;
using Button = System.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;

namespace Sony.RaldaVo.XDCAMExp
{
  /// <summary>
  /// A form for selecting a collection of capture folders.
  /// </summary>
  public class UICaptureFolders : Form
  {
    /// <summary>
    /// Source and destination of the dialog's state: its UIState is read in the constructor,
    /// written on OK, and written again on closing.
    /// </summary>
    private Controller m_controller;
    private System.ComponentModel.IContainer components;
    private Button btnCancel;
    private Button btnOK;
    private WorkingDirList workingDirList1;

    public UICaptureFolders(Controller c)
    {
      m_controller = c;

      // Must run before the lines below, because it creates workingDirList1.
      InitializeComponent();

      // Service methods for the WorkingDirList 
      // control perform UI look and feel tasks.
      workingDirList1.SetToolBarImages(
        UISharedResources.GetInstance().VegasMainToolBarImageList,
        UISharedResources.GetInstance().VegasMainToolBarImageListHot,
        UISharedResources.GetInstance().VegasMainToolBarImageListDisabled,
        23,
        17);

      // "Browse for XDCAM Cache folder"
      ResourceFactory rf = ResourceFactory.GetInstance();
      // InitializeComponent sets this text to an empty string, so this assignment only takes
      // effect because it comes after that call.
      this.workingDirList1.AddFolderTitleText =
        rf.GetString("browseForXDCAMCacheFolder");

      // Restore the last user setting for the dialog's size.
      if (m_controller.UIState.CaptureFoldersDialogSize != Size.Empty)
        this.Size = m_controller.UIState.CaptureFoldersDialogSize;

      // Set the list control's data, which should be UIState.
      List<WorkingDir> list =
        new List<WorkingDir>(m_controller.UIState.CaptureFolders.Folders);
      // A new list is built from Folders, so adding or removing folders in the control leaves
      // UIState's collection untouched unless btnOK_Click assigns it back. Cancel therefore
      // discards those list changes.
      workingDirList1.SetWorkingDirs(list,
        m_controller.UIState.CaptureFolders.ActiveIndex);
    }

    private void btnOK_Click(object sender, System.EventArgs e)
    {
      // Set controller properties.
      m_controller.UIState.CaptureFolders.Folders =
        workingDirList1.WorkingDirs;
      // The control's selected entry becomes the active index that the constructor passes back in
      // next time.
      m_controller.UIState.CaptureFolders.ActiveIndex =
        workingDirList1.SelectedWorkingDir;

      // Setting DialogResult on a modal form closes it and returns OK to the ShowDialog caller.
      DialogResult = DialogResult.OK;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
      // Runs for OK, Cancel and the title-bar close alike, so the size is always saved. The
      // constructor restores it unless it equals Size.Empty.
      base.OnClosing(e);

      // Store off the user's set size for the next instantiation.
      m_controller.UIState.CaptureFoldersDialogSize = this.Size;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(UICaptureFolders));
      this.btnCancel = new Button();
      this.btnOK = new Button();
      this.workingDirList1 = new WorkingDirList();
      this.SuspendLayout();
      // 
      // btnCancel
      // 
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      // 
      // btnOK
      // 
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // workingDirList1
      // 
      this.workingDirList1.AddFolderTitleText = "";
      resources.ApplyResources(this.workingDirList1, "workingDirList1");
      this.workingDirList1.Name = "workingDirList1";
      // 
      // UICaptureFolders
      // 
      this.AcceptButton = this.btnOK;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.workingDirList1);
      this.Controls.Add(this.btnOK);
      this.Controls.Add(this.btnCancel);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UICaptureFolders";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = SizeGripStyle.Hide;
      this.ResumeLayout(false);
    }
  }

  /// <summary>
  /// A form for querying the user,
  /// if there is a clip naming collision,
  /// to determine what action to take
  /// </summary>
  public class UIClipOverwriteQuery : Form
  {
    private ResourceFactory m_rf;
    /// <summary>
    /// Together with m_existingClip, this must be set through the properties before the form loads,
    /// or OnLoad throws.
    /// </summary>
    private Clip m_newClip;
    private Clip m_existingClip;
    private System.ComponentModel.IContainer components;
    private Button btnOK;
    private Label labelInstructions;
    private RadioButton rbOverwriteClip;
    private RadioButton rbRenameClip;
    private CheckBox cbApplyActionToAll;
    private Button btnCancel;

    public UIClipOverwriteQuery()
    {
      m_rf = ResourceFactory.GetInstance();
      InitializeComponent();
    }

    public Clip NewClip
    {
      get { return m_newClip; }
      set { m_newClip = value; }
    }

    public Clip ExistingClip
    {
      get { return m_existingClip; }
      set { m_existingClip = value; }
    }

    public ClipOverwriteQueryResult QueryResult
    {
      get
      {
        // When neither radio button is checked, the result is Unknown. This can happen if the form
        // is closed through Cancel or Escape before a choice is made.
        if (rbOverwriteClip.Checked)
          return ClipOverwriteQueryResult.Overwrite;
        else if (rbRenameClip.Checked)
          return ClipOverwriteQueryResult.Rename;

        return ClipOverwriteQueryResult.Unknown;
      }
    }

    /// <summary>
    /// Reflects the checkbox state whatever button closed the form, so callers should read it only
    /// after an OK result.
    /// </summary>
    public bool ApplyResultToAll
    {
      get { return cbApplyActionToAll.Checked; }
    }

    protected override void OnLoad(System.EventArgs e)
    {
      base.OnLoad(e);

      // The check happens at load rather than at construction, so both clips can be assigned
      // between new and ShowDialog.
      if (m_newClip == null || m_existingClip == null)
      {
        throw new System.ArgumentException(
          "Must provide new and existing clips " +
          "for clip overwrite query.");
      }

      this.labelInstructions.Text =
        m_rf.GetString("clipOverwriteQueryInstructions",
          m_newClip.Name, m_existingClip.Name);

      this.rbOverwriteClip.Text = m_rf.GetString(
        "overwriteClipOption", m_existingClip.Name);

      // The suggested name is only shown in the option text. The dialog itself renames nothing,
      // and the caller acts on QueryResult.
      string newClipName =
        m_existingClip.GenerateNewNameToAvoidCollision();

      this.rbRenameClip.Text = m_rf.GetString(
        "renameClipOption", m_existingClip.Name, newClipName);

      UpdateOKButton();
    }

    private void rbOverwriteClip_CheckedChanged(
      object sender, System.EventArgs e)
    {
      UpdateOKButton();
    }

    private void rbRenameClip_CheckedChanged(
      object sender, System.EventArgs e)
    {
      UpdateOKButton();
    }

    private void btnOK_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = DialogResult.OK;
    }

    private void btnCancel_Click(object sender, System.EventArgs e)
    {
      this.DialogResult = DialogResult.Cancel;
    }

    private void UpdateOKButton()
    {
      // Keeps OK disabled until one option is chosen, so an OK result always comes with Overwrite
      // or Rename.
      btnOK.Enabled = rbOverwriteClip.Checked || rbRenameClip.Checked;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(UIClipOverwriteQuery));
      this.btnOK = new Button();
      this.labelInstructions = new Label();
      this.rbOverwriteClip = new RadioButton();
      this.rbRenameClip = new RadioButton();
      this.cbApplyActionToAll = new CheckBox();
      this.btnCancel = new Button();
      this.SuspendLayout();
      // 
      // btnOK
      // 
      this.btnOK.AccessibleDescription = null;
      this.btnOK.AccessibleName = null;
      resources.ApplyResources(this.btnOK, "btnOK");
      this.btnOK.BackgroundImage = null;
      this.btnOK.Font = null;
      this.btnOK.Name = "btnOK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // labelInstructions
      // 
      this.labelInstructions.AccessibleDescription = null;
      this.labelInstructions.AccessibleName = null;
      resources.ApplyResources(this.labelInstructions, "labelInstructions");
      this.labelInstructions.Font = null;
      this.labelInstructions.Name = "labelInstructions";
      // 
      // rbOverwriteClip
      // 
      this.rbOverwriteClip.AccessibleDescription = null;
      this.rbOverwriteClip.AccessibleName = null;
      resources.ApplyResources(this.rbOverwriteClip, "rbOverwriteClip");
      this.rbOverwriteClip.BackgroundImage = null;
      this.rbOverwriteClip.Font = null;
      this.rbOverwriteClip.Name = "rbOverwriteClip";
      this.rbOverwriteClip.TabStop = true;
      this.rbOverwriteClip.UseVisualStyleBackColor = true;
      this.rbOverwriteClip.CheckedChanged +=
        new System.EventHandler(this.rbOverwriteClip_CheckedChanged);
      // 
      // rbRenameClip
      // 
      this.rbRenameClip.AccessibleDescription = null;
      this.rbRenameClip.AccessibleName = null;
      resources.ApplyResources(this.rbRenameClip, "rbRenameClip");
      this.rbRenameClip.BackgroundImage = null;
      this.rbRenameClip.Font = null;
      this.rbRenameClip.Name = "rbRenameClip";
      this.rbRenameClip.TabStop = true;
      this.rbRenameClip.UseVisualStyleBackColor = true;
      this.rbRenameClip.CheckedChanged +=
        new System.EventHandler(this.rbRenameClip_CheckedChanged);
      // 
      // cbApplyActionToAll
      // 
      this.cbApplyActionToAll.AccessibleDescription = null;
      this.cbApplyActionToAll.AccessibleName = null;
      resources.ApplyResources(this.cbApplyActionToAll, "cbApplyActionToAll");
      this.cbApplyActionToAll.BackgroundImage = null;
      this.cbApplyActionToAll.Font = null;
      this.cbApplyActionToAll.Name = "cbApplyActionToAll";
      this.cbApplyActionToAll.UseVisualStyleBackColor = true;
      // 
      // btnCancel
      // 
      this.btnCancel.AccessibleDescription = null;
      this.btnCancel.AccessibleName = null;
      resources.ApplyResources(this.btnCancel, "btnCancel");
      this.btnCancel.BackgroundImage = null;
      this.btnCancel.DialogResult = DialogResult.Cancel;
      this.btnCancel.Font = null;
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // UIClipOverwriteQuery
      // 
      this.AcceptButton = this.btnOK;
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.CancelButton = this.btnCancel;
      this.Controls.Add(this.btnCancel);
      this.Controls.Add(this.cbApplyActionToAll);
      this.Controls.Add(this.rbRenameClip);
      this.Controls.Add(this.rbOverwriteClip);
      this.Controls.Add(this.labelInstructions);
      this.Controls.Add(this.btnOK);
      this.Font = null;
      this.Icon = null;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UIClipOverwriteQuery";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = SizeGripStyle.Hide;
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }

  /// <summary>
  /// A form for selecting a custom marker filter for an XDCAM EX JOG.
  /// </summary>
  internal class UICustomMarkerFilter : Form
  {
    /// <summary>
    /// Built lazily by CheckBoxes on first use and then reused.
    /// </summary>
    private List<CheckBox> m_checkBoxes;
    private System.ComponentModel.IContainer components;
    private Button m_okButton;
    private Button m_cancelButton;
    private GroupBox m_groupBox;
    private CheckBox m_flash;
    private CheckBox m_shotMark2;
    private CheckBox m_shotMark1;
    private CheckBox m_recordEnd;
    private CheckBox m_recordStart;
    private CheckBox m_whiteBalanceChange;
    private CheckBox m_gainChange;
    private CheckBox m_shutterSpeedChange;
    private CheckBox m_filterChange;
    private CheckBox m_overAudioLimiter;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="controller">The controller that invoked this dialog.</param>
    internal UICustomMarkerFilter(Controller controller)
    {
      InitializeComponent();

      // Set the form icon to match the parent's icon.
      Icon formIcon = NativeWin32.GetWindowTitleIcon(controller.AppFrameWindow);
      // The parent's icon is used only when one is found; otherwise the icon stays null as set in
      // InitializeComponent.
      if (formIcon != null)
        this.Icon = formIcon;

      // Each Tag holds the flag its checkbox stands for. MarkerFilter's getter and setter both
      // cast Tag to Marker.MarkerType, so every box in m_groupBox needs one.
      m_overAudioLimiter.Tag = Marker.MarkerType.OverAudioLimiter;
      m_whiteBalanceChange.Tag = Marker.MarkerType.WhiteBalanceChange;
      m_gainChange.Tag = Marker.MarkerType.GainChange;
      m_shutterSpeedChange.Tag = Marker.MarkerType.ShutterSpeedChange;
      m_filterChange.Tag = Marker.MarkerType.FilterChange;
      m_flash.Tag = Marker.MarkerType.Flash;
      m_shotMark2.Tag = Marker.MarkerType.ShotMark2;
      m_shotMark1.Tag = Marker.MarkerType.ShotMark1;
      m_recordEnd.Tag = Marker.MarkerType.RecEnd;
      m_recordStart.Tag = Marker.MarkerType.RecStart;
    }

    /// <summary>
    /// Marker filter for the selection of markers.
    /// </summary>
    internal Marker.MarkerType MarkerFilter
    {
      get
      {
        // Starts at zero, so no checked boxes yields 0. If only RecStart and RecEnd are checked,
        // the result is RecStart | RecEnd.
        Marker.MarkerType markerFilter = 0;

        foreach (CheckBox checkBox in CheckBoxes)
        {
          if (checkBox.Checked)
          {
            markerFilter |= (Marker.MarkerType)checkBox.Tag;
          }
        }

        return markerFilter;
      }
      set
      {
        foreach (CheckBox checkBox in CheckBoxes)
        {
          // A box is checked when its flag's bits overlap value. Assigning 0 unchecks every box,
          // and assigning the getter's own result restores the same checks.
          checkBox.Checked =
            0L != ((ulong)value & ((ulong)(Marker.MarkerType)(checkBox.Tag)));
        }
      }
    } // MarkerFilter

    /// <summary>
    /// List of checkboxes on the form for simplified management.
    /// </summary>
    private List<CheckBox> CheckBoxes
    {
      get
      {
        if (m_checkBoxes == null)
        {
          m_checkBoxes = new List<CheckBox>();

          // Grab all of the CheckBox controls.
          Control.ControlCollection cc = m_groupBox.Controls;
          // The foreach casts every child of m_groupBox to CheckBox, so adding any other control
          // type to the group box would throw InvalidCastException here.
          foreach (CheckBox cb in cc)
          {
            m_checkBoxes.Add(cb);
          }
        }
        return m_checkBoxes;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources =
        new System.ComponentModel.ComponentResourceManager(typeof(UICustomMarkerFilter));
      this.m_okButton = new Button();
      this.m_cancelButton = new Button();
      this.m_groupBox = new GroupBox();
      this.m_overAudioLimiter = new CheckBox();
      this.m_whiteBalanceChange = new CheckBox();
      this.m_gainChange = new CheckBox();
      this.m_shutterSpeedChange = new CheckBox();
      this.m_filterChange = new CheckBox();
      this.m_flash = new CheckBox();
      this.m_shotMark2 = new CheckBox();
      this.m_shotMark1 = new CheckBox();
      this.m_recordEnd = new CheckBox();
      this.m_recordStart = new CheckBox();
      this.m_groupBox.SuspendLayout();
      this.SuspendLayout();
      // 
      // m_okButton
      // 
      this.m_okButton.AccessibleDescription = null;
      this.m_okButton.AccessibleName = null;
      resources.ApplyResources(this.m_okButton, "m_okButton");
      this.m_okButton.BackgroundImage = null;
      this.m_okButton.DialogResult = DialogResult.OK;
      this.m_okButton.Font = null;
      this.m_okButton.Name = "m_okButton";
      this.m_okButton.UseVisualStyleBackColor = true;
      // 
      // m_cancelButton
      // 
      this.m_cancelButton.AccessibleDescription = null;
      this.m_cancelButton.AccessibleName = null;
      resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
      this.m_cancelButton.BackgroundImage = null;
      this.m_cancelButton.DialogResult = DialogResult.Cancel;
      this.m_cancelButton.Font = null;
      this.m_cancelButton.Name = "m_cancelButton";
      this.m_cancelButton.UseVisualStyleBackColor = true;
      // 
      // m_groupBox
      // 
      this.m_groupBox.AccessibleDescription = null;
      this.m_groupBox.AccessibleName = null;
      resources.ApplyResources(this.m_groupBox, "m_groupBox");
      this.m_groupBox.BackgroundImage = null;
      this.m_groupBox.Controls.Add(this.m_overAudioLimiter);
      this.m_groupBox.Controls.Add(this.m_whiteBalanceChange);
      this.m_groupBox.Controls.Add(this.m_gainChange);
      this.m_groupBox.Controls.Add(this.m_shutterSpeedChange);
      this.m_groupBox.Controls.Add(this.m_filterChange);
      this.m_groupBox.Controls.Add(this.m_flash);
      this.m_groupBox.Controls.Add(this.m_shotMark2);
      this.m_groupBox.Controls.Add(this.m_shotMark1);
      this.m_groupBox.Controls.Add(this.m_recordEnd);
      this.m_groupBox.Controls.Add(this.m_recordStart);
      this.m_groupBox.FlatStyle = FlatStyle.System;
      this.m_groupBox.Font = null;
      this.m_groupBox.Name = "m_groupBox";
      this.m_groupBox.TabStop = false;
      // 
      // m_overAudioLimiter
      // 
      this.m_overAudioLimiter.AccessibleDescription = null;
      this.m_overAudioLimiter.AccessibleName = null;
      resources.ApplyResources(this.m_overAudioLimiter, "m_overAudioLimiter");
      this.m_overAudioLimiter.BackgroundImage = null;
      this.m_overAudioLimiter.Font = null;
      this.m_overAudioLimiter.Name = "m_overAudioLimiter";
      this.m_overAudioLimiter.UseVisualStyleBackColor = true;
      // 
      // m_whiteBalanceChange
      // 
      this.m_whiteBalanceChange.AccessibleDescription = null;
      this.m_whiteBalanceChange.AccessibleName = null;
      resources.ApplyResources(this.m_whiteBalanceChange, "m_whiteBalanceChange");
      this.m_whiteBalanceChange.BackgroundImage = null;
      this.m_whiteBalanceChange.Font = null;
      this.m_whiteBalanceChange.Name = "m_whiteBalanceChange";
      this.m_whiteBalanceChange.UseVisualStyleBackColor = true;
      // 
      // m_gainChange
      // 
      this.m_gainChange.AccessibleDescription = null;
      this.m_gainChange.AccessibleName = null;
      resources.ApplyResources(this.m_gainChange, "m_gainChange");
      this.m_gainChange.BackgroundImage = null;
      this.m_gainChange.Font = null;
      this.m_gainChange.Name = "m_gainChange";
      this.m_gainChange.UseVisualStyleBackColor = true;
      // 
      // m_shutterSpeedChange
      // 
      this.m_shutterSpeedChange.AccessibleDescription = null;
      this.m_shutterSpeedChange.AccessibleName = null;
      resources.ApplyResources(this.m_shutterSpeedChange, "m_shutterSpeedChange");
      this.m_shutterSpeedChange.BackgroundImage = null;
      this.m_shutterSpeedChange.Font = null;
      this.m_shutterSpeedChange.Name = "m_shutterSpeedChange";
      this.m_shutterSpeedChange.UseVisualStyleBackColor = true;
      // 
      // m_filterChange
      // 
      this.m_filterChange.AccessibleDescription = null;
      this.m_filterChange.AccessibleName = null;
      resources.ApplyResources(this.m_filterChange, "m_filterChange");
      this.m_filterChange.BackgroundImage = null;
      this.m_filterChange.Font = null;
      this.m_filterChange.Name = "m_filterChange";
      this.m_filterChange.UseVisualStyleBackColor = true;
      // 
      // m_flash
      // 
      this.m_flash.AccessibleDescription = null;
      this.m_flash.AccessibleName = null;
      resources.ApplyResources(this.m_flash, "m_flash");
      this.m_flash.BackgroundImage = null;
      this.m_flash.Font = null;
      this.m_flash.Name = "m_flash";
      this.m_flash.UseVisualStyleBackColor = true;
      // 
      // m_shotMark2
      // 
      this.m_shotMark2.AccessibleDescription = null;
      this.m_shotMark2.AccessibleName = null;
      resources.ApplyResources(this.m_shotMark2, "m_shotMark2");
      this.m_shotMark2.BackgroundImage = null;
      this.m_shotMark2.Font = null;
      this.m_shotMark2.Name = "m_shotMark2";
      this.m_shotMark2.UseVisualStyleBackColor = true;
      // 
      // m_shotMark1
      // 
      this.m_shotMark1.AccessibleDescription = null;
      this.m_shotMark1.AccessibleName = null;
      resources.ApplyResources(this.m_shotMark1, "m_shotMark1");
      this.m_shotMark1.BackgroundImage = null;
      this.m_shotMark1.Font = null;
      this.m_shotMark1.Name = "m_shotMark1";
      this.m_shotMark1.UseVisualStyleBackColor = true;
      // 
      // m_recordEnd
      // 
      this.m_recordEnd.AccessibleDescription = null;
      this.m_recordEnd.AccessibleName = null;
      resources.ApplyResources(this.m_recordEnd, "m_recordEnd");
      this.m_recordEnd.BackgroundImage = null;
      this.m_recordEnd.Font = null;
      this.m_recordEnd.Name = "m_recordEnd";
      this.m_recordEnd.UseVisualStyleBackColor = true;
      // 
      // m_recordStart
      // 
      this.m_recordStart.AccessibleDescription = null;
      this.m_recordStart.AccessibleName = null;
      resources.ApplyResources(this.m_recordStart, "m_recordStart");
      this.m_recordStart.BackgroundImage = null;
      this.m_recordStart.Font = null;
      this.m_recordStart.Name = "m_recordStart";
      this.m_recordStart.UseVisualStyleBackColor = true;
      // 
      // UICustomMarkerFilter
      // 
      this.AcceptButton = this.m_okButton;
      this.AccessibleDescription = null;
      this.AccessibleName = null;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = AutoScaleMode.Font;
      this.BackgroundImage = null;
      this.CancelButton = this.m_cancelButton;
      this.Controls.Add(this.m_groupBox);
      this.Controls.Add(this.m_cancelButton);
      this.Controls.Add(this.m_okButton);
      this.Font = null;
      this.FormBorderStyle = FormBorderStyle.FixedDialog;
      this.Icon = null;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "UICustomMarkerFilter";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.m_groupBox.ResumeLayout(false);
      this.m_groupBox.PerformLayout();
      this.ResumeLayout(false);
    }
  } // UICustomMarkerFilter
}
