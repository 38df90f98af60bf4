using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	/// <summary>
	/// The command's message box: an icon, a message and the buttons the caller adds, each closing
	/// the dialog with its own DialogResult.
	/// </summary>
	class YouTubeErrorDialog : Form
	{
		private PictureBox myIconBox;
		private Label myMessageLabel;
		private FlowLayoutPanel myButtonPanel;
		private Button myFocusButton;

		public YouTubeErrorDialog()
		{
			myIconBox = new PictureBox();
			myIconBox.Location = new Point(12, 12);
			myIconBox.Size = new Size(32, 32);
			myIconBox.SizeMode = PictureBoxSizeMode.CenterImage;

			myMessageLabel = new Label();
			myMessageLabel.Location = new Point(56, 12);
			myMessageLabel.Size = new Size(340, 96);

			myButtonPanel = new FlowLayoutPanel();
			myButtonPanel.FlowDirection = FlowDirection.RightToLeft;
			myButtonPanel.Dock = DockStyle.Bottom;
			myButtonPanel.Height = 40;
			myButtonPanel.Padding = new Padding(6);

			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(410, 160);
			Controls.Add(myIconBox);
			Controls.Add(myMessageLabel);
			Controls.Add(myButtonPanel);

			ErrorIcon = SystemIcons.Error;
		}

		public Icon ErrorIcon
		{
			get { return myErrorIcon; }
			set
			{
				myErrorIcon = value;
				myIconBox.Image = (null == value) ? null : value.ToBitmap();
			}
		}
		private Icon myErrorIcon;

		public string ErrorMessage
		{
			get { return myMessageLabel.Text; }
			set { myMessageLabel.Text = value; }
		}

		/// <summary>
		/// Adds a button (buttons line up from the right in the order added) that closes the
		/// dialog with result; the button added with hasFocus true gets the focus when shown.
		/// </summary>
		public Button AddButton(string text, DialogResult result, bool hasFocus)
		{
			Button button = new Button();
			button.Text = text;
			button.DialogResult = result;
			button.AutoSize = true;
			button.MinimumSize = new Size(75, 23);
			myButtonPanel.Controls.Add(button);
			if (hasFocus)
			{
				myFocusButton = button;
			}
			return button;
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (null != myFocusButton)
			{
				myFocusButton.Focus();
			}
		}
	}
}
