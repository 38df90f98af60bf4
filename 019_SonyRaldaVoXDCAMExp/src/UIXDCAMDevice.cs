using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// The device dialog: how the disc is reached (a folder or drive, or FTP to a deck), edited in
	/// an XDCAMDeviceControl. OK is only enabled while the settings are complete.
	/// </summary>
	public class UIXDCAMDevice : Form
	{
		private Controller m_controller;
		private XDCAMDeviceControl deviceControl;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		public UIXDCAMDevice(Controller c)
		{
			m_controller = c;
			ResourceFactory rf = ResourceFactory.GetInstance();

			deviceControl = new XDCAMDeviceControl();
			deviceControl.Location = new Point(8, 8);
			deviceControl.SettingsChanged += new EventHandler(deviceControl_SettingsChanged);

			btnOK = new System.Windows.Forms.Button();
			btnOK.Text = rf.GetString("okButton");
			btnOK.DialogResult = DialogResult.OK;
			btnCancel = new System.Windows.Forms.Button();
			btnCancel.Text = rf.GetString("cancelButton");
			btnCancel.DialogResult = DialogResult.Cancel;

			Text = rf.GetString("xdcamDeviceDialogTitle");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(deviceControl.Width + 16, deviceControl.Height + 48);
			btnCancel.Location = new Point(ClientSize.Width - 83, ClientSize.Height - 31);
			btnOK.Location = new Point(ClientSize.Width - 164, ClientSize.Height - 31);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			Controls.Add(deviceControl);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
		}

		public XDCAMDevice DeviceSettings
		{
			get { return deviceControl.DeviceSettings; }
			set
			{
				// The dialog edits a copy, so Cancel leaves the caller's settings as they were.
				XDCAMDevice copy = new XDCAMDevice();
				copy.Mode = value.Mode;
				copy.Path = value.Path;
				copy.IpAddress = value.IpAddress;
				copy.FtpUsername = value.FtpUsername;
				copy.FtpPassword = value.FtpPassword;
				deviceControl.DeviceSettings = copy;
				UpdateOK();
			}
		}

		private void deviceControl_SettingsChanged(object sender, EventArgs e)
		{
			UpdateOK();
		}

		private void UpdateOK()
		{
			btnOK.Enabled = deviceControl.ValidateChildren();
		}
	}
}
