namespace Sony.RaldaVo.Controls
{
    partial class WorkingDirList
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WorkingDirList));
            this.listViewDirs = new System.Windows.Forms.ListView();
            this.columnHeaderPath = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderFreeSize = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTotalSize = new System.Windows.Forms.ColumnHeader();
            this.toolBarPanel = new System.Windows.Forms.Panel();
            this.toolBar = new Sony.RaldaVo.Controls.ToolBar();
            this.toolBarButtonAdd = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonRemove = new System.Windows.Forms.ToolBarButton();
            this.toolBarPanel.SuspendLayout();
            this.SuspendLayout();
            resources.ApplyResources(this.listViewDirs, "listViewDirs");
            this.listViewDirs.CheckBoxes = true;
            this.listViewDirs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderPath,
            this.columnHeaderFreeSize,
            this.columnHeaderTotalSize});
            this.listViewDirs.FullRowSelect = true;
            this.listViewDirs.HideSelection = false;
            this.listViewDirs.MultiSelect = false;
            this.listViewDirs.Name = "listViewDirs";
            this.listViewDirs.ShowItemToolTips = true;
            this.listViewDirs.UseCompatibleStateImageBehavior = false;
            this.listViewDirs.View = System.Windows.Forms.View.Details;
            this.listViewDirs.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listViewDirs_ItemCheck);
            this.listViewDirs.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewDirs_ColumnClick);
            this.listViewDirs.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewDirs_KeyDown);
            // 
            // columnHeaderPath
            // 
            resources.ApplyResources(this.columnHeaderPath, "columnHeaderPath");
            // 
            // columnHeaderFreeSize
            // 
            resources.ApplyResources(this.columnHeaderFreeSize, "columnHeaderFreeSize");
            // 
            // columnHeaderTotalSize
            // 
            resources.ApplyResources(this.columnHeaderTotalSize, "columnHeaderTotalSize");
            // 
            // toolBarPanel
            // 
            this.toolBarPanel.Controls.Add(this.toolBar);
            resources.ApplyResources(this.toolBarPanel, "toolBarPanel");
            this.toolBarPanel.Name = "toolBarPanel";
            // 
            // toolBar
            // 
            resources.ApplyResources(this.toolBar, "toolBar");
            this.toolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonAdd,
            this.toolBarButtonRemove});
            this.toolBar.Divider = false;
            this.toolBar.Name = "toolBar";
            this.toolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
            // 
            // toolBarButtonAdd
            // 
            this.toolBarButtonAdd.Name = "toolBarButtonAdd";
            resources.ApplyResources(this.toolBarButtonAdd, "toolBarButtonAdd");
            // 
            // toolBarButtonRemove
            // 
            this.toolBarButtonRemove.Name = "toolBarButtonRemove";
            resources.ApplyResources(this.toolBarButtonRemove, "toolBarButtonRemove");
            // 
            // WorkingDirList
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.toolBarPanel);
            this.Controls.Add(this.listViewDirs);
            this.Name = "WorkingDirList";
            this.toolBarPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
};
