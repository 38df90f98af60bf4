using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Asks which value to keep when a property read from a media file differs from the one the
	/// library holds: the library's or the file's, optionally for all following files, or stop.
	/// Closing the box keeps the library's value.
	/// </summary>
	public class UIQueryOverwriteProperty : Form
	{
		private System.Windows.Forms.Label labelMessage;
		private System.Windows.Forms.Label labelLibrary;
		private System.Windows.Forms.Label labelFile;
		private System.Windows.Forms.CheckBox checkBoxDoNotAsk;
		private System.Windows.Forms.Button buttonLibrary;
		private System.Windows.Forms.Button buttonFile;
		private System.Windows.Forms.Button buttonStop;

		private QueryOverwriteResults m_results = new QueryOverwriteResults();

		public UIQueryOverwriteProperty(string filePath, Property dbProp, Property fileProp)
		{
			InitializeComponent();

			this.labelMessage.Text = string.Format(ResourceFactory.UT("The property \"{0}\" of {1} differs from the value in the media library."),
				dbProp.PropertyType.DisplayName, filePath);
			this.labelLibrary.Text = ResourceFactory.UT("Media library: ") + dbProp.ToString();
			this.labelFile.Text = ResourceFactory.UT("File: ") + fileProp.ToString();
		}

		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.labelLibrary = new System.Windows.Forms.Label();
			this.labelFile = new System.Windows.Forms.Label();
			this.checkBoxDoNotAsk = new System.Windows.Forms.CheckBox();
			this.buttonLibrary = new System.Windows.Forms.Button();
			this.buttonFile = new System.Windows.Forms.Button();
			this.buttonStop = new System.Windows.Forms.Button();
			this.SuspendLayout();
			this.labelMessage.Location = new Point(12, 12);
			this.labelMessage.Size = new Size(376, 44);
			this.labelLibrary.AutoEllipsis = true;
			this.labelLibrary.Location = new Point(12, 60);
			this.labelLibrary.Size = new Size(376, 18);
			this.labelFile.AutoEllipsis = true;
			this.labelFile.Location = new Point(12, 80);
			this.labelFile.Size = new Size(376, 18);
			this.checkBoxDoNotAsk.Location = new Point(12, 104);
			this.checkBoxDoNotAsk.Size = new Size(376, 20);
			this.checkBoxDoNotAsk.Text = ResourceFactory.UT("Do the same for the remaining files");
			this.checkBoxDoNotAsk.Name = "checkBoxDoNotAsk";
			this.buttonLibrary.Location = new Point(12, 132);
			this.buttonLibrary.Size = new Size(130, 23);
			this.buttonLibrary.Text = ResourceFactory.UT("Keep library value");
			this.buttonLibrary.Name = "buttonLibrary";
			this.buttonLibrary.Click += new EventHandler(this.button_Click);
			this.buttonFile.Location = new Point(148, 132);
			this.buttonFile.Size = new Size(130, 23);
			this.buttonFile.Text = ResourceFactory.UT("Use file value");
			this.buttonFile.Name = "buttonFile";
			this.buttonFile.Click += new EventHandler(this.button_Click);
			this.buttonStop.Location = new Point(313, 132);
			this.buttonStop.Size = new Size(75, 23);
			this.buttonStop.Text = ResourceFactory.UT("Stop");
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Click += new EventHandler(this.button_Click);
			this.AcceptButton = this.buttonLibrary;
			this.ClientSize = new Size(400, 167);
			this.Controls.AddRange(new Control[] { labelMessage, labelLibrary, labelFile, checkBoxDoNotAsk, buttonLibrary, buttonFile, buttonStop });
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Name = "UIQueryOverwriteProperty";
			this.Text = ResourceFactory.UT("Property Conflict");
			this.ResumeLayout(false);
		}

		public QueryOverwriteResults Results
		{
			get { return m_results; }
		}

		private void button_Click(object sender, EventArgs e)
		{
			m_results.Stop = (sender == buttonStop);
			m_results.UserDecision = (sender == buttonFile) ? QueryOverwriteResults.Decision.UseFileValue : QueryOverwriteResults.Decision.UseMediaLibraryValue;
			m_results.DoNotAskAgain = checkBoxDoNotAsk.Checked;
			this.DialogResult = DialogResult.OK;
		}
	}
}
