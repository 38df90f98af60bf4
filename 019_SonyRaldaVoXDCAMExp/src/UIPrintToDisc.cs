using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.Vegas;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Export to disc: the source is the project rendered through an MXF template, or a file the
	/// user picks. OK asks the disc in the device (PutToDiscWorkerPhase1) for the next free clip
	/// name and checks it is writable; only then does the dialog close with OK.
	/// </summary>
	public class UIPrintToDisc : Form
	{
		public enum InputSource
		{
			RenderFromTimeline,
			ExistingFile,
		}

		private Controller m_controller;
		private ResourceFactory m_rf;
		private RenderArgs m_renderArgs;
		private string m_nextClipFileName = string.Empty;
		private RadioButton rbRender;
		private RadioButton rbExistingFile;
		private ComboBox comboTemplate;
		private TextBox tbExistingFile;
		private System.Windows.Forms.Button btnBrowse;
		private CheckBox cbDeleteRendered;
		private Label labelDevice;
		private System.Windows.Forms.Button btnDevice;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public UIPrintToDisc(Controller c)
		{
			m_controller = c;
			m_rf = ResourceFactory.GetInstance();
			InitializeComponent();
			FillTemplates();
			rbExistingFile.Checked = (comboTemplate.Items.Count == 0);
			rbRender.Checked = !rbExistingFile.Checked;
			cbDeleteRendered.Checked = m_controller.UIState.PrintToDiscDeleteRenderedFile;
			UpdateControls();
		}

		public InputSource Source
		{
			get { return rbRender.Checked ? InputSource.RenderFromTimeline : InputSource.ExistingFile; }
			set
			{
				rbRender.Checked = (value == InputSource.RenderFromTimeline);
				rbExistingFile.Checked = !rbRender.Checked;
			}
		}

		public string ExistingFilePath
		{
			get { return tbExistingFile.Text; }
			set { tbExistingFile.Text = value; }
		}

		/// <summary>Set once OK has passed: the template and the temporary output file.</summary>
		public RenderArgs RenderArgs
		{
			get { return m_renderArgs; }
		}

		/// <summary>The name the clip gets on the disc, e.g. "C0004.MXF".</summary>
		public string NextClipFileName
		{
			get { return m_nextClipFileName; }
		}

		/// <summary>Only a file rendered for the export is deleted; a file the user picked stays.</summary>
		public bool DeleteRenderedFileAfterPrint
		{
			get { return rbRender.Checked && cbDeleteRendered.Checked; }
		}

		private void InitializeComponent()
		{
			rbRender = new RadioButton();
			rbRender.Location = new Point(12, 12);
			rbRender.Size = new Size(200, 20);
			rbRender.Text = m_rf.GetString("printToDiscRenderOption");
			rbRender.CheckedChanged += (s, e) => UpdateControls();
			comboTemplate = new ComboBox();
			comboTemplate.DropDownStyle = ComboBoxStyle.DropDownList;
			comboTemplate.Location = new Point(30, 36);
			comboTemplate.Size = new Size(360, 21);
			cbDeleteRendered = new CheckBox();
			cbDeleteRendered.Location = new Point(30, 62);
			cbDeleteRendered.Size = new Size(360, 20);
			cbDeleteRendered.Text = m_rf.GetString("printToDiscDeleteRendered");
			rbExistingFile = new RadioButton();
			rbExistingFile.Location = new Point(12, 90);
			rbExistingFile.Size = new Size(200, 20);
			rbExistingFile.Text = m_rf.GetString("printToDiscFileOption");
			rbExistingFile.CheckedChanged += (s, e) => UpdateControls();
			tbExistingFile = new TextBox();
			tbExistingFile.Location = new Point(30, 114);
			tbExistingFile.Size = new Size(280, 20);
			tbExistingFile.TextChanged += (s, e) => UpdateControls();
			btnBrowse = new System.Windows.Forms.Button();
			btnBrowse.Location = new Point(316, 112);
			btnBrowse.Size = new Size(74, 23);
			btnBrowse.Text = m_rf.GetString("browseButton");
			btnBrowse.Click += new EventHandler(btnBrowse_Click);
			labelDevice = new Label();
			labelDevice.Location = new Point(12, 148);
			labelDevice.Size = new Size(296, 20);
			labelDevice.AutoEllipsis = true;
			labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;
			btnDevice = new System.Windows.Forms.Button();
			btnDevice.Location = new Point(316, 144);
			btnDevice.Size = new Size(74, 23);
			btnDevice.Text = m_rf.GetString("deviceButton");
			btnDevice.Click += new EventHandler(btnDevice_Click);
			btnOK = new System.Windows.Forms.Button();
			btnOK.Location = new Point(234, 182);
			btnOK.Size = new Size(75, 23);
			btnOK.Text = m_rf.GetString("okButton");
			btnOK.Click += new EventHandler(btnOK_Click);
			btnCancel = new System.Windows.Forms.Button();
			btnCancel.Location = new Point(315, 182);
			btnCancel.Size = new Size(75, 23);
			btnCancel.Text = m_rf.GetString("cancelButton");
			btnCancel.DialogResult = DialogResult.Cancel;

			Text = m_rf.GetString("printToDiscTitle");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(402, 216);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Controls.AddRange(new Control[] { rbRender, comboTemplate, cbDeleteRendered, rbExistingFile, tbExistingFile, btnBrowse, labelDevice, btnDevice, btnOK, btnCancel });
		}

		/// <summary>The templates of the host's renderers that write MXF files.</summary>
		private void FillTemplates()
		{
			Sony.Vegas.Vegas vegas = m_controller.VegasApp;
			if (vegas == null)
				return;
			foreach (Renderer renderer in vegas.Renderers)
			{
				if (renderer.FileExtension.ToLowerInvariant().EndsWith("mxf"))
				{
					foreach (RenderTemplate template in renderer.Templates)
					{
						comboTemplate.Items.Add(template);
					}
				}
			}
			if (comboTemplate.Items.Count > 0)
				comboTemplate.SelectedIndex = 0;
		}

		private void UpdateControls()
		{
			comboTemplate.Enabled = rbRender.Checked;
			cbDeleteRendered.Enabled = rbRender.Checked;
			tbExistingFile.Enabled = rbExistingFile.Checked;
			btnBrowse.Enabled = rbExistingFile.Checked;
			bool sourceOK = rbRender.Checked ? comboTemplate.SelectedItem != null : File.Exists(tbExistingFile.Text);
			btnOK.Enabled = sourceOK && m_controller.UIState.DeviceSettings.IsValid;
		}

		private void btnBrowse_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Filter = m_rf.GetString("mxfFileFilter");
				if (dlg.ShowDialog(this) == DialogResult.OK)
					tbExistingFile.Text = dlg.FileName;
			}
		}

		private void btnDevice_Click(object sender, EventArgs e)
		{
			using (UIXDCAMDevice xdev = new UIXDCAMDevice(m_controller))
			{
				xdev.DeviceSettings = m_controller.UIState.DeviceSettings;
				if (xdev.ShowDialog(this) == DialogResult.OK)
				{
					m_controller.UIState.DeviceSettings = xdev.DeviceSettings;
					labelDevice.Text = m_controller.UIState.DeviceSettings.DisplayString;
				}
			}
			UpdateControls();
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			m_controller.UIState.PrintToDiscDeleteRenderedFile = cbDeleteRendered.Checked;

			PutToDiscWorkerPhase1 worker = new PutToDiscWorkerPhase1(m_controller, m_controller.UIState.DeviceSettings);
			using (GenericProgress progress = new GenericProgress(worker, m_rf.GetString("deviceQuery"), m_rf.GetString("transferDialogCancel")))
			{
				m_controller.StartProgManWorker(worker);
				progress.ShowDialog(this);
			}

			Exception ex = worker.CompleteEventArgs.WorkerException;
			if (ex != null || worker.CompleteEventArgs.WasCanceled)
			{
				if (ex != null)
				{
					string msg;
					if (ex is NoConnectException)
						msg = m_rf.GetString("ftpNoConnectWithAddressArg", m_controller.UIState.DeviceSettings.IpAddress);
					else if (ex is ReadOnlyException)
						msg = m_rf.GetString("readOnlyDisc");
					else
						msg = m_rf.GetString("unexpectedDeviceError");
					MessageBoxCustom.Show(this, msg, m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
				}
				DialogResult = DialogResult.None;
				return;
			}

			m_nextClipFileName = worker.NextClipFileName;
			if (rbRender.Checked)
			{
				m_renderArgs = new RenderArgs(m_controller.VegasApp.Project);
				m_renderArgs.RenderTemplate = (RenderTemplate)comboTemplate.SelectedItem;
				m_renderArgs.OutputFile = Path.Combine(Controller.ConfigDirPerUser, Path.GetFileNameWithoutExtension(m_nextClipFileName) + "-" + Guid.NewGuid().ToString("N") + ".mxf");
			}
			DialogResult = DialogResult.OK;
		}
	}
}
