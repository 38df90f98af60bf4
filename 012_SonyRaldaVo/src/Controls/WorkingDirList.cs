/*
 * Shows working directories in a checkable list view with free and total size columns, where the
 * one checked row marks the selected directory. SetWorkingDirs keeps the caller's list itself
 * rather than a copy, so folders added or removed here also change that list, and WorkingDirs
 * returns the same instance. The toolbar buttons and the Insert and Delete keys add a folder
 * through a folder browser or remove the selected row, keeping m_ixSelectedDir aligned with row
 * positions. A HandlerLock held during rebuilds and check handling stops the ItemCheck handler
 * from reacting to check changes the control makes itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.Controls
{
	public partial class WorkingDirList : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Held while rows are rebuilt or a check change is handled; listViewDirs_ItemCheck returns
        /// at once while it is held.
        /// </summary>
        private HandlerLock m_listViewItemsLock = new HandlerLock();
		private System.Windows.Forms.ListView listViewDirs;
		private System.Windows.Forms.ColumnHeader columnHeaderPath;
		private System.Windows.Forms.ColumnHeader columnHeaderTotalSize;
		private System.Windows.Forms.ColumnHeader columnHeaderFreeSize;
        /// <summary>
        /// Row i of listViewDirs shows element i of this list, so adds and removes touch both.
        /// </summary>
        private System.Collections.Generic.List<WorkingDir> m_workingDirs = new System.Collections.Generic.List<WorkingDir>(0);
        /// <summary>
        /// Index of the checked directory in m_workingDirs, or -1 when none is checked.
        /// </summary>
        private int m_ixSelectedDir = -1;
        private System.Windows.Forms.Panel toolBarPanel;
        private ToolBar toolBar;
        private System.Windows.Forms.ToolBarButton toolBarButtonAdd;
        private System.Windows.Forms.ToolBarButton toolBarButtonRemove;
        /// <summary>
        /// Format for sizes in gigabytes, read once and shared by every instance.
        /// </summary>
        private static string fmt = ResourceFactory.GetInstance().GetString("fmtGB");
        private string m_addFolderTitleText = String.Empty;

        #region Public methods
		public WorkingDirList()
		{

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        /// <summary>
        /// Sizes the toolbar panel to the image height plus 5 and puts the list view 5 pixels below
        /// it; 16 by 16 images give a 21-pixel panel and a list top of 26.
        /// </summary>
        public void SetToolBarImages(
            IntPtr hilStandard, IntPtr hilHot, IntPtr hilDisabled,
            Int32 imgX, Int32 imgY, Int32 ixImageAdd, Int32 ixImageRemove)
        {
            ImageList ilist = new ImageList();
            ilist.ColorDepth = ColorDepth.Depth32Bit;
            ilist.ImageSize = new Size(imgX, imgY);
            toolBar.ImageList = ilist;
            toolBar.FixBrokenImageLists(hilStandard, hilHot, hilDisabled);

            toolBarButtonAdd.ImageIndex = ixImageAdd;
            toolBarButtonRemove.ImageIndex = ixImageRemove;
            toolBarPanel.Height = imgY + 5;
            listViewDirs.Top = toolBarPanel.Height + 5;

        }

        /// <summary>
        /// Uses 16 by 16 pixel images.
        /// </summary>
        public void SetToolBarImages(
            IntPtr hilStandard, IntPtr hilHot, IntPtr hilDisabled, 
            Int32 ixImageAdd, Int32 ixImageRemove)
        {
            SetToolBarImages(hilStandard, hilHot, hilDisabled, 16, 16, ixImageAdd, ixImageRemove);
        }

        public String AddFolderTitleText 
        {
            get { return m_addFolderTitleText; }
            set { m_addFolderTitleText = value; }
        }

        /// <summary>
        /// ixSelected should be -1 or a valid index into dirs, since it is later used directly as a
        /// row index.
        /// </summary>
        public void SetWorkingDirs(System.Collections.Generic.List<WorkingDir> dirs, int ixSelected)
        {
            m_ixSelectedDir = ixSelected;
            m_workingDirs = dirs;
            UpdateListViewItems();
        }

        public int SelectedWorkingDir
        {
            get{ return m_ixSelectedDir;}
        }

        public System.Collections.Generic.List<WorkingDir> WorkingDirs
        {
            get{ return m_workingDirs;}
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Sizes are divided by 1000 to go from megabytes to gigabytes, so 2500 megabytes is
        /// formatted as 2.5; Tag keeps the directory so removal can find it.
        /// </summary>
        private ListViewItem CreateItemForDir(WorkingDir dir)
        {
            ListViewItem lvItem = new ListViewItem(dir.ToString());
            lvItem.SubItems.Add(String.Format(fmt, dir.FreeMegs / 1000.0));
            lvItem.SubItems.Add(String.Format(fmt, dir.TotalMegs / 1000.0));
            lvItem.Checked = false;
            lvItem.Tag = dir;

            return lvItem;
        }

        private void UpdateListViewItems()
        {
            // Setting Checked while rows are added may raise ItemCheck; the lock makes the handler
            // ignore it.
            using (m_listViewItemsLock.Lock())
            {
                listViewDirs.Items.Clear();
                for (int i = 0; i < m_workingDirs.Count; i++)
                {
                    ListViewItem lvItem = CreateItemForDir(m_workingDirs[i]);
                    lvItem.Checked = (m_ixSelectedDir == i);
                    lvItem.Selected = (m_ixSelectedDir == i);

                    listViewDirs.Items.Add(lvItem);
                }
            }
        }

        private void AddNewFolder()
        {
            ResourceFactory resFactory = ResourceFactory.GetInstance();
            ShellHelper shell = new ShellHelper();
            String path = String.Empty;

            // The dialog is owned by this control's window and path receives the chosen folder.
            DialogResult res = shell.BrowseForFolder(Handle, m_addFolderTitleText, path, true, out path);
            if (res == DialogResult.OK)
            {
                WorkingDir dir = new WorkingDir(path);
                // Appended at the end of both the list and the rows, so positions stay aligned.
                m_workingDirs.Add(dir);

                ListViewItem lvItem = CreateItemForDir(dir);
                lvItem.Selected = true;
                lvItem.Checked = true;
                listViewDirs.Items.Add(lvItem);
            }
        }

        private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
        {
            if (e.Button == toolBarButtonAdd)
            {
                AddNewFolder();
            }
            else if ((e.Button == toolBarButtonRemove) && (listViewDirs.SelectedIndices.Count > 0))
            {
                // MultiSelect is off, so the first selected index is the only selected row.
                int ixItem = listViewDirs.SelectedIndices[0];
                RemoveListViewItem(ixItem);
            }
        }

        /// <summary>
        /// Shifts m_ixSelectedDir so it keeps naming the same directory: removing row 1 while row 3
        /// is selected makes it 2.
        /// </summary>
        private void RemoveListViewItem(int ixItemCorpse)
        {
            ListViewItem lvItem = listViewDirs.Items[ixItemCorpse];

            // Update the index of the saved working directory.
            if (m_ixSelectedDir == ixItemCorpse)
                m_ixSelectedDir = -1;
            else if (ixItemCorpse < m_ixSelectedDir)
                m_ixSelectedDir--;

            // Remove it from the lists.
            m_workingDirs.Remove((WorkingDir)lvItem.Tag);
            listViewDirs.Items.RemoveAt(ixItemCorpse);
        }

        private void listViewDirs_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Both keys are marked handled so the list view does no further processing of them.
            if (e.KeyCode == System.Windows.Forms.Keys.Insert)
            {
                AddNewFolder();
                e.Handled = true;
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Delete)
            {
                if (listViewDirs.SelectedIndices.Count > 0)
                {
                    int ixItem = listViewDirs.SelectedIndices[0];
                    RemoveListViewItem(ixItem);
                }
                e.Handled = true;            
            }
        }

        private void listViewDirs_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// ItemCheck is raised before the new state applies. When row 2 is checked while row 0 is
        /// the selection, row 0 is unchecked under the lock, so its own ItemCheck returns early,
        /// and the selection becomes 2; unchecking a row leaves none selected.
        /// </summary>
        private void listViewDirs_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (m_listViewItemsLock.Locked)
                return;
            using (m_listViewItemsLock.Lock())
            {
                if (m_ixSelectedDir != -1)
                {
                    listViewDirs.Items[m_ixSelectedDir].Checked = false;
                }
                if (e.NewValue == CheckState.Checked) 
                    m_ixSelectedDir = e.Index;
                else
                    m_ixSelectedDir = -1;
            }
        }

	}
}
