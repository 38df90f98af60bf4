using System;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.Vegas.Publish
{
	/// <summary>
	/// The upload's status dialog, shown by the progress manager for the upload worker: progress
	/// text and bar, time elapsed and left, and the Edit (open the uploaded video's page) and
	/// Close buttons. PublishToYouTube fills it and sets the two state flags.
	/// </summary>
	class UploadStatusDialog : Form
	{
		public Label ProgressLabel;
		public ProgressBar ProgressBar;
		public Label TimeGoneLabel;
		public Label TimeLeftLabel;
		public Button EditButton;
		public Button CloseButton;

		// Set once the whole post is sent and the server's answer is awaited.
		public bool IsWaitingForResponse = false;
		// Set once the upload work has completed.
		public bool IsWorkComplete = false;

		public UploadStatusDialog()
		{
			Label timeGoneCaption = new Label();
			timeGoneCaption.Text = "Time elapsed:";
			timeGoneCaption.Location = new Point(12, 66);
			timeGoneCaption.AutoSize = true;

			Label timeLeftCaption = new Label();
			timeLeftCaption.Text = "Time remaining:";
			timeLeftCaption.Location = new Point(12, 88);
			timeLeftCaption.AutoSize = true;

			ProgressLabel = new Label();
			ProgressLabel.Location = new Point(12, 12);
			ProgressLabel.Size = new Size(356, 20);

			ProgressBar = new ProgressBar();
			ProgressBar.Location = new Point(12, 36);
			ProgressBar.Size = new Size(356, 20);
			ProgressBar.Minimum = 0;
			ProgressBar.Maximum = 100;

			TimeGoneLabel = new Label();
			TimeGoneLabel.Location = new Point(130, 66);
			TimeGoneLabel.AutoSize = true;

			TimeLeftLabel = new Label();
			TimeLeftLabel.Location = new Point(130, 88);
			TimeLeftLabel.AutoSize = true;

			EditButton = new Button();
			EditButton.Text = "&Edit Video Details";
			EditButton.Location = new Point(140, 118);
			EditButton.Size = new Size(140, 23);
			EditButton.Enabled = false;

			CloseButton = new Button();
			CloseButton.Text = "Cancel";
			CloseButton.Location = new Point(293, 118);
			CloseButton.Size = new Size(75, 23);

			Text = "Upload Status";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(380, 153);
			Controls.Add(ProgressLabel);
			Controls.Add(ProgressBar);
			Controls.Add(timeGoneCaption);
			Controls.Add(TimeGoneLabel);
			Controls.Add(timeLeftCaption);
			Controls.Add(TimeLeftLabel);
			Controls.Add(EditButton);
			Controls.Add(CloseButton);
		}
	}
}
