/*
 * Shows a dialog from which the user picks one or more tag property types in a tree, and keeps
 * types that are already in use from staying selected. The constructor sets up the tree and the
 * tip panel. It then builds the nodes through PopulateTree and RecursivelyAddChildNodes, expanding
 * those whose GUIDs were saved by an earlier instance. The Load handler fills m_State and restores
 * the saved position and size. Closing copies the current geometry into m_State and saves the
 * expanded GUIDs through the item manager, after which Closed writes m_State to the configuration
 * manager. Callers read the result through SelectedPropertyType or SelectedPropertyTypes, and two
 * serializable classes hold the persisted geometry and the expanded-node list.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.ServiceProcess;
using log4net;

using Syncfusion.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using NullableTypes;


namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// The UITreePicker presents a dialog from which a tag can be selected.  
	/// The tag categories are displayed in a tree.
	/// </summary>
	public class UITreePicker : System.Windows.Forms.Form
	{
		// Tree
		private Syncfusion.Windows.Forms.Tools.TreeViewAdv treeViewAdv1;

		// State
		private UITreePickerDlgState m_State;

		// Controller
		private	MediaMgrController		m_Controller;
		// Items that are already added
		private ArrayList m_alExistingPropertyTypes;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.PictureBox pictureBox1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		/// <summary>
		/// Starts disabled in the constructor; the AfterSelect handler enables it only while at
		/// least one allowed node remains selected.
		/// </summary>
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="controller">Holds all of the data used by the app.</param>
		/// <param name="rootTagNode">Root of the tag tree to display.</param>
		/// <param name="alExistingPropertyTypes">Tags that may not be selected.</param>
		/// <param name="displayTip">Whether the tip panel is shown.</param>
		/// <param name="to">Whether tags are being added or removed.</param>
		public UITreePicker(MediaMgrController controller, TagTreeNode rootTagNode, ArrayList alExistingPropertyTypes, bool displayTip, TagOperation to) 
		{
			// The controller comes from the singleton, so the controller argument is used only to
			// find the frame window whose title icon is copied.
			m_Controller = MediaMgrController.GetInstance();

            #region Initialize Components
			//
			// Required for designer support
			//
			InitializeComponent();


			// Hook up event handlers for persistence
			this.Load	+=	new EventHandler(this.UITreePicker_Load);
			// Closing runs before Closed: Closing copies geometry into m_State and Closed persists
			// it, so both rely on the Load handler having assigned m_State.
			this.Closing+=	new System.ComponentModel.CancelEventHandler(this.UITreePicker_Closing);
			this.Closed	+=	new EventHandler(this.UITreePicker_Closed);

			// Add Icon
			Icon	appIcon	=	NativeWin32.GetWindowTitleIcon(controller.AppFrameWindow);
			// When the frame window yields no icon, the form keeps its default icon.
			if(appIcon != null)
				this.Icon	=	appIcon;

            #endregion
            #region Initialize variables

			// Existing Items
			m_alExistingPropertyTypes		=	(alExistingPropertyTypes != null) ? alExistingPropertyTypes : new ArrayList();
            #endregion
            #region Configure Tree

            //
			// Add.
			//
			buttonOK.Enabled	=	false;

            //
            // Tree configuration
            //
            treeViewAdv1.LeftImageList = UISharedResources.GetInstance().TagsImageList;

			treeViewAdv1.ShowCheckBoxes = false;

			// Need to know selection
			treeViewAdv1.AfterSelect	+=	new EventHandler(this.treeViewAdv1_AfterSelect);

			// Multiselect mode
			AllowMultiSelect	=	false;

            #endregion
            #region Show/Hide Tip Pane & Adjust Title


            // Hide or show the tip panel
            if (true == displayTip)
            {
                // The lightbulb and texts are set only when the tip panel is shown;
                // TagOperation.Add picks the add strings, and any other value picks the remove
                // strings.
                pictureBox1.Image   =   UISharedResources.GetInstance().Lightbulb;

                // Title Text
                ResourceFactory    rf   =   ResourceFactory.GetInstance();
                if (TagOperation.Add == to)
                {
                    Text    =   rf.GetString("treePickerAddTag");
                    label1.Text = rf.GetString("treePickerAddTip");
                }
                else
                {
                    Text    =   rf.GetString("treePickerRemoveTag");
                    label1.Text = rf.GetString("treePickerRemoveTip");
                }
            }
            else
            {
                // With the tip hidden, the tree is moved to the top and grown by its old offset,
                // so its bottom edge stays put: a tree at Y=60 with height 200 ends at Y=0 with
                // height 260.
                groupBox1.Visible   =   false;
                pictureBox1.Visible =   false;
                label1.Visible      =   false;

                int parentHeight    =   treeViewAdv1.Location.Y;
                treeViewAdv1.Location = new Point(0, 0);
                treeViewAdv1.Height += parentHeight;
            }
            #endregion
            #region Populate Expanded Tree Nodes

            // Retore expanded state of category nodes from persisted settings
            //
            TreePickerPersistToLibrary	tptl	=	(TreePickerPersistToLibrary)m_Controller.ItemManager.LoadStateData(typeof(TreePickerPersistToLibrary), TreePickerPersistToLibrary.Identifier);
            // With no saved state an empty list is passed, so every node starts collapsed.
            if (tptl != null)
            {
                PopulateTree(rootTagNode, tptl.ExpandedTreeGuids);
            }
            else
            {
                PopulateTree(rootTagNode, new ArrayList());
            }
            #endregion
		}

		// Cleanup
		protected override void Dispose( bool disposing )
		{
			// Managed members are released only on an explicit Dispose, not from a finalizer.
			if( disposing )
			{
				// The image list comes from the shared resources singleton, so only the tree's
				// reference to it is dropped here.
				treeViewAdv1.LeftImageList	=	null;

				// Release tooltip resources
				treeViewAdv1.ToolTipControl.Dispose();

				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// The MultiSelect mode set here is replaced by the constructor's AllowMultiSelect
		/// assignment, which runs after this method returns.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UITreePicker));
			Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
			this.treeViewAdv1 = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.treeViewAdv1)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeViewAdv1
			// 
			this.treeViewAdv1.AllowDrop = true;
			resources.ApplyResources(this.treeViewAdv1, "treeViewAdv1");
			treeNodeAdvStyleInfo1.EnsureDefaultOptionedChild = true;
			treeNodeAdvStyleInfo1.ThemesEnabled = true;
			this.treeViewAdv1.BaseStylePairs.AddRange(new Syncfusion.Windows.Forms.Tools.StyleNamePair[] {
            new Syncfusion.Windows.Forms.Tools.StyleNamePair("Standard", treeNodeAdvStyleInfo1)});
			this.treeViewAdv1.DragOnText = false;
			this.treeViewAdv1.EnableIntelliMouse = true;
			this.treeViewAdv1.FullRowSelect = true;
			this.treeViewAdv1.HelpTextControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.treeViewAdv1.HelpTextControl.Location = ((System.Drawing.Point)(resources.GetObject("treeViewAdv1.HelpTextControl.Location")));
			this.treeViewAdv1.HelpTextControl.Name = "helpText";
			this.treeViewAdv1.HelpTextControl.Size = ((System.Drawing.Size)(resources.GetObject("treeViewAdv1.HelpTextControl.Size")));
			this.treeViewAdv1.HelpTextControl.TabIndex = ((int)(resources.GetObject("treeViewAdv1.HelpTextControl.TabIndex")));
			this.treeViewAdv1.HelpTextControl.Text = resources.GetString("treeViewAdv1.HelpTextControl.Text");
			this.treeViewAdv1.HideSelection = false;
			this.treeViewAdv1.HotTracking = true;
			this.treeViewAdv1.ItemHeight = 18;
			this.treeViewAdv1.Name = "treeViewAdv1";
			this.treeViewAdv1.SelectionMode = Syncfusion.Windows.Forms.Tools.TreeSelectionMode.MultiSelect;
			this.treeViewAdv1.ShowDragNodeCue = false;
			this.treeViewAdv1.ThemesEnabled = true;
			this.treeViewAdv1.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
			this.treeViewAdv1.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.treeViewAdv1.ToolTipControl.Location = ((System.Drawing.Point)(resources.GetObject("treeViewAdv1.ToolTipControl.Location")));
			this.treeViewAdv1.ToolTipControl.Name = "toolTip";
			this.treeViewAdv1.ToolTipControl.Size = ((System.Drawing.Size)(resources.GetObject("treeViewAdv1.ToolTipControl.Size")));
			this.treeViewAdv1.ToolTipControl.TabIndex = ((int)(resources.GetObject("treeViewAdv1.ToolTipControl.TabIndex")));
			this.treeViewAdv1.ToolTipControl.Text = resources.GetString("treeViewAdv1.ToolTipControl.Text");
			this.treeViewAdv1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewAdv1_KeyDown);
			// 
			// buttonOK
			// 
			resources.ApplyResources(this.buttonOK, "buttonOK");
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Name = "buttonOK";
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			// 
			// groupBox1
			// 
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.pictureBox1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// UITreePicker
			// 
			this.AcceptButton = this.buttonOK;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.treeViewAdv1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "UITreePicker";
			this.ShowInTaskbar = false;
			((System.ComponentModel.ISupportInitialize)(this.treeViewAdv1)).EndInit();
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region TreeNodeAdv Helpers


		/// <summary>
		/// Walks the tree depth first and appends the PropertyType GUID of each expanded node;
		/// every node's Tag must hold a PropertyType or the cast throws.
		/// </summary>
		private void RecursivelyGetExpanded(Syncfusion.Windows.Forms.Tools.TreeNodeAdv parentNode, IList alExpandedNodes)
		{
			foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tn in (ArrayList)parentNode.Nodes)
			{
				if (tn.Expanded)
				{
					PropertyType	pt	=	(PropertyType)tn.Tag;
					alExpandedNodes.Add(pt.GUID);
				}

				// Recursion also descends into collapsed nodes, so an expanded child under a
				// collapsed parent is still recorded and is expanded again next time.
				RecursivelyGetExpanded(tn, alExpandedNodes);
			}
		}

		/// <summary>
		/// Rebuilds the tree from the tag tree. The root itself is not shown: its children become
		/// top-level nodes, and a null root leaves the tree empty.
		/// </summary>
		private void PopulateTree(TagTreeNode rootTagNode, IList expandedGuids)
		{
			// NOTE: tag trees have no root node.

			// Clear all existing nodes
			((ArrayList)treeViewAdv1.Nodes).Clear();

            if (null != rootTagNode)
            {
                // Loop thru nodes recursively
                foreach (TagTreeNode tagTreeNode in rootTagNode.Nodes)
                {
                    Syncfusion.Windows.Forms.Tools.TreeNodeAdv ctn = new Syncfusion.Windows.Forms.Tools.TreeNodeAdv();
                    ctn.Text = tagTreeNode.PropertyType.DisplayName;
                    ctn.Tag = tagTreeNode.PropertyType;
                    ctn.CheckState = CheckState.Unchecked;
                    // A node is expanded when its GUID is found in the saved list; Contains
                    // compares with Equals, so equal GUIDs match even when they are separate
                    // objects.
                    ctn.Expanded = (expandedGuids.Contains(tagTreeNode.PropertyType.GUID));

                    // A null ImageInternalId falls back to index 0; an id of 7 gives
                    // LeftImageIndices of {7}.
                    int imageInternalResourceId = 0;	// 0 means no image (not valid internal resource id)
                    PropertyType pt = (PropertyType)ctn.Tag;
                    NullableInt32 imageId = pt.ImageInternalId;
                    if (imageId.IsNull == false)
                        imageInternalResourceId = pt.ImageInternalId.Value;
                    ctn.LeftImageIndices = new int[] { imageInternalResourceId };

                    // The whole subtree is built before the node is attached to the tree.
                    RecursivelyAddChildNodes(tagTreeNode, ctn, expandedGuids);

                    treeViewAdv1.Nodes.Add(ctn);
                }
            }
		}

		/// <summary>
		/// Adds a tree node for each child of the given tag node, recursively.
		/// </summary>
		/// 
		/// <param name="addTreeNode"> current node loading its children</param>
		/// <param name="tnParent"> parent node in the the tree</param>
		/// <param name="expandedGuids"> ids of the nodes to show expanded</param>
		void RecursivelyAddChildNodes(TagTreeNode addTreeNode, Syncfusion.Windows.Forms.Tools.TreeNodeAdv tnParent, IList expandedGuids
)
		{
			// Applies the same per-node setup as PopulateTree, one level down; a tag node with no
			// children ends the recursion.
			foreach (TagTreeNode tagTreeNode in addTreeNode.Nodes)
			{
				Syncfusion.Windows.Forms.Tools.TreeNodeAdv ctn = new Syncfusion.Windows.Forms.Tools.TreeNodeAdv();
				ctn.Text = tagTreeNode.PropertyType.DisplayName;
				ctn.Tag = tagTreeNode.PropertyType;
				ctn.CheckState = CheckState.Unchecked;
				ctn.Expanded = (expandedGuids.Contains(tagTreeNode.PropertyType.GUID));

				int imageInternalResourceId = 0;	// 0 means no image (not valid internal resource id)
				PropertyType pt = (PropertyType)ctn.Tag;
				NullableInt32 imageId = pt.ImageInternalId;
				if (imageId.IsNull == false)
					imageInternalResourceId = pt.ImageInternalId.Value;
				ctn.LeftImageIndices = new int[] { imageInternalResourceId };

				RecursivelyAddChildNodes(tagTreeNode, ctn, expandedGuids);

				tnParent.Nodes.Add(ctn);
			}
		}

		#endregion

		/// <summary>
		/// Maps true to MultiSelect and false to Single; the getter reports true only for
		/// MultiSelect.
		/// </summary>
		public bool AllowMultiSelect
		{
			get
			{
				return (treeViewAdv1.SelectionMode == Syncfusion.Windows.Forms.Tools.TreeSelectionMode.MultiSelect);
			}

			set
			{
				treeViewAdv1.SelectionMode = (value) ? Syncfusion.Windows.Forms.Tools.TreeSelectionMode.MultiSelect : Syncfusion.Windows.Forms.Tools.TreeSelectionMode.Single;
			}
		}

		/// <summary>
		/// Returns the PropertyType of the tree's SelectedNode, or null when nothing is selected.
		/// </summary>
		public PropertyType SelectedPropertyType
		{
			get
			{
				Syncfusion.Windows.Forms.Tools.TreeNodeAdv ctn	=	treeViewAdv1.SelectedNode;

				return (ctn != null) ? (PropertyType) ctn.Tag : null;
			}
		}

		/// <summary>
		/// Builds a new list on each call, in the order of the tree's SelectedNodes, so changing it
		/// does not change the selection.
		/// </summary>
		public ArrayList SelectedPropertyTypes
		{
			get
			{
				ArrayList alPropertyTypes = new ArrayList();

				foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv ctn in (ArrayList)treeViewAdv1.SelectedNodes)
				{
					PropertyType pt	=	(PropertyType)ctn.Tag;
					alPropertyTypes.Add(pt);
				}

				return alPropertyTypes;
			}
		}

        #region private UITreePicker_Load

        // Persistence
        private void UITreePicker_Load(object sender, EventArgs e)
		{
            // Skipped while hosted in the Visual Studio designer, so m_State stays unassigned
            // there.
            if (true == MediaMgrController.NotInVisualStudioDesignMode)
            {
                // Point.Empty and Size.Empty mean nothing was saved, and in that case the
                // designer's location and size are kept.
                m_State = UITreePickerDlgState.Load();

                // Dos it have a valid location
                if (m_State.DialogLocation != Point.Empty)
                    Location = m_State.DialogLocation;

                // Does it have a valid size
                if (m_State.DialogSize != Size.Empty)
                    Size = m_State.DialogSize;
            }
		}
        #endregion
        #region private UITreePicker_Closing

        /// <summary>
        /// Runs before Closed; the expanded GUIDs go to the item manager, while the geometry in
        /// m_State is written later by the Closed handler.
        /// </summary>
        private void UITreePicker_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Save last size
			m_State.DialogLocation	=	Location;
			m_State.DialogSize	=	Size;

			// Preserve 'expanded' nodes of tree
			IList			alExpandedNodes			=	new ArrayList();
			// Starting at Root means top-level nodes are checked as well as deeper ones.
			RecursivelyGetExpanded(treeViewAdv1.Root, alExpandedNodes);

			TreePickerPersistToLibrary	tptl	=	new TreePickerPersistToLibrary();
			tptl.ExpandedTreeGuids				=	alExpandedNodes;
			// Saved under the same Identifier that the constructor loads, so the next instance
			// restores these expanded nodes.
			m_Controller.ItemManager.SaveStateData(TreePickerPersistToLibrary.Identifier, tptl);
		}
        #endregion
        #region private UITreePicker_Closed

        private void UITreePicker_Closed(object sender, EventArgs e)
		{
			// Writes the geometry that Closing placed in m_State to the configuration manager.
			m_State.Save(MediaMgrController.GetInstance().MediaMgrConfigMgr);
		}
        #endregion
        #region private treeViewAdv1_BeforeSelect

        // Assert: An item is about to be selected in the tree
        private void treeViewAdv1_BeforeSelect(object sender, Syncfusion.Windows.Forms.Tools.TreeViewAdvCancelableSelectionEventArgs args)
		{
			// Check if attempting to select an exising item
			foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tnNew in ((Syncfusion.Windows.Forms.Tools.TreeViewAdvSelectionEventArgs)args).SelectedNodes)
			{
				// If any node in the pending selection is already in use, the whole selection
				// change is cancelled; the break leaves only the inner loop.
				PropertyType newPropertyType = (PropertyType)tnNew.Tag;

				foreach (PropertyType existingPropertyType in m_alExistingPropertyTypes)
				{
					// Check references
					if (newPropertyType == existingPropertyType)
					{
						// Prevent selection of items which are already used
						args.Cancel = true;
						break;
					}
				}
			}
		}
        #endregion
        #region private treeViewAdv1_AfterSelect

        // Assert: An item was selected in the tree
        //
        // DESCRPTION:
        //
        // Note: SelectedNodes is a collection class that can manage several objects of type TreeNodeAdv.
        //       By default, tree configured to use single selections so only 1 item will be selected at any time.
        private void treeViewAdv1_AfterSelect(object sender, EventArgs e)
        {
            //
            // Clean: Remove all existing selections from selection list
            //
            ArrayList alRemove = new ArrayList();
            // Selected nodes that match an existing type are dropped. If three nodes are selected
            // and one is in use, two remain and OK is enabled; if only in-use nodes are selected,
            // the count is 0 and OK is disabled.
            foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tnNew in (ArrayList)treeViewAdv1.SelectedNodes)
            {
                PropertyType newPropertyType = (PropertyType)tnNew.Tag;

                // Check if the newly selected tree node correpsons to a value in the existing properties list
                foreach (PropertyType existingPropertyType in m_alExistingPropertyTypes)
                {
                    // Check references
                    if (newPropertyType == existingPropertyType)
                    {
                        // Nodes are collected and removed after the loop, because removing from
                        // SelectedNodes while enumerating it would make the enumerator throw.
                        alRemove.Add(tnNew);

                        break;
                    }
                }
            }

            // Iterate thru the nodes to be removed
            foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tn in alRemove)
            {
                // Unselect 
                ((ArrayList)treeViewAdv1.SelectedNodes).Remove(tn);
            }

            //
            // Update: update OK status
            //
            buttonOK.Enabled = (((ArrayList)treeViewAdv1.SelectedNodes).Count  > 0);
        }
        #endregion
        #region private treeViewAdv1_KeyDown

        /// <summary>
        /// Keypad plus expands each selected node one level, minus collapses each one with all its
        /// descendants, and multiply expands each one fully; Handled stops the tree's own handling
        /// of those keys.
        /// </summary>
        private void treeViewAdv1_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Add:
                    foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tn in (ArrayList)treeViewAdv1.SelectedNodes)
                    {
                        tn.Expand();
                    }
                    e.Handled = true;
                    break;

                case Keys.Subtract:
                    foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tn in (ArrayList)treeViewAdv1.SelectedNodes)
                    {
                        tn.CollapseAll();
                    }
                    e.Handled = true;
                    break;

                case Keys.Multiply:
                    foreach (Syncfusion.Windows.Forms.Tools.TreeNodeAdv tn in (ArrayList)treeViewAdv1.SelectedNodes)
                    {
                        tn.ExpandAll();
                    }
                    e.Handled = true;
                    break;
            }
        }
        #endregion
    }

	/// <summary>
	/// State information
	/// </summary>
	/// 
	[Serializable()]
	public class UITreePickerDlgState : PersistentState
	{
		/// <summary>
		/// The key under which the dialog geometry is stored; the override and Load must use the
		/// same value so saved data is found again.
		/// </summary>
		private const string CONFIG_DATA_KEY	=	"UITreePickerDlgState";
		protected override string ConfigDataKey {
			get { return CONFIG_DATA_KEY; }
		}

		/// <summary>
		/// Loads with local-machine affinity through the controller's configuration manager and
		/// casts the result to this type.
		/// </summary>
		public static UITreePickerDlgState Load()
		{
			return	(UITreePickerDlgState)PersistentState.Load(MediaMgrController.GetInstance().MediaMgrConfigMgr, ConfigAffinity.LocalMachine, typeof(UITreePickerDlgState), CONFIG_DATA_KEY);
		}


		// Data managed by this class
		#region Public Properties

		private Point m_DialogLocation  =   Point.Empty;
		/// <summary>
		/// Point.Empty means no location has been saved; the form then keeps its designer location.
		/// </summary>
		public Point DialogLocation
		{
			get{return m_DialogLocation;}
			set{m_DialogLocation    =   value;}
		}

		/// <summary>
		/// Size.Empty means no size has been saved; the form then keeps its designer size.
		/// </summary>
		private Size m_DialogSize       =   Size.Empty;
		public Size DialogSize
		{
			get{return m_DialogSize;}
			set{m_DialogSize    =   value;}
		}
		#endregion
	}

	/// <summary>
	/// Conserve expanded state of Category tree across instances
	/// </summary>
	[Serializable()]
	public class TreePickerPersistToLibrary
	{
		/// <summary>
		/// Key passed to the item manager's LoadStateData and SaveStateData for the expanded-node
		/// list.
		/// </summary>
		public static string	Identifier	=	"TreePickerPersistToLibrary v1.0";

		private IList m_ExpandedTreeGuids	=	new ArrayList();
		/// <summary>
		/// Serialized as an ExpandedTreeGuids element holding one ExpandedTreeGuid element per
		/// entry, read back as Guid values so that Contains in PopulateTree can match them.
		/// </summary>
		[System.Xml.Serialization.XmlArray(ElementName="ExpandedTreeGuids")]
		[System.Xml.Serialization.XmlArrayItem(ElementName="ExpandedTreeGuid", Type=typeof(System.Guid))]
		public IList ExpandedTreeGuids
		{
			get { return m_ExpandedTreeGuids; }
			set { m_ExpandedTreeGuids = value; }
		}
	}

}
