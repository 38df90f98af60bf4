using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using log4net;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
  /// <summary> 
  /// Display a list of media item populated by a search query.
  /// </summary> 
  public class UISearchResultsControl : Sony.RaldaVo.Controls.SonyUserControl
  {
    /// <summary>
    /// Occurs when we need to sort the result list since user has click on another column header
    /// Delegate the sorting Request to the parent window (SearchResultsCollectionView)
    /// </summary>
    public event   SortEventHandler               SortEvent;

    /// <summary>
    /// Query the vector library for additional vectors
    /// </summary>
    public event   VectorQueryEventHandler        VectorQueryEvent;

    /// <summary>
    /// Occurs when a tag is requested to be added or deleted
    /// </summary> 
    public event   ItemTagEventHandler            ItemTagEvent;

    /// <summary>
    /// Occurs when an item is requested to be removed from the library
    /// </summary> 
    public event   ItemRemoveEventHandler         ItemRemoveEvent;

    /// <summary>
    /// Occurs when the selection has changed
    /// </summary>
    public event SelectionChangedEventHandler     SelectionChangedEvent;

    #region Member variables

    /// <summary>
    /// Only one of the three result views is visible at a time; m_eView decides which one is shown,
    /// which receives SetFoundItems and whose selection the menu commands act on.
    /// </summary>
    private   UIListResults   uiListResults1;
    /// <summary>
    /// Shared result set handed to whichever view is active; ChangeView re-sends it to the newly
    /// shown view, and closing the library replaces it with an empty ordered set.
    /// </summary>
    private   FindResults     m_FoundItems;
    /// <summary>
    /// Host interfaces fetched in OnLoad outside design mode and null until then;
    /// AddItemsToApplicationMedia does nothing while m_General2 is null.
    /// </summary>
    private   IGeneralHost    m_General;
    private   IGeneralHost2   m_General2;
    /// <summary>
    /// Controller singleton, assigned only outside design mode, so it stays null in the designer;
    /// the ResultsView setter and Dispose check the design-mode flag before any path that uses it.
    /// </summary>
    private   MediaMgrController  m_Controller;
    /// <summary>
    /// Active view, starting as the grid (First); the parameterless ChangeView steps through the
    /// enum values in order and wraps from Thumbnail back to First.
    /// </summary>
    private SearchResultsView m_eView = SearchResultsView.First;
    private UIGridResults uiGridResults1;
    private System.Windows.Forms.ContextMenu contextMenu1;
    private System.Windows.Forms.MenuItem menuItem3;
    private System.Windows.Forms.MenuItem menuItem5;
    private System.Windows.Forms.MenuItem menuItem17;
    private System.Windows.Forms.MenuItem menuItem21;
    private System.Windows.Forms.MenuItem menuItem15;
    private System.Windows.Forms.MenuItem menuItemSaveProps;
    private System.Windows.Forms.MenuItem menuItemRemoveTag;
    private UIThumbResults uiThumbResults1;
    private System.Windows.Forms.MenuItem menuItemShowProperties;
    private System.Windows.Forms.MenuItem menuItemSep1;
    private System.Windows.Forms.MenuItem menuItemRemoveThisColumn;
    private System.Windows.Forms.MenuItem menuItemCustomColumns;
    private System.Windows.Forms.MenuItem menuItemFindRelatedItems;
    private System.Windows.Forms.MenuItem menuItemUsedWith;
    private System.Windows.Forms.MenuItem menuItemPreviewedWith;
    private System.Windows.Forms.MenuItem menuItemRenderedTo;
    private System.Windows.Forms.MenuItem menuItemRenderedFrom;
    private System.Windows.Forms.MenuItem menuItemChoppedTo;
    private System.Windows.Forms.MenuItem menuItemChoppedFrom;
    private System.Windows.Forms.MenuItem menuItemRenderedTrackTo;
    private System.Windows.Forms.MenuItem menuItemRenderedTrackFrom;
    private System.Windows.Forms.MenuItem menuItemAddTag;
    private System.Windows.Forms.MenuItem menuItemAddToProject;
    private System.Windows.Forms.MenuItem menuItemOpenWithPlayer;
    private System.Windows.Forms.MenuItem menuItemExploreFolder;
    private System.Windows.Forms.MenuItem menuItemRemoveFromLibrary;
    private System.Windows.Forms.MenuItem menuItemScrubForThumb;
    private System.Windows.Forms.MenuItem menuItemColumnChooser;
    private System.Windows.Forms.MenuItem menuItemRecaptureMedia;
    private System.Windows.Forms.MenuItem menuItemAddToProjectMedia;
    private System.Windows.Forms.MenuItem menuItem1;
    private System.Windows.Forms.MenuItem menuItemRemoveFromLibraryAndDeleteFiles;

    /// <summary>
    /// Menu text as loaded from resources in the constructor; Popup restores it on every opening
    /// because AdjustOpenWithMenuItemText may have replaced it with a program-specific title for an
    /// earlier selection.
    /// </summary>
    private  string                   m_menuItemOpenWithPlayerDefaultText = null;
    /// <summary>
    /// Set by the grid's context event to true when the clicked column index is above zero; Popup
    /// uses it to enable removing that column.
    /// </summary>
    private bool m_gGridContextMenuHasColumn;
    /// <summary>
    /// Last context arguments from the grid: Popup reads Row from them in the grid view and
    /// menuItem_Click reads Column to remove a column, so they must be stored before the menu is
    /// shown.
    /// </summary>
    private ContextMenuEventArgs m_gGridContextArgs;

    #endregion

    #region Construction

    /// <summary>
    /// Constructor
    /// </summary>
    public UISearchResultsControl()
    {
      // Standard initializer for Visual Stuido
      InitializeComponent();

      // Hook-up handling of events indicating changes to the internal sub class
      uiGridResults1.SortEvent               += new SortEventHandler              (uiSubControl_SortEvent);
      // Only the grid raises sort, relation-query and context-menu events; all three views raise
      // tag, remove and selection events, and each kind goes to one shared relay handler, so
      // subscribers here see a single stream whichever view is showing.
      uiGridResults1.VectorQueryEvent        += new VectorQueryEventHandler       (uiSubControl_VectorQueryEvent);
      uiGridResults1.ItemTagEvent            += new ItemTagEventHandler           (uiSubControl_ItemTagEvent);
      uiGridResults1.ItemRemoveEvent         += new ItemRemoveEventHandler        (uiSubControl_ItemRemoveEvent);
      uiGridResults1.SelectionChangedEvent   += new SelectionChangedEventHandler  (uiSubControl_SelectionChangedEvent);      
      // The grid opens the shared menu itself through this event, because InitializeComponent
      // gives contextMenu1 as ContextMenu only to the list and thumbnail views.
      uiGridResults1.ContextMenuEvent        += new ContextMenuEventHandler       (uiGridResults1_ContextMenuEvent);
      
      uiListResults1.SelectionChangedEvent   += new SelectionChangedEventHandler  (uiSubControl_SelectionChangedEvent);
      uiListResults1.ItemTagEvent            += new ItemTagEventHandler           (uiSubControl_ItemTagEvent);
      uiListResults1.ItemRemoveEvent         += new ItemRemoveEventHandler        (uiSubControl_ItemRemoveEvent);

      uiThumbResults1.ItemTagEvent            += new ItemTagEventHandler          (uiSubControl_ItemTagEvent);
      uiThumbResults1.ItemRemoveEvent         += new ItemRemoveEventHandler       (uiSubControl_ItemRemoveEvent);
      uiThumbResults1.SelectionChangedEvent   += new SelectionChangedEventHandler (uiSubControl_SelectionChangedEvent);
      
      // Popup runs on every opening of the menu, by either route, and rebuilds visibility, enabled
      // state and the open-with text.
      contextMenu1.Popup += new EventHandler(contextMenu1_Popup);

      // Register for the events of interest
      if (MediaMgrController.NotInVisualStudioDesignMode)
      {
        // Library lifecycle hooks: opening restores the saved view, closing saves it and clears
        // the results, and backup preparation saves it for the active library; Dispose removes all
        // three again.
        m_Controller = MediaMgrController.GetInstance();
        m_Controller.MediaLibraryClosing   += new MediaMgrController.MediaLibraryClosingHandler   (m_Controller_MediaLibraryClosing);
        m_Controller.MediaLibraryOpening   += new MediaMgrController.MediaLibraryOpeningHandler   (m_Controller_MediaLibraryOpening);
        m_Controller.MediaLibraryBackupPrep += new MediaMgrController.MediaLibraryBackupPrepHandler (m_Controller_MediaLibraryBackupPrep);

      }

      // Initialize the member variables
      m_FoundItems      = new FindResults(new Sony.RaldaVo.Kernel.OrderedHashSetDecorator(new System.Collections.ArrayList()), false);

      // Read after InitializeComponent, so the text captured is the one applied from resources.
      m_menuItemOpenWithPlayerDefaultText = menuItemOpenWithPlayer.Text;
    }

    /// <summary>
    /// Do any initialization that should be delayed until after class construction
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad (e);

      // The host interfaces are fetched here rather than in the constructor; the add-to-project
      // menu commands rely on this having run.
      if (MediaMgrController.NotInVisualStudioDesignMode)
      {
        // Perform centralized initialization of core services
        m_General = AssemblyLoad.GetInstance().IGeneralHost;
        m_General2 = AssemblyLoad.GetInstance().IGeneralHost2;
      }
    }

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary> 
    protected override void Dispose( bool disposing )
    {
      // In the designer m_Controller was never assigned, so the state save and the unhooking are
      // both skipped there.
      if( disposing && MediaMgrController.NotInVisualStudioDesignMode)
      {
        // Currently, if there is no catalog loaded, then we don't save any results
        // because we have no place to save them
        if (m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
        {
          // Saved while the handlers are still hooked, writing the current view and the list's
          // icon mode to the active library.
          SaveToLibrary();
        }

        // Un-hook the controller events
        m_Controller.MediaLibraryClosing      -= new MediaMgrController.MediaLibraryClosingHandler    (m_Controller_MediaLibraryClosing);
        m_Controller.MediaLibraryOpening      -= new MediaMgrController.MediaLibraryOpeningHandler    (m_Controller_MediaLibraryOpening);
        m_Controller.MediaLibraryBackupPrep   -= new MediaMgrController.MediaLibraryBackupPrepHandler (m_Controller_MediaLibraryBackupPrep);

        // contextMenu1 is not in the Controls collection that base.Dispose walks, so it is
        // disposed here.
        contextMenu1.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UISearchResultsControl));
      this.uiListResults1 = new Sony.RaldaVo.MediaMgr.UI.UIListResults();
      this.contextMenu1 = new System.Windows.Forms.ContextMenu();
      this.menuItemRemoveThisColumn = new System.Windows.Forms.MenuItem();
      this.menuItemColumnChooser = new System.Windows.Forms.MenuItem();
      this.menuItem3 = new System.Windows.Forms.MenuItem();
      this.menuItemCustomColumns = new System.Windows.Forms.MenuItem();
      this.menuItem5 = new System.Windows.Forms.MenuItem();
      this.menuItemFindRelatedItems = new System.Windows.Forms.MenuItem();
      this.menuItemUsedWith = new System.Windows.Forms.MenuItem();
      this.menuItemPreviewedWith = new System.Windows.Forms.MenuItem();
      this.menuItemRenderedTo = new System.Windows.Forms.MenuItem();
      this.menuItemRenderedFrom = new System.Windows.Forms.MenuItem();
      this.menuItemChoppedTo = new System.Windows.Forms.MenuItem();
      this.menuItemChoppedFrom = new System.Windows.Forms.MenuItem();
      this.menuItemRenderedTrackTo = new System.Windows.Forms.MenuItem();
      this.menuItemRenderedTrackFrom = new System.Windows.Forms.MenuItem();
      this.menuItem17 = new System.Windows.Forms.MenuItem();
      this.menuItemAddTag = new System.Windows.Forms.MenuItem();
      this.menuItemRemoveTag = new System.Windows.Forms.MenuItem();
      this.menuItem1 = new System.Windows.Forms.MenuItem();
      this.menuItemAddToProject = new System.Windows.Forms.MenuItem();
      this.menuItemAddToProjectMedia = new System.Windows.Forms.MenuItem();
      this.menuItemOpenWithPlayer = new System.Windows.Forms.MenuItem();
      this.menuItemExploreFolder = new System.Windows.Forms.MenuItem();
      this.menuItemScrubForThumb = new System.Windows.Forms.MenuItem();
      this.menuItemRecaptureMedia = new System.Windows.Forms.MenuItem();
      this.menuItem15 = new System.Windows.Forms.MenuItem();
      this.menuItemSaveProps = new System.Windows.Forms.MenuItem();
      this.menuItem21 = new System.Windows.Forms.MenuItem();
      this.menuItemRemoveFromLibrary = new System.Windows.Forms.MenuItem();
      this.menuItemRemoveFromLibraryAndDeleteFiles = new System.Windows.Forms.MenuItem();
      this.menuItemSep1 = new System.Windows.Forms.MenuItem();
      this.menuItemShowProperties = new System.Windows.Forms.MenuItem();
      this.uiGridResults1 = new Sony.RaldaVo.MediaMgr.UI.UIGridResults();
      this.uiThumbResults1 = new Sony.RaldaVo.MediaMgr.UI.UIThumbResults();
      this.SuspendLayout();
      // 
      // uiListResults1
      // 
      this.uiListResults1.ContextMenu = this.contextMenu1;
      resources.ApplyResources(this.uiListResults1, "uiListResults1");
      this.uiListResults1.Name = "uiListResults1";
      this.uiListResults1.SelectedItems = ((System.Collections.IList)(resources.GetObject("uiListResults1.SelectedItems")));
      this.uiListResults1.View = System.Windows.Forms.View.List;
      // 
      // contextMenu1
      // 
      this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemRemoveThisColumn,
            this.menuItemColumnChooser,
            this.menuItem3,
            this.menuItemCustomColumns,
            this.menuItem5,
            this.menuItemFindRelatedItems,
            this.menuItem17,
            this.menuItemAddTag,
            this.menuItemRemoveTag,
            this.menuItem1,
            this.menuItemAddToProject,
            this.menuItemAddToProjectMedia,
            this.menuItemOpenWithPlayer,
            this.menuItemExploreFolder,
            this.menuItemScrubForThumb,
            this.menuItemRecaptureMedia,
            this.menuItem15,
            this.menuItemSaveProps,
            this.menuItem21,
            this.menuItemRemoveFromLibrary,
            this.menuItemRemoveFromLibraryAndDeleteFiles,
            this.menuItemSep1,
            this.menuItemShowProperties});
      // 
      // menuItemRemoveThisColumn
      // 
      this.menuItemRemoveThisColumn.Index = 0;
      resources.ApplyResources(this.menuItemRemoveThisColumn, "menuItemRemoveThisColumn");
      this.menuItemRemoveThisColumn.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemColumnChooser
      // 
      this.menuItemColumnChooser.Index = 1;
      resources.ApplyResources(this.menuItemColumnChooser, "menuItemColumnChooser");
      this.menuItemColumnChooser.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItem3
      // 
      this.menuItem3.Index = 2;
      resources.ApplyResources(this.menuItem3, "menuItem3");
      // 
      // menuItemCustomColumns
      // 
      this.menuItemCustomColumns.Index = 3;
      resources.ApplyResources(this.menuItemCustomColumns, "menuItemCustomColumns");
      this.menuItemCustomColumns.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItem5
      // 
      this.menuItem5.Index = 4;
      resources.ApplyResources(this.menuItem5, "menuItem5");
      // 
      // menuItemFindRelatedItems
      // 
      this.menuItemFindRelatedItems.Index = 5;
      this.menuItemFindRelatedItems.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemUsedWith,
            this.menuItemPreviewedWith,
            this.menuItemRenderedTo,
            this.menuItemRenderedFrom,
            this.menuItemChoppedTo,
            this.menuItemChoppedFrom,
            this.menuItemRenderedTrackTo,
            this.menuItemRenderedTrackFrom});
      resources.ApplyResources(this.menuItemFindRelatedItems, "menuItemFindRelatedItems");
      // 
      // menuItemUsedWith
      // 
      this.menuItemUsedWith.Index = 0;
      resources.ApplyResources(this.menuItemUsedWith, "menuItemUsedWith");
      this.menuItemUsedWith.Click += new System.EventHandler(this.contextMenu1_ClickRelationUIP);
      // 
      // menuItemPreviewedWith
      // 
      this.menuItemPreviewedWith.Index = 1;
      resources.ApplyResources(this.menuItemPreviewedWith, "menuItemPreviewedWith");
      this.menuItemPreviewedWith.Click += new System.EventHandler(this.contextMenu1_ClickRelationPIP);
      // 
      // menuItemRenderedTo
      // 
      this.menuItemRenderedTo.Index = 2;
      resources.ApplyResources(this.menuItemRenderedTo, "menuItemRenderedTo");
      this.menuItemRenderedTo.Click += new System.EventHandler(this.contextMenu1_ClickRelationRT);
      // 
      // menuItemRenderedFrom
      // 
      this.menuItemRenderedFrom.Index = 3;
      resources.ApplyResources(this.menuItemRenderedFrom, "menuItemRenderedFrom");
      this.menuItemRenderedFrom.Click += new System.EventHandler(this.contextMenu1_ClickRelationRF);
      // 
      // menuItemChoppedTo
      // 
      this.menuItemChoppedTo.Index = 4;
      resources.ApplyResources(this.menuItemChoppedTo, "menuItemChoppedTo");
      this.menuItemChoppedTo.Click += new System.EventHandler(this.contextMenu1_ClickRelationCTN);
      // 
      // menuItemChoppedFrom
      // 
      this.menuItemChoppedFrom.Index = 5;
      resources.ApplyResources(this.menuItemChoppedFrom, "menuItemChoppedFrom");
      this.menuItemChoppedFrom.Click += new System.EventHandler(this.contextMenu1_ClickRelationCFN);
      // 
      // menuItemRenderedTrackTo
      // 
      this.menuItemRenderedTrackTo.Index = 6;
      resources.ApplyResources(this.menuItemRenderedTrackTo, "menuItemRenderedTrackTo");
      this.menuItemRenderedTrackTo.Click += new System.EventHandler(this.contextMenu1_ClickRelationRTT);
      // 
      // menuItemRenderedTrackFrom
      // 
      this.menuItemRenderedTrackFrom.Index = 7;
      resources.ApplyResources(this.menuItemRenderedTrackFrom, "menuItemRenderedTrackFrom");
      this.menuItemRenderedTrackFrom.Click += new System.EventHandler(this.contextMenu1_ClickRelationRTF);
      // 
      // menuItem17
      // 
      this.menuItem17.Index = 6;
      resources.ApplyResources(this.menuItem17, "menuItem17");
      // 
      // menuItemAddTag
      // 
      this.menuItemAddTag.Index = 7;
      resources.ApplyResources(this.menuItemAddTag, "menuItemAddTag");
      this.menuItemAddTag.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemRemoveTag
      // 
      this.menuItemRemoveTag.Index = 8;
      resources.ApplyResources(this.menuItemRemoveTag, "menuItemRemoveTag");
      this.menuItemRemoveTag.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItem1
      // 
      this.menuItem1.Index = 9;
      resources.ApplyResources(this.menuItem1, "menuItem1");
      // 
      // menuItemAddToProject
      // 
      this.menuItemAddToProject.Index = 10;
      resources.ApplyResources(this.menuItemAddToProject, "menuItemAddToProject");
      this.menuItemAddToProject.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemAddToProjectMedia
      // 
      this.menuItemAddToProjectMedia.Index = 11;
      resources.ApplyResources(this.menuItemAddToProjectMedia, "menuItemAddToProjectMedia");
      this.menuItemAddToProjectMedia.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemOpenWithPlayer
      // 
      this.menuItemOpenWithPlayer.Index = 12;
      resources.ApplyResources(this.menuItemOpenWithPlayer, "menuItemOpenWithPlayer");
      this.menuItemOpenWithPlayer.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemExploreFolder
      // 
      this.menuItemExploreFolder.Index = 13;
      resources.ApplyResources(this.menuItemExploreFolder, "menuItemExploreFolder");
      this.menuItemExploreFolder.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemScrubForThumb
      // 
      this.menuItemScrubForThumb.Index = 14;
      resources.ApplyResources(this.menuItemScrubForThumb, "menuItemScrubForThumb");
      this.menuItemScrubForThumb.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemRecaptureMedia
      // 
      this.menuItemRecaptureMedia.Index = 15;
      resources.ApplyResources(this.menuItemRecaptureMedia, "menuItemRecaptureMedia");
      this.menuItemRecaptureMedia.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItem15
      // 
      this.menuItem15.Index = 16;
      resources.ApplyResources(this.menuItem15, "menuItem15");
      // 
      // menuItemSaveProps
      // 
      this.menuItemSaveProps.Index = 17;
      resources.ApplyResources(this.menuItemSaveProps, "menuItemSaveProps");
      this.menuItemSaveProps.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItem21
      // 
      this.menuItem21.Index = 18;
      resources.ApplyResources(this.menuItem21, "menuItem21");
      // 
      // menuItemRemoveFromLibrary
      // 
      this.menuItemRemoveFromLibrary.Index = 19;
      resources.ApplyResources(this.menuItemRemoveFromLibrary, "menuItemRemoveFromLibrary");
      this.menuItemRemoveFromLibrary.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemRemoveFromLibraryAndDeleteFiles
      // 
      this.menuItemRemoveFromLibraryAndDeleteFiles.Index = 20;
      resources.ApplyResources(this.menuItemRemoveFromLibraryAndDeleteFiles, "menuItemRemoveFromLibraryAndDeleteFiles");
      this.menuItemRemoveFromLibraryAndDeleteFiles.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // menuItemSep1
      // 
      this.menuItemSep1.Index = 21;
      resources.ApplyResources(this.menuItemSep1, "menuItemSep1");
      // 
      // menuItemShowProperties
      // 
      this.menuItemShowProperties.Index = 22;
      resources.ApplyResources(this.menuItemShowProperties, "menuItemShowProperties");
      this.menuItemShowProperties.Click += new System.EventHandler(this.menuItem_Click);
      // 
      // uiGridResults1
      // 
      resources.ApplyResources(this.uiGridResults1, "uiGridResults1");
      this.uiGridResults1.Name = "uiGridResults1";
      this.uiGridResults1.SelectedItems = ((System.Collections.IList)(resources.GetObject("uiGridResults1.SelectedItems")));
      // 
      // uiThumbResults1
      // 
      this.uiThumbResults1.BackColor = System.Drawing.SystemColors.Control;
      this.uiThumbResults1.ContextMenu = this.contextMenu1;
      resources.ApplyResources(this.uiThumbResults1, "uiThumbResults1");
      this.uiThumbResults1.Name = "uiThumbResults1";
      this.uiThumbResults1.SelectedItems = ((System.Collections.IList)(resources.GetObject("uiThumbResults1.SelectedItems")));
      // 
      // UISearchResultsControl
      // 
      this.Controls.Add(this.uiGridResults1);
      this.Controls.Add(this.uiListResults1);
      this.Controls.Add(this.uiThumbResults1);
      this.Name = "UISearchResultsControl";
      resources.ApplyResources(this, "$this");
      this.ResumeLayout(false);

    }
    #endregion

    #endregion
    #region Controller events

    /// <summary>
    /// With no active library nothing is restored and the current view stays as it is.
    /// </summary>
    private void m_Controller_MediaLibraryOpening(object sender, EventArgs e)
    {
      // Currently, if there is no catalog then open, we will not load any results
      if (m_Controller.MediaLibraryManager.GetActiveLibrary() != null)
      {
        LoadFromLibrary();
      }
    }

    private void m_Controller_MediaLibraryClosing(object sender, EventArgs e)
    {
      // The view state is saved before the results are discarded. Only the field is replaced with
      // an empty set; the views keep their current items until SetFoundItems or ChangeView passes
      // them the new one.
      SaveToLibrary();

      // Clear out the results
      m_FoundItems = new FindResults(new Sony.RaldaVo.Kernel.OrderedHashSetDecorator(new System.Collections.ArrayList()), false);
    }

    #endregion
    #region Internal handling of events indicating changes to the internal sub class

    /// <summary>
    /// This and the following relays pass sender and arguments on unchanged, so subscribers see the
    /// sub-control, not this control, as the sender.
    /// </summary>
    private void uiSubControl_SortEvent(object sender)
    {
      // Forward it on since it is meant for our owner
      SortEvent(sender);
    }

    private void uiSubControl_VectorQueryEvent(object sender, VectorQueryEventArgs e)
    {
      // Forward it on since it is meant for our owner
      VectorQueryEvent(sender, e);
    }

    private void uiSubControl_ItemTagEvent(object sender, ItemTagEventArgs e)
    {
      // Forward it on since it is meant for our owner
      ItemTagEvent(sender, e);
    }

    private void uiSubControl_ItemRemoveEvent(object sender, ItemRemoveEventArgs e)
    {
      // Forward it on since it is meant for our owner
      ItemRemoveEvent(sender, e);
    }

    private void uiSubControl_SelectionChangedEvent(object sender, SelectionChangedEventArgs e)
    {
      // Forward it on since it is meant for our owner
      SelectionChangedEvent(sender, e);
    }

    #endregion

    private void uiGridResults1_ContextMenuEvent(object sender, Sony.RaldaVo.MediaMgr.UI.ContextMenuEventArgs e)
    {
      // A right click on column 3 records true and enables Remove This Column, while column 0
      // records false and leaves it disabled.
      m_gGridContextMenuHasColumn = e.Column > 0;
      m_gGridContextArgs = e;
      // Shows the menu over the grid at the event's mouse position, which triggers Popup with both
      // fields already set.
      contextMenu1.Show((Control) sender, e.MousePosition);
    }

    /// <summary>
    /// Retitles the menu only when the item is online and the shell returns a non-empty friendly
    /// program name, which is passed as the argument of a resource string; otherwise the default
    /// text set by Popup remains.
    /// </summary>
    private void AdjustOpenWithMenuItemText(Sony.RaldaVo.MediaMgr.IItem firstItem)
    {
      // First see what program we can find for it
      if (!firstItem.IsOffline)
      {
        string programName = Sony.RaldaVo.Tools.ShellHelper.FindFriendlyAppNameForOpeningFile(firstItem.FullPath);
        if (programName.Length > 0)
        {
          // We found an appropriate player, so reset the title
          Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
          menuItemOpenWithPlayer.Text = rf.GetString("menuItemOpenWithPlayerArg", programName);        
        }
      }      
    }

    /// <summary>
    /// Rebuilds the menu from scratch on every opening: all items visible, default open-with text,
    /// then host and library settings, then per-view adjustments. Each step overwrites what an
    /// earlier opening left, so only the grid's stored context fields carry over between openings.
    /// </summary>
    private void contextMenu1_Popup(object sender, EventArgs e)
    {
      // Turn them all on, and then make any specific tweeks as necessary
      foreach(MenuItem mi in contextMenu1.MenuItems)
      {
        mi.Visible = true;
      }

      // Default text
      menuItemOpenWithPlayer.Text = m_menuItemOpenWithPlayerDefaultText;

      // Make some items invisible depending on the host we are running on
      menuItemAddToProjectMedia.Visible = m_Controller.IsVegas;

      // Show Properties is disabled only when an active library exists and is the same object as
      // the reference library; with no active library it stays enabled.
      MediaLibrary activeLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
      MediaLibrary referenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();
      if (activeLibrary != null && activeLibrary == referenceLibrary)
      {
        this.menuItemShowProperties.Enabled = false;
      }
      else
      {
        this.menuItemShowProperties.Enabled = true;
      }

      // And then fix any context-specific menu-items
      switch (m_eView)
      {
        case SearchResultsView.First:
          // Row 0 of the grid is treated as the header: the menu shrinks to the column commands,
          // menuItem5 stays hidden, and the early return skips every selection-based setting
          // below.
          if (m_gGridContextArgs.Row == 0)
          {
            // It's a column selection context menu
            foreach(MenuItem mi in contextMenu1.MenuItems)
            {
              mi.Visible = false;
            }
            menuItemRemoveThisColumn.Visible = true;
            menuItemRemoveThisColumn.Enabled = m_gGridContextMenuHasColumn;
            menuItemColumnChooser.Visible = true;
            menuItem3.Visible = true;
            menuItemCustomColumns.Visible = true;
            return;
          }
          else
          {
            // Any other row gets the item commands, with the column commands, menuItem3 and
            // menuItem5 hidden.
            menuItemRemoveThisColumn.Visible = false;
            menuItemColumnChooser.Visible = false;
            menuItem3.Visible = false;
            menuItemCustomColumns.Visible = false;
            menuItem5.Visible = false;
          }

          // Every item command needs a selection, and recapture also needs the capture manager,
          // which RecaptureMediaFiles later calls without checking it again.
          bool hasSelection = uiGridResults1.HasSelection;
          menuItemFindRelatedItems.Enabled        = hasSelection;
          menuItemRemoveTag.Enabled               = hasSelection;
          menuItemAddToProject.Enabled            = hasSelection;
          menuItemOpenWithPlayer.Enabled          = hasSelection;
          menuItemExploreFolder.Enabled           = hasSelection;
          menuItemRemoveFromLibrary.Enabled       = hasSelection;
          menuItemRemoveFromLibraryAndDeleteFiles.Enabled = hasSelection;
          menuItemAddTag.Enabled                  = hasSelection;
          menuItemSaveProps.Enabled               = hasSelection;
          menuItemRecaptureMedia.Enabled          = hasSelection && AssemblyLoad.GetInstance().IVidCapManager != null;
          
          // menuItemRelatedItems.Enabled is not wrapped because we can manage offline items
          bool hasVideoStream = false;

          // Scrub for thumbnail and the program-specific title need exactly one selected item;
          // with two or more, hasVideoStream stays false and the open-with text keeps its default.
          if (hasSelection == true)
          {
            System.Collections.IList selectionList = uiGridResults1.SelectedItems;

            if (selectionList.Count == 1)
            {
              AdjustOpenWithMenuItemText((IItem) selectionList[0]);

              IItem firstItem = (IItem) selectionList[0];
              hasVideoStream = firstItem.HasVideo;
            }
          }

          menuItemScrubForThumb.Enabled = hasVideoStream;
          break;

        // The list and thumbnail cases repeat the grid's item-command logic against their own
        // control, without the header branch, since only the grid reports rows.
        case SearchResultsView.List:
          menuItemRemoveThisColumn.Visible = false;
          menuItemColumnChooser.Visible = false;
          menuItem3.Visible = false;
          menuItemCustomColumns.Visible = false;
          menuItem5.Visible = false;

          hasSelection = uiListResults1.HasSelection;
          menuItemFindRelatedItems.Enabled          = hasSelection;
          menuItemRemoveTag.Enabled                 = hasSelection;
          menuItemAddToProject.Enabled              = hasSelection;
          menuItemOpenWithPlayer.Enabled            = hasSelection;
          menuItemExploreFolder.Enabled             = hasSelection;
          menuItemRemoveFromLibrary.Enabled         = hasSelection;
          menuItemRemoveFromLibraryAndDeleteFiles.Enabled = hasSelection;
          menuItemAddTag.Enabled                    = hasSelection;
          menuItemSaveProps.Enabled                 = hasSelection;
          menuItemRecaptureMedia.Enabled            = hasSelection && AssemblyLoad.GetInstance().IVidCapManager != null;

          // menuItemRelatedItems.Enabled is not wrapped because we can manage offline items
          hasVideoStream = false;

          if (hasSelection == true)
          {
            System.Collections.IList selectionList = uiListResults1.SelectedItems;

            if (selectionList.Count == 1)
            {
              AdjustOpenWithMenuItemText((IItem) selectionList[0]);

              IItem firstItem = (IItem) selectionList[0];
              hasVideoStream = firstItem.HasVideo;
            }
          }

          menuItemScrubForThumb.Enabled = hasVideoStream;
          break;

        case SearchResultsView.Thumbnail:
          menuItemRemoveThisColumn.Visible = false;
          menuItemColumnChooser.Visible = false;
          menuItem3.Visible = false;
          menuItemCustomColumns.Visible = false;
          menuItem5.Visible = false;

          hasSelection = uiThumbResults1.HasSelection;
          menuItemFindRelatedItems.Enabled            = hasSelection;
          menuItemRemoveTag.Enabled                   = hasSelection;
          menuItemAddToProject.Enabled                = hasSelection;
          menuItemOpenWithPlayer.Enabled              = hasSelection;
          menuItemExploreFolder.Enabled               = hasSelection;
          menuItemRemoveFromLibrary.Enabled           = hasSelection;
          menuItemRemoveFromLibraryAndDeleteFiles.Enabled = hasSelection;
          menuItemAddTag.Enabled                      = hasSelection;
          menuItemSaveProps.Enabled                   = hasSelection;
          menuItemRecaptureMedia.Enabled              = hasSelection && AssemblyLoad.GetInstance().IVidCapManager != null;

          // menuItemRelatedItems.Enabled is not wrapped because we can manage offline items
          hasVideoStream = false;

          if (hasSelection == true)
          {
            System.Collections.IList selectionList = uiThumbResults1.SelectedItems;

            if (selectionList.Count == 1)
            {
              AdjustOpenWithMenuItemText((IItem) selectionList[0]);

              IItem firstItem = (IItem) selectionList[0];
              hasVideoStream = firstItem.HasVideo;
            }
          }

          menuItemScrubForThumb.Enabled = hasVideoStream;
          break;
      }
    }

    private void menuItem_Click(object sender, EventArgs e)
    {
      // Starting from an empty list means a view value outside the three cases yields no items.
      System.Collections.IList selectionList = new System.Collections.ArrayList();
      switch (m_eView)
      {
        case SearchResultsView.First:
          selectionList = uiGridResults1.SelectedItems;
          // In the grid view the three column commands act on the grid itself rather than on the
          // selection, so they are handled first and return.
          if (sender == menuItemRemoveThisColumn)
          {
            uiGridResults1.RemoveColumn(m_gGridContextArgs.Column);
            return; 
          }
          else if (sender == menuItemColumnChooser)
          {
            uiGridResults1.ShowColumnPicker();
            return;
          }
          else if (sender == menuItemCustomColumns)
          {
            uiGridResults1.ShowCustomProperties();
            return;
          }
          break;

        case SearchResultsView.List:
          selectionList = uiListResults1.SelectedItems;
          break;

        case SearchResultsView.Thumbnail:
          selectionList = uiThumbResults1.SelectedItems;
          break;
      }

      // All remaining commands act on the selection of whichever view is active.
      if (sender == menuItemAddToProject)
      {
        AddItemsToApplication(selectionList); 
        return;
      }
      
      if (sender == menuItemAddToProjectMedia)
      {
        AddItemsToApplicationMedia(selectionList); 
        return;
      }

      if (sender == menuItemRecaptureMedia)
      {
        RecaptureMediaFiles(selectionList);
        return;
      }

      if (sender == menuItemOpenWithPlayer)
      { 
        // Each online item is opened in turn, first with the OpenWith verb and then with Play if
        // that fails; a message is shown only when both fail, one per failing item. Offline items
        // are skipped without a message.
        foreach(IItem item in selectionList)
        {
          if(!item.IsOffline)
          {
            bool success = Tools.ShellHelper.ShellExecute(base.Handle, Sony.RaldaVo.Tools.ShellHelper.ShellVerb.OpenWith, item.FullPath, null, null);
            if (!success )
            {
              success = Tools.ShellHelper.ShellExecute(base.Handle, Sony.RaldaVo.Tools.ShellHelper.ShellVerb.Play, item.FullPath, null, null);
            }
            if (!success)
            {
              // Unable to open application
              Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
              string msg = rf.GetString("unableToOpen", item.FullPath);
              Sony.RaldaVo.Kernel.MessageBoxCustom.Show(this, msg, rf.GetString("msgBoxTitle"), Sony.RaldaVo.Kernel.MessageBoxCustomButtons.OK, Sony.RaldaVo.Kernel.MessageBoxCustomIcon.Information);
            }
          }
        }
      }
      else if (sender == menuItemExploreFolder)
      { 
        // Only the first selected item's folder is explored; if that item is offline nothing
        // happens, even when later items are online.
        System.Collections.IList slist = selectionList;
        if(slist.Count > 0)
        {
          IItem item = (IItem)slist[0];
          if(!item.IsOffline)
          {
            // We assume the directory is the first one  
            string folder = Path.GetDirectoryName(item.FullPath);
            bool success = Tools.ShellHelper.ShellExecute(base.Handle, Sony.RaldaVo.Tools.ShellHelper.ShellVerb.Explore, folder, null, null);
            if (!success)
            {
              // Unable to explore
              Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
              string msg = rf.GetString("unableToExplore", folder);
              Sony.RaldaVo.Kernel.MessageBoxCustom.Show(this, msg);
            }
          }
        }
      }
      else if (sender == menuItemRemoveFromLibrary)
      {     
        if (selectionList.Count > 0)
        {
          // Both remove commands go through the same confirmation and differ only in the flag for
          // deleting the disk files.
          this.RemoveItemsIfUserAgrees(selectionList, false /* Too dangerous to default... */);
        }
      }
      else if (sender == menuItemRemoveFromLibraryAndDeleteFiles)
      {     
        if (selectionList.Count > 0)
        {
          this.RemoveItemsIfUserAgrees(selectionList, true);
        }
      }
      else if (sender == menuItemScrubForThumb)
      { 
        // With more than one item nothing happens. The single item goes through
        // OfflineMediaResolver, and work continues only if exactly one item comes back; the item
        // then used is still the one taken from the selection.
        if (selectionList.Count == 1)
        {
          // You can only scrub for a thumbnail on ONE file
          
          // First, we must make sure that the file is on-line...
          System.Collections.IList offlineRequestArray = new System.Collections.ArrayList();
          offlineRequestArray.Add((IItem)selectionList[ 0 ]);
          Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver ofr = new Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver();
          offlineRequestArray = ofr.ResolveItems(offlineRequestArray); 
          
          if (offlineRequestArray.Count == 1)
          {
            // Okay, the item is online...
            IItem item = (IItem)selectionList[ 0 ];
            if (item.HasVideo)
            {
              IFileIOHost2 fioHost2 = AssemblyLoad.GetInstance().IFileIOHost2;
              // The chooser gets the item and the file IO host, and the finally block disposes it
              // even if ShowDialog throws.
              UIThumbnailChooser thumbChooser = new UIThumbnailChooser(item, fioHost2);

              try
              {
                thumbChooser.ShowDialog(m_Controller.AppFrameWindow);

                // On OK the chosen frame is stored as the item's thumbnail frame index through the
                // controller's worker. The thumbnail view then drops and re-requests that one
                // item's thumbnail, whichever view is active.
                if (thumbChooser.DialogResult == DialogResult.OK)
                {
                  // Save the thumb-nail selection and show it on the item
                  PropertyType pt = m_Controller.ItemManager.FindPropertyType(PropertyTypeEnum.ThumbnailFrameIndex);
                  m_Controller.SetPropertyForItemsUsingWorker(new object[] {item}, pt, thumbChooser.Frame);
                  ArrayList al = new ArrayList();
                  al.Add(item);

                  // Re-generate the thumb-nail results so the user can see what he selected...
                  uiThumbResults1.DestructThumbnails(al);
                  uiThumbResults1.GetThumbnailsAsync(al);
                }
              }
              finally
              {
                if (thumbChooser != null)
                {
                  thumbChooser.Dispose();
                }
              }
            }
          }
        }
      }
      else if (sender == menuItemAddTag)
      {
        // Adding and removing tags follow the same steps with a different TagOperation: a
        // multi-select tree picker centred on its parent, then one ItemTagEventArgs carrying every
        // chosen tag type and every selected item. Cancelling raises nothing, and the picker is
        // disposed either way.
        UITreePicker picker = null;

        TagOperation tagOp = TagOperation.Add;
        
        try
        {
          picker = new UITreePicker(m_Controller, m_Controller.RootTagNode, null, true, tagOp);
          picker.StartPosition = FormStartPosition.CenterParent;
          picker.AllowMultiSelect = true;
          if (DialogResult.OK == picker.ShowDialog())
          {
            ItemTagEventArgs tagArgs = new ItemTagEventArgs(tagOp);
            
            ArrayList selectedPropertyTypes = picker.SelectedPropertyTypes;

            foreach (PropertyType pt in selectedPropertyTypes)
            {
              tagArgs.TagPropertyTypes.Add(pt);
            }
            
            foreach (IItem item in selectionList)
            {
              tagArgs.Items.Add(item);
            }

            if (ItemTagEvent != null)
            {
              // Raised with this control as sender, unlike the relayed sub-control events.
              ItemTagEvent(this, tagArgs);
            }
          }
        }
        finally
        {
          if (picker != null)
          {
            picker.Dispose();
          }
        }
      }
      else if (sender == menuItemRemoveTag)
      {
        UITreePicker picker = null;

        TagOperation tagOp = TagOperation.Delete;
        
        try
        {
          picker = new UITreePicker(m_Controller, m_Controller.RootTagNode, null, true, tagOp);
          picker.StartPosition = FormStartPosition.CenterParent;
          picker.AllowMultiSelect = true;
          if (DialogResult.OK == picker.ShowDialog())
          {
            ItemTagEventArgs tagArgs = new ItemTagEventArgs(tagOp);
            
            ArrayList selectedPropertyTypes = picker.SelectedPropertyTypes;

            foreach (PropertyType pt in selectedPropertyTypes)
            {
              tagArgs.TagPropertyTypes.Add(pt);
            }
            
            foreach (IItem item in selectionList)
            {
              tagArgs.Items.Add(item);
            }

            if (ItemTagEvent != null)
            {
              ItemTagEvent(this, tagArgs);
            }
          }
        }
        finally
        {
          if (picker != null)
          {
            picker.Dispose();
          }
        }
      }
      else if (sender == menuItemSaveProps)
      {
        // The whole selection is handed to the controller in one call.
        m_Controller.SavePropertiesToFiles(selectionList);
      }
      else if (sender == menuItemShowProperties)
      {
        // Works through the frame window rather than from the selection; Popup disables this
        // command when the active library is the reference library.
        m_Controller.UIObjects.MediaMgrFrameWindow.ShowProperties();
      }
    }

    /// <summary>
    /// Each relation command calls DoRelation with a relation type, a direction and a resource
    /// format string. The "to" commands pass true and put the selected items in SourceItem, while
    /// the "from" commands pass false and put them in TargetItem, so one RelationType serves both
    /// directions.
    /// </summary>
    private void contextMenu1_ClickRelationUIP(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(true, RelationType.UsedInProject, rf.GetString("usedWith"));
    }

    private void contextMenu1_ClickRelationPIP(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(true, RelationType.PreviewedInProject, rf.GetString("previewedWith"));
    }

    private void contextMenu1_ClickRelationRT(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(true, RelationType.RenderedTo, rf.GetString("renderedTo"));
    }

    /// <summary>
    /// Rendered from, so we want the source which is "false" for IsSource
    /// </summary>
    private void contextMenu1_ClickRelationRF(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(false, RelationType.RenderedTo, rf.GetString("renderedFrom"));
    }

    private void contextMenu1_ClickRelationCTN(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(true, RelationType.ACIDChoppedToNew, rf.GetString("choppedTo"));
    }

    /// <summary>
    /// Chopped from, so we want the source which is "false" for IsSource
    /// </summary>
    private void contextMenu1_ClickRelationCFN(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(false, RelationType.ACIDChoppedToNew, rf.GetString("choppedFrom"));
    }

    private void contextMenu1_ClickRelationRTT(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(true, RelationType.ACIDMixedToNew, rf.GetString("renderedTrackTo"));
    }

    /// <summary>
    /// Rendered Track from source, which is "false" for IsSource
    /// </summary>
    private void contextMenu1_ClickRelationRTF(object sender, EventArgs e)
    {
      Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
      DoRelation(false, RelationType.ACIDMixedToNew, rf.GetString("renderedTrackFrom"));
    }

    #region Public members

    /// <summary>
    /// Builds one search tree over the active view's selection and raises VectorQueryEvent with it;
    /// with no subscriber nothing is built. Each item becomes a RelationLeafNode, and the leaves
    /// are chained left to right with OR, so items A, B and C give OR(OR(A, B), C).
    /// </summary>
    private void DoRelation(bool isSource, RelationType rt, string formatText)
    {      
      System.Collections.IList selectionList = new System.Collections.ArrayList();
      switch (m_eView)
      {
        case SearchResultsView.First:
          selectionList = uiGridResults1.SelectedItems;
          break;

        case SearchResultsView.List:
          selectionList = uiListResults1.SelectedItems;
          break;

        case SearchResultsView.Thumbnail:
          selectionList = uiThumbResults1.SelectedItems;
          break;
      }

      if (VectorQueryEvent != null)
      {
        string              itemName     = String.Empty;
        SearchNode          searchNode   = null;
        RelationLeafNode    newNode      = null;
        LinkNode            newSearchNode= null;

        foreach(IItem item in selectionList)
        {
          // The name in the vector title is the first non-empty DisplayName; if the first item's
          // name is empty, the next item's name is tried.
          if (itemName == String.Empty)
          {
            itemName = item.DisplayName;
          }

          newNode = new RelationLeafNode();
          if(isSource)
          {
            newNode.SourceItem = item;
          }
          else
          {
            newNode.TargetItem = item;
          }
          newNode.RelationType = rt;

          // The first leaf becomes the root; each later leaf is joined to the tree so far under a
          // new OR link, which then becomes the root.
          if (searchNode == null)
          {
            searchNode = newNode;
          }
          else
          {
            newSearchNode = new LinkNode();

            newSearchNode.leftNode = searchNode;
            newSearchNode.rightNode = newNode;
            newSearchNode.linkOperator = LinkOperator.OR;

            searchNode = newSearchNode;
          }
        }

        // formatText is used as a String.Format pattern with the item name as argument 0. With an
        // empty selection the tree is null and the name is empty, and the event is still raised.
        string vectorName = String.Format(formatText, itemName);

        VectorQueryEventArgs vqea = new VectorQueryEventArgs();
        vqea.SearchNode = searchNode;
        // The same tree goes into both the arguments and the vector info, which is tagged as
        // coming from a relation query.
        vqea.VectorInfo = new VectorEventArgs(null, null, searchNode, vectorName, VectorEventInvoker.Relation);
        VectorQueryEvent(this, vqea);
      }
    }

    /// <summary> 
    /// Display the column picker to allow customization 
    /// </summary> 
    public void ShowColumnPicker()
    {
      // This shows the column picker for the grid
      uiGridResults1.ShowColumnPicker();
    }

    /// <summary> 
    /// Hide the column picker
    /// </summary> 
    public void HideColumnPicker()
    {
      uiGridResults1.HideColumnPicker();
    }

    /// <summary>
    /// Cycles through the views in enum order and wraps from Thumbnail to First; m_eView+1 relies
    /// on the values from First to Thumbnail being consecutive.
    /// </summary>
    public void ChangeView()
    {
      // grid, list, thumb
      SearchResultsView nextView = ((m_eView == SearchResultsView.Thumbnail) ? SearchResultsView.First : m_eView+1);
      ChangeView(nextView);
    }
    
    public void ChangeView(SearchResultsView eView)
    {
      // Save off the current select items so we can re-select them for the newly shown view
      FindResults foundItems = m_FoundItems;
      // Read before m_eView changes, so the selection comes from the view being left; reading it
      // afterwards would ask the newly shown view instead.
      System.Collections.IList selectedItems = SelectedItems;

      // Exactly one view is made visible. A value outside the three cases leaves visibility
      // unchanged, although m_eView still takes the new value.
      m_eView = eView;
      switch (eView)
      {
        case SearchResultsView.First:
          uiGridResults1.Visible = true;
          uiListResults1.Visible = false;
          uiThumbResults1.Visible = false;          
          break;

        case SearchResultsView.List:
          uiListResults1.Visible = true;
          uiGridResults1.Visible = false;          
          uiThumbResults1.Visible = false;          
          break;

        case SearchResultsView.Thumbnail:
          uiThumbResults1.Visible = true;
          uiGridResults1.Visible = false;          
          uiListResults1.Visible = false;          
          break;
      }

      // The new view receives the results only now, since SetFoundItems feeds the active view
      // alone. The old selection is then applied, so items picked in the grid stay picked in the
      // thumbnail view.
      SetFoundItems(foundItems);
      this.SelectedItems = selectedItems;

      // Reads the controller, so this overload needs the run-time instance. Whatever the view, the
      // list control is the one told which item is playing.
      IPreviewMgr  previewManager = m_Controller.PreviewManager;
      IItem previewingItem = previewManager.PreviewingItem; 
      if (previewingItem != null)
      {
        uiListResults1.ShowPlayIcon(previewingItem);      
      }
    }

    /// <summary>
    /// Called to tell the current result display that the application is activating or deactivating
    /// </summary>
    /// <param name="hasActivated">True to indicate the application focus has changed due to activating, false to indicate deactivating</param>
    public void ApplicationActivate(bool hasActivated)
    {
      // Grid
      uiGridResults1.ApplicationActivate(hasActivated);

      // thumb
      uiThumbResults1.ApplicationActivate(hasActivated);
    }

    /// <summary>
    /// Force a full refresh of the grid. It is slow, but necessary. It is needed when columns change their widths - such as when the user selects a different font, or when the user changes the resolution.
    /// </summary>
    public void ForceFullRefresh()
    {
      uiGridResults1.ForceFullRefresh();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Setting is ignored in the designer because ChangeView reads m_Controller, which is assigned
    /// only at run time.
    /// </summary>
    public SearchResultsView ResultsView
    {
      set
      {
        if(MediaMgrController.NotInVisualStudioDesignMode)
        {
          ChangeView(value);
        }
      }
      get { return m_eView; }
    }

    public ArrayList SortStates
    {
      // Sort states always come from the grid, whichever view is showing.
      get { return uiGridResults1.SortStates; }
    }

    public void SetFoundItems(FindResults foundItems)
    {
      // Only the active view receives the results here; the hidden views are brought up to date
      // when ChangeView calls this again after switching.
      m_FoundItems = foundItems;

      switch (m_eView)
      {
        case SearchResultsView.First:
          uiGridResults1.SetFoundItems(foundItems);
          break;

        case SearchResultsView.List:
          uiListResults1.SetFoundItems(foundItems);
          break;

        case SearchResultsView.Thumbnail:
          uiThumbResults1.SetFoundItems(foundItems);
          break;
      }
    }

    /// <summary> 
    /// Get the items selected in the control. Allows items to be selected programatically. 
    /// </summary> 
    public System.Collections.IList SelectedItems
    {
      get
      {
        // Returns the active view's own list; the default case yields a new empty list.
        System.Collections.IList selectionList = new System.Collections.ArrayList();
        switch(m_eView)
        {
          case SearchResultsView.First:
            selectionList = uiGridResults1.SelectedItems;
            break;

          case SearchResultsView.List:
            selectionList = uiListResults1.SelectedItems;
            break;

          case SearchResultsView.Thumbnail:
            selectionList = uiThumbResults1.SelectedItems;
            break;

          default:
            selectionList = new System.Collections.ArrayList();
            break;
        }

        return selectionList;
      }
      set
      { 
        // The selection is applied to the active view only; an unknown view value discards it.
        switch(m_eView)
        {
          case SearchResultsView.First:
            uiGridResults1.SelectedItems = value;
            break;

          case SearchResultsView.List:
            uiListResults1.SelectedItems = value;
            break;

          case SearchResultsView.Thumbnail:
            uiThumbResults1.SelectedItems = value;
            break;

          default:
            break;
        }
      }
    }
    #endregion 

    /// <summary>
    /// Save the state of the object to the library
    /// </summary>
    private void SaveToLibrary()
    {
      // Stores the view as its integer value and whether the list is in large-icon mode, under a
      // fixed identifier in the item manager.
      UISearchResultsPersistToLibrary state = new UISearchResultsPersistToLibrary();
      state.SearchResultsView = (int) m_eView;
      state.ShowIconView      = (uiListResults1.View == View.LargeIcon);

      m_Controller.ItemManager.SaveStateData(UISearchResultsPersistToLibrary.Identifier, state);
    }
    
    /// <summary>
    /// Load the state of the object from the library
    /// </summary>
    private void LoadFromLibrary()
    {
      // Missing state falls back to the defaults of a newly constructed state object. The view
      // change runs before the list mode is set, so the restored icon mode applies to the list
      // whether or not it is the view shown.
      object state = m_Controller.ItemManager.LoadStateData(typeof(UISearchResultsPersistToLibrary), UISearchResultsPersistToLibrary.Identifier);
      if (state != null)
      {
        UISearchResultsPersistToLibrary realState = (UISearchResultsPersistToLibrary) state;
        this.ChangeView((SearchResultsView) realState.SearchResultsView);
        uiListResults1.View = (realState.ShowIconView) ? View.LargeIcon : View.List;
      }
      else
      {
        UISearchResultsPersistToLibrary defaultState = new UISearchResultsPersistToLibrary();
        this.ChangeView((SearchResultsView) defaultState.SearchResultsView);
        uiListResults1.View = (defaultState.ShowIconView) ? View.LargeIcon : View.List;
      }
    }

    /// <summary>
    /// Removal is requested through ItemRemoveEvent, not performed here.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1502:AvoidExcessiveComplexity")]
    private void RemoveItemsIfUserAgrees(System.Collections.IList items, bool deleteDiskFiles)
    {
      // Starts as Yes so that, with confirmation turned off, the removal goes ahead without
      // asking.
      MessageBoxCustomResult result = MessageBoxCustomResult.Yes;

      // First, see if the user has suppressed this prompt
      if (m_Controller.UIState.ConfirmItemRemove)
      {
        bool suppressConfirm = false;
        Sony.RaldaVo.Kernel.ResourceFactory rf = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
        // The prompt text differs when disk files are to be deleted, and the dialog's
        // do-not-ask-again check box is bound to suppressConfirm.
        string message = (deleteDiskFiles) ? rf.GetString("confirmItemRemoveWithFileDelete") : rf.GetString("confirmItemRemove");
        result = Sony.RaldaVo.Kernel.MessageBoxCustom.Show(this, message, rf.GetString("itemRemoveTitle"), null, rf.GetString("doNotAskMeAgain"), ref suppressConfirm, Sony.RaldaVo.Kernel.MessageBoxCustomButtons.YesNo, Sony.RaldaVo.Kernel.MessageBoxCustomIcon.Question, Sony.RaldaVo.Kernel.MessageBoxCustomMode.OKCancel);

        // Save the suppression state
        if (result == MessageBoxCustomResult.Yes)
        {
          // Only a Yes answer stores the check box, so ticking it and answering No still asks next
          // time, while ticking it with Yes turns the confirmation off.
          m_Controller.UIState.ConfirmItemRemove = !suppressConfirm;
        }
      }

      if (result == MessageBoxCustomResult.Yes)
      {
        // With no subscriber the request is dropped without notice.
        if (ItemRemoveEvent != null)
        {
          ItemRemoveEventArgs removeArgs = new ItemRemoveEventArgs();
          removeArgs.Items = items;
          removeArgs.DeleteDiskFiles = deleteDiskFiles;
          ItemRemoveEvent(this, removeArgs);
        }
      }
    }

    /// <summary>
    /// Add the selected items to the application
    /// </summary>
    /// <param name="items">Array (IList) containing the Items</param>
    private void AddItemsToApplication(System.Collections.IList items)
    {
      // Offline items are resolved first; only what the resolver returns is added, by full path,
      // through the host fetched in OnLoad.
      Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver ofr = new Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver();
      System.Collections.IList resolvedItems = ofr.ResolveItems(items);

      foreach (IItem item in resolvedItems)
      {
        m_General.AddMedia(item.FullPath);
      }
    }

    /// <summary>
    /// Add the selected items to the project media bin
    /// </summary>
    /// <param name="items">Array (IList) containing the Items</param>
    private void AddItemsToApplicationMedia(System.Collections.IList items)
    {
      // Without the second host interface this command does nothing.
      if (m_General2 != null)
      {
        Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver ofr = new Sony.RaldaVo.MediaMgr.UI.Resolver.OfflineMediaResolver();
        System.Collections.IList resolvedItems = ofr.ResolveItems(items);

        foreach (IItem item in resolvedItems)
        {
          m_General2.AddMediaToProjectMedia(item.FullPath);
        }
      }
    }

    /// <summary> 
    /// Construct the image to display during drag operations for an item with the given properties.
    /// </summary> 
    [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
    public static void ConstructDragImageForItems(System.Windows.Forms.ImageList dragImages, bool fMultiple)
    {
      // Replaces any existing images with one drag image, 80 pixels wide and either 6 pixels high
      // for one item or 18 pixels high (6 times 3) for several.
      dragImages.Images.Clear();
      IntPtr hDC = dragImages.Handle;

      int numDraggedItemColumns = 6;
      int numDraggedItemRows = 3;
      int dragItemWidth = 80;
      int dragItemHeight = fMultiple ? numDraggedItemColumns * numDraggedItemRows : numDraggedItemColumns;
      dragImages.ImageSize = new Size(dragItemWidth, dragItemHeight);

      //Draw it
      // Create a Bitmap object of the image size.
      Bitmap myBitmap = new Bitmap(dragImages.ImageSize.Width, dragImages.ImageSize.Height);

      // Create a Graphics object for the Bitmap.
      Graphics myGraphics = Graphics.FromImage(myBitmap);
      // The Magenta background becomes the transparency colour when the bitmap is added to the
      // list, so only the drawn boxes remain visible.
      myGraphics.FillRectangle(Brushes.Magenta, 0, 0, myBitmap.Width, myBitmap.Height);

      if (!fMultiple)
      {
        // Draw one item that is a blue box with black border - same as is in the result display
        myGraphics.FillRectangle(Brushes.Blue, 0, 0, myBitmap.Width, myBitmap.Height);
        myGraphics.DrawRectangle(Pens.Black, 0, 0, myBitmap.Width, myBitmap.Height);
      }
      else
      {
        // Essentially create three boxes that are blue with a black border - same as is in the result display
        int offBorder = 5;
        // For several items, three boxes are stacked with a 5 pixel step to the right and a 6
        // pixel step down, each 65 pixels wide (80 minus 3 times 5) and 6 high, at (0,0), (5,6)
        // and (10,12).
        int offY = numDraggedItemColumns;
        int offWidth = myBitmap.Width - (numDraggedItemRows * offBorder);

        for (int i=0; i < numDraggedItemRows; ++i)
        {
          int offX = i * offBorder;
          int offH = i * offY;

          myGraphics.FillRectangle(Brushes.Blue, offX, offH, offWidth, offY);
          myGraphics.DrawRectangle(Pens.Black, offX, offH, offWidth, offY);
        }
      }

      dragImages.Images.Add(myBitmap, Color.Magenta);

      myGraphics.Dispose();
      myBitmap.Dispose();
    }

    /// <summary>
    /// Builds one capture record for each selected item that can be recaptured and passes the
    /// records with their count to the capture manager. Items that fail are skipped, so with three
    /// selected and the second failing, slots 0 and 1 are filled and the count is 2; the menu
    /// enables this command only when the capture manager exists.
    /// </summary>
    private void RecaptureMediaFiles(System.Collections.IList selectionList)
    {
      IItemMgr itemManager = m_Controller.ItemManager;

      CaptureMediaInfo[] recaptureArray = new CaptureMediaInfo[selectionList.Count];
      int iSelection = 0;

      foreach (IItem item in selectionList)
      {
        CaptureMediaInfo mediaInfo = new CaptureMediaInfo();
        {
          // Clear structure fields...
          mediaInfo.captureMethod = CaptureMediaMethod.Unknown;
          // Fixed-size buffers: names are copied in truncated to 260 characters, so a 300
          // character path keeps only its first 260.
          mediaInfo.fileName = new char[260];
          mediaInfo.tapeName = new char[260];
          mediaInfo.umid = new byte[64];

          // Copy media file name to structure...
          item.FullPath.CopyTo(0, mediaInfo.fileName, 0, Math.Min(260, item.FullPath.Length));

          // Find relevant properties...
          PropertyType tapeNameProperty = itemManager.FindPropertyType(PropertyTypeEnum.TapeName);
          PropertyType timecodeInProperty = itemManager.FindPropertyType(PropertyTypeEnum.TimecodeIn);
          PropertyType timecodeOutProperty = itemManager.FindPropertyType(PropertyTypeEnum.TimecodeOut);

          // Only proceed if we can get the capture method...
          bool fSuccess = false;
          {
            // See if this item has a tape name property...
            Property item_property = item.GetProperty(tapeNameProperty);
            // A tape name property marks the item as tape captured; otherwise the capture manager
            // decides whether the file can be recaptured and, if so, sets the method through its
            // out parameter.
            if (item_property != null)
            {
              fSuccess = true;

              // Copy tape name to structure...
              item_property.ValueAsString.CopyTo(0, mediaInfo.tapeName, 0, Math.Min(260, item_property.ValueAsString.Length));
              mediaInfo.captureMethod = CaptureMediaMethod.TapeCapture;
            }
            else
            {
              // Attempt to identify unknown capture method...
              fSuccess = AssemblyLoad.GetInstance().IVidCapManager.CanMediaBeRecaptured(item.FullPath, out mediaInfo.captureMethod);
            }
          }

          // Start defaults to 0 without a timecode-in property. Length is out minus start, clamped
          // at zero, so in 1000 and out 600 give 0; without a timecode-out property the length
          // keeps its initial value.
          if (fSuccess)
          {
            // Find range, if any, within media file...
            Property item_property = item.GetProperty(timecodeInProperty);
            if (item_property != null)
            {
              mediaInfo.ntStart = Convert.ToInt64(item_property.Value);
            }
            else
            {
              mediaInfo.ntStart = 0L;
            }

            Property item_property1 = item.GetProperty(timecodeOutProperty);
            if (item_property1 != null)
            {
              mediaInfo.ntLength = Math.Max(0L, Convert.ToInt64(item_property1.Value) - mediaInfo.ntStart);
            }

            // Copy database identity to structure...
            mediaInfo.mediaIdentity = item.UniqueId;
          
            // Append to recapture array...
            recaptureArray[iSelection++] = mediaInfo;
          }
        }
      }

      // Only the first iSelection records are counted, and any trailing slots stay unfilled.
      AssemblyLoad.GetInstance().IVidCapManager.RecaptureMedia(iSelection, recaptureArray);

      // Keep the array alive until the recapture call has returned...
      System.GC.KeepAlive(recaptureArray);
    }

    /// <summary>
    /// Provide an opportunity to persist data to the Library during the 'backup preparation' phase of a Library Backup/restore/copy operation.
    /// </summary>
    /// <param name="sender">Sender of the event</param>
    /// <param name="e">Information about the event</param>
    private void m_Controller_MediaLibraryBackupPrep(object sender, MediaLibraryBackupPrepEventArgs e)
    {
      // Saves only when the library being backed up is the active one, compared with ==; a backup
      // of any other library leaves this state unsaved.
      MediaLibrary currentLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
      if (currentLibrary == e.MediaLibrary)
      {
        // save our state...
        SaveToLibrary();
      }
    }
  }
}
