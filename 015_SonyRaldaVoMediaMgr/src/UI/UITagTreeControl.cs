/*
 * Shows the user's tag hierarchy as a check-box tree and turns the check marks into a search
 * predicate, while also letting the user create, rename, delete, merge, sort, copy, paste and drag
 * tags. Each node's Tag holds its PropertyType, and nodes are matched across the controller, the
 * clipboard and saved lists by that type's GUID. Delete, merge, sort, paste and drop end in
 * PersistTree, which rebuilds the controller's root TagTreeNode from the visible tree and saves
 * it; new tags and renames are committed through the controller's unit of work. Checking a node
 * marks all its descendants Indeterminate, and the m_ignoreCheckEvents counter must be raised
 * around any programmatic check change so the check handlers neither cascade nor raise Changed.
 * Clipboard and drag-and-drop share one path: ClipboardPackage turns nodes into plain TreeNodes
 * inside a USCClipboard, ClipboardValidate picks Copy, Move or None, and ClipboardUnPackage
 * performs the insert.
 */
using System;
using Sony.RaldaVo.Controls;
using System.Windows.Forms;
using System.Reflection;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Diagnostics;
using System.IO;

using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.MediaMgr.DataAccess;

using System.Runtime.InteropServices;

using Syncfusion.Windows.Forms.Tools;

using log4net;


namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Tree of user-defined tags with check boxes used to build searches.
	/// </summary>
	public class UITagTreeControl : SonyUserControl
	{
		#region Private Members

		/// <summary>
		/// Win32 message sent when the user asks for a context menu by right-click or keyboard;
		/// WndProc intercepts it so the menu is built by DoContextMenu instead of the base control.
		/// </summary>
		private const int WM_CONTEXTMENU = 0x007B;
		/// <summary>
		/// Win32 message a clipboard viewer receives when clipboard content changes; this control
		/// joins the viewer chain in the constructor and passes the message onward.
		/// </summary>
		private const int WM_DRAWCLIPBOARD = 0x0308;

		/// <summary>
		/// Obtained only at run time (see the design-mode check in the constructor), so it stays
		/// null in the designer even though most handlers dereference it.
		/// </summary>
		private MediaMgrController m_Controller;
		/// <summary>
		/// Nesting counter rather than a flag: each path that changes check states programmatically
		/// increments it and decrements afterward, so nested suppressions (SetCheckedNodes calling
		/// FixUpAnyLooseStates) still work; the check handlers and QueryDatabase act only when it
		/// is zero.
		/// </summary>
		private int m_ignoreCheckEvents;
		private TreeViewAdvDragHighlightTracker m_treeViewDragHighlightTracker;
		/// <summary>
		/// Handle of the next window in the clipboard viewer chain, returned by SetClipboardViewer;
		/// WM_DRAWCLIPBOARD is passed on to it.
		/// </summary>
		private IntPtr m_ClipboardViewerNext;
		private ResourceFactory m_rf;
		private ILog m_log;
		/// <summary>
		/// Floating image that follows the cursor during a drag started here; created in ItemDrag,
		/// moved in GiveFeedback, and stopped on drop, on button release or when DoDragDrop
		/// returns.
		/// </summary>
		private ImageDragNDraw m_myDragCandy;
		/// <summary>
		/// Set in DragEnter when the drag carries smart items; makes the highlight tracker allow
		/// only drops onto a node, and is cleared on DragLeave or after the drop.
		/// </summary>
		private bool m_DroppingSmartItem;
		private System.ComponentModel.Container components;
		private Syncfusion.Windows.Forms.Tools.TreeViewAdv treeViewAdv1;
		private System.Windows.Forms.ContextMenu contextMenu1;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem3;
		private System.Windows.Forms.MenuItem menuItemSep;
		private System.Windows.Forms.MenuItem menuItemCut;
		private System.Windows.Forms.MenuItem menuItemCopy;
		private System.Windows.Forms.MenuItem menuItemPaste;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menuItemMerge;
		private System.Windows.Forms.MenuItem menuItemSortSiblings;
		private System.Windows.Forms.ImageList m_DragImages;
		private Cursor m_tagAddCursor;
		private Cursor m_tagRemoveCursor;
		/// <summary>
		/// Node under the context menu, set by DoContextMenu before the menu opens and read by
		/// menuItem_Click, which clears it after acting; null means the menu was opened over empty
		/// space.
		/// </summary>
		private TreeNodeAdv m_ContextNode;
		/// <summary>
		/// Reentrancy guard for NodeEditorValidating, held true while it scans siblings and shows
		/// its warning.
		/// </summary>
		private bool m_InValidating;
		/// <summary>
		/// Package of the nodes being dragged from this tree; non-null only while DoDragDrop is
		/// running, which keeps a second ItemDrag from starting a nested drag.
		/// </summary>
		private USCClipboard m_uscDragon;

		#endregion

		#region Events

		/// <summary>
		/// Raised through QueryDatabase after the user changes check marks or drops nodes, so
		/// listeners can rebuild the search from GenerateSearchNode.
		/// </summary>
		public event EventHandler Changed;
		public event EventHandler SelectionChanged;
		/// <summary>
		/// Carries the property types of tags deleted (DeleteSelectedNodes, merge) or added by
		/// paste and drop, collected into TagEventArgs.TagPropertyTypes.
		/// </summary>
		public event TagEventHandler TagEvent;
		/// <summary>
		/// Raised when smart items are dropped onto a tag node, carrying that tag, the items and
		/// the current tag mode.
		/// </summary>
		public event ItemTagEventHandler ItemTagEvent;

		#endregion

		#region Construction / Destruction

		public UITagTreeControl()
		{
			m_log = LogManager.GetLogger( GetType() );
			m_rf = ResourceFactory.GetInstance();

			InitializeComponent();

			// Reading Handle forces the window to exist so it can be registered as a clipboard
			// viewer; the returned handle of the next viewer is kept for forwarding.
			m_ClipboardViewerNext = (IntPtr) NativeWin32.SetClipboardViewer( Handle.ToInt32() );

			treeViewAdv1.LeftImageList = UISharedResources.GetInstance().TagsImageList;
			treeViewAdv1.LabelEdit = true;
			treeViewAdv1.ShowCheckBoxes = true;
			treeViewAdv1.AutoScrolling = ScrollBars.Both;

			treeViewAdv1.BeforeCheck += new TreeViewAdvBeforeCheckEventHandler( treeViewAdv1_BeforeCheck );
			treeViewAdv1.AfterCheck += new TreeNodeAdvEventHandler( treeViewAdv1_AfterCheck );
			treeViewAdv1.ItemDrag += new ItemDragEventHandler( treeViewAdv1_ItemDrag );
			treeViewAdv1.DragEnter += new DragEventHandler( treeViewAdv1_DragEnter );
			treeViewAdv1.DragOver += new DragEventHandler( treeViewAdv1_DragOver );
			treeViewAdv1.DragLeave += new EventHandler( treeViewAdv1_DragLeave );
			treeViewAdv1.DragDrop += new DragEventHandler( treeViewAdv1_DragDrop );
			treeViewAdv1.AfterEdit += new TreeNodeAdvEditEventHandler( treeViewAdv1_AfterEdit );
			treeViewAdv1.KeyDown += new KeyEventHandler( treeViewAdv1_KeyDown );
			treeViewAdv1.AfterSelect += new EventHandler( treeViewAdv1_AfterSelect );
			treeViewAdv1.MouseDown += new MouseEventHandler( treeViewAdv1_MouseDown );
			treeViewAdv1.DoubleClick += new EventHandler( treeViewAdv1_DoubleClick );
			treeViewAdv1.NodeEditorValidating += new TreeNodeAdvCancelableEditEventHandler( treeViewAdv1_NodeEditorValidating );
			treeViewAdv1.LostFocus += new EventHandler( treeViewAdv1_LostFocus );
			treeViewAdv1.BeforeEdit += new TreeViewAdvBeforeEditEventHandler( treeViewAdv1_BeforeEdit );

			this.GiveFeedback += new GiveFeedbackEventHandler( UITagTreeControl_GiveFeedback );
			this.QueryContinueDrag += new QueryContinueDragEventHandler( UITagTreeControl_QueryContinueDrag );

			m_treeViewDragHighlightTracker = new TreeViewAdvDragHighlightTracker( treeViewAdv1 );
			// The tracker asks this handler which drop positions a hovered node allows.
			m_treeViewDragHighlightTracker.QueryAllowedPositionsForNode += new QueryAllowedPositionsEventHandler( treeViewDragHighlightTracker_QueryAllowedPositionsForNode );

			m_myDragCandy = null;
			m_DroppingSmartItem = false;
			m_ignoreCheckEvents = 0;
			m_DragImages = new ImageList();

			Assembly assembly = Assembly.GetExecutingAssembly();
			// Cursor reads the stream while it is constructed, so the stream can be disposed at
			// once; the cursors themselves are disposed in Dispose.
			using ( Stream addStream = assembly.GetManifestResourceStream( "Sony.RaldaVo.MediaMgr.res.tagadd.cur" ) )
			{
				m_tagAddCursor = new Cursor( addStream );
			}
			using ( Stream removeStream = assembly.GetManifestResourceStream( "Sony.RaldaVo.MediaMgr.res.tagremove.cur" ) )
			{
				m_tagRemoveCursor = new Cursor( removeStream );
			}

			// In the designer the controller is never fetched and m_Controller stays null, so the
			// designer can host the control without the running application.
			if ( MediaMgrController.NotInVisualStudioDesignMode )
			{
				m_Controller = MediaMgrController.GetInstance();
				m_Controller.TagTreeEvent += new MediaMgrController.TagTreeEventHandler( m_Controller_TagTreeEvent );
			}

			// Cut is hidden from the menu; the Cut branches in ClipboardUnPackage and
			// ClipboardValidate still handle packages marked Cut.
			menuItemCut.Visible = false;
		}

		protected override void WndProc( ref Message m )
		{
			switch ( m.Msg )
			{
				case WM_CONTEXTMENU:
					// lParam packs screen coordinates, x in the low word and y in the high word.
					// Casting each to short keeps negative coordinates on monitors left of or
					// above the primary one: lParam 0x00C8FFF6 gives x = -10, y = 200. A keyboard
					// request sends -1,-1, which DoContextMenu treats specially.
					int lParam = m.LParam.ToInt32();
					short x = (short) (lParam & 0xFFFF);
					short y = (short) (lParam >> 16);
					DoContextMenu( new Point( x, y ) );
					return;
				case WM_DRAWCLIPBOARD:
					// Passing the message to the next viewer keeps the chain intact for other
					// windows; it is not handed to the base procedure.
					NativeWin32.SendMessage( m_ClipboardViewerNext, m.Msg, m.WParam, m.LParam );
					return;
				default:
					base.WndProc( ref m );
					return;
			}
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// Removing with a new delegate instance works because delegates compare by target
				// and method; without it the controller would keep a delegate into a disposed
				// control.
				if ( m_Controller != null )
					m_Controller.TagTreeEvent -= new MediaMgrController.TagTreeEventHandler( m_Controller_TagTreeEvent );
				m_tagAddCursor.Dispose();
				m_tagRemoveCursor.Dispose();
				treeViewAdv1.LeftImageList = null;
				treeViewAdv1.ToolTipControl.Dispose();
				menuItem1.Click -= new EventHandler( menuItem_Click );
				menuItem2.Click -= new EventHandler( menuItem_Click );
				menuItem3.Click -= new EventHandler( menuItem_Click );
				menuItemCut.Click -= new EventHandler( menuItem_Click );
				menuItemCopy.Click -= new EventHandler( menuItem_Click );
				menuItemPaste.Click -= new EventHandler( menuItem_Click );
				menuItemMerge.Click -= new EventHandler( menuItem_Click );
				menuItemSortSiblings.Click -= new EventHandler( menuItem_Click );
				contextMenu1.Dispose();
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code

		private void InitializeComponent()
		{
			Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo treeNodeAdvStyleInfo1 = new Syncfusion.Windows.Forms.Tools.TreeNodeAdvStyleInfo();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UITagTreeControl));
			this.treeViewAdv1 = new Syncfusion.Windows.Forms.Tools.TreeViewAdv();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem3 = new System.Windows.Forms.MenuItem();
			this.menuItemSep = new System.Windows.Forms.MenuItem();
			this.menuItemCut = new System.Windows.Forms.MenuItem();
			this.menuItemCopy = new System.Windows.Forms.MenuItem();
			this.menuItemPaste = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.menuItemMerge = new System.Windows.Forms.MenuItem();
			this.menuItemSortSiblings = new System.Windows.Forms.MenuItem();
			((System.ComponentModel.ISupportInitialize)(this.treeViewAdv1)).BeginInit();
			this.SuspendLayout();
			// 
			// treeViewAdv1
			// 
			this.treeViewAdv1.AllowDrop = true;
			treeNodeAdvStyleInfo1.EnsureDefaultOptionedChild = true;
			treeNodeAdvStyleInfo1.ThemesEnabled = true;
			this.treeViewAdv1.BaseStylePairs.AddRange(new Syncfusion.Windows.Forms.Tools.StyleNamePair[] {
				new Syncfusion.Windows.Forms.Tools.StyleNamePair("Standard", treeNodeAdvStyleInfo1)});
			resources.ApplyResources(this.treeViewAdv1, "treeViewAdv1");
			this.treeViewAdv1.DragOnText = false;
			this.treeViewAdv1.EnableIntelliMouse = true;
			this.treeViewAdv1.EnsureVisibleSelectedNode = false;
			this.treeViewAdv1.FullRowSelect = true;
			// 
			// 
			// 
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
			this.treeViewAdv1.SelectionMode = Syncfusion.Windows.Forms.Tools.TreeSelectionMode.MultiSelectAll;
			this.treeViewAdv1.ShowDragNodeCue = false;
			this.treeViewAdv1.ThemesEnabled = true;
			// 
			// 
			// 
			this.treeViewAdv1.ToolTipControl.BackColor = System.Drawing.SystemColors.Info;
			this.treeViewAdv1.ToolTipControl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.treeViewAdv1.ToolTipControl.Location = ((System.Drawing.Point)(resources.GetObject("treeViewAdv1.ToolTipControl.Location")));
			this.treeViewAdv1.ToolTipControl.Name = "toolTip";
			this.treeViewAdv1.ToolTipControl.Size = ((System.Drawing.Size)(resources.GetObject("treeViewAdv1.ToolTipControl.Size")));
			this.treeViewAdv1.ToolTipControl.TabIndex = ((int)(resources.GetObject("treeViewAdv1.ToolTipControl.TabIndex")));
			this.treeViewAdv1.ToolTipControl.Text = resources.GetString("treeViewAdv1.ToolTipControl.Text");
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
				this.menuItem1,
				this.menuItem2,
				this.menuItem3,
				this.menuItemSep,
				this.menuItemCut,
				this.menuItemCopy,
				this.menuItemPaste,
				this.menuItem4,
				this.menuItemMerge,
				this.menuItemSortSiblings});
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 0;
			resources.ApplyResources(this.menuItem1, "menuItem1");
			this.menuItem1.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 1;
			resources.ApplyResources(this.menuItem2, "menuItem2");
			this.menuItem2.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItem3
			// 
			this.menuItem3.Index = 2;
			resources.ApplyResources(this.menuItem3, "menuItem3");
			this.menuItem3.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItemSep
			// 
			this.menuItemSep.Index = 3;
			resources.ApplyResources(this.menuItemSep, "menuItemSep");
			// 
			// menuItemCut
			// 
			this.menuItemCut.Index = 4;
			resources.ApplyResources(this.menuItemCut, "menuItemCut");
			this.menuItemCut.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItemCopy
			// 
			this.menuItemCopy.Index = 5;
			resources.ApplyResources(this.menuItemCopy, "menuItemCopy");
			this.menuItemCopy.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItemPaste
			// 
			this.menuItemPaste.Index = 6;
			resources.ApplyResources(this.menuItemPaste, "menuItemPaste");
			this.menuItemPaste.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 7;
			resources.ApplyResources(this.menuItem4, "menuItem4");
			// 
			// menuItemMerge
			// 
			this.menuItemMerge.Index = 8;
			resources.ApplyResources(this.menuItemMerge, "menuItemMerge");
			this.menuItemMerge.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// menuItemSortSiblings
			// 
			this.menuItemSortSiblings.Index = 9;
			resources.ApplyResources(this.menuItemSortSiblings, "menuItemSortSiblings");
			this.menuItemSortSiblings.Click += new System.EventHandler(this.menuItem_Click);
			// 
			// UITagTreeControl
			// 
			this.Controls.Add(this.treeViewAdv1);
			this.Name = "UITagTreeControl";
			resources.ApplyResources(this, "$this");
			((System.ComponentModel.ISupportInitialize)(this.treeViewAdv1)).EndInit();
			this.ResumeLayout(false);
		}

		#endregion

		#region Private Methods



		/// <summary>
		/// Merge helper: removes every descendant of tnaParent (not tnaParent itself), gathers
		/// their property types into one Delete TagEventArgs, persists the tree and raises
		/// TagEvent. With no children nothing is persisted or raised.
		/// </summary>
		private void DeleteChildrenNodes( TreeNodeAdv tnaParent )
		{	
			treeViewAdv1.BeginUpdate();
			
			ArrayList alRemovalSet = new ArrayList();
			// The list is pre-order: each node precedes its own descendants.
			RecursivelyGetAllChildrenTagsAsNodes( tnaParent, alRemovalSet );
			if ( alRemovalSet.Count > 0 )
			{
				TagEventArgs tea = new TagEventArgs( TagOperation.Delete );
				
				// Remove' em reverse order.
				//
				for ( int i=alRemovalSet.Count-1; i>=0; i-- )
				{
					// Walking the list backward removes every descendant before its ancestor, so
					// when an ancestor is removed and walked its children are already detached and
					// their types are not gathered a second time.
					TreeNodeAdv tnRemove = (TreeNodeAdv) alRemovalSet[i];
					tnRemove.Remove();
					SyncfusionTreeWalker.RecursiveWalk( tnRemove, new SyncfusionTreeWalker.NodeVisitor( SyncfusionTreeWalker_Visitor_DeletePropertyTypes ), tea );
				}

				PersistTree( false );

				if ( TagEvent != null )
					TagEvent( this, tea );
			}

			treeViewAdv1.EndUpdate();
		}


		/// <summary>
		/// Finds the top-most node among the selected nodes and returns the next node below it that is
		///   not selected. If there is none, its parent (or, at root level, its previous sibling) is returned.
		/// </summary>
		/// <param name="selectedNodes"></param>
		/// <returns></returns>
		private TreeNodeAdv FindNodeToSelectAfterDelete( Syncfusion.Windows.Forms.Tools.SelectedNodesCollection selectedNodes )
		{
			// Find the top-mode node in the "selected node related branch". If a node in another sub-tree
			//  is found, it will be ignored.
			//
			TreeNodeAdv rootRelatedNode = null;
			// Keeps the top-most of the selected nodes that lie on one ancestor line: a later node
			// replaces the candidate only if the candidate sits somewhere below it. Selected nodes
			// in unrelated subtrees never replace the first candidate.
			foreach ( TreeNodeAdv tna in selectedNodes )
			{
				if ( rootRelatedNode == null )
					rootRelatedNode = tna;
				else
				{
					PropertyType ptParent = (PropertyType) tna.Tag;
					PropertyType ptChild = (PropertyType) rootRelatedNode.Tag;

					// IsChildProperty(parent, child) is true when child lies anywhere beneath
					// parent, so this asks whether the current candidate is under tna.
					if ( IsChildProperty( ptParent, ptChild ) )					
						rootRelatedNode = tna;
				}
			}

			TreeNodeAdv nodeToSelect;
			if ( rootRelatedNode != null )
			{
				// Example: siblings A, B, C with B and C selected and B the candidate: C is
				// skipped because it is selected, NextNode then is null, so B's parent is chosen,
				// or A when B is at top level.
				nodeToSelect = rootRelatedNode.NextNode;
				while ( selectedNodes.Contains( nodeToSelect ) )
					nodeToSelect = nodeToSelect.NextNode;
				if ( nodeToSelect == null )
				{
					if ( rootRelatedNode.Parent != treeViewAdv1.Root )
						nodeToSelect = rootRelatedNode.Parent;
					else
						nodeToSelect = rootRelatedNode.PrevNode;
				}

				rootRelatedNode = nodeToSelect;
			}

			return rootRelatedNode;
		}


		/// <summary>
		/// Adds every descendant of parentNode to the selection in pre-order; the caller adds
		/// parentNode itself.
		/// </summary>
		private void RecursivelySelectAll( TreeNodeAdv parentNode )
		{
			foreach ( TreeNodeAdv tna in parentNode.Nodes )
			{
				treeViewAdv1.SelectedNodes.Add( tna );
				RecursivelySelectAll( tna );
			}
		}

		/// <summary>
		/// Ctrl+A handler: replaces the selection with every node in the tree.
		/// </summary>
		private void SelectAll()
		{
			treeViewAdv1.SelectedNodes.Clear();

			foreach ( TreeNodeAdv tna in treeViewAdv1.Root.Nodes )
			{
				treeViewAdv1.SelectedNodes.Add( tna );
				RecursivelySelectAll( tna );
			}
		}


		/// <summary>
		/// Single funnel for the Changed event; silent while m_ignoreCheckEvents is non-zero so
		/// programmatic check changes do not start searches.
		/// </summary>
		private void QueryDatabase()
		{
			if ( m_ignoreCheckEvents == 0 && Changed != null )
			{
				Changed(this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Visitor for SyncfusionTreeWalker: the cookie is the TagEventArgs being filled, and
		/// returning true lets the walk continue.
		/// </summary>
		private bool SyncfusionTreeWalker_Visitor_DeletePropertyTypes( TreeNodeAdv node, object cookie )
		{
			TagEventArgs tea = (TagEventArgs) cookie;
			tea.TagPropertyTypes.Add( node.Tag );
			return true;
		}

		/// <summary>
		/// A point of (-1,-1) means keyboard invocation: the menu opens at the middle of the
		/// selected node when its position lies inside the tree, else at the tree's top-left
		/// corner. A mouse point is converted to tree client coordinates and the node under it
		/// becomes m_ContextNode.
		/// </summary>
		private void DoContextMenu( Point pt )
		{
			if ( pt.X == -1 && pt.Y == -1 )
			{
				pt = new Point( 0, 0 );
				m_ContextNode = treeViewAdv1.SelectedNode; 
				if ( m_ContextNode != null )
				{
					Point ptNode = treeViewAdv1.NodeToPoint( m_ContextNode );
					Rectangle r = new Rectangle( new Point( 0, 0 ), treeViewAdv1.Size );
					if ( r.Contains( ptNode ) )
					{
						pt = ptNode;
						// Example: a tree 200 pixels wide and a node at (16,40) with height 18
						// open the menu at (116,49).
						pt.X += treeViewAdv1.Width/2;
						pt.Y += m_ContextNode.Height/2;
					}
				}				 
			}
			else
			{
				// Context menu request was generated by a right-mouse button click...
				//
				Point tc = treeViewAdv1.PointToClient( pt );
				m_ContextNode = treeViewAdv1.GetNodeAtPoint( tc );
				// Clicking blank space can return the invisible Root; treating it as no node
				// disables the node-only commands.
				if ( m_ContextNode == treeViewAdv1.Root )
					m_ContextNode = null;

				pt = tc;
			}

			// Figure out what menu options should/should not be enabled.
			bool bEnable = (m_ContextNode != null);
			menuItem2.Enabled = bEnable;
			menuItem3.Enabled = bEnable;
			menuItemCut.Enabled = bEnable;
			menuItemCopy.Enabled = bEnable;

			// To support paste, we need to see if there is anything in the clipboard, which may come from
			//   another instance of our app.
			//
			bEnable = false;
			// The clipboard is read each time the menu opens, so a package placed by another
			// instance of the application also enables Paste.
			IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
			// Mono answers null for an empty clipboard.
			if ( iData != null && iData.GetDataPresent(typeof(USCClipboard)) )
			{
				USCClipboard uscClipboard = (USCClipboard) iData.GetData( typeof(USCClipboard) );
				// Paste is enabled only if ClipboardValidate would allow the package as last child
				// of the context node; DNDCopy false matches what the Paste handler later passes
				// to ClipboardUnPackage.
				bEnable = (DragDropEffects.None != ClipboardValidate( uscClipboard, m_ContextNode, 
					TreeViewDropPositions.NewNodeAsLastChild, false ));
			}
			menuItemPaste.Enabled = bEnable && m_ContextNode != null;
			
			// Merge needs at least one child to fold into the context node.
			bEnable = (m_ContextNode != null && m_ContextNode.Nodes.Count > 0);
			menuItemMerge.Enabled = bEnable;

			menuItemSortSiblings.Enabled = (m_ContextNode != null);
			
			contextMenu1.Show( treeViewAdv1, pt );
		}


		/// <summary>
		/// Collects the PropertyType of every descendant of parentNode in pre-order, excluding
		/// parentNode; used by Merge.
		/// </summary>
		private void RecursivelyGetAllChildrenTagsAsPts( TreeNodeAdv parentNode, IList alChildrenPts )
		{
			foreach ( TreeNodeAdv tna in parentNode.Nodes )
			{
				alChildrenPts.Add( tna.Tag );
				RecursivelyGetAllChildrenTagsAsPts( tna, alChildrenPts );
			}
		}

		/// <summary>
		/// Same walk as the one above but collects the nodes themselves, for DeleteChildrenNodes.
		/// </summary>
		private void RecursivelyGetAllChildrenTagsAsNodes( TreeNodeAdv parentNode, IList alChildrenPts )
		{
			foreach ( TreeNodeAdv tna in parentNode.Nodes )
			{
				alChildrenPts.Add( tna );
				RecursivelyGetAllChildrenTagsAsNodes( tna, alChildrenPts );
			}
		}


		/// <summary>
		/// Works on a local copy of m_ContextNode and clears the field at the end, so the next menu
		/// starts without a stale node.
		/// </summary>
		private void menuItem_Click(object sender, EventArgs e)
		{
			TreeNodeAdv tnaContextNode = m_ContextNode;

			// Don't mess with the tree if we're busy editing...
			//
			if ( treeViewAdv1.IsEditing )
				return;

			// Handle the contextMenu items
			//
			if ( sender == menuItemMerge )
			{
				MessageBoxCustomResult res = MessageBoxCustomResult.OK;
				// When confirmation is on the user may tick the do-not-ask box; ConfirmTagMerge is
				// turned off only if they also press OK.
				if ( m_Controller.UIState.ConfirmTagMerge )
				{
					bool bHideQuestion = false;
					res = MessageBoxCustom.Show( this, m_rf.GetString("mergeWarning" ), m_rf.GetString("tagMergeTitle"),
						null, m_rf.GetString("doNotAskMeAgain"), ref bHideQuestion,
						MessageBoxCustomButtons.OKCancel, MessageBoxCustomIcon.Question, MessageBoxCustomMode.Modal );

					if ( res == MessageBoxCustomResult.OK )
						m_Controller.UIState.ConfirmTagMerge = !bHideQuestion;
				}

				// Make sure our message box didn't get cancelled.
				//
				if ( res == MessageBoxCustomResult.OK )
				{					
					IList ilChildNodes = new ArrayList();
					// The context node's property type and the list of all descendant types go to
					// ItemManager.ApplyTags before the descendant nodes are removed. Example:
					// Animals with children Cats and Dogs leaves a single Animals node, and the
					// Cats and Dogs types are reported in a Delete TagEvent.
					RecursivelyGetAllChildrenTagsAsPts( tnaContextNode, ilChildNodes );
					if ( ilChildNodes.Count > 0 )
					{
						try
						{						
							// The finally block restores the cursor even if ApplyTags or the
							// delete throws.
							this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
							m_Controller.ItemManager.ApplyTags( (PropertyType) tnaContextNode.Tag, ilChildNodes );							
							DeleteChildrenNodes( tnaContextNode );
						}
						finally
						{
							this.Cursor = System.Windows.Forms.Cursors.Default;
						}
					}
				}
			}
			else if ( sender == menuItem1 )
			{
				// User selected "New"
				//
				CreateANewNodeEditable( tnaContextNode );
			}
			else if ( sender == menuItem2 )
			{
				// User selected "Delete"
				//
				DeleteSelectedNodes();
			}
			else if ( sender == menuItem3 )
			{
				// User selected "Modify"
				//				
				EditANodeDlg( tnaContextNode );
			}
			else
			{
				// Cut, copy or paste...
				if ( sender == menuItemCut )
				{
					// Cut acts on the context node only; it is removed and the tree persisted
					// before the package goes to the clipboard, and a later paste rebuilds it
					// through the Cut branch of ClipboardUnPackage from the stored GUIDs.
					TreeNodeAdv[] parentNodes = new TreeNodeAdv[] { tnaContextNode };
					USCClipboard uscClipboard = ClipboardPackage( parentNodes, 
						USCClipboardOperation.Cut );

					treeViewAdv1.BeginUpdate();

					foreach ( TreeNodeAdv tna in parentNodes )
						tna.Remove();
					
					treeViewAdv1.EndUpdate();

					PersistTree( false );

					System.Windows.Forms.Clipboard.SetDataObject( uscClipboard );
				}
				else if ( sender == menuItemCopy )
				{										
					TreeNodeAdv[] parentNodes = new TreeNodeAdv[] { tnaContextNode };
					if ( treeViewAdv1.SelectedNodes.Count > 0 && treeViewAdv1.SelectedNodes.Contains( tnaContextNode ) )
					{
						// If the user has selected more than one item and included the current item,
						//   then we should copy, paste, etc., more than just this one node. If they right-clicked
						//   on an item that wasn't highlighted, just do this one item though.
						//
						parentNodes = new TreeNodeAdv[treeViewAdv1.SelectedNodes.Count];
						int iPos=0;
						foreach ( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
						{
							parentNodes[iPos] = tna;
							iPos++;
						}
					}
					USCClipboard clipboard = ClipboardPackage( parentNodes, 
						USCClipboardOperation.Copy );
					System.Windows.Forms.Clipboard.SetDataObject( clipboard );
				}
				else if ( sender == menuItemPaste )
				{
					IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
					// Paste places the package as last child of the context node;
					// ClipboardUnPackage chooses copy or move from the package's operation and
					// process id.
					if ( iData.GetDataPresent(typeof(USCClipboard)) )
					{
						USCClipboard uscClipboard = (USCClipboard) iData.GetData( typeof(USCClipboard) );
						TreeNodeAdv selectedNodeAdv = tnaContextNode;
						ClipboardUnPackage( uscClipboard, 
							selectedNodeAdv, TreeViewDropPositions.NewNodeAsLastChild, false );
					}
				}
				else if ( sender == menuItemSortSiblings )
				{
					SortSiblingNodes( tnaContextNode );
				}
			}

			m_ContextNode = null;
		}

		/// <summary>
		/// Reorders all children of node's parent by PropertyType.DisplayName with SortedList's
		/// default string comparison, then persists. Sibling names are kept distinct elsewhere in
		/// this control; SortedList.Add throws ArgumentException on a repeated key. For a top-level
		/// node the parent is the tree's Root, so top-level tags are sorted as well.
		/// </summary>
		private void SortSiblingNodes( TreeNodeAdv node )
		{
			TreeNodeAdv tnaParent = node.Parent;

			SortedList sl = new SortedList();
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{
				PropertyType pt = (PropertyType) tna.Tag;
				sl.Add( pt.DisplayName, tna );
			}

			// Clearing detaches the nodes; they are re-added in key order and keep their subtrees.
			tnaParent.Nodes.Clear();
			foreach ( TreeNodeAdv tna in sl.GetValueList() )
			{
				tnaParent.Nodes.Add( tna );
			}

			PersistTree( false );
		}

		/// <summary>
		/// Mirrors the visible tree into TagTreeNode objects for persistence; each child's subtree
		/// is built before the child is attached to tnParent, and sibling order is kept.
		/// </summary>
		public void RecursivelyConstructTree( TreeNodeAdvCollection nodes, TagTreeNode tnParent )
		{																
			foreach ( TreeNodeAdv tna in nodes )
			{				
				TagTreeNode tagTreeNode = new TagTreeNode( (PropertyType) tna.Tag );
				RecursivelyConstructTree( tna.Nodes, tagTreeNode );

				tnParent.Nodes.Add( tagTreeNode );
			}
		}

		/// <summary>
		/// Depth-first search by GUID: a match is checked, its descendants set to Checked, and
		/// nothing below it is searched further. Other branches are still searched, so a GUID
		/// present in two places would be checked in both.
		/// </summary>
		private void FindAndCheckPropertyType ( TreeNodeAdv parentNode, PropertyType pt )
		{	
			// if this node matches then check it and all its children
			//
			if ( ((PropertyType) parentNode.Tag).GUID == pt.GUID )
			{
				parentNode.CheckState = CheckState.Checked;
				CheckAllChildren( parentNode, parentNode.CheckState );
				return;
			}

			// otherwise, recursively go through the children and check
			// this node
			foreach ( TreeNodeAdv tna in parentNode.Nodes )
			{
				FindAndCheckPropertyType ( tna, pt );
			}
		}

		/// <summary>
		/// Clears every check with the check handlers suppressed, so there is no cascade and no
		/// Changed event.
		/// </summary>
		private void ResetSearchTree()
		{
			m_ignoreCheckEvents++;
			UncheckEntireTree();
			m_ignoreCheckEvents--;
		}






		/// <summary>
		/// The root TagTreeNode itself is not shown; its children become top-level nodes. Selection
		/// is cleared before the nodes it refers to are removed, and every rebuilt node starts
		/// unchecked.
		/// </summary>
		public void PopulateTree( TagTreeNode rootTagNode )
		{
			treeViewAdv1.SelectedNodes.Clear();
			treeViewAdv1.Nodes.Clear();

			if ( rootTagNode != null )
			{
				foreach ( TagTreeNode tna in rootTagNode.Nodes )
				{					
					TreeNodeAdv add = new TreeNodeAdv();
					add.Text = tna.PropertyType.DisplayName;
					add.Tag = tna.PropertyType;
					add.CheckState = CheckState.Unchecked;

					int iImageIndex = 0;
					PropertyType pt = (PropertyType)add.Tag;
					// A null ImageInternalId falls back to image 0 of the tag image list.
					if ( !pt.ImageInternalId.IsNull )
						iImageIndex = pt.ImageInternalId.Value;
					add.LeftImageIndices = new int[] { iImageIndex };
	
					RecursivelyAddChildNodes( tna, add );

					treeViewAdv1.Nodes.Add( add );
				}
			}
		}

		/// <summary>
		/// Recursive part of PopulateTree with the same text, tag, check and image rules; each
		/// child's subtree is built before it is attached.
		/// </summary>
		private void RecursivelyAddChildNodes( TagTreeNode addTreeNode, TreeNodeAdv tnParent )
		{						
			foreach ( TagTreeNode tagTreeNode in addTreeNode.Nodes )
			{
				TreeNodeAdv add = new TreeNodeAdv();
				add.Text = tagTreeNode.PropertyType.DisplayName;
				add.Tag = tagTreeNode.PropertyType;
				add.CheckState = CheckState.Unchecked;

				int iImageIndex = 0;
				PropertyType pt = (PropertyType)add.Tag;
				if ( !pt.ImageInternalId.IsNull )
					iImageIndex = pt.ImageInternalId.Value;
				add.LeftImageIndices = new int[] { iImageIndex };

				RecursivelyAddChildNodes( tagTreeNode, add );
				tnParent.Nodes.Add( add );			
			}
		}


		
		// copied directly from the manual and modified slightly to deal with any number of nodes
		//
		private void ConstructDragImage( ImageList dragImages, TreeNodeAdv[] nodes  )
		{			
			// Clear ImageList and handles to avoid memleak
			dragImages.Images.Clear();
			IntPtr forceHandleCreation = dragImages.Handle;


			// Calculate image dimensions from node label
			Graphics g;
			// Only the first node's label is drawn, whatever the number of dragged nodes. An empty
			// label gets a 1x1 image so Images[0] always exists for ItemDrag. Magenta is the
			// transparent key given to Images.Add, so only the text shows.
			if ( nodes[0].Text!=string.Empty )
			{
				g = Graphics.FromHwnd(this.Handle);
				SizeF labelSize = g.MeasureString(nodes[0].Text, Font);

				int width = Convert.ToInt32(labelSize.Width);
				int height = Convert.ToInt32(labelSize.Height);
			

				//Contrain image dimensions
				width = Math.Min(width, 256);
				// Clamped to 256 pixels because ImageList rejects image sizes above 256. Example:
				// a label measuring 300.4 by 15.6 becomes 300 by 16 after rounding, then 256 by
				// 16.
				height = Math.Min(height, 256);

			
				// Create drag image based on node label text 
				dragImages.ImageSize = new Size(width, height);
				Bitmap img = new Bitmap( dragImages.ImageSize.Width, dragImages.ImageSize.Height );
				g = Graphics.FromImage( img );
				g.FillRectangle(Brushes.Magenta, 0, 0, img.Width, img.Height);
				g.DrawString(nodes[0].Text, Font, SystemBrushes.WindowText, new PointF(0,0));
				dragImages.Images.Add( img, Color.Magenta );
				g.Dispose();			
				img.Dispose();
			}
			else
			{				
				g = Graphics.FromHwnd(this.Handle);
				Bitmap img = new Bitmap( 1, 1 );				
				g = Graphics.FromImage( img );
				g.FillRectangle( Brushes.Magenta, 0, 0, 1, 1);
				dragImages.Images.Add( img, Color.Magenta );
				g.Dispose();			
				img.Dispose();
			}
		}

	
		/// <summary>
		/// Enforces that everything below a Checked or Indeterminate node shows Indeterminate,
		/// walking the whole subtree of node.
		/// </summary>
		private void FixBranch( TreeNodeAdv node )
		{
			CheckState nodeState = node.CheckState;

			foreach ( TreeNodeAdv tna in node.Nodes )
			{
				// A Checked or Indeterminate parent makes each child Indeterminate with themes
				// off; under an Unchecked parent a child still Indeterminate is reset to Unchecked
				// with themes on. Example: after unchecking A, its Indeterminate child B and
				// grandchild B1 are both reset in turn.
				if ( nodeState == CheckState.Checked || nodeState == CheckState.Indeterminate )
				{
					tna.CheckState = CheckState.Indeterminate;
					tna.ThemesEnabled = false;		// known comctl32.dll bug :(
				}
				else if ( tna.CheckState == CheckState.Indeterminate )
				{
					if ( nodeState != CheckState.Indeterminate || nodeState != CheckState.Checked )
					{
						tna.CheckState = CheckState.Unchecked;
						tna.ThemesEnabled = true;
					}
				}

				// recursion :)
				FixBranch( tna );
			}
		}
	
		/// <summary>
		/// Normalizes check states after bulk changes such as paste, move and SetCheckedNodes: a
		/// top-level node has no parent to justify Indeterminate, so it becomes Unchecked, then
		/// FixBranch repairs each subtree, all with check events suppressed.
		/// </summary>
		private void FixUpAnyLooseStates()
		{
			m_ignoreCheckEvents++;

			foreach ( TreeNodeAdv node in treeViewAdv1.Nodes  )
			{

				if ( node.CheckState == CheckState.Indeterminate )
				{
					node.CheckState = CheckState.Unchecked;
					node.ThemesEnabled = true;
				}

				FixBranch(node);
			}

			m_ignoreCheckEvents--;
		}

		/// <summary>
		/// Overload that searches by the TagTreeNode's property type.
		/// </summary>
		private TreeNodeAdvCollection RecursivelyFindTreeNodeCollection( TagTreeNode findNode, 
			TreeNodeAdvCollection searchCollection )
		{
			return RecursivelyFindTreeNodeCollection( findNode.PropertyType, searchCollection );
		}
		/// <summary>
		/// Returns the child collection of the first node, in depth-first pre-order, whose Tag is
		/// the very same PropertyType object (reference equality, not GUID); null when no node
		/// holds it.
		/// </summary>
		private TreeNodeAdvCollection RecursivelyFindTreeNodeCollection( PropertyType ptFind,
			TreeNodeAdvCollection searchCollection )
		{			
			TreeNodeAdvCollection tnaFinalCollection = null;

			foreach ( TreeNodeAdv tna in searchCollection )
			{
				if ( tna.Tag == ptFind )							
					tnaFinalCollection = tna.Nodes;
				else
					tnaFinalCollection = RecursivelyFindTreeNodeCollection( ptFind, tna.Nodes );

				if ( tnaFinalCollection != null )
					break;
			}

			return tnaFinalCollection;
		}

		/// <summary>
		/// Sets every descendant of parentNode to state, with themes off exactly when the state is
		/// Indeterminate; parentNode itself is left unchanged.
		/// </summary>
		private void CheckAllChildren( TreeNodeAdv parentNode, CheckState state )
		{
			foreach ( TreeNodeAdv node in parentNode.Nodes )
			{
																
				node.CheckState = state;				
				node.ThemesEnabled = !(node.CheckState == CheckState.Indeterminate);
				CheckAllChildren( node, state );				
			}
		}


		


		/// <summary>
		/// Stops the preview, then opens the tag dialog with the labels of the node's siblings,
		/// excluding its own. On OK the image and name are written to both the PropertyType and the
		/// node and committed; PersistTree is not called here.
		/// </summary>
		private void EditANodeDlg( TreeNodeAdv editNode )
		{
			m_Controller.PreviewManager.Stop();

			// get a list of all the other nodes for the dialog
			//
			ArrayList alSiblings = new ArrayList();
			foreach ( TreeNodeAdv node in editNode.Parent.Nodes )
			{
				if ( node != editNode )
					alSiblings.Add( node.Text );
			}

			PropertyType pt = (PropertyType) editNode.Tag;


			using ( UITagForm dlgNodeProperties = new UITagForm( UISharedResources.GetInstance().TagsImageList, alSiblings ) )
			{
				if ( !pt.ImageInternalId.IsNull )
					dlgNodeProperties.SelectedTag = pt.ImageInternalId.Value;
				dlgNodeProperties.TagName = editNode.Text;
				

				if ( dlgNodeProperties.ShowDialog() == DialogResult.OK )
				{					
					pt.ImageInternalId = (NullableTypes.NullableInt32) dlgNodeProperties.SelectedTag;
					editNode.LeftImageIndices = new int[] { dlgNodeProperties.SelectedTag };
					pt.DisplayName = dlgNodeProperties.TagName;
					editNode.Text = dlgNodeProperties.TagName;
					
					try
					{																								
						// An OptimisticLockException goes to the controller to refresh the
						// library; any other DataAccessException is logged as fatal and sent to
						// the controller's fatal handler. The node keeps showing the new values in
						// either case.
						m_Controller.UnitOfWork.RegisterDirty( pt );
						m_Controller.UnitOfWork.Commit();
					}
					catch ( OptimisticLockException exOptLock )
					{
						m_log.Warn( "UITagTreeControl hit an OptimisticLockException - refreshing the media library.", exOptLock );
						m_Controller.HandleOptimisticLockException( exOptLock );
					}
					catch ( DataAccessException exData )
					{
						m_log.Fatal( "UITagTreeControl died unexpectedly.", exData );
						m_Controller.HandleFatalException( exData );
					}

					treeViewAdv1.Refresh();
				}

			}
		}

		/// <summary>
		/// Creates a tag as the next sibling of selectedNodeAdv, or at the end of the top level
		/// when it is null, commits it, selects it and starts label editing.
		/// </summary>
		private void CreateANewNodeEditable( TreeNodeAdv selectedNodeAdv )
		{
			// If the user is actively editing any node, end the editing first...just to make sure...
			//
			if ( treeViewAdv1.IsEditing )
				treeViewAdv1.EndEdit();

			// Create a new tag with a default unique name.
			// 
			string strTagName = m_rf.GetString( "newTagPrefix" );
			string strTagSeperator = " ";
			// Default name is the prefix, a space and the current long time; if it is taken among
			// the new node's future siblings, TagTreeNode.GenerateNewTagName is tried with counts
			// 1, 2, 3 and so on from the same base until a free name appears.
			string strTagNameAppend = strTagName + strTagSeperator + System.DateTime.Now.ToLongTimeString();

			TreeNodeAdv newNodeLocation = selectedNodeAdv != null ? selectedNodeAdv.Parent : treeViewAdv1.Root;
			string newVariant = strTagNameAppend;			
			int iVariantCount=1;

			// If we found an existing tag, find a new name...
			while( NameExistsInParent( strTagNameAppend, newNodeLocation ) )
			{
				strTagNameAppend = TagTreeNode.GenerateNewTagName( newVariant, iVariantCount );
				iVariantCount++;
			}

			
			// The type is committed before its node is built; if the commit fails the handlers
			// report it and the node is still added.
			PropertyType newProp = new PropertyType( strTagNameAppend, ValueType.Tag );
			try
			{				
				m_Controller.UnitOfWork.RegisterNew( newProp );
				m_Controller.UnitOfWork.Commit();
			}
			catch ( OptimisticLockException exOptLock )
			{
				m_log.Warn( "UITagTreeControl hit an OptimisticLockException - refreshing the media library.", exOptLock );
				m_Controller.HandleOptimisticLockException( exOptLock );
			}
			catch ( DataAccessException exData )
			{
				m_log.Fatal( "UITagTreeControl died unexpectedly.", exData );
				m_Controller.HandleFatalException( exData );
			}

			TreeNodeAdv newNode = new TreeNodeAdv();
			newNode.Text = newProp.DisplayName;
			newNode.Tag = newProp;
			newNode.LeftImageIndices = new int[] { newProp.ImageInternalId.Value };

			// Always default to unchecked
			newNode.CheckState = CheckState.Unchecked;

			if ( selectedNodeAdv == null )
				treeViewAdv1.Nodes.Add( newNode );
			else
			{						
				// If the parent node is checked, then our new node should be displayed as partially checked
				//   to conform to UI standards for a OR-only based tree
				//
				int insertPosition = selectedNodeAdv.Parent.Nodes.IndexOf( selectedNodeAdv );
				CheckState cs = selectedNodeAdv.Parent.CheckState;
				if ( cs == CheckState.Indeterminate || cs == CheckState.Checked )
				{
					newNode.CheckState = CheckState.Indeterminate;
					newNode.ThemesEnabled = false;
				}

				// Inserting at index + 1 places the new node directly after the selected one.
				selectedNodeAdv.Parent.Nodes.Insert( insertPosition+1, newNode ); 
			}

			// Selecting it first makes the new node the edit target; AfterEdit then checks the
			// length and saves the name.
			treeViewAdv1.SelectedNode = newNode;			
			RenameANode( newNode );			
		}

		private void RenameANode( TreeNodeAdv editNodeAdv )
		{
			treeViewAdv1.BeginEdit( editNodeAdv );
		}
		#endregion // Private Methods

		
		#region Helper Methods

		/// <summary>
		/// Adds to alRemoval every selected node strictly below tnaParent, without duplicates; such
		/// nodes leave the selection and are deleted only as part of their selected ancestor's
		/// subtree.
		/// </summary>
		private void MarkChildForRemoval( TreeNodeAdv tnaParent, ArrayList alRemoval )
		{
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{
				if ( tna.IsSelected && !alRemoval.Contains( tna ) )
					alRemoval.Add( tna );

				MarkChildForRemoval( tna, alRemoval );				
			}
		}


		/// <summary>
		/// Depth-first pre-order search for the first node whose PropertyType has findPT's GUID;
		/// null when absent. Matching by GUID lets clipboard copies and saved lists, whose objects
		/// differ from the tree's, find their node.
		/// </summary>
		private TreeNodeAdv RecursivelyFindTreeNodeAdvByPropertyTypeGUID( PropertyType findPT, 
			TreeNodeAdvCollection searchCollection )
		{
			TreeNodeAdv tnaFinal = null;

			foreach ( TreeNodeAdv tna in searchCollection )
			{
				PropertyType pt = (PropertyType) tna.Tag;
				if ( pt.GUID == findPT.GUID )
					tnaFinal = tna;
				else
					tnaFinal = RecursivelyFindTreeNodeAdvByPropertyTypeGUID( findPT, tna.Nodes ); 

				if ( tnaFinal != null )
					break;
			}

			return tnaFinal;
		}


		/// <summary>
		/// Recursive part of SetCheckedNodes: a listed node is checked with its subtree and not
		/// searched further; otherwise its children are searched.
		/// </summary>
		private void RecursivelyCheckNodes( TreeNodeAdv tnaParent, IList alCheckedNodes )
		{

			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{
				bool found = false;
				PropertyType pt = (PropertyType) tna.Tag;

				foreach ( Guid guid in alCheckedNodes )
				{
					if ( pt.GUID == guid )
					{
						tna.CheckState = CheckState.Checked;
						CheckAllChildren( tna, tna.CheckState );
						found = true;
						break;
					}
				}

				if ( !found )
					RecursivelyCheckNodes( tna, alCheckedNodes );

			}
		}
		#endregion // Helper Methods

		#region Accessors


		/// <summary>
		/// Applies a saved list of checked GUIDs with check events suppressed. Matching nodes and
		/// their descendants are first set Checked, then FixUpAnyLooseStates turns the descendants
		/// Indeterminate. Example: the list {A} with A's children B and C ends as A Checked, B and
		/// C Indeterminate, and no Changed event. Nodes not listed keep their current state.
		/// </summary>
		public void SetCheckedNodes( IList alCheckedNodes )
		{
			m_ignoreCheckEvents++;

			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{
				bool found = false;
				PropertyType pt = (PropertyType) tna.Tag;
			
				foreach ( Guid guid in alCheckedNodes )
				{
					if ( pt.GUID == guid )
					{
						tna.CheckState = CheckState.Checked;
						CheckAllChildren( tna, tna.CheckState );
						found = true;
						break;
					}
				}

				if ( !found )
					RecursivelyCheckNodes( tna, alCheckedNodes );

			}

			FixUpAnyLooseStates();
			m_ignoreCheckEvents--;
		}


		/// <summary>
		/// Recursive part of GetCheckedNodes.
		/// </summary>
		private void RecursivelyAddCheckedNodes( TreeNodeAdv tnaParent, IList alCheckedNodes )
		{
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{
				if ( tna.CheckState == CheckState.Checked )
				{
					PropertyType pt = (PropertyType) tna.Tag;
					alCheckedNodes.Add( pt.GUID );
				}

				RecursivelyAddCheckedNodes( tna, alCheckedNodes );
			}
		}

		/// <summary>
		/// Returns GUIDs of Checked nodes only, in pre-order; Indeterminate descendants are left
		/// out, so A Checked over B and C yields just A's GUID, which SetCheckedNodes can restore.
		/// </summary>
		public IList GetCheckedNodes()
		{
			ArrayList alCheckedNodes = new ArrayList();			

			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{
				if ( tna.CheckState == CheckState.Checked )
				{
					PropertyType pt = (PropertyType) tna.Tag;
					alCheckedNodes.Add( pt.GUID );
				}

				RecursivelyAddCheckedNodes( tna, alCheckedNodes );
			}
		
			return alCheckedNodes;
		}

		/// <summary>
		/// GUIDs of the selected nodes in the selection collection's order.
		/// </summary>
		public IList GetSelectedNodes()
		{
			ArrayList alSelectedNodes = new ArrayList();			

			foreach ( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
			{				
				PropertyType pt = (PropertyType) tna.Tag;
				alSelectedNodes.Add( pt.GUID );
			}

			return alSelectedNodes;
		}

		private void RecursivelyAddExpandedNodes( TreeNodeAdv tnaParent, IList alExpandedNodes )
		{
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{
				if ( tna.Expanded )
				{
					PropertyType pt = (PropertyType) tna.Tag;
					alExpandedNodes.Add( pt.GUID );
				}

				RecursivelyAddExpandedNodes( tna, alExpandedNodes );
			}
		}


		/// <summary>
		/// GUIDs of every expanded node, in pre-order, for SetExpandedNodes to restore.
		/// </summary>
		public IList GetExpandedNodes()
		{
			ArrayList alExpandedNodes = new ArrayList();
			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{
				if ( tna.Expanded )
				{
					PropertyType pt = (PropertyType) tna.Tag;
					alExpandedNodes.Add( pt.GUID );
				}

				RecursivelyAddExpandedNodes( tna, alExpandedNodes );
			}
			return alExpandedNodes;
		}

		private void RecursivelyExpandNodes( TreeNodeAdv tnaParent, IList alExpandedNodes )
		{
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{			
				PropertyType pt = (PropertyType) tna.Tag;
				foreach ( Guid guid in alExpandedNodes )
				{
					if ( pt.GUID == guid )
					{
						tna.Expand();
						break;
					}
				}

				RecursivelyExpandNodes( tna, alExpandedNodes );
			}
		}

		/// <summary>
		/// Expands every node whose GUID is listed, at any depth, inside one BeginUpdate/EndUpdate;
		/// nodes not listed are left as they are, never collapsed.
		/// </summary>
		public void SetExpandedNodes( IList alExpandedNodes )
		{
			treeViewAdv1.BeginUpdate();
			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{			
				PropertyType pt = (PropertyType) tna.Tag;
				foreach ( Guid guid in alExpandedNodes )
				{
					if ( pt.GUID == guid )
					{
						tna.Expanded = true;
						break;
					}
				}

				RecursivelyExpandNodes( tna, alExpandedNodes );
			}
			treeViewAdv1.EndUpdate();
		}

		private void RecursivelySelectNodes( TreeNodeAdv tnaParent, IList alSelectedNodes )
		{
			foreach ( TreeNodeAdv tna in tnaParent.Nodes )
			{			
				PropertyType pt = (PropertyType) tna.Tag;
				foreach ( Guid guid in alSelectedNodes )
				{
					if ( pt.GUID == guid )
					{
						treeViewAdv1.SelectedNodes.Add( tna );
						break;
					}
				}

				RecursivelySelectNodes( tna, alSelectedNodes );
			}
		}
		/// <summary>
		/// Replaces the selection with every node whose GUID is listed, at any depth.
		/// </summary>
		public void SetSelectedNodes( IList alSelectedNodes )
		{
			treeViewAdv1.SelectedNodes.Clear();

			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{			
				PropertyType pt = (PropertyType) tna.Tag;
				foreach ( Guid guid in alSelectedNodes )
				{
					if ( pt.GUID == guid )
					{
						treeViewAdv1.SelectedNodes.Add( tna );
						break;
					}
				}

				RecursivelySelectNodes( tna, alSelectedNodes );
			}
		}
		/// <summary>
		/// True when ptChild's GUID occurs anywhere below the node whose Tag is the same object as
		/// ptParent; false if that node is not found or ptChild is that node itself.
		/// </summary>
		public bool IsChildProperty( PropertyType ptParent, PropertyType ptChild )
		{
			bool bFinalResult = false;

			TreeNodeAdvCollection tnaParentCollection = RecursivelyFindTreeNodeCollection( ptParent, treeViewAdv1.Nodes );			
			if ( tnaParentCollection != null )
			{
				TreeNodeAdv tnaChild = RecursivelyFindTreeNodeAdvByPropertyTypeGUID( ptChild, tnaParentCollection );
				bFinalResult = tnaChild != null;
			}

			return bFinalResult;
		}

		/// <summary>
		/// GUID search over the whole tree, stopping at the first hit.
		/// </summary>
		public bool DoesPropertyTypeExistInTree( PropertyType pt )
		{
			bool bExists = false;
			foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
			{
				bExists = DoesPropertyTypeExistInTree( tna, pt );
				if ( bExists )
					break;
			}
			return bExists;
		}
		/// <summary>
		/// Same search for one subtree, parentNode included.
		/// </summary>
		public bool DoesPropertyTypeExistInTree( TreeNodeAdv parentNode, PropertyType pt )
		{
			bool bExists = false;
			if ( ((PropertyType) parentNode.Tag).GUID == pt.GUID )
				bExists = true; 
			else
			{
				foreach ( TreeNodeAdv tna in parentNode.Nodes )
				{
					bExists = DoesPropertyTypeExistInTree( tna, pt );
					if ( bExists )
						break;
				}
			}

			return bExists;
		}

		

		/// <summary>
		/// Public entry for creating a tag after the selected node, or at top level when nothing is
		/// selected.
		/// </summary>
		public void CreateANewNodeEditable()
		{	
			TreeNodeAdv selectedNodeAdv = treeViewAdv1.SelectedNode;
			CreateANewNodeEditable( selectedNodeAdv );
		}

		public bool HasSelectedNodes()
		{
			return treeViewAdv1.SelectedNodes.Count > 0;
		}

		/// <summary>
		/// After optional confirmation, selected descendants of other selected nodes are dropped
		/// from the selection so each subtree is deleted once through its top node. The next node
		/// to select is found before anything is removed, and the deleted types are reported in one
		/// Delete TagEvent after the tree is persisted.
		/// </summary>
		public void DeleteSelectedNodes()
		{
			// If the user is actively editing any node, end the editing first...just to make sure...
			//
			if ( treeViewAdv1.IsEditing )
				treeViewAdv1.EndEdit();


			// If user interface state tells us we need to confir the delete, then do so...
			//
			MessageBoxCustomResult res = MessageBoxCustomResult.OK;
			if ( m_Controller.UIState.ConfirmTagDelete )
			{
				bool bHideQuestion = false;
				res = MessageBoxCustom.Show( this, m_rf.GetString( "confirmTagDelete" ), m_rf.GetString("tagDeleteTitle"),
					null, m_rf.GetString("doNotAskMeAgain"), ref bHideQuestion,
					MessageBoxCustomButtons.OKCancel, MessageBoxCustomIcon.Question, MessageBoxCustomMode.Modal );

				if ( res == MessageBoxCustomResult.OK )
					m_Controller.UIState.ConfirmTagDelete = !bHideQuestion;
			}

			if ( res == MessageBoxCustomResult.OK )
			{
				bool wasResetRequired = false;
				Syncfusion.Windows.Forms.Tools.SelectedNodesCollection selectedNodes = treeViewAdv1.SelectedNodes;
				System.Collections.ArrayList alMarkedForDelete = new ArrayList();

				foreach ( TreeNodeAdv tna in selectedNodes )
				{
					wasResetRequired = tna.Checked ? true : wasResetRequired;

					// Only iterate over the nodes below this selected node for further removal
					//   IF the selected node hasn't already been marked for removal.
					//
					if ( !alMarkedForDelete.Contains( tna ) )
						MarkChildForRemoval( tna, alMarkedForDelete );
				}

				foreach ( TreeNodeAdv tna in alMarkedForDelete )
				{				
					// What remains in the live selection is the top-most selected node of each
					// branch.
					selectedNodes.Remove( tna );
				}

				// Refocus selection after we removed it.
				//
				TreeNodeAdv nodeToSelect = FindNodeToSelectAfterDelete( selectedNodes ); 
					
				// Finally! Time to delete the items from the Tag Tree...now, see if we need to do this
				//   at all...
				//
				if ( selectedNodes.Count > 0 )
				{
					// Time to broadcast our event!
					//
					TagEventArgs tea = new TagEventArgs( TagOperation.Delete );

					// Remove' em reverse order.
					//
					for ( int i=selectedNodes.Count-1; i>=0; i-- )
					{
						// Each removed node's subtree is walked, so the types of its descendants,
						// which were never in the selection, are reported as well.
						TreeNodeAdv tnRemove = selectedNodes[i];
						tnRemove.Remove();

						// In order to broadcast the event, we have to add the removed TagTreeNodes
						//   to the event args
						SyncfusionTreeWalker.RecursiveWalk( tnRemove, new SyncfusionTreeWalker.NodeVisitor( SyncfusionTreeWalker_Visitor_DeletePropertyTypes ), tea );
					}

					// Remove from selection, so we don't screw up the UI
					//
					selectedNodes.Clear();


					PersistTree( false );

					// Emit our event...
					//
					if ( TagEvent != null )
						TagEvent( this, tea );
				}

				// Finally focus selection on a new node...
				//
				treeViewAdv1.SelectedNode = nodeToSelect;
			}
		}
		#endregion // Accessors


		#region Search Support
		/// <summary>
		/// Adds childNode and every node beneath it as HasTag leaves with no value, each linked by
		/// OR into predicateFactory.
		/// </summary>
		private void AddChildrenAsOR( PredicateFactory predicateFactory, TreeNodeAdv childNode )
		{
			PropertyType pt = (PropertyType) childNode.Tag;
			PropertyLeafNode propLeaf = new PropertyLeafNode();
			propLeaf.PropertyType = pt;
			
			propLeaf.Operator = Operator.HasTag;
			propLeaf.PropertyValue = null;
			predicateFactory.AddLeaf( propLeaf, LinkOperator.OR );

			foreach ( TreeNodeAdv child in childNode.Nodes )
			{
				AddChildrenAsOR( predicateFactory, child );
			}
		}


		/// <summary>
		/// A Checked node becomes one sub-predicate: its own type as a WildcardTextMatch leaf with
		/// no value, ORed with HasTag leaves for all its descendants, joined to the main factory
		/// with mainOperator. Unchecked and Indeterminate nodes add nothing themselves and pass on
		/// to their children.
		/// </summary>
		private void GenerateSearchNodeRecursively( PredicateFactory predicateFactory, 
			TreeNodeAdv myParentNode, LinkOperator mainOperator )
		{
			CheckState cs = myParentNode.CheckState;
			if ( cs == CheckState.Checked )
			{
				PredicateFactory subPFactory = new PredicateFactory();
				PropertyType pt = (PropertyType) myParentNode.Tag;
				
				PropertyLeafNode propLeaf = new PropertyLeafNode();
				propLeaf.PropertyType = pt;
				propLeaf.Operator = Operator.WildcardTextMatch;
				propLeaf.PropertyValue = null;
				subPFactory.AddLeaf( propLeaf, LinkOperator.OR );

				foreach ( TreeNodeAdv child in myParentNode.Nodes )
				{
					AddChildrenAsOR( subPFactory, child );
				}

				predicateFactory.AddLeaf( subPFactory.Root, mainOperator );
			}
			else
			{
				foreach ( TreeNodeAdv child in myParentNode.Nodes )
				{										
					GenerateSearchNodeRecursively( predicateFactory, 
						child, mainOperator ); 
				}
			}
		}

		/// <summary>
		/// Example: A Checked with children B and C, plus D unchecked with child E Checked, gives
		/// (A OR B OR C) joined by mainOperator to (E). With nothing checked no leaves are added
		/// and the factory's Root is returned as it is.
		/// </summary>
		public SearchNode GenerateSearchNode( LinkOperator mainOperator )
		{
			PredicateFactory myPredicates = new PredicateFactory();
			foreach ( TreeNodeAdv parentNode in treeViewAdv1.Nodes )
			{
				GenerateSearchNodeRecursively( myPredicates, parentNode, mainOperator );
			}

			return myPredicates.Root;
		}

		#endregion // Search Support

		#region Persistence Support

		/// <summary>
		/// Replaces the controller's root TagTreeNode children with a fresh copy of the visible
		/// hierarchy, so order and nesting are taken from the tree, and passes persistSynchronously
		/// on to SaveTagTree.
		/// </summary>
		public void PersistTree( bool persistSynchronously )
		{
			TagTreeNode rootTagNode = m_Controller.RootTagNode;
			rootTagNode.Nodes.Clear();
			RecursivelyConstructTree( treeViewAdv1.Nodes, rootTagNode );
			m_Controller.SaveTagTree( rootTagNode, persistSynchronously );
		}





		#endregion

		#region Interface Methods
		/// <summary>
		/// Unchecks every node with themes back on; it does not touch m_ignoreCheckEvents, and
		/// ResetSearchTree wraps it for silent use.
		/// </summary>
		public void UncheckEntireTree()
		{
			foreach ( TreeNodeAdv node in treeViewAdv1.Nodes )
			{			
				node.CheckState = CheckState.Unchecked;
				node.ThemesEnabled = true;
				CheckAllChildren( node, CheckState.Unchecked );
			}
		}


		/// <summary>
		/// Recursively goes through the search tree and makes sure the items in the search tree
		/// are also checked in the tag tree control
		/// </summary>
		/// <param name="searchNode"></param>
		/// <returns>True if we changed the status of an item in the tree dispite being told not to do so :)</returns>
		public bool RecursiveSyncTreeToQuery( SearchNode searchNode )
		{
			// Walks the search tree depth-first, left branch before right. Each PropertyLeafNode
			// that is not a TextLeafNode checks its matching tag node and sets that node's
			// descendants Checked; the result becomes true once any such leaf is met, whether or
			// not its tag is in the tree.
			bool bChanged = false;

			if ( searchNode != null )
			{
				LinkNode linkNode = searchNode as LinkNode;
				PropertyLeafNode propLeaf = searchNode as PropertyLeafNode;
				TextLeafNode textLeaf = searchNode as TextLeafNode;

				// Recursion is our friend :)
				//
				if ( linkNode != null )
				{
					bChanged |= RecursiveSyncTreeToQuery( linkNode.leftNode );
					bChanged |= RecursiveSyncTreeToQuery( linkNode.rightNode );
				}
				// Only interested in property leaves, not text searching
				else if ( textLeaf == null && propLeaf != null )
				{
					PropertyType pt = propLeaf.PropertyType;

					foreach ( TreeNodeAdv tna in treeViewAdv1.Nodes )
					{
						FindAndCheckPropertyType( tna, pt );
					}

					// this needs to be true regardless of whether the tag is there or not because 
					// the search node was hand edited 
					bChanged = true;				
				}
			}

			return bChanged;
		}
		#endregion // Interface Methods


		#region Event Handlers

		private void treeViewAdv1_BeforeEdit( object sender, Syncfusion.Windows.Forms.Tools.TreeNodeAdvBeforeEditEventArgs e )
		{			
			menuItemCut.Visible = menuItemCut.Visible;
		}

		/// <summary>
		/// Called whenever the control loses focus.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeViewAdv1_LostFocus(object sender, EventArgs e)
		{
			// Must end edit first...
			//
			if ( treeViewAdv1.IsEditing )
				treeViewAdv1.EndEdit();
		}

		/// <summary>
		/// Called when a Node is finishing it's editing and must validate one final time.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeViewAdv1_NodeEditorValidating(object sender, TreeNodeAdvCancelableEditEventArgs e)
		{
			TreeNodeAdv tna = e.Node;

			if ( !m_InValidating )
			{
				m_InValidating = true;
				// Compares the proposed label with each sibling's text by exact, case-sensitive
				// equality; a match shows a warning and cancels the edit. Example: renaming to
				// Cats beside an existing Cats is refused, while cats is accepted.
				foreach ( TreeNodeAdv tnaCompare in tna.Parent.Nodes )
				{
					if ( e.Node != tnaCompare )
					{	
						if ( e.Label == tnaCompare.Text )
						{
							MessageBoxCustom.Show( this, m_rf.GetString( "tagtreeTagExists" ), m_rf.GetString( "msgBoxTitle" ), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning );
							e.Cancel = true;
						}
					}
				}
				m_InValidating = false;
			}
		}

		private void treeViewAdv1_DoubleClick(object sender, EventArgs e)
		{
			// Double-click opens the properties dialog only for leaf tags.
			if ( treeViewAdv1.SelectedNode != null &&
				treeViewAdv1.SelectedNode.Nodes.Count == 0 )
			{
				EditANodeDlg( treeViewAdv1.SelectedNode );
			}
		}

		private void treeViewAdv1_MouseDown(object sender, MouseEventArgs e)
		{
		}

		/// <summary>
		/// Forwarded on every selection change, so listeners can read GetSelectedNodes.
		/// </summary>
		private void treeViewAdv1_AfterSelect(object sender, System.EventArgs e)
		{
			if ( SelectionChanged != null )
			{
				SelectionChanged( this, EventArgs.Empty );				
			}
		}

		/// <summary>
		/// While the counter is zero, clicks on Indeterminate nodes are cancelled: their state
		/// comes from a checked ancestor and changes only through it. Programmatic changes pass
		/// freely.
		/// </summary>
		private void treeViewAdv1_BeforeCheck(object sender, Syncfusion.Windows.Forms.Tools.TreeNodeAdvBeforeCheckEventArgs e)
		{
			if ( m_ignoreCheckEvents == 0 )
			{				
				// to enforce that indeterminate nodes cannot be clicked on UI
				if ( e.Node.CheckState == CheckState.Indeterminate )
					e.Cancel = true;
			}
		}


		private void treeViewAdv1_AfterCheck( object sender, TreeNodeAdvEventArgs e )
		{		
			// Checking makes the descendants Indeterminate, unchecking makes them Unchecked. The
			// cascade runs with the counter raised so the children's own AfterCheck events do
			// nothing, then Changed is raised once.
			CheckState cs = (e.Node.CheckState == CheckState.Checked ? 
				CheckState.Indeterminate : 
				CheckState.Unchecked );
			if ( m_ignoreCheckEvents == 0 )
			{
				// Ensure ourselves against events during recursive childring checking :)
				//
				m_ignoreCheckEvents++;
				CheckAllChildren( e.Node, cs );
				m_ignoreCheckEvents--;

				QueryDatabase();
			}
		}




		/// <summary>
		/// Handles an item drag from the Tag Tree Control
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeViewAdv1_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			// DoDragDrop blocks until the drag ends, so the package, drag image and floating image
			// are set up before it and torn down after it.
			if ( m_uscDragon == null )
			{
				TreeNodeAdv[] treeViewNodeAdvs = e.Item as TreeNodeAdv[];	
				m_uscDragon = ClipboardPackage( treeViewNodeAdvs,
					USCClipboardOperation.DND );

				ConstructDragImage( m_DragImages, treeViewNodeAdvs );

				// The floating image uses index 0, the single image ConstructDragImage just built.
				m_myDragCandy = new ImageDragNDraw( m_DragImages.Images[0], new Size(30,10) );
				m_myDragCandy.Start();

				DragDropEffects result = DoDragDrop( m_uscDragon, 
					DragDropEffects.All );
				
				m_myDragCandy.Stop();
				m_uscDragon = null;
			}
		}

		private void treeViewAdv1_AfterEdit(object sender, TreeNodeAdvEditEventArgs e)
		{
			// Names over 80 characters are refused: the node text returns to the stored
			// DisplayName and a warning shows the limit, so an 81-character name reverts.
			// Otherwise the name is committed, items carrying this tag have their summary
			// properties invalidated, the tree is saved under a wait cursor and the frame window
			// is repainted.
			PropertyType pt = (PropertyType) e.Node.Tag;

			// Data length maximum handling.
			// 
			if ( e.Label.Length > 80 )
			{
				// Set back to original length...
				//
				e.Node.Text = pt.DisplayName;

				ResourceFactory rF = ResourceFactory.GetInstance();
				MessageBoxCustom.Show( m_Controller.AppFrameWindow, rF.GetString( "tagNameTooLong", 80 ), rF.GetString( "msgBoxTitle" ),
					MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning );
				return;
			}
			pt.DisplayName = e.Label;
			
			// Change does effect "everyone" so notify everyone
			//
			
			try
			{																
				m_Controller.UnitOfWork.RegisterDirty( pt );
				m_Controller.UnitOfWork.Commit();

				// Notify the items of a tag change...
				//
				IEnumerator enumer = m_Controller.UnitOfWork.GetEnumerator( typeof(Item) );
				// Only items in the unit of work for which GetProperty returns a property of this
				// type are invalidated.
				while ( enumer.MoveNext() )
				{
					IItem item = (IItem) enumer.Current;
					Property prop = item.GetProperty( pt );
					if ( prop != null )
						item.InvalidateSummaryProperties();
				}

				// serialize entire tag tree to database
				//
				this.Cursor = System.Windows.Forms.Cursors.WaitCursor;
				try
				{
					// The true flag asks SaveTagTree for a synchronous save, done before the frame
					// window is repainted.
					PersistTree( true );
				}
				finally
				{
					this.Cursor = System.Windows.Forms.Cursors.Default;
				}

				// redraw items to show new display text
				//
				m_Controller.UIObjects.MediaMgrFrameWindow.Invalidate( true );
			}
			catch ( OptimisticLockException exOptLock )
			{
				m_log.Warn( "UITagTreeControl hit an OptimisticLockException - refreshing the media library.", exOptLock );
				m_Controller.HandleOptimisticLockException( exOptLock );
			}
			catch ( DataAccessException exData )
			{
				m_log.Fatal( "UITagTreeControl died unexpectedly.", exData );
				m_Controller.HandleFatalException( exData );
			}
		}

		/// <summary>
		/// Helper Function to help determine whether to highlight our tracker
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// <remarks>
		/// * The drop position of a SmartItem must ALWAYS be NewNodeAsLastChild!
		/// </remarks>
		private void treeViewDragHighlightTracker_QueryAllowedPositionsForNode(object sender, QueryAllowedPositionsEventArgs e)
		{
			// Only show the selection highlight when dropping as a child.
			//
			if ( e.NewDropPosition != TreeViewDropPositions.NewNodeAsLastChild )
				e.ShowSelectionHighlight = false;

			// SmartItems may only be dropped onto a node
			//
			if ( m_DroppingSmartItem )
				e.AllowedPositions = TreeViewDropPositions.NewNodeAsLastChild;
		}


		/// <summary>
		/// Receives events from the Tag Tree Controller. Sort of like another FSM :D
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void m_Controller_TagTreeEvent( object sender, TagTreeEventArgs e )
		{			
			// Only NewNodes is handled: nodes created elsewhere are appended under the matching
			// parent, or at top level when the parent is the controller's root, unchecked and with
			// image 0. Other operations are ignored.
			if ( e.Operation == TagTreeEventArgs.TreeOperation.NewNodes )
			{
				TreeNodeAdvCollection tnaAdvChildCollection = null;
				if ( Object.ReferenceEquals( e.ParentNode, m_Controller.RootTagNode ) )					
				{
					tnaAdvChildCollection = treeViewAdv1.Nodes;
				}
				else
				{					
					tnaAdvChildCollection = RecursivelyFindTreeNodeCollection( 
						e.ParentNode,  treeViewAdv1.Nodes );
				}

				foreach ( TagTreeNode ttn in e.NewNodes )
				{
					TreeNodeAdv newNode = new TreeNodeAdv();
					newNode.Text = ttn.PropertyType.DisplayName;
					newNode.Tag = ttn.PropertyType;
					newNode.LeftImageIndices = new int[] { 0 };
					newNode.CheckState = CheckState.Unchecked;

					tnaAdvChildCollection.Add( newNode );
				}
			}
		}


		private void treeViewAdv1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch ( e.KeyCode )
			{
				case Keys.A:
					// Control must be the only modifier, so Ctrl+Shift+A does not match; the
					// return skips setting Handled.
					if ( e.Modifiers == Keys.Control )
					{
						SelectAll(); // ctrl-A - select all
						return;
					}
					break;
				case Keys.Delete:
					// Delete goes through the same confirmed path as the context menu.
					DeleteSelectedNodes();
					e.Handled = true;
					break;
				case Keys.Insert:
					// Insert creates a sibling after the selected node, or a top-level tag when
					// nothing is selected.
					TreeNodeAdv insertNodeAdv = treeViewAdv1.SelectedNode;
					CreateANewNodeEditable( insertNodeAdv );
					e.Handled = true;
					break;
				case Keys.Multiply:
					// keypad star - expand all children
					foreach ( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
					{
						tna.ExpandAll();
					}		
					e.Handled = true;
					break;
				case Keys.Add:
					// keypad plus sign - expand the current node
					foreach ( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
					{
						tna.Expand();
					}
					e.Handled = true;
					break;
				case Keys.Subtract:
					// keypad minus sign - collapse
					foreach ( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
					{
						tna.CollapseAll();
					}
					e.Handled = true;
					break;
				case Keys.C:
					// ctrl-c - copy
					if ( e.Modifiers == Keys.Control )
					{
						// Copies every selected node with its subtree; with nothing selected the
						// clipboard is untouched but the key is still marked handled.
						if ( treeViewAdv1.SelectedNodes.Count > 0 )
						{
							// Convert Syncfusion into something that clipboard can understand...
							//
							TreeNodeAdv[] treeViewNodeAdvs = new TreeNodeAdv[treeViewAdv1.SelectedNodes.Count];
							int iPos=0;
							foreach( TreeNodeAdv tna in treeViewAdv1.SelectedNodes )
							{															
								treeViewNodeAdvs[iPos] = tna;
								iPos++;
							}
							USCClipboard clipboard = ClipboardPackage( treeViewNodeAdvs,
								USCClipboardOperation.Copy );
							System.Windows.Forms.Clipboard.SetDataObject( clipboard );
						}
						e.Handled = true;
					}
					break;
				case Keys.V:
					// ctrl-v - paste
					if ( e.Modifiers == Keys.Control )
					{
						IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
						if ( iData != null && iData.GetDataPresent(typeof(USCClipboard)) )
						{
							USCClipboard uscClipboard = (USCClipboard) iData.GetData( typeof(USCClipboard) );
							// Pastes as last child of the selected node and does nothing without a
							// selection.
							TreeNodeAdv selectedNodeAdv = treeViewAdv1.SelectedNode;
							if ( selectedNodeAdv != null )
							{
								ClipboardUnPackage( uscClipboard, 
									selectedNodeAdv, TreeViewDropPositions.NewNodeAsLastChild, false );
							}
						}

						e.Handled = true;
					}
					break;
			}
		}



		
		/// <summary>
		/// Tree-node packages described as DNDTreeViewNodes get ClipboardValidate's answer for the
		/// highlighted node and drop position, with Ctrl asking for a copy; smart items get Copy
		/// only if the item manager finds at least one of them; file drops get Copy; anything else
		/// gets None.
		/// </summary>
		private void treeViewAdv1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;
			Point ptClient = treeViewAdv1.PointToClient( new Point(e.X, e.Y ) );
			TreeNodeAdv tnaHighlight = treeViewAdv1.GetNodeAtPoint( ptClient );

			
			if ( e.Data != null )
			{
				if ( e.Data.GetDataPresent(typeof(USCClipboard))  )
				{
					USCClipboard uscClipboard = (USCClipboard) e.Data.GetData( typeof(USCClipboard) );
					// Tag Tree Nodes dragged internally to this process
					if ( uscClipboard.Description.Equals( "DNDTreeViewNodes" ) )
					{					
						m_treeViewDragHighlightTracker.SetHighlightNode( tnaHighlight, ptClient );
						
						// Key state 8 is the CTRL key.
						bool DNDCopy = (e.KeyState & 8) == 8;
						e.Effect = ClipboardValidate( uscClipboard, 
							m_treeViewDragHighlightTracker.HighlightNode, 
							m_treeViewDragHighlightTracker.DropPosition, DNDCopy );
					}
				}
				else if ( e.Data.GetDataPresent( "Sony.RaldaVo.MediaMgr.SmartItems" ) )
				{
					m_DroppingSmartItem = true;

					// Make sure at least ONE of the smart items is in the user's personal media lib
					//
					IList alSmartItems = (IList) e.Data.GetData( "Sony.RaldaVo.MediaMgr.SmartItems" );
					foreach ( SmartItem smartItem in alSmartItems )
					{
						IItem item = m_Controller.ItemManager.FindItem( smartItem.ItemUniqueID );
						if ( item != null )
						{
							e.Effect = DragDropEffects.Copy;
							break;
						}
					}
				}
				else if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
				{
					e.Effect = DragDropEffects.Copy;
				}
			}
		}

		/// <summary>
		/// Clear everything...
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void treeViewAdv1_DragLeave(object sender, System.EventArgs e)
		{
			// Clears the highlight and the smart-item flag when the cursor leaves the tree.
			m_treeViewDragHighlightTracker.ClearHighlightNode();
			m_DroppingSmartItem = false;
		}

		/// <summary>
		/// Repeats the DragEnter decision as the cursor moves and updates the highlight; smart
		/// items here get Copy without the item lookup DragEnter does.
		/// </summary>
		private void treeViewAdv1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			e.Effect = DragDropEffects.None;

			Point ptClient = treeViewAdv1.PointToClient( new Point(e.X, e.Y ) );
			TreeNodeAdv tnaHighlight = treeViewAdv1.GetNodeAtPoint( ptClient );

			if ( e.Data != null )
			{
				if ( e.Data.GetDataPresent(typeof(USCClipboard)) )
				{
					USCClipboard uscClipboard = (USCClipboard) e.Data.GetData( typeof(USCClipboard) );

					if ( uscClipboard.Description.Equals( "DNDTreeViewNodes" ) )
					{
						m_treeViewDragHighlightTracker.SetHighlightNode( tnaHighlight, ptClient );
						// Key state 8 is the CTRL key.
						bool DNDCopy = (e.KeyState & 8) == 8;
						e.Effect = ClipboardValidate( uscClipboard, 
							m_treeViewDragHighlightTracker.HighlightNode, 
							m_treeViewDragHighlightTracker.DropPosition, DNDCopy );
					}
				}
				else if ( e.Data.GetDataPresent( "Sony.RaldaVo.MediaMgr.SmartItems" ) )
				{
					m_treeViewDragHighlightTracker.SetHighlightNode( tnaHighlight, ptClient );
					e.Effect = DragDropEffects.Copy;

				}
				else if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
				{
					e.Effect = DragDropEffects.Copy;
				}

			}

		}
		private void treeViewAdv1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			if ( m_myDragCandy != null )
				m_myDragCandy.Stop();					

			if ( e.Data != null )
			{
				if ( e.Data.GetDataPresent(typeof(USCClipboard)) )
				{						// User is dragging stuff around the tag tree control
					USCClipboard uscClipboard = (USCClipboard) e.Data.GetData( typeof(USCClipboard) );
					
					// The mouse position is irrelevant in "DragLeave" and "DragOver" events
					// (it either does not exist or is not updated)
					// therefore we must store the values during DragDrop.
					TreeNodeAdv tnaHighlight = m_treeViewDragHighlightTracker.HighlightNode;
					TreeViewDropPositions dropPositions = m_treeViewDragHighlightTracker.DropPosition;
					m_treeViewDragHighlightTracker.ClearHighlightNode();
					// Only Move and Copy are carried out, and a Copy effect is passed to
					// ClipboardUnPackage as DNDCopy.
					if ( e.Effect == DragDropEffects.Move || e.Effect == DragDropEffects.Copy )
					{
						bool DNDCopy = e.Effect == DragDropEffects.Copy;
						ClipboardUnPackage( uscClipboard, 
							tnaHighlight, dropPositions, DNDCopy );

						QueryDatabase();
					}
				}
				else if ( e.Data.GetDataPresent( "Sony.RaldaVo.MediaMgr.SmartItems" ) )
				{					
					// Check whether we need to broadcast or not
					//
					IList alSmartItems = (IList) e.Data.GetData( "Sony.RaldaVo.MediaMgr.SmartItems" );
					// An empty smart-item list only clears the flag. Otherwise ItemTagEvent
					// carries the highlighted node's type, the items and the UI's current TagMode;
					// the tree itself is not changed.
					if ( alSmartItems.Count > 0 )
					{
						ItemTagEventArgs ea = new ItemTagEventArgs( m_Controller.UIState.TagMode );
						
						// Tag the items with the tag they were dropped on, if any...
						//
						TreeNodeAdv tna = m_treeViewDragHighlightTracker.HighlightNode;
						if ( tna.Tag != null )
						{
							ea.TagPropertyTypes.Add( (PropertyType) tna.Tag );
							ea.SmartItems = alSmartItems;

							if ( ItemTagEvent != null )
								ItemTagEvent( this, ea );
						}
						
						m_treeViewDragHighlightTracker.ClearHighlightNode();
					}
					m_DroppingSmartItem = false;

				}
				else if ( e.Data.GetDataPresent( DataFormats.FileDrop ) )
				{
					m_treeViewDragHighlightTracker.ClearHighlightNode();					
					// File drops are handed to the controller whole.
					m_Controller.HandleFileDrop( e );
				}
			}
		}

		#endregion // Event Handlers

		#region USCClipboard-Helper Methods
		// Assumption prior to call: (sourceNodePackage != null)
		//
		private TreeNodeAdv ClipboardFindCorrespondingSyncfusionNode( TreeNode win32Node )
		{ 
			// Maps a packaged TreeNode back to the live tree node with the same GUID; null when
			// that tag is no longer in the tree, and callers skip nulls.
			PropertyType pt = (PropertyType) win32Node.Tag;
			return RecursivelyFindTreeNodeAdvByPropertyTypeGUID( pt, treeViewAdv1.Nodes );
		}

		// Assumption prior to call: (sourceNodePackage != null && parentNode == null)
		// 
		private TreeNode ClipboardRecursivelyPackageSyncfusionToWin32(TreeNodeAdv syncfusionNode, 
			TreeNode parentNode )
		{			 
			// Copies one node and its subtree into plain WinForms TreeNodes keeping text and
			// PropertyType, attaching the copy under parentNode when given; callers pass null to
			// get a detached root.
			PropertyType pt = (PropertyType) syncfusionNode.Tag;				
			TreeNode copyNode = new TreeNode( syncfusionNode.Text );
			copyNode.Tag = pt;

			if ( parentNode != null )
				parentNode.Nodes.Add( copyNode );

			foreach ( TreeNodeAdv tna in syncfusionNode.Nodes )
			{
				ClipboardRecursivelyPackageSyncfusionToWin32( tna, copyNode );
			}

			return copyNode;
		}


		// newPropertyTypes != null, where created GUIDs are to be placed
		// parentNode == null
		//
		private TreeNodeAdv ClipboardRecursivelyUnPackageWin32ToNewSyncfusion( TreeNode win32Node, 
			TreeNodeAdv parentNode,
			IList newPropertyTypes )
		{			
			// Each packaged type is copied with a fresh GUID through
			// PropertyType.CreateCopyWithNewGUID, so a pasted copy never shares identity with its
			// source; the new types are added to newPropertyTypes in pre-order.
			PropertyType oldPt = (PropertyType) win32Node.Tag;
			PropertyType newPt = PropertyType.CreateCopyWithNewGUID( oldPt );
			newPt.DisplayName = newPt.DisplayName;

			TreeNodeAdv syncfusionNode = new TreeNodeAdv( newPt.DisplayName );
			syncfusionNode.LeftImageIndices = new int[] { newPt.ImageInternalId.Value };
			syncfusionNode.Tag = newPt;

			if ( newPropertyTypes != null )
				newPropertyTypes.Add( newPt );

			if ( parentNode != null )
				parentNode.Nodes.Add( syncfusionNode );

			foreach ( TreeNode tn in win32Node.Nodes )
			{
				ClipboardRecursivelyUnPackageWin32ToNewSyncfusion( tn, syncfusionNode, newPropertyTypes );
			}

			return syncfusionNode;
		}

		// Assumption prior to call: (sourceNodePackage != null)
		// 
		private TreeNodeAdv ClipboardRecursivelyUnPackageWin32ToSyncfusion( TreeNode win32Node, 
			TreeNodeAdv parentNode )
		{
			// Each GUID is resolved through the item manager's user-defined property types, so the
			// rebuilt node holds the existing type object rather than the packaged one.
			PropertyType pt = (PropertyType) win32Node.Tag;
			pt = m_Controller.ItemManager.FindUserDefinedPropertyType( pt.GUID );
			TreeNodeAdv syncfusionNode = new TreeNodeAdv( pt.DisplayName );
			syncfusionNode.LeftImageIndices = new int[] { pt.ImageInternalId.Value };
			syncfusionNode.Tag = pt;

			if ( parentNode != null )
				parentNode.Nodes.Add( syncfusionNode );
		
			foreach ( TreeNode tn in win32Node.Nodes )
			{
				ClipboardRecursivelyUnPackageWin32ToSyncfusion( tn, syncfusionNode );
			}
		
			return syncfusionNode;
		}

		private USCClipboard ClipboardPackage( TreeNodeAdv[] parentNodes, 
			USCClipboardOperation instantiatingOperation )
		{
			// Needs at least one node. The drag image is the first node's first left image, and
			// every node in parentNodes is copied with its whole subtree.
			TreeNodeAdv firstNode = parentNodes[0];

			// Copy image from ImageList to ensure that we do not store a reference,
			// but a copy. Doing this seems to be important when sending an ImageList item
			// via the clipboard... (Advanced topic :). 
			//
			Image image = treeViewAdv1.LeftImageList.Images[ firstNode.LeftImageIndices[0] ];

			USCClipboard uscClipboard = new USCClipboard();
			// ClipboardValidate and ClipboardUnPackage branch on this operation together with the
			// package's process and library ids.
			uscClipboard.Operation = instantiatingOperation;
			uscClipboard.AnimationImage = image;

			foreach ( TreeNodeAdv node in parentNodes )
			{
				TreeNode copyNode = ClipboardRecursivelyPackageSyncfusionToWin32( node, null );
				uscClipboard.Nodes.Add( copyNode );
			}
			return uscClipboard;
		}

		#endregion // USCClipboard-Helper Methods

		#region USCClipboard Variant-Helper Methods
		/// <summary>
		/// Exact, case-sensitive comparison against the direct children's text only.
		/// </summary>
		private bool NameExistsInParent( string name, TreeNodeAdv parentNode )
		{
			foreach ( TreeNodeAdv child in parentNode.Nodes )
			{
				if ( name == child.Text )
					return true;
			}

			return false;
		}

		private bool NameExistsInParent( TreeNodeAdv tna, TreeNodeAdv parentNode )
		{
			foreach ( TreeNodeAdv child in parentNode.Nodes )
			{
				if ( tna.Text == child.Text )
					return true;
			}

			return false;
		}
		/// <summary>
		/// True when two top-level inserted nodes share a label or any of them already exists among
		/// destinationNode's children. Example: inserting Red and Red conflicts wherever the drop
		/// lands.
		/// </summary>
		private bool CheckConflictingName( System.Collections.ArrayList insertNodes, TreeNodeAdv destinationNode )
		{
			// Make sure there aren't duplication entries WITHIN the insertNodes Tree...
			//
			foreach ( TreeNodeAdv tna1 in insertNodes )
			{
				foreach ( TreeNodeAdv tna2 in insertNodes )
				{
					if ( tna1 != tna2 &&
						tna1.Text == tna2.Text )
					{
						return true;
					}
				}
			}

			foreach ( TreeNodeAdv tna in insertNodes )
			{
				if ( NameExistsInParent( tna, destinationNode ) )
					return true;
			}
			return false;
		}

		private void ClipboardUnPackage( USCClipboard uscClipboard, 
			TreeNodeAdv destinationNode, TreeViewDropPositions dropPosition, bool DNDCopy  )
		{			
			// Copies (a Copy package, or a same-process Unknown package with DNDCopy) insert fresh
			// copies with new GUIDs; same-process Cut or Unknown packages move tags. Any other
			// package, such as a Cut from another process, does nothing here.
			USCClipboardOperation operation = uscClipboard.Operation;

			// Copy by definition
			//   Or, USCClipboardOperation.Unknown==Copy if we are in the same process. This is due to
			//   the fact that TreeNodeAdv.Move doesn't seem to work in ClipboardValidate.
			//   So...copy that known object, delete it from the clipboard, and then re-paste it :)
			if ( operation == USCClipboardOperation.Copy || 
				(operation == USCClipboardOperation.Unknown && 
				uscClipboard.ProcessID == Process.GetCurrentProcess().Id &&
				DNDCopy == true) )
			{
				TagEventArgs teaAdd = new TagEventArgs( TagOperation.Add );

				System.Collections.ArrayList tnaArrayToDrop = new System.Collections.ArrayList();
				foreach ( TreeNode tnTreeItem in uscClipboard.Nodes )
				{										
					TreeNodeAdv tna = ClipboardRecursivelyUnPackageWin32ToNewSyncfusion( tnTreeItem, null, teaAdd.TagPropertyTypes );
					tnaArrayToDrop.Add( tna );
				}

				// If they conflict, then don't do anything...
				bool cancelEvent = false;
				// New nodes go under destinationNode for last-child drops, otherwise beside it
				// under its parent.
				TreeNodeAdv nodeParent = dropPosition == TreeViewDropPositions.NewNodeAsLastChild ?
					destinationNode : destinationNode.Parent;					
				if ( CheckConflictingName(tnaArrayToDrop, nodeParent) )
				{	
					// OK continues and renames clashing nodes below; Cancel drops the whole
					// operation.
					MessageBoxCustomResult res = MessageBoxCustom.Show( this, m_rf.GetString("duplicateTagName"),
						m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OKCancel, MessageBoxCustomIcon.Warning );
					cancelEvent = (res == MessageBoxCustomResult.Cancel);
				}
				if ( !cancelEvent )
				{
					treeViewAdv1.BeginUpdate();
					m_ignoreCheckEvents++;
					TreeNodeAdv insertAfter = destinationNode;
					foreach ( TreeNodeAdv tna in tnaArrayToDrop )
					{						
						string originalName = tna.Text;
						int prefixNumberCounter = 1;
						// A clashing name is replaced by GenerateNewTagName with counts 1, 2 and
						// so on until it is free among the new siblings, keeping the
						// PropertyType's DisplayName in step.
						while ( NameExistsInParent( tna, nodeParent ) )
						{							
							tna.Text = TagTreeNode.GenerateNewTagName( originalName, prefixNumberCounter );
							PropertyType pt = (PropertyType) tna.Tag;
							pt.DisplayName = tna.Text;
							++prefixNumberCounter;
						}

						// Inserting each node at destinationNode's current index keeps the batch
						// order before it (A, B before D gives A, B, D); for after-drops
						// insertAfter advances, giving D, A, B.
						if ( dropPosition == TreeViewDropPositions.NewNodeBeforeRelativeNode )
							nodeParent.Nodes.Insert( nodeParent.Nodes.IndexOf( destinationNode ), tna );
						else if ( dropPosition == TreeViewDropPositions.NewNodeAfterRelativeNode )
						{
							nodeParent.Nodes.Insert( nodeParent.Nodes.IndexOf( insertAfter ) + 1, tna );
							insertAfter = tna;
						}
						else
							destinationNode.Nodes.Add( tna );
					}

					// Expanding shows last-child drops; FixUpAnyLooseStates then makes nodes under
					// a checked parent Indeterminate, all with check events suppressed.
					destinationNode.Expand();
					FixUpAnyLooseStates();
					m_ignoreCheckEvents--;
					treeViewAdv1.EndUpdate();

					// Emit our events
					//
					if ( TagEvent != null )
						TagEvent( this, teaAdd );

					PersistTree( false );

				}
			}
			// Cut by definition
			//   Or, USCClipboardOperation.Unknown==Cut if we are in same process...see Copy above for details.
			//
			else if ( ( operation == USCClipboardOperation.Cut && 
				uscClipboard.ProcessID == Process.GetCurrentProcess().Id ) ||
				
				(operation == USCClipboardOperation.Unknown &&
				uscClipboard.ProcessID == Process.GetCurrentProcess().Id) )
			{
				System.Collections.ArrayList tnaSourceToMove = new System.Collections.ArrayList();
				foreach ( TreeNode tnTreeItem in uscClipboard.Nodes )
				{										
					TreeNodeAdv tnsSyncNode;
					if ( operation == USCClipboardOperation.Unknown )
					{
						// A drag inside this process finds the live nodes by GUID; a Cut package
						// rebuilds nodes because the menu Cut already removed the originals from
						// the tree.
						tnsSyncNode = ClipboardFindCorrespondingSyncfusionNode( tnTreeItem );
					}
					else
					{						
						tnsSyncNode = ClipboardRecursivelyUnPackageWin32ToSyncfusion( tnTreeItem, null );						
					}

					if ( tnsSyncNode != null )
						tnaSourceToMove.Add( tnsSyncNode );
				}

				bool cancelEvent = false;
				bool changeNames = false;
				TreeNodeAdv nodeParent = dropPosition == TreeViewDropPositions.NewNodeAsLastChild ?
					destinationNode : destinationNode.Parent;					
				// The conflict check runs only when the target parent differs from the first
				// source's parent, since a move among the same siblings brings no new name there;
				// renaming happens only after OK.
				if ( nodeParent != ((TreeNodeAdv) tnaSourceToMove[0]).Parent &&
					CheckConflictingName(tnaSourceToMove, nodeParent) )
				{	
					MessageBoxCustomResult res = MessageBoxCustom.Show( this, 
						m_rf.GetString("duplicateTagName"),
						m_rf.GetString("msgBoxTitle"), 
						MessageBoxCustomButtons.OKCancel, 
						MessageBoxCustomIcon.Warning );
					cancelEvent = (res == MessageBoxCustomResult.Cancel);
					changeNames = (res == MessageBoxCustomResult.OK);
				}
				if ( !cancelEvent )
				{					
					treeViewAdv1.BeginUpdate();
					m_ignoreCheckEvents++;
					foreach ( TreeNodeAdv tna in tnaSourceToMove )
					{			
						// We only want to validate names if it's an internal cut operation...
						//
						if ( changeNames )
						{							
							bool wasDirtied = false;
							string originalName = tna.Text;
							int prefixNumberCounter = 1;
							TreeNodeAdv realDestination = dropPosition == TreeViewDropPositions.NewNodeAsLastChild ?
								destinationNode : destinationNode.Parent;

							// Renamed nodes keep their existing PropertyType, so the new name is
							// committed to the database at once.
							while ( NameExistsInParent( tna, realDestination ) )
							{							
								tna.Text = TagTreeNode.GenerateNewTagName( originalName, prefixNumberCounter );
								++prefixNumberCounter;
								wasDirtied = true;
							}

							// Unfortunately, we have to do this to maintain the database.
							//
							if ( wasDirtied )
							{
								PropertyType pt = (PropertyType) tna.Tag;
								pt.DisplayName = tna.Text;

								try
								{																
									m_Controller.UnitOfWork.RegisterDirty( pt );
									m_Controller.UnitOfWork.Commit();
								}
								catch ( OptimisticLockException exOptLock )
								{
									m_log.Warn( "UITagTreeControl hit an OptimisticLockException - refreshing the media library.", exOptLock );
									m_Controller.HandleOptimisticLockException( exOptLock );
								}
								catch ( DataAccessException exData )
								{
									m_log.Fatal( "UITagTreeControl died unexpectedly.", exData );
									m_Controller.HandleFatalException( exData );
								}
							}
						}

						// Move relocates each node with its subtree; an unmatched position leaves
						// the node where it is.
						switch ( dropPosition )
						{
							case (TreeViewDropPositions.NewNodeAfterRelativeNode):
								tna.Move( destinationNode, Syncfusion.Windows.Forms.Tools.NodePositions.Next );
								break;
							case (TreeViewDropPositions.NewNodeBeforeRelativeNode):
								tna.Move( destinationNode, Syncfusion.Windows.Forms.Tools.NodePositions.Previous );
								break;
							case (TreeViewDropPositions.NewNodeAsLastChild):
								tna.Move( destinationNode.Nodes );
								destinationNode.Expand();
								break;
							default:
								break;
						}
					}
					FixUpAnyLooseStates();
					m_ignoreCheckEvents--;
					treeViewAdv1.EndUpdate();

					PersistTree( false );
				}
				
			}
		}

		private DragDropEffects ClipboardValidate( USCClipboard uscClipboard,
			TreeNodeAdv destinationNode, TreeViewDropPositions dropPosition, bool DNDCopy )
		{		
			// For DNDTreeViewNodes packages: Copy gives Copy; same-process Unknown with Ctrl gives
			// Copy; same-process Unknown without Ctrl gives Move if IsValidMoveMultiple allows,
			// else None; same-process Cut gives Move; Cut or Ctrl-Unknown from another process
			// gives Copy only when its media library differs from the active one. Any other
			// description gives None.
			DragDropEffects ddEffectsResult = DragDropEffects.None;

			if ( uscClipboard.Description.Equals( "DNDTreeViewNodes" ) )
			{
				int currentProcessID = Process.GetCurrentProcess().Id;
				string currentMediaLibraryID = m_Controller.MediaLibraryManager.GetActiveLibrary().UniqueID;

				// B/c uscClipboard and tnaDestination aren't from the same tree view, assume it's always
				//   a valid drag operation...
				//
				// Or, USCClipboardOperation.Unknown==Copy if we are in the same process. This is due to
				//   the fact that TreeNodeAdv.Move doesn't seem to work in ClipboardValidate.
				//   So...copy that known object, delete it from the clipboard, and then re-paste it :)
				if ( uscClipboard.Operation == USCClipboardOperation.Copy 
					|| (uscClipboard.Operation == USCClipboardOperation.Unknown && 
						uscClipboard.ProcessID == currentProcessID && 
						DNDCopy == true  )
					|| (uscClipboard.Operation == USCClipboardOperation.Unknown && 
						uscClipboard.ProcessID != currentProcessID && 						
						DNDCopy == true && 
						uscClipboard.MediaLibraryID != currentMediaLibraryID )
					|| (uscClipboard.Operation == USCClipboardOperation.Cut && 
						uscClipboard.ProcessID != currentProcessID && 
						uscClipboard.MediaLibraryID != currentMediaLibraryID))
				{
					ddEffectsResult = DragDropEffects.Copy;
				}
				// Must use Checking for Unknown because uscClipboard.Operation is not properly initialized if we created
				//   it! If you drag a node to another node in the tree in the application process that was copied WITH
				//   a control-key press   on DND, it will copy, not move...I mean IS move! I meant...you know what I mean.
				//
				else if ( (uscClipboard.Operation == USCClipboardOperation.Unknown &&
					uscClipboard.ProcessID == currentProcessID) )
				{
					System.Collections.ArrayList sourceNodes = new System.Collections.ArrayList();
					foreach ( TreeNode tnTreeItem in uscClipboard.Nodes )
					{
						TreeNodeAdv tnsSyncNode;
						tnsSyncNode = ClipboardFindCorrespondingSyncfusionNode( tnTreeItem );

						if ( tnsSyncNode != null )
							sourceNodes.Add( tnsSyncNode );
					}
					
					if ( IsValidMoveMultiple( destinationNode, sourceNodes, dropPosition ) )
					{
						ddEffectsResult = DragDropEffects.Move;
					}
				}
				else if ( uscClipboard.Operation == USCClipboardOperation.Cut &&
					uscClipboard.ProcessID == currentProcessID ||
					((uscClipboard.Operation == USCClipboardOperation.Cut &&
					uscClipboard.ProcessID == currentProcessID &&
					uscClipboard.MediaLibraryID != currentMediaLibraryID)) )
				{
					ddEffectsResult = DragDropEffects.Move;
				}

			}

			return ddEffectsResult;
		}


		// This will work as long as the items to be moved have the same parent.
		// This means since we are only moving one level of nodes
		//   that all the nodes will with the same parent we only have to 
		//   test for destination node issues. If the nodes were to be moved
		//   up/down more levels, this method would have to be different.
		private bool IsValidMoveMultiple( TreeNodeAdv destinationNode, System.Collections.ArrayList sourceNodes, 
			TreeViewDropPositions position )
		{
			// Every source must share the first source's parent; each is then checked alone
			// against the destination.
			TreeNodeAdv destinationParent = ((TreeNodeAdv) sourceNodes[0]).Parent;
			foreach ( TreeNodeAdv sourceNode in sourceNodes )
			{
				// All the nodes must have the same parent to move!
				//
				if ( !Object.ReferenceEquals( sourceNode.Parent, destinationParent ) )
					return false;

				if ( !IsValidMoveSingle( destinationNode, sourceNode, position ) )
					return false;
			}
		
			return true;
		}

		/// <summary>
		/// Depth-first test whether queryNode lies anywhere below parentNode, excluding parentNode
		/// itself.
		/// </summary>
		private bool IsChildNode( TreeNodeAdv parentNode, TreeNodeAdv queryNode )
		{
			foreach ( TreeNodeAdv node in parentNode.Nodes )
			{
				if ( node.Equals( queryNode ) )
					return true;
				if ( IsChildNode( node, queryNode ) )
					return true;
			}
			return false;
		}

		private bool IsValidMoveSingle( TreeNodeAdv destinationNode, TreeNodeAdv sourceNode, 
			TreeViewDropPositions position )
		{						
			// Cannot cause a node to be its own parent in the tree.
			//
			if ( Object.ReferenceEquals( destinationNode, sourceNode ) )
				return false;
			if ( IsChildNode( sourceNode, destinationNode ) )
				return false;
			if ( Object.ReferenceEquals( sourceNode.Parent, destinationNode ) &&
				position == TreeViewDropPositions.NewNodeAsLastChild )
				return false;

			return true;
		}

		#endregion // USCClipboard Variant-Helper Methods

		#region Givefeedback/QueryContinueDrag

		private void UITagTreeControl_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Copy or Move shows the add or remove cursor chosen by UIState.TagMode, anything else
			// the no-entry cursor; the floating image then follows the screen cursor position.
			e.UseDefaultCursors = false;
			if ( e.Effect == DragDropEffects.Copy ||
				e.Effect == DragDropEffects.Move )
			{
				if ( m_Controller.UIState.TagMode == TagOperation.Add )
				{
					Cursor.Current = m_tagAddCursor;
				}
				else
				{
					Cursor.Current = m_tagRemoveCursor;
				}
			}
			else
			{
				Cursor.Current = Cursors.No;
			}
			m_myDragCandy.Move( Cursor.Position );
		}

		private void UITagTreeControl_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// Key state bit 1 is the left mouse button and bit 2 the right; when neither is down
			// the drag is ending, so the floating image is stopped.
			if ( (e.KeyState & 3) == 0 )
			{
				m_myDragCandy.Stop();
			}
		}
		#endregion // Givefeedback/QueryContinueDrag
	}
}
