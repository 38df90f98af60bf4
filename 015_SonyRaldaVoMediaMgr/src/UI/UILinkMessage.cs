using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// A message box whose text is followed by a link: the message and the link text come from
	/// the string table by key, the link opens the given location. With a fourth key it also
	/// offers a "do not show again" box, read back through DontShowAgain.
	/// </summary>
	public class UILinkMessage : Form
	{
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.LinkLabel linkLabel1;
		private System.Windows.Forms.CheckBox checkBoxDontShow;
		private System.Windows.Forms.Button buttonOK;
		private string m_link;

		public UILinkMessage(string messageKey, string linkTextKey, string link)
			: this(messageKey, linkTextKey, link, null)
		{
		}

		public UILinkMessage(string messageKey, string linkTextKey, string link, string dontShowAgainKey)
		{
			InitializeComponent();

			ResourceFactory rf = ResourceFactory.GetInstance();
			m_link = link;
			this.Text = rf.GetString("msgBoxTitle");
			this.labelMessage.Text = rf.GetString(messageKey);
			this.linkLabel1.Text = rf.GetString(linkTextKey);
			if (dontShowAgainKey != null)
			{
				this.checkBoxDontShow.Text = rf.GetString(dontShowAgainKey);
			}
			else
			{
				this.checkBoxDontShow.Visible = false;
			}
		}

		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.linkLabel1 = new System.Windows.Forms.LinkLabel();
			this.checkBoxDontShow = new System.Windows.Forms.CheckBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelMessage.Location = new Point(12, 12);
			this.labelMessage.Size = new Size(336, 48);
			this.labelMessage.Name = "labelMessage";
			this.linkLabel1.Location = new Point(12, 64);
			this.linkLabel1.Size = new Size(336, 18);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
			this.checkBoxDontShow.Location = new Point(12, 92);
			this.checkBoxDontShow.Size = new Size(250, 20);
			this.checkBoxDontShow.Name = "checkBoxDontShow";
			this.buttonOK.DialogResult = DialogResult.OK;
			this.buttonOK.Location = new Point(273, 92);
			this.buttonOK.Size = new Size(75, 23);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Text = ResourceFactory.UT("OK");
			this.AcceptButton = this.buttonOK;
			this.ClientSize = new Size(360, 126);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.linkLabel1);
			this.Controls.Add(this.checkBoxDontShow);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UILinkMessage";
			this.ResumeLayout(false);
		}

		public bool DontShowAgain
		{
			get { return checkBoxDontShow.Checked; }
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(m_link);
		}
	}
}
