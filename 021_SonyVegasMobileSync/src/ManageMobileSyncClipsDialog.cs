/*
 * Shows the clips recorded in sidecar files in a mobile sync folder, each with a thumbnail,
 * project name, range and last-modified date, and deletes a clip's proxy video, thumbnail and XML
 * sidecar on request. The caller builds the dialog with the folder path and passes the sidecar
 * list through setListOfSidecarFiles before showing it. OnLoad fills the list view from that list,
 * so the list and the view rows stay parallel by index. Both delete handlers depend on that order
 * and remove entries from both together. The title-bar help button is routed to the owner's
 * ShowHelp.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Sony.RaldaVo.Skins;
using Button = System.Windows.Forms.Button;
using ListView = System.Windows.Forms.ListView;

namespace Sony.Vegas.MobileSync
{
    class ManageMobileSyncClipsDialog : Form
    {
        private const int SC_CONTEXTHELP = 0xF180;  // Help menu for the dialog
        private const int WM_SYSCOMMAND = 0x0112;  // System menu command message

        /// <summary>
        /// Only used to answer the help button; when null, help messages get the default handling.
        /// </summary>
        private readonly ManageMobileSyncClips myOwner;
        /// <summary>
        /// Kept in the same order as the list view rows, since the delete handlers look up a
        /// sidecar by a row index.
        /// </summary>
        private List<MobileSyncSidecarFile> m_listOfSidecarFiles;
        private string m_mobileSyncDir;

        private IContainer components;
        private ListView mobileClipsListView;
        private ImageList thumbnailImageList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button doneButton;
        private Button deleteSelectedButton;
        private Button deleteAllButton;

        //handle the help menu
        protected override void WndProc(ref Message m)
        {
            // With no owner, SC_CONTEXTHELP falls through to base.WndProc and gets the normal
            // context-help behaviour.
            if (myOwner != null)
            {
                if (WM_SYSCOMMAND == m.Msg)
                {
                    if (SC_CONTEXTHELP == (int)m.WParam)
                    {
                        myOwner.ShowHelp();

                        return;
                    }
                }
            }
            base.WndProc(ref m);
        }

        public ManageMobileSyncClipsDialog(ManageMobileSyncClips owner, string mobileSyncDir)
        {
            myOwner = owner;
            InitializeComponent();
            // Starts empty so OnLoad shows an empty list if setListOfSidecarFiles is never called.
            this.m_listOfSidecarFiles = new List<MobileSyncSidecarFile>();
            m_mobileSyncDir = mobileSyncDir;
        }

        protected override void OnLoad(EventArgs args)
        {
            this.BackColor = Skins.Colors.ButtonFace;
            mobileClipsListView.BeginUpdate();
            mobileClipsListView.BackColor = Skins.Colors.WindowBackground;
            mobileClipsListView.ForeColor = Skins.Colors.WindowText;
            // Runs once when the form loads, so sidecars set after the dialog is shown are not
            // listed.
            foreach (MobileSyncSidecarFile msfile in m_listOfSidecarFiles)
            {
                String imagePath = Path.Combine(m_mobileSyncDir, msfile.ThumbnailFilename);
                Image img = Image.FromFile(imagePath);
                // The image is keyed by thumbnail file name, so the row's ImageKey below and
                // RemoveByKey on delete find the same entry.
                thumbnailImageList.Images.Add(msfile.ThumbnailFilename, new Bitmap(img));
                // Image.FromFile keeps the file locked until the image is disposed, so disposing
                // it here lets the thumbnail file be deleted later from this dialog; the list
                // keeps a copy, which it may read again at any paint.
                img.Dispose();

                String fileName = Path.GetFileNameWithoutExtension(msfile.ParentProjectPath);
                var item = new ListViewItem(fileName);
                item.BackColor = Skins.Colors.WindowBackground;
                if (msfile.EntireProject)
                {
                    item.SubItems.Add(LocalizedStrings.String_EntireProject);
                }
                else if (msfile.StartTimecodeString.Equals("") || msfile.EndTimecodeString.Equals(""))
                {
                    item.SubItems.Add(LocalizedStrings.String_Frame + " " +
                        msfile.StartFrame + " - " +
                        LocalizedStrings.String_Frame + " " +
                        msfile.EndFrame);
                }
                else
                {
                    item.SubItems.Add(msfile.StartTimecodeString + " - " + msfile.EndTimecodeString);
                }
                // Use the more recent of the two modified dates
                DateTime modifiedDate;
                // When both dates are equal, the video file date is used, which is the same value.
                if (msfile.LastModifiedDate > msfile.VideoFileLastModifiedDate)
                {
                    modifiedDate = msfile.LastModifiedDate;
                }
                else
                {
                    modifiedDate = msfile.VideoFileLastModifiedDate;
                }
                // The stored dates are converted to local time before formatting, so the column
                // shows the user's clock.
                DateTime modDateTime = modifiedDate.ToLocalTime();
                String fileDate = modDateTime.ToShortDateString() + " " + modifiedDate.ToLocalTime().ToShortTimeString();
                item.SubItems.Add(fileDate);

                item.ImageKey = msfile.ThumbnailFilename;

                mobileClipsListView.Items.Add(item);
            }
            mobileClipsListView.EndUpdate();
        }

        /// <summary>
        /// Must be called before the dialog is shown; the dialog keeps this list and removes
        /// deleted sidecars from it.
        /// </summary>
        public void setListOfSidecarFiles(List<MobileSyncSidecarFile> listOfSidecarFiles)
        {
            m_listOfSidecarFiles = listOfSidecarFiles;
        }

        /// <summary>
        /// Returns false and shows a warning if any deletion throws; a file that does not exist is
        /// skipped and still counts as success.
        /// </summary>
        private bool deleteSetOfFiles(MobileSyncSidecarFile sidecar)
        {
            bool successfulDelete = true;
            // One try block covers all three deletions, so a failure on one file leaves the files
            // after it in place while earlier deletions stay done.
            try
            {
                // Remove proxy video clip
                string proxyVideoFilePath = Path.Combine(m_mobileSyncDir, sidecar.VideoFilename);
                if (File.Exists(proxyVideoFilePath))
                {
                    File.Delete(proxyVideoFilePath);
                }

                // Remove thumbnail and sidecar file
                string thumbnailFilename = Path.ChangeExtension(proxyVideoFilePath, "bmp");
                if (File.Exists(thumbnailFilename))
                {
                    File.Delete(thumbnailFilename);
                }
                string sidecarFile = Path.ChangeExtension(proxyVideoFilePath, "xml");
                if (File.Exists(sidecarFile))
                {
                    File.Delete(sidecarFile);
                }
        
            }
            catch (Exception)
            {
                MessageBox.Show(LocalizedStrings.Warn_CouldNotDeleteClip, LocalizedStrings.Warn_CouldNotDeleteClipTitle,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                successfulDelete = false;
            }
            return successfulDelete;
        }

        private void deleteAllButton_Click(object sender, EventArgs e)
        {
            // With no sidecars left, the button does nothing and shows no prompt.
            if (m_listOfSidecarFiles.Count > 0)
            {
                DialogResult dr = MessageBox.Show(LocalizedStrings.Warn_RemoveAllContent, LocalizedStrings.Warn_RemoveAllContentTitle, 
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (dr == DialogResult.Yes)
                {
                    mobileClipsListView.BeginUpdate();
                    List<MobileSyncSidecarFile> removeItems = new List<MobileSyncSidecarFile>();
                    List<ListViewItem> removeItemsFromList = new List<ListViewItem>();
                    // Walks the view's row count and takes the sidecar at the same index, relying
                    // on the parallel order built in OnLoad.
                    for (int i = 0; i < mobileClipsListView.Items.Count; i++)
                    {
                        MobileSyncSidecarFile sidecar = m_listOfSidecarFiles.ElementAt(i);
                        // A clip whose files could not be deleted keeps its row and sidecar entry,
                        // so the user can try again.
                        if (deleteSetOfFiles(sidecar))
                        {
                            removeItemsFromList.Add(mobileClipsListView.Items[i]);
                            removeItems.Add(sidecar);
                            thumbnailImageList.Images.RemoveByKey(sidecar.ThumbnailFilename);
                        }
                    }
                    // Removal waits until the loop ends, because removing during the loop would
                    // shift the indices it still uses.
                    foreach (MobileSyncSidecarFile removeItem in removeItems)
                    {
                        m_listOfSidecarFiles.Remove(removeItem);
                    }
                    foreach (ListViewItem removeItem in removeItemsFromList)
                    {
                        mobileClipsListView.Items.Remove(removeItem);
                    }
                    // The deleted rows held any selection, so the button is disabled without
                    // waiting for a selection event.
                    deleteSelectedButton.Enabled = false;
                    mobileClipsListView.EndUpdate();
                }
            }
        }

        private void deleteSelectedButton_Click(object sender, EventArgs e)
        {
            mobileClipsListView.BeginUpdate();
            List<MobileSyncSidecarFile> removeItems = new List<MobileSyncSidecarFile>();
            List<ListViewItem> removeItemsFromList = new List<ListViewItem>();
            // Indices are collected first and rows removed afterwards, so each index still points
            // at its original row while the loop runs.
            foreach (int indexItem in mobileClipsListView.SelectedIndices)
            {
                MobileSyncSidecarFile sidecar = m_listOfSidecarFiles.ElementAt(indexItem);
                if (deleteSetOfFiles(sidecar))
                {
                    removeItemsFromList.Add(mobileClipsListView.Items[indexItem]);
                    removeItems.Add(sidecar);
                    thumbnailImageList.Images.RemoveByKey(sidecar.ThumbnailFilename);
                }
            }
            foreach (MobileSyncSidecarFile removeItem in removeItems)
            {
                m_listOfSidecarFiles.Remove(removeItem);
            }
            foreach (ListViewItem removeItem in removeItemsFromList)
            {
                mobileClipsListView.Items.Remove(removeItem);
            }
            mobileClipsListView.EndUpdate();
            deleteSelectedButton.Enabled = false;
        }

        private void doneButton_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes a modal dialog; deletions have already been done on
            // disk, so there is nothing to commit.
            DialogResult = DialogResult.OK;
        }

        private void mobileClipsListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps Delete Selected enabled only while at least one row is selected.
            if (mobileClipsListView.SelectedIndices.Count > 0)
            {
                deleteSelectedButton.Enabled = true;
            }
            else
            {
                deleteSelectedButton.Enabled = false;
            }
        }

        private void mobileClipsListView_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key runs the same path as the button; with nothing selected the loop
            // finds no rows and nothing is deleted.
            if (e.KeyCode == Keys.Delete)
            {
                deleteSelectedButton_Click(sender, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components owns the thumbnail image list, so disposing it releases the copied
                // bitmaps.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the Details-view list with three fixed columns and 160x90 thumbnails, plus the
        /// three buttons and a fixed dialog frame whose HelpButton produces the message handled in
        /// WndProc.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.mobileClipsListView = new ListView();
            this.columnHeader1 = new ColumnHeader();
            this.columnHeader2 = new ColumnHeader();
            this.columnHeader3 = new ColumnHeader();
            this.thumbnailImageList = new ImageList(this.components);
            this.doneButton = new Button();
            this.deleteSelectedButton = new Button();
            this.deleteAllButton = new Button();
            this.SuspendLayout();
            // 
            // mobileClipsListView
            // 
            this.mobileClipsListView.BorderStyle = BorderStyle.FixedSingle;
            this.mobileClipsListView.Columns.AddRange(new ColumnHeader[] {
                this.columnHeader1,
                this.columnHeader2,
                this.columnHeader3});
            this.mobileClipsListView.FullRowSelect = true;
            this.mobileClipsListView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this.mobileClipsListView.LargeImageList = this.thumbnailImageList;
            this.mobileClipsListView.Location = new Point(12, 12);
            this.mobileClipsListView.Name = "mobileClipsListView";
            this.mobileClipsListView.Size = new Size(642, 355);
            this.mobileClipsListView.SmallImageList = this.thumbnailImageList;
            this.mobileClipsListView.TabIndex = 0;
            this.mobileClipsListView.UseCompatibleStateImageBehavior = false;
            this.mobileClipsListView.View = View.Details;
            this.mobileClipsListView.SelectedIndexChanged += new EventHandler(this.mobileClipsListView_SelectedIndexChanged);
            this.mobileClipsListView.KeyUp += new KeyEventHandler(this.mobileClipsListView_KeyUp);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = LocalizedStrings.Hdr_VPC_Clip;
            this.columnHeader1.Width = 261;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = LocalizedStrings.Hdr_Range;
            this.columnHeader2.Width = 157;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = LocalizedStrings.Hdr_Last_Mod_Date;
            this.columnHeader3.Width = 215;
            // 
            // thumbnailImageList
            // 
            this.thumbnailImageList.ColorDepth = ColorDepth.Depth32Bit;
            this.thumbnailImageList.ImageSize = new Size(160, 90);
            this.thumbnailImageList.TransparentColor = Color.Transparent;
            // 
            // doneButton
            // 
            this.doneButton.Location = new Point(562, 374);
            this.doneButton.Name = "doneButton";
            this.doneButton.Size = new Size(92, 23);
            this.doneButton.TabIndex = 1;
            this.doneButton.Text = LocalizedStrings.Btn_Done;
            this.doneButton.UseVisualStyleBackColor = true;
            this.doneButton.Click += new EventHandler(this.doneButton_Click);
            // 
            // deleteSelectedButton
            // 
            this.deleteSelectedButton.Enabled = false;
            this.deleteSelectedButton.Location = new Point(357, 374);
            this.deleteSelectedButton.Name = "deleteSelectedButton";
            this.deleteSelectedButton.Size = new Size(199, 23);
            this.deleteSelectedButton.TabIndex = 2;
            this.deleteSelectedButton.Text = LocalizedStrings.Btn_DeleteSelected;
            this.deleteSelectedButton.UseVisualStyleBackColor = true;
            this.deleteSelectedButton.Click += new EventHandler(this.deleteSelectedButton_Click);
            // 
            // deleteAllButton
            // 
            this.deleteAllButton.Location = new Point(192, 373);
            this.deleteAllButton.Name = "deleteAllButton";
            this.deleteAllButton.Size = new Size(159, 23);
            this.deleteAllButton.TabIndex = 3;
            this.deleteAllButton.Text = LocalizedStrings.Btn_DeleteAll;
            this.deleteAllButton.UseVisualStyleBackColor = true;
            this.deleteAllButton.Click += new EventHandler(this.deleteAllButton_Click);
            // 
            // ManageMobileSyncClipsDialog
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(666, 408);
            this.Controls.Add(this.deleteAllButton);
            this.Controls.Add(this.deleteSelectedButton);
            this.Controls.Add(this.doneButton);
            this.Controls.Add(this.mobileClipsListView);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageMobileSyncClipsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = LocalizedStrings.String_ManageVPC;
            this.ResumeLayout(false);
        }
    }
}
