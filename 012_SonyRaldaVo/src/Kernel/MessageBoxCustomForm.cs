namespace Sony.RaldaVo.Kernel
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public enum MessageBoxCustomResult
	{
		None,
		OK,
		Cancel,
		Yes,
		No,
		YesAll,
		NoAll,
	}

	public enum MessageBoxCustomButtons
	{
		OK,
		Ok = OK,
		OKCancel,
		YesNo,
		YesNoCancel,
		/// <summary>
		/// Yes, Yes to all, No, No to all.
		/// </summary>
		YesNoAllNo,
	}

	public enum MessageBoxCustomIcon
	{
		None,
		Information,
		Question,
		Warning,
		Exclamation,
		Error,
	}

	public enum MessageBoxCustomDefaultButton
	{
		Button1,
		Button2,
		Button3,
		Button4,
	}

	/// <summary>
	/// The layout styles of the custom message box.
	/// </summary>
	public enum MessageBoxCustomMode
	{
		Modal,
		ModalForParent,
		Inline,
		Scan,
		OKCancel,
		AllowResize,
		BottomComments,
		FreeFormText,
		SingleSufficePrompt,
		SingleExtendedPrompt,
	}

	/// <summary>
	/// The dialog behind MessageBoxCustom.Show: icon and text, an optional detail box, an
	/// optional checkbox, and a row of buttons. The button pressed is kept in
	/// MessageBoxCustomResult.
	/// </summary>
	public class MessageBoxCustomForm : Form
	{
		private PictureBox m_icon;
		private Label m_text;
		private TextBox m_detail;
		private CheckBox m_checkBox;
		private FlowLayoutPanel m_buttonPanel;
		private System.Collections.ArrayList m_buttons = new System.Collections.ArrayList();
		private MessageBoxCustomResult m_result = MessageBoxCustomResult.None;

		public MessageBoxCustomForm(string text, string caption, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon)
			: this(text, caption, null, null, buttons, icon, MessageBoxCustomMode.Modal)
		{
		}

		public MessageBoxCustomForm(string text, string caption, string detail, MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon)
			: this(text, caption, detail, null, buttons, icon, MessageBoxCustomMode.Modal)
		{
		}

		public MessageBoxCustomForm(string text, string caption, string detail, string checkbox,
			MessageBoxCustomButtons buttons, MessageBoxCustomIcon icon, MessageBoxCustomMode mode)
		{
			this.Text = caption;
			this.StartPosition = FormStartPosition.CenterParent;
			this.ShowInTaskbar = false;
			this.MinimizeBox = false;
			this.MaximizeBox = false;
			this.FormBorderStyle = (mode == MessageBoxCustomMode.AllowResize) ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
			this.ClientSize = new Size(420, 10);

			ResourceFactory rf = ResourceFactory.GetInstance();
			int y = 12;
			int textLeft = 12;

			Icon sysIcon = GetSystemIcon(icon);
			if (sysIcon != null)
			{
				m_icon = new PictureBox();
				m_icon.Image = sysIcon.ToBitmap();
				m_icon.SizeMode = PictureBoxSizeMode.AutoSize;
				m_icon.Location = new Point(12, y);
				this.Controls.Add(m_icon);
				textLeft = 12 + m_icon.Width + 12;
			}

			m_text = new Label();
			m_text.Text = text;
			m_text.Location = new Point(textLeft, y);
			m_text.MaximumSize = new Size(this.ClientSize.Width - textLeft - 12, 0);
			m_text.AutoSize = true;
			this.Controls.Add(m_text);
			y += Math.Max(m_text.PreferredHeight, (m_icon != null) ? m_icon.Height : 0) + 12;

			if (detail != null && detail.Length > 0)
			{
				m_detail = new TextBox();
				m_detail.Multiline = true;
				m_detail.ReadOnly = true;
				m_detail.ScrollBars = ScrollBars.Both;
				m_detail.WordWrap = false;
				m_detail.Text = detail;
				m_detail.Location = new Point(12, y);
				m_detail.Size = new Size(this.ClientSize.Width - 24, 120);
				this.Controls.Add(m_detail);
				y += m_detail.Height + 12;
			}

			if (checkbox != null && checkbox.Length > 0)
			{
				m_checkBox = new CheckBox();
				m_checkBox.Text = checkbox;
				m_checkBox.AutoSize = true;
				m_checkBox.Location = new Point(12, y);
				this.Controls.Add(m_checkBox);
				y += m_checkBox.PreferredSize.Height + 12;
			}

			m_buttonPanel = new FlowLayoutPanel();
			m_buttonPanel.FlowDirection = FlowDirection.RightToLeft;
			m_buttonPanel.Location = new Point(12, y);
			m_buttonPanel.Size = new Size(this.ClientSize.Width - 24, 32);
			this.Controls.Add(m_buttonPanel);

			switch (buttons)
			{
				case MessageBoxCustomButtons.OKCancel:
					AddButton(rf.GetString("MessageBoxCustom.OK"), MessageBoxCustomResult.OK);
					AddButton(rf.GetString("MessageBoxCustom.Cancel"), MessageBoxCustomResult.Cancel);
					break;
				case MessageBoxCustomButtons.YesNo:
					AddButton(rf.GetString("MessageBoxCustom.Yes"), MessageBoxCustomResult.Yes);
					AddButton(rf.GetString("MessageBoxCustom.No"), MessageBoxCustomResult.No);
					break;
				case MessageBoxCustomButtons.YesNoCancel:
					AddButton(rf.GetString("MessageBoxCustom.Yes"), MessageBoxCustomResult.Yes);
					AddButton(rf.GetString("MessageBoxCustom.No"), MessageBoxCustomResult.No);
					AddButton(rf.GetString("MessageBoxCustom.Cancel"), MessageBoxCustomResult.Cancel);
					break;
				case MessageBoxCustomButtons.YesNoAllNo:
					AddButton(rf.GetString("MessageBoxCustom.Yes"), MessageBoxCustomResult.Yes);
					AddButton(rf.GetString("MessageBoxCustom.YesAll"), MessageBoxCustomResult.YesAll);
					AddButton(rf.GetString("MessageBoxCustom.No"), MessageBoxCustomResult.No);
					AddButton(rf.GetString("MessageBoxCustom.NoAll"), MessageBoxCustomResult.NoAll);
					break;
				default:
					AddButton(rf.GetString("MessageBoxCustom.OK"), MessageBoxCustomResult.OK);
					break;
			}
			// The buttons flow right to left, so they are added in reverse.
			for (int i = m_buttons.Count - 1; i >= 0; i--)
			{
				m_buttonPanel.Controls.Add((System.Windows.Forms.Button)m_buttons[i]);
			}
			SetDefaultButton(MessageBoxCustomDefaultButton.Button1);

			// Escape closes with Cancel when there is one, else with the last button.
			System.Windows.Forms.Button cancel = (System.Windows.Forms.Button)m_buttons[m_buttons.Count - 1];
			foreach (System.Windows.Forms.Button b in m_buttons)
			{
				if ((MessageBoxCustomResult)b.Tag == MessageBoxCustomResult.Cancel)
				{
					cancel = b;
				}
			}
			this.CancelButton = cancel;

			this.ClientSize = new Size(this.ClientSize.Width, y + m_buttonPanel.Height + 12);
			// Anchored only once the form has its final size: anchored while it was 10 pixels high,
			// the bottom-anchored boxes and buttons moved below it as it grew.
			if (m_detail != null) m_detail.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			if (m_checkBox != null) m_checkBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			m_buttonPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.MinimumSize = this.Size;
		}

		private void AddButton(string text, MessageBoxCustomResult result)
		{
			System.Windows.Forms.Button b = new System.Windows.Forms.Button();
			b.Text = text;
			b.Tag = result;
			b.AutoSize = true;
			b.MinimumSize = new Size(75, 23);
			b.Click += new EventHandler(Button_Click);
			m_buttons.Add(b);
		}

		private void Button_Click(object sender, EventArgs e)
		{
			m_result = (MessageBoxCustomResult)((System.Windows.Forms.Button)sender).Tag;
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Closing from the title bar or with Escape answers like the cancel button.
			if (m_result == MessageBoxCustomResult.None)
			{
				m_result = (MessageBoxCustomResult)((System.Windows.Forms.Button)this.CancelButton).Tag;
			}
			base.OnFormClosing(e);
		}

		private static Icon GetSystemIcon(MessageBoxCustomIcon icon)
		{
			switch (icon)
			{
				case MessageBoxCustomIcon.Information: return SystemIcons.Information;
				case MessageBoxCustomIcon.Question: return SystemIcons.Question;
				case MessageBoxCustomIcon.Warning: return SystemIcons.Warning;
				case MessageBoxCustomIcon.Exclamation: return SystemIcons.Exclamation;
				case MessageBoxCustomIcon.Error: return SystemIcons.Error;
				default: return null;
			}
		}

		public void SetDefaultButton(MessageBoxCustomDefaultButton defaultButton)
		{
			int index = (int)defaultButton;
			if (index < m_buttons.Count)
			{
				System.Windows.Forms.Button b = (System.Windows.Forms.Button)m_buttons[index];
				this.AcceptButton = b;
				this.ActiveControl = b;
			}
		}

		public void SetOptions(MessageBoxOptions options)
		{
			if ((options & MessageBoxOptions.RightAlign) != 0)
			{
				m_text.TextAlign = ContentAlignment.TopRight;
			}
			if ((options & MessageBoxOptions.RtlReading) != 0)
			{
				this.RightToLeft = RightToLeft.Yes;
			}
			if ((options & (MessageBoxOptions.ServiceNotification | MessageBoxOptions.DefaultDesktopOnly)) != 0)
			{
				this.TopMost = true;
			}
		}

		public bool Checked
		{
			get { return (m_checkBox != null) ? m_checkBox.Checked : false; }
			set
			{
				if (m_checkBox != null)
				{
					m_checkBox.Checked = value;
				}
			}
		}

		public MessageBoxCustomResult MessageBoxCustomResult
		{
			get { return m_result; }
		}
	}
}
