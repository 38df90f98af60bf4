/*
 * Builds a modal prompt asking whether to replace an existing clip file. It shows the clip's name,
 * the file's icon, size and last-modified time, and offers Yes, Yes to All, No and Cancel buttons.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using Sony.RaldaVo;
using Sony.RaldaVo.Controls;

namespace Sony.Capture.Controls
{
    /// <summary>
    /// Reads the clip's FilePath only on load, so the file must exist then: FileInfo.Length throws
    /// for a missing file.
    /// </summary>
    public class ReplaceClipDialog : Form
    {
        protected Clip myClip;

        protected Label myInfoLabel = new Label();
        protected Panel myClipPanel = new Panel();
        protected Label myPromptLabel = new Label();
        protected PictureBox myFileIconView = new PictureBox();
        protected Label myFileSizeLabel = new Label();
        protected Label myFileInfoLabel = new Label();
        protected System.Windows.Forms.Button myYesButton = new System.Windows.Forms.Button();
        protected System.Windows.Forms.Button myYesToAllButton = new System.Windows.Forms.Button();
        protected System.Windows.Forms.Button myNoButton = new System.Windows.Forms.Button();
        protected System.Windows.Forms.Button myCancelButton = new System.Windows.Forms.Button();

        /// <summary>
        /// Only stores the clip and sets a fixed 420x200 client area; all content is built in
        /// OnLoad.
        /// </summary>
        public ReplaceClipDialog(Clip clip)
        {
            myClip = clip;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(420, 200);
        }

        protected override void OnLoad(System.EventArgs args)
        {
            this.Text = LRZ("titleReplaceClipDialog");
            Size s = ClientSize;
            Bitmap icon = IOHelpers.GetFileIcon(myClip.FilePath);

            VerticalPacker vp = new VerticalPacker(this);
            vp.Alignment = HorizontalAlignment.Left;
            vp.TopMargin = 16;
            vp.LeftMargin = 40;
            vp.RightMargin = 8;

            // Content width is the client width minus both margins: 420 - (40 + 8) = 372.
            int w = s.Width - (vp.LeftMargin + vp.RightMargin);
            myInfoLabel.Text = string.Format(LRZ("fmtClipExists"), myClip.ShortName);
            myInfoLabel.TextAlign = ContentAlignment.MiddleLeft;
            myInfoLabel.Width = w;
            vp.Pack(myInfoLabel);

            // Panel height follows the icon with 8 pixels of padding, e.g. a 32-pixel icon gives
            // 40.
            myClipPanel.Size = new Size(w, icon.Height + 8);
            vp.PadY = 18;
            vp.Pack(myClipPanel);

            myPromptLabel.Text = LRZ("prmpReplaceClip");
            myPromptLabel.TextAlign = ContentAlignment.MiddleLeft;
            myPromptLabel.Width = w;
            vp.PadY = 8;
            vp.Pack(myPromptLabel);

            myYesButton.FlatStyle = FlatStyle.System;
            myYesToAllButton.FlatStyle = FlatStyle.System;
            myNoButton.FlatStyle = FlatStyle.System;
            myCancelButton.FlatStyle = FlatStyle.System;

            myFileIconView.SizeMode = PictureBoxSizeMode.CenterImage;
            myFileIconView.Size = new Size(icon.Width, myClipPanel.Height);
            myFileIconView.Location = new Point(0, 0);
            myFileIconView.Image = (System.Drawing.Image)icon;
            myClipPanel.Controls.Add(myFileIconView);

            VerticalPacker infoPacker = new VerticalPacker(myClipPanel);
            infoPacker.Alignment = HorizontalAlignment.Left;
            // Text starts 8 pixels to the right of the icon, which sits at the panel's top-left
            // corner.
            infoPacker.LeftMargin = myFileIconView.Width + 8;

            FileInfo fileInfo = new FileInfo(myClip.FilePath);
            int fileInfoWidth = myClipPanel.Width - infoPacker.LeftMargin;
            // The size and date labels each take half of the panel height.
            int fileInfoHeight = myClipPanel.Height / 2;
            double fileSize = fileInfo.Length;
            // Same decimal thresholds as the status dialog: below 1e9 bytes in MB, otherwise in
            // GB.
            if (fileSize < 1.0e+09) { myFileSizeLabel.Text = String.Format(LRZ("fmtMB"), fileSize / 1.0e+06); }
            else { myFileSizeLabel.Text = String.Format(LRZ("fmtGB"), fileSize / 1.0e+09); }
            myFileSizeLabel.TextAlign = ContentAlignment.MiddleLeft;
            myFileSizeLabel.Size = new Size(fileInfoWidth, fileInfoHeight);
            infoPacker.Pack(myFileSizeLabel);

            DateTime lastModified = fileInfo.LastWriteTime;
            myFileInfoLabel.Text = String.Format(LRZ("fmtLastModifiedLong"),
                lastModified.ToLongDateString(), lastModified.ToLongTimeString());
            myFileInfoLabel.TextAlign = ContentAlignment.MiddleLeft;
            myFileInfoLabel.Size = new Size(fileInfoWidth, fileInfoHeight);
            infoPacker.Pack(myFileInfoLabel);

            myYesButton.Text = LRZ("Yes");
            myYesToAllButton.Text = LRZ("YesToAll");
            myNoButton.Text = LRZ("No");
            myCancelButton.Text = LRZ("Cancel");

            DialogButtonPacker dbp = new DialogButtonPacker(this);
            dbp.Pack(new Control[] { myYesButton, myYesToAllButton, myNoButton, myCancelButton });
            // Yes to All reports DialogResult.Ignore, so callers must read Ignore as that choice;
            // Enter triggers Yes and Esc triggers Cancel.
            myYesButton.DialogResult = DialogResult.Yes;
            myYesToAllButton.DialogResult = DialogResult.Ignore;
            myNoButton.DialogResult = DialogResult.No;
            this.AcceptButton = myYesButton;
            this.CancelButton = myCancelButton;
        }

        protected string LRZ(string rezName)
        {
            return RC.LRZ(rezName);
        }
    }
}
