/*
 * Implements the central pane of the media manager window: three toolbars, a header, a query
 * viewer, a status bar, a search results list, and a "no library open" label. The constructor
 * builds the controls and, outside the designer, subscribes to the controller singleton's preview,
 * library-opening and back/forward events. It then wires the toolbar and menu handlers and
 * registers the child controls on the controller's UIObjects. Toolbar clicks call into the
 * controller's PreviewManager, ForwardBackMgr and MediaLibraryManager. The library-opening event
 * flips the pane between its empty and populated states through ToggleState. A counter field
 * suppresses the reference-library toggle handler while code changes that button itself, and
 * Dispose unsubscribes from the controller before the base dispose runs.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Controls;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// User control that hosts the search results area and its toolbars; it keeps the controller
	/// reference as its only link to the library, preview and navigation services.
	/// </summary>
	public class UIMainCenterControl : Sony.RaldaVo.Controls.SonyUserControl
	{
		private Sony.RaldaVo.MediaMgr.UI.UIHeaderControl uiHeaderControl1;
		/// <summary>
		/// Localized string source, fetched once in the constructor and used for the header title,
		/// message boxes and dialog text.
		/// </summary>
		private Sony.RaldaVo.Kernel.ResourceFactory   m_rf;
		private System.Windows.Forms.Panel panelToolbar;
		private Sony.RaldaVo.Controls.ToolBar toolBar3;
		private Sony.RaldaVo.Controls.ToolBar toolBar1;
		private Sony.RaldaVo.Controls.ToolBar toolBar2;
		private System.Windows.Forms.ToolBarButton	toolBarButtonLibraryStuff;
		private System.Windows.Forms.ToolBarButton	toolBarButtonBack;
		private System.Windows.Forms.ToolBarButton	toolBarButtonForward;
		private System.Windows.Forms.ToolBarButton	toolBarButtonSep1;
		private System.Windows.Forms.ToolBarButton	toolBarButtonPlay;
		private System.Windows.Forms.ToolBarButton	toolBarButtonStop;
		private System.Windows.Forms.ToolBarButton	toolBarButtonAutoPreview;
		private System.Windows.Forms.ToolBarButton	toolBarButtonSep4;
		private System.Windows.Forms.ToolBarButton	toolBarButtonView;
		private System.Windows.Forms.ToolBarButton	toolBarButtonAddFiles;
		private System.Windows.Forms.ToolBarButton	toolBarButtonSaveProps;
		private System.Windows.Forms.ToolBarButton	toolBarButtonSep5;
		private System.Windows.Forms.ToolBarButton	toolBarButtonReferenceLibToggle;
		private System.Windows.Forms.ToolBarButton	toolBarButtonSep2;
		private Sony.RaldaVo.MediaMgr.UI.UIQueryViewerControl uiQueryViewerControl1;
		private Sony.RaldaVo.MediaMgr.UI.UIStatusControl uiStatusControl1;
		private Sony.RaldaVo.MediaMgr.UI.UISearchResultsControl uiSearchResultsControl1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Stays null when running inside the Visual Studio designer, and Dispose relies on that to
		/// skip the unsubscribe block.
		/// </summary>
		private MediaMgrController m_Controller;
		private System.Windows.Forms.ContextMenu toolBar1ContextMenu;
		private System.Windows.Forms.MenuItem menuItemGrid;
		private System.Windows.Forms.MenuItem menuItemList;
		private System.Windows.Forms.MenuItem menuItemThumbnail;
		private System.Windows.Forms.ContextMenu toolBar3ContextMenu;
		private System.Windows.Forms.MenuItem menuItemNewLib;
		private System.Windows.Forms.MenuItem menuItemOpenLib;
		private System.Windows.Forms.MenuItem menuItemBackupLib;
		private System.Windows.Forms.MenuItem menuItemSep7;
		private System.Windows.Forms.MenuItem menuItemRefresh;
		private System.Windows.Forms.MenuItem menuItemSep8;
		private System.Windows.Forms.MenuItem menuItemOptions;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Label labelNoLibraryOpen;
		/// <summary>
		/// Non-zero while code is setting toolBarButtonReferenceLibToggle.Pushed;
		/// toolBar2_ButtonClick ignores the toggle while it is above zero. It is raised and lowered
		/// in pairs, so nested use still leaves it positive until the outer pair ends.
		/// </summary>
		private int		m_toolBarButtonReferenceLibToggle_IgnoreEvents = 0;

		public UIMainCenterControl()
		{
			// Double buffering is enabled before any child control is created by
			// InitializeComponent.
			EnableDoubleBuffering();

			// The resource factory must exist before InitializeComponent returns, because the next
			// statement reads a string from it.
			m_rf = ResourceFactory.GetInstance();

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
            // Replaces the literal "Search Results" that the designer code assigns with the
            // localized title.
            this.uiHeaderControl1.LabelLeft =  m_rf.GetString("searchResultsTitle");
            
			// In the designer none of the controller wiring below runs, so the toolbars keep their
			// designer images and no events are attached.
			if(MediaMgrController.NotInVisualStudioDesignMode)
			{
				this.m_Controller = MediaMgrController.GetInstance();
				// Play's pushed state follows these two preview events, so it also changes when
				// preview starts or stops from elsewhere.
				this.m_Controller.PreviewManager.OnPreviewStart += new PreviewEventHandler(this.OnPreviewStart);
				this.m_Controller.PreviewManager.OnPreviewStop  += new EventHandler(this.OnPreviewStop);
				// This event is what switches the pane between the empty-library and open-library
				// layouts.
				this.m_Controller.MediaLibraryOpening += new MediaMgrController.MediaLibraryOpeningHandler(this.Controller_MediaLibraryOpening);
				this.m_Controller.ForwardBackMgr.ChangeEvent += new ForwardBackChangeEventHandler(this.ForwardBack_ChangeEvent);

				// Clears the status text on both sides so nothing is shown until the controller
				// writes to it.
				this.uiStatusControl1.StatusTextLeft = string.Empty;
				this.uiStatusControl1.SetTextRight(string.Empty);
					
				// Must come after InitializeComponent, since it sets image lists and widths on the
				// toolbars that method creates.
				InitializeToolbars();

				this.uiQueryViewerControl1.ToolTip = this.toolTip1;
				this.uiQueryViewerControl1.ShowAllRequest += new EventHandler(this.UIQueryViewerControl_ShowAllRequest);

				// bit of a hack - stuff away the UI pointers in the controller
				this.m_Controller.UIObjects.SearchResultsControl = this.uiSearchResultsControl1;
				this.m_Controller.UIObjects.StatusControl = this.uiStatusControl1;
				this.m_Controller.UIObjects.QueryViewerControl = this.uiQueryViewerControl1;

				// Menu handlers are attached only here, so in design mode the menu items do
				// nothing.
				this.menuItemGrid.Click += new EventHandler(this.menuItemGrid_Click);
				this.menuItemList.Click += new EventHandler(this.menuItemList_Click);
				this.menuItemThumbnail.Click += new EventHandler(this.menuItemThumbnail_Click);
				this.menuItemNewLib.Click += new EventHandler(this.menuItemNewLib_Click);
				this.menuItemOpenLib.Click += new EventHandler(this.menuItemOpenLib_Click);
				this.menuItemBackupLib.Click += new EventHandler(this.menuItemBackupLib_Click);
				this.menuItemOptions.Click += new EventHandler(this.menuItemOptions_Click);
				this.menuItemRefresh.Click += new EventHandler(this.menuItemRefresh_Click);
			}
		}

		#region Toolbar code

		/// <summary>
		/// Gives each toolbar its glyph image list and, on systems other than Windows XP, a
		/// separate disabled-image list. It sizes the main toolbar to its buttons and attaches the
		/// toolbar click handlers. It runs only from the constructor, outside design mode.
		/// </summary>
		private void InitializeToolbars()
		{
			//
			// the main toolbar
			//
			this.toolBar1.ImageList = UISharedResources.GetInstance().MainGlyphImageList;

			// Create a Win9x image list with disabled images from the desatured source
			if(!NativeWin32.IsWinXP())
			{
				// Pre-XP systems get the desaturated copy of the shared glyphs as the
				// disabled-state images.
				NativeWin32.SetDisabledImageListForToolbar(this.toolBar1,UISharedResources.GetInstance().MainGlyphImageListDesaturated);
			}

			// Each image index selects a glyph in the shared MainGlyphImageList and overrides the
			// index read from resources in InitializeComponent.
			this.toolBarButtonPlay.ImageIndex = 8;
			this.toolBarButtonStop.ImageIndex = 10;
			this.toolBarButtonAutoPreview.ImageIndex = 11;
			this.toolBarButtonBack.ImageIndex = 3;
			this.toolBarButtonForward.ImageIndex = 4;
			this.toolBarButtonView.ImageIndex = 19;

			//
			// the header control's toolbar
			//
			this.toolBar2.ImageList = UISharedResources.GetInstance().MainGlyphImageList;

			// Create a Win9x image list with disabled images from the desatured source
			if(!NativeWin32.IsWinXP())
			{
				NativeWin32.SetDisabledImageListForToolbar(this.toolBar2,UISharedResources.GetInstance().MainGlyphImageListDesaturated);
			}

			// toolBar2 uses the same shared glyph list as toolBar1, so these indexes refer to the
			// same image set.
			this.toolBarButtonAddFiles.ImageIndex = 0;
			this.toolBarButtonSaveProps.ImageIndex = 24;
			this.toolBarButtonReferenceLibToggle.ImageIndex = 20;

			//
			// the header control's overflow toolbar
			//
			// load up the bitmap resource
			System.Reflection.Assembly a_ass = System.Reflection.Assembly.GetExecutingAssembly();
			// Reads the embedded PNG by its manifest resource name; that name must match the
			// resource's namespace and folder path in the assembly.
			Stream a_fs = a_ass.GetManifestResourceStream("Sony.RaldaVo.MediaMgr.res.libraryoptions.png");
			Bitmap a_bmp = new Bitmap(a_fs);
			// make a 29x16 image list out of it with trans-alpha
			this.toolBar3.ImageList = NativeWin32.CreateImageListFromAlphaBitmap(a_bmp,new Size(29,16),SystemColors.Control);

			// Create a Win9x image list with disabled images from a desatured source
			if(!NativeWin32.IsWinXP())
			{
				// desaturate the bitmap
				NativeWin32.DesaturateBitmap(a_bmp);
				// The desaturation runs on the same bitmap after the normal image list has already
				// been built from it; the disabled list is then built from the changed pixels.
				ImageList NewDisabledImageList = NativeWin32.CreateImageListFromAlphaBitmap(a_bmp,new Size(29,16),SystemColors.Control);

				NativeWin32.SetDisabledImageListForToolbar(this.toolBar3, NewDisabledImageList);
			}

			// toolBar3 has a single button, so index 0 is the first image cut from the PNG strip.
			this.toolBarButtonLibraryStuff.ImageIndex = 0;

			// resize the toolbar so the Width property of the Control side is correct
			this.toolBar1.Width = this.toolBar1.Buttons[this.toolBar1.Buttons.Count-1].Rectangle.Right;			

			// assign things in the init region because the NET designer barfs on some of the code
			this.toolBar1ContextMenu.Popup += new EventHandler(this.toolBar1ContextMenu_Popup);
			// The click handlers are attached after the image lists and width are set, so no click
			// is handled before the toolbars are fully set up.
			this.toolBar1.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			this.toolBar2.ButtonClick += new ToolBarButtonClickEventHandler(this.toolBar2_ButtonClick);
			this.toolBar3.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar3_ButtonClick);
		}

		/// <summary>
		/// The command routing is reapplied whenever the control moves to a new parent.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			FixToolbarCommandRouting();
		}

		/// <summary>
		/// Points the command parent of all three toolbars at panelToolbar. Reading each Handle
		/// property creates the window handle if it does not exist yet.
		/// </summary>
		private void FixToolbarCommandRouting()
		{
			NativeWin32.SetToolbarCommandParentHwnd(this.toolBar1.Handle,this.panelToolbar.Handle);
			NativeWin32.SetToolbarCommandParentHwnd(this.toolBar2.Handle,this.panelToolbar.Handle);
			NativeWin32.SetToolbarCommandParentHwnd(this.toolBar3.Handle,this.panelToolbar.Handle);
		}

		/// <summary>
		/// Also applied at load, so the routing is in place once the control is first shown.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);
			FixToolbarCommandRouting();
		}

		/// <summary>
		/// Only the library button on toolBar3 is handled; it drops the library menu down below the
		/// toolbar.
		/// </summary>
		private void toolBar3_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if(e.Button == this.toolBarButtonLibraryStuff)
			{			
				#region Use this to force nightly loading test
				// Holding Shift while clicking forces a full collection. The second Collect
				// reclaims objects whose finalizers ran during WaitForPendingFinalizers.
				if(NativeWin32.IsAsyncKeyDown(Keys.ShiftKey))
				{
					System.GC.Collect();
					System.GC.WaitForPendingFinalizers();
					System.GC.Collect();
				}
				#endregion
			
				// enable or disable some menu items
				bool	Enabled = m_Controller.MediaLibraryManager.GetActiveLibrary() == null ? false : true;
				// Backup, Refresh and Options depend on an open library; New and Open stay enabled
				// even when GetActiveLibrary returns null.
				this.menuItemBackupLib.Enabled = Enabled;
				this.menuItemRefresh.Enabled = Enabled;
				this.menuItemOptions.Enabled = Enabled;

				// toolBar3 is a child of panelToolbar, so its Location is already in panel
				// coordinates. Adding its height places the menu just under it, for example at (x,
				// 0+16) for a 16-pixel-high toolbar at the panel's top.
				Point ButtonLoc = this.toolBar3.Location;
				ButtonLoc.Y += this.toolBar3.Height;
				this.toolBar3ContextMenu.Show(this.panelToolbar, ButtonLoc);
				// The button is a toggle style, so clicking leaves it pushed; resetting it makes
				// it behave like a plain menu button.
				this.toolBarButtonLibraryStuff.Pushed = false;
				
			}
		}

		/// <summary>
		/// Dispatches main-toolbar clicks by comparing the button reference; separators and unknown
		/// buttons fall through with no action.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			if(e.Button == this.toolBarButtonPlay)
			{
				// fire it up
				bool Success = m_Controller.PreviewManager.Start();

				// if it failed, back out the button press
				if(Success == false)
				{
					// Play is a toggle button that the click has already pushed; if Start returns
					// false, the button is un-pushed again.
					this.toolBarButtonPlay.Pushed = false;
				}
			}
				// stop playing
			else if(e.Button == this.toolBarButtonStop)
			{
				m_Controller.PreviewManager.Stop();
			}
				// toggle the auto preview mode
			else if(e.Button == this.toolBarButtonAutoPreview)
			{
				// The stored flag is taken from the toggle's state after the click, so pushed
				// means auto preview is on.
				m_Controller.UIState.AutoPreviewEnabled = this.toolBarButtonAutoPreview.Pushed ? true : false;

				// if we're going into auto preview mode, start 'er up.
				// this will start us previewing whatever file we had selected
				// before, or the first file lined up for preview from the search
				// results.  if nothings selected nothings will happen here
				if(m_Controller.UIState.AutoPreviewEnabled == true)
				{
					// The return value of Start is not checked here, so the AutoPreview button
					// stays pushed even when nothing begins playing.
					m_Controller.PreviewManager.Start();
				}
					// if were leaving auto preview mode, stop it and return
					// to the last state
				else
				{
					m_Controller.PreviewManager.Stop();
				}
			}
				// back button
			else if(e.Button == this.toolBarButtonBack)
			{
				// Back and forward only move through the history; the buttons' enabled state is
				// updated by ForwardBack_ChangeEvent.
				m_Controller.ForwardBackMgr.Back();
			}
				// forward button
			else if(e.Button == this.toolBarButtonForward)
			{
				m_Controller.ForwardBackMgr.Forward();
			}
				// search results view button
			else if(e.Button == this.toolBarButtonView)
			{
				// The view button's drop-down arrow opens toolBar1ContextMenu; clicking the button
				// itself goes through ChangeSearchResultView.
				ChangeSearchResultView();
			}
		}

		/// <summary>
		/// Handles the header toolbar: scan for media, save properties, and the reference library
		/// toggle.
		/// </summary>
		private void toolBar2_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			// scan for media button
			if(e.Button == this.toolBarButtonAddFiles)
			{
				// Preview is stopped before the modal scan dialog opens.
				m_Controller.PreviewManager.Stop();
				using (UIScanForMedia dlg = new UIScanForMedia(m_Controller))
				{
					if(dlg.ShowDialog() == DialogResult.OK)
					{
						// The library is refreshed only when the scan dialog returns OK; a
						// cancelled dialog leaves the results as they are.
						m_Controller.RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
					}
				}
			}
				// save all properties button
			else if(e.Button == this.toolBarButtonSaveProps)
			{
				// With nothing selected, the user gets an information box and no save is
				// attempted.
				if(this.uiSearchResultsControl1.SelectedItems.Count > 0)
				{
					m_Controller.SavePropertiesToFiles(this.uiSearchResultsControl1.SelectedItems);
				}
				else
				{
					MessageBoxCustom.Show(m_Controller.AppFrameWindow,
								 m_rf.GetString("noSelectedItems"),
								 m_rf.GetString("msgBoxTitle"),
					 			 MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
				}
			}
				// reference library toggle button
			else if(e.Button == this.toolBarButtonReferenceLibToggle)
			{
				// While the counter is above zero, the toggle click is ignored and its Pushed
				// state is left as the code set it.
				if(m_toolBarButtonReferenceLibToggle_IgnoreEvents == 0)
				{
					// were being pressed
					if(e.Button.Pushed)
					{
						// make sure we have one
						MediaLibrary	RefLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();
						// A pushed toggle switches to the reference library only if one is
						// installed; otherwise the user is told and the push is undone.
						if(RefLibrary != null)
						{
							// change the active library to the reference library
							m_Controller.MediaLibraryManager.SetActiveLibrary(RefLibrary);
						}
						else
						{
							// tell the user we don't have one
							int		CurrentSchemaVersion = m_Controller.MediaLibraryManager.GetCurrentSchemaVersion();
							// The current schema version is passed into the localized message, so
							// the text can name the version of reference library that is needed.
							string	Msg = m_rf.GetString("refLibNotInstalledLink", CurrentSchemaVersion);

							// The first two arguments are resource keys and the third is the
							// formatted message built above.
							using(UILinkMessage dlg = new UILinkMessage("refLibNotInstalled", "refLibNotInstalledLinkText", Msg))
							{
								dlg.ShowDialog(m_Controller.AppFrameWindow);
							}

							// back out the button toggle
							e.Button.Pushed = false;
						}
					}
						// being released
					else
					{
						// grab the previously active libsry, switch to it
						MediaLibrary	PreviousLibrary = m_Controller.MediaLibraryManager.GetPreviouslyActiveLibrary();
						// When the toggle is released with no previously active library recorded,
						// the active library is not changed.
						if(PreviousLibrary != null)
						{
							m_Controller.MediaLibraryManager.SetActiveLibrary(PreviousLibrary);
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// The wait cursor covers the view switch. The no-argument ChangeView leaves the choice of
		/// the next view to the results control, while the menu handlers pass an explicit view.
		/// </summary>
		private void ChangeSearchResultView()
		{
			Cursor = Cursors.WaitCursor;
			this.uiSearchResultsControl1.ChangeView();
			Cursor = Cursors.Default;
		}

		#region Various UI toggle code

		/// <summary>
		/// Mirrors preview state onto the Play toggle, whoever started the preview.
		/// </summary>
		private void OnPreviewStart(object sender, PreviewEventArgs e)
		{
			this.toolBarButtonPlay.Pushed = true;
		}

		private void OnPreviewStop(object sender, EventArgs e)
		{
			this.toolBarButtonPlay.Pushed = false;
		}

		/// <summary>
		/// Runs when the controller reports a library opening. It syncs the reference toggle,
		/// switches the empty or populated layout, clears the navigation history, and shows the
		/// library name in the header.
		/// </summary>
		private void Controller_MediaLibraryOpening(object sender, EventArgs e)
		{
			// get the active library
			MediaLibrary	ActiveLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
			// get the reference library
			MediaLibrary	ReferenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();

			// make the toggle reflect the library selection, surpress events
			this.m_toolBarButtonReferenceLibToggle_IgnoreEvents++;
			// The toggle is pushed only when a reference library exists and is the same object as
			// the active library. If either is null or they differ, it is released.
			if(ReferenceLibrary != null)
			{
				if(ReferenceLibrary == ActiveLibrary)
				{
					this.toolBarButtonReferenceLibToggle.Pushed = true;
				}
				else
				{
					this.toolBarButtonReferenceLibToggle.Pushed = false;
				}
			}
			else
			{
				this.toolBarButtonReferenceLibToggle.Pushed = false;
			}
			// The counter is lowered again as soon as the toggle is set, so later user clicks are
			// processed normally.
			this.m_toolBarButtonReferenceLibToggle_IgnoreEvents--;

			// A null active library means no library is open, which selects the empty layout.
			ToggleState(null == ActiveLibrary);

			// History is cleared after ToggleState, so entries from before the switch cannot be
			// navigated to.
			m_Controller.ForwardBackMgr.Clear();

			// check that the active library has been set
			if (ActiveLibrary != null)
			{
				// The right header label shows the open library's name and is emptied when none is
				// open.
				this.uiHeaderControl1.LabelRight = ActiveLibrary.Name;
			}
			else
			{
				this.uiHeaderControl1.LabelRight = string.Empty;
			}
		}

		/// <summary>
		/// Each navigation button is enabled only while its direction has at least one entry; for
		/// example, CountBackward 2 and CountForward 0 enable Back only.
		/// </summary>
		private void ForwardBack_ChangeEvent(object sender)
		{
			this.toolBarButtonBack.Enabled = m_Controller.ForwardBackMgr.CountBackward > 0;
			this.toolBarButtonForward.Enabled = m_Controller.ForwardBackMgr.CountForward > 0;
		}

		/// <summary>
		/// Switches between the no-library layout (ShowEmptyState true) and the normal layout. It
		/// stops preview first and batches the changes inside SuspendLayout and ResumeLayout.
		/// </summary>
		private void ToggleState(bool ShowEmptyState)
		{
			// Preview is stopped on every switch, whichever way it goes.
			m_Controller.PreviewManager.Stop();

			SuspendLayout();

			// In the empty state every pushed main-toolbar toggle is released, so Play and
			// AutoPreview do not look active with no library.
			if(ShowEmptyState)
			{
				foreach(ToolBarButton button in this.toolBar1.Buttons)
				{
					if(button.Pushed)
					{
						button.Pushed = false;
					}
				}
			}
			
			// the main toolbar
			this.toolBarButtonBack.Enabled = !ShowEmptyState;
			// Back and Forward are set here from the layout state alone; ForwardBack_ChangeEvent
			// later sets them from the history counts.
			this.toolBarButtonForward.Enabled = !ShowEmptyState;
			this.toolBarButtonPlay.Enabled = !ShowEmptyState;
			this.toolBarButtonStop.Enabled = !ShowEmptyState;
			if(ShowEmptyState)
			{
				this.toolBarButtonAutoPreview.Pushed = false;
			}
			else
			{
				// When a library is open, AutoPreview reflects the stored preference rather than
				// the button's previous state.
				this.toolBarButtonAutoPreview.Pushed = m_Controller.UIState.AutoPreviewEnabled;
			}
			this.toolBarButtonAutoPreview.Enabled = !ShowEmptyState;
			this.toolBarButtonView.Enabled = !ShowEmptyState;

			// the header control's toolbar 
			MediaLibrary	MainLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
			MediaLibrary	ReferenceLibrary = m_Controller.MediaLibraryManager.GetReferenceLibrary();
			// Adding files is disabled whenever the active library is the reference library, even
			// in the open layout. For example, active equal to reference gives Enabled false; any
			// other active library gives Enabled true.
			if(MainLibrary != null && (MainLibrary == ReferenceLibrary))
			{
				// if we're opening a reference library
				this.toolBarButtonAddFiles.Enabled = false;
			}
			else
			{
				// When there is no active library, this branch runs and ShowEmptyState decides.
				this.toolBarButtonAddFiles.Enabled = !ShowEmptyState;
			}
			// Save Properties and the reference toggle are enabled whenever a library is open,
			// including the reference library itself.
			this.toolBarButtonSaveProps.Enabled = !ShowEmptyState;
			this.toolBarButtonReferenceLibToggle.Enabled = !ShowEmptyState;

			// the search results control
			this.uiSearchResultsControl1.Visible = !ShowEmptyState;

			// the status control
			this.uiStatusControl1.Visible = !ShowEmptyState;

			// the query viewer control
			this.uiQueryViewerControl1.Visible = !ShowEmptyState;

			// the main frame window
			m_Controller.UIObjects.MediaMgrFrameWindow.SetLibraryOpenLook(!ShowEmptyState);

			// the label panel
			this.labelNoLibraryOpen.Dock = DockStyle.Fill;
			// The label is docked to fill the area, so it takes the space the hidden result
			// controls leave.
			this.labelNoLibraryOpen.Visible = ShowEmptyState;

			// The layout is applied once here, after every visibility change above.
			ResumeLayout();
		}

		#endregion

		#region Toolbar menuitems

		/// <summary>
		/// Preview is stopped before the modal new-library dialog opens; creating and activating
		/// the library is left to that dialog.
		/// </summary>
		private void menuItemNewLib_Click(object sender, EventArgs e)
		{
			this.m_Controller.PreviewManager.Stop();
			using (UILibraryNewForm dlg = new UILibraryNewForm(m_Controller))
			{
				dlg.ShowDialog(m_Controller.AppFrameWindow);
			}
		}

		/// <summary>
		/// Preview is stopped before the file dialog so nothing plays during the library switch.
		/// </summary>
		private void menuItemOpenLib_Click(object sender, EventArgs e)
		{
			m_Controller.PreviewManager.Stop();
			OpenMediaLibrary();
		}

		/// <summary>
		/// Asks for a library file and rejects it if it is read-only or on a network path.
		/// Otherwise it opens the file, makes it the active library, and closes the library that
		/// was active before. If the dialog is cancelled, nothing changes.
		/// </summary>
		private void OpenMediaLibrary()
		{
			// The manager comes from the factory here, while the rest of the class uses
			// m_Controller.MediaLibraryManager.
			IMediaLibraryMgr LibraryManager = MediaLibraryMgrFactory.GetInstance();

			// Show the open library dialog
			OpenFileDialog dlg	= new OpenFileDialog();
			// Index 1 selects the first filter in the localized filter string, because FilterIndex
			// is one-based.
			dlg.Filter			= m_rf.GetString("openMediaLibraryFilter");
			dlg.FilterIndex		= 1;
			dlg.CheckFileExists	= true;
			dlg.CheckPathExists	= true;
			dlg.Multiselect		= false;
			dlg.InitialDirectory = LibraryManager.DefaultMediaLibDir;
			dlg.Title			= m_rf.GetString("openMediaLibrary");

			// The dialog is owned by the application's frame window, so it is modal to the whole
			// application.
			DialogResult Result = dlg.ShowDialog(m_Controller.AppFrameWindow);
			if (Result == DialogResult.OK)
			{
				// check if the library is read-only, if so, don't add it
				FileAttributes fileAttributes = File.GetAttributes(dlg.FileName);
				// A read-only library file stops the open with a warning that names the file.
				if ((fileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					MessageBoxCustom.Show(m_Controller.AppFrameWindow, m_rf.GetString("readOnlyMediaLibrary", dlg.FileName),
								  m_rf.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning);
					return;
				}

				string libName = Path.GetFileNameWithoutExtension(dlg.FileName);
				string libDir  = Path.GetDirectoryName(dlg.FileName);
					
				// check if it is UNC pathname
				bool	IsUNCName = false;
				// A directory starting with two backslashes, such as \\server\share, is taken as a
				// network path without further checks.
				if(libDir.StartsWith(@"\\"))
				{
					IsUNCName = true;
				}
				else
				{
					// If GetUncName succeeds, the local path resolves to a network share, as a
					// mapped drive would. A KernelException means it does not and leaves the path
					// treated as local, while other exception types are not caught.
					try
					{
						FileSystemUtils	fileSystemUtil = new FileSystemUtils();
						fileSystemUtil.GetUncName(libDir);
						IsUNCName = true;
					}
					catch(KernelException)
					{
						// no-op
					}
				}

				// Network paths are refused with a warning, and the method returns before any
				// library is touched.
				if(IsUNCName)
				{
					// tell the user that they can not open from the network
					MessageBoxCustom.Show(m_Controller.AppFrameWindow,
								  m_rf.GetString("librariesOnLocalDrivesOnlyOpenContext"),
								  m_rf.GetString("msgBoxTitle"),MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning );

					return;
				}


				// The wait cursor is restored in the finally block even if opening throws.
				this.Cursor = Cursors.WaitCursor;
				try
				{
					// Get the existing active library;
					MediaLibrary	oldActiveLibrary = LibraryManager.GetActiveLibrary();

					// instantiate it so we can check out the schema version
					MediaLibrary	newlyOpenedLibrary = null;
					// When Open returns false, the active library and the default directory stay
					// as they were.
					bool			Success = LibraryManager.Open(libName, libDir, out newlyOpenedLibrary);
					if(Success)
					{
						// The new library becomes active before the old one is closed.
						LibraryManager.SetActiveLibrary(newlyOpenedLibrary);

						// Close the old library.
						if(oldActiveLibrary != null)
						{
							// The reference library is not closed here, even when it was the
							// active library.
							if(oldActiveLibrary != LibraryManager.GetReferenceLibrary())
							{
								LibraryManager.Close(oldActiveLibrary);
							}
						}

						// Records the opened library's folder as the default library directory on
						// the controller's manager.
						m_Controller.MediaLibraryManager.DefaultMediaLibDir = newlyOpenedLibrary.Directory;
					}
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		/// <summary>
		/// The menu item is enabled only when an active library exists (see toolBar3_ButtonClick),
		/// so CurrentLibrary is normally non-null here.
		/// </summary>
		private void menuItemBackupLib_Click(object sender, EventArgs e)
		{
			MediaLibrary	CurrentLibrary = m_Controller.MediaLibraryManager.GetActiveLibrary();
			m_Controller.MediaLibraryManager.BackupMediaLibrary(CurrentLibrary);
		}

		/// <summary>
		/// Shows the preferences dialog. If the reference library is then no longer available while
		/// the toggle is still pushed, the toggle is released and no library is left active.
		/// </summary>
		private void menuItemOptions_Click(object sender, EventArgs e)
		{
			using (UIPrefs dlg = new UIPrefs())
			{
				dlg.ShowDialog(m_Controller.AppFrameWindow);
			}

			// eat the toggle event
			m_toolBarButtonReferenceLibToggle_IgnoreEvents++;
			// Both conditions must hold. A pushed toggle with a reference library still present,
			// or a missing reference library with the toggle released, is left unchanged.
			if(m_Controller.MediaLibraryManager.GetReferenceLibrary() == null && toolBarButtonReferenceLibToggle.Pushed)
			{
				toolBarButtonReferenceLibToggle.Pushed = false;
				// Passing null leaves no active library open.
				m_Controller.MediaLibraryManager.SetActiveLibrary(null);
			}
			// Lowered only after SetActiveLibrary returns, so any toggle click raised during the
			// switch is ignored.
			m_toolBarButtonReferenceLibToggle_IgnoreEvents--;
		}

		/// <summary>
		/// Preview is stopped first, then a full refresh of every kind of change is requested.
		/// </summary>
		private void menuItemRefresh_Click(object sender, EventArgs e)
		{
			this.m_Controller.PreviewManager.Stop();
			this.m_Controller.RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
		}

		#endregion

		#region Thumbnail size menuitems

		/// <summary>
		/// The Grid item selects SearchResultsView.First, the same view InitializeComponent assigns
		/// initially.
		/// </summary>
		private void menuItemGrid_Click(object sender, EventArgs e)
		{
			this.uiSearchResultsControl1.ChangeView(SearchResultsView.First);
		}

		private void menuItemList_Click(object sender, EventArgs e)
		{
			this.uiSearchResultsControl1.ChangeView(SearchResultsView.List);
		}

		private void menuItemThumbnail_Click(object sender, EventArgs e)
		{
			this.uiSearchResultsControl1.ChangeView(SearchResultsView.Thumbnail);
		}


		/// <summary>
		/// Runs each time the view menu opens and checks the item that matches the current view. If
		/// the view is one of the three handled, exactly one item is checked.
		/// </summary>
		private void toolBar1ContextMenu_Popup(object sender, EventArgs e)
		{
			SearchResultsView	CurrentView = this.uiSearchResultsControl1.ResultsView;
			this.menuItemGrid.Checked = (CurrentView == SearchResultsView.First);
			this.menuItemList.Checked = (CurrentView == SearchResultsView.List);
			this.menuItemThumbnail.Checked = (CurrentView == SearchResultsView.Thumbnail);
		}

		#endregion
	
		#region Query Show All event handling
		/// <summary>
		/// Forwards the query viewer's show-all request to the search control registered on the
		/// controller.
		/// </summary>
		private void UIQueryViewerControl_ShowAllRequest(object sender, EventArgs e)
		{
			m_Controller.UIObjects.SearchControl.ForceShowAllSearch();
		}
		#endregion

		#region OnDispose
		/// <summary>
		/// Runs the extra cleanup only when disposing is true. A control built in design mode has a
		/// null m_Controller, so it skips the unsubscribe block.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// bit of a hack to break our instance back into the controller
				if(m_Controller != null)
				{
					// some inner modal loop may be back in there fussing around 
					// with the buttons - null or disable them 
					// Mono's ToolBarButton refuses a null DropDownMenu: the button is disabled instead.
					this.toolBarButtonView.Enabled = false;
					// toolBar1 and toolBar2 share their image list from UISharedResources, so
					// detaching it leaves the shared list itself untouched.
					this.toolBar1.ImageList = null;
					this.toolBar2.ImageList = null;
					this.toolBar3.ImageList = null;

					// Removing with a newly built delegate works because delegates are equal when
					// their target and method match. This keeps the controller singleton from
					// calling back into a disposed control.
					this.m_Controller.PreviewManager.OnPreviewStart  -= new PreviewEventHandler(this.OnPreviewStart);
					this.m_Controller.PreviewManager.OnPreviewStop -= new EventHandler(this.OnPreviewStop);
					this.m_Controller.MediaLibraryOpening -= new MediaMgrController.MediaLibraryOpeningHandler(this.Controller_MediaLibraryOpening);
					this.m_Controller.ForwardBackMgr.ChangeEvent -= new ForwardBackChangeEventHandler(this.ForwardBack_ChangeEvent);
					// Clearing the reference makes a second Dispose call skip the block above.
					this.m_Controller = null;
				}

				// dispose of the searchresult view menu
				if (this.toolBar1ContextMenu != null)
				{
					// Both context menus are disposed explicitly and nulled, so a repeated Dispose
					// skips them.
					this.toolBar1ContextMenu.Dispose();
					this.toolBar1ContextMenu = null;
				}

				// dispose of the toolbar3 context menu
				if (this.toolBar3ContextMenu != null)
				{
					this.toolBar3ContextMenu.Dispose();
					this.toolBar3ContextMenu = null;
				}				

				if (components != null) 
				{
					// The container owns toolTip1, which was created with it in
					// InitializeComponent.
					components.Dispose();
				}
			}
			// The base dispose runs last, after the controller subscriptions and menus have been
			// released.
			base.Dispose( disposing );
		}
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIMainCenterControl));
			this.uiHeaderControl1 = new Sony.RaldaVo.MediaMgr.UI.UIHeaderControl();
			this.panelToolbar = new System.Windows.Forms.Panel();
			this.toolBar3 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonLibraryStuff = new System.Windows.Forms.ToolBarButton();
			this.toolBar1 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonBack = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonForward = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep1 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonPlay = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonStop = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonAutoPreview = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep4 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonView = new System.Windows.Forms.ToolBarButton();
			this.toolBar1ContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemGrid = new System.Windows.Forms.MenuItem();
			this.menuItemList = new System.Windows.Forms.MenuItem();
			this.menuItemThumbnail = new System.Windows.Forms.MenuItem();
			this.toolBar2 = new Sony.RaldaVo.Controls.ToolBar();
			this.toolBarButtonAddFiles = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSaveProps = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep5 = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonReferenceLibToggle = new System.Windows.Forms.ToolBarButton();
			this.toolBarButtonSep2 = new System.Windows.Forms.ToolBarButton();
			this.uiQueryViewerControl1 = new Sony.RaldaVo.MediaMgr.UI.UIQueryViewerControl();
			this.uiStatusControl1 = new Sony.RaldaVo.MediaMgr.UI.UIStatusControl();
			this.uiSearchResultsControl1 = new Sony.RaldaVo.MediaMgr.UI.UISearchResultsControl();
			this.toolBar3ContextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemNewLib = new System.Windows.Forms.MenuItem();
			this.menuItemOpenLib = new System.Windows.Forms.MenuItem();
			this.menuItemBackupLib = new System.Windows.Forms.MenuItem();
			this.menuItemSep7 = new System.Windows.Forms.MenuItem();
			this.menuItemRefresh = new System.Windows.Forms.MenuItem();
			this.menuItemSep8 = new System.Windows.Forms.MenuItem();
			this.menuItemOptions = new System.Windows.Forms.MenuItem();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.labelNoLibraryOpen = new System.Windows.Forms.Label();
			this.panelToolbar.SuspendLayout();
			this.SuspendLayout();
			// 
			// uiHeaderControl1
			// 
			this.uiHeaderControl1.AccessibleDescription = resources.GetString("uiHeaderControl1.AccessibleDescription");
			this.uiHeaderControl1.AccessibleName = resources.GetString("uiHeaderControl1.AccessibleName");
			this.uiHeaderControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiHeaderControl1.Anchor")));
			this.uiHeaderControl1.AutoScroll = ((bool)(resources.GetObject("uiHeaderControl1.AutoScroll")));
			this.uiHeaderControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.AutoScrollMargin")));
			this.uiHeaderControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.AutoScrollMinSize")));
			this.uiHeaderControl1.BackColor = System.Drawing.SystemColors.Control;
			this.uiHeaderControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiHeaderControl1.BackgroundImage")));
			this.uiHeaderControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiHeaderControl1.Dock")));
			this.uiHeaderControl1.Enabled = ((bool)(resources.GetObject("uiHeaderControl1.Enabled")));
			this.uiHeaderControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiHeaderControl1.Font")));
			this.uiHeaderControl1.ForeColor = System.Drawing.SystemColors.ControlText;
			this.uiHeaderControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiHeaderControl1.ImeMode")));
			this.uiHeaderControl1.LabelLeft = "Search Results";
			this.uiHeaderControl1.LabelRight = "";
			this.uiHeaderControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiHeaderControl1.Location")));
			this.uiHeaderControl1.Name = "uiHeaderControl1";
			this.uiHeaderControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiHeaderControl1.RightToLeft")));
			this.uiHeaderControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiHeaderControl1.Size")));
			this.uiHeaderControl1.TabIndex = ((int)(resources.GetObject("uiHeaderControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiHeaderControl1, resources.GetString("uiHeaderControl1.ToolTip"));
			this.uiHeaderControl1.Visible = ((bool)(resources.GetObject("uiHeaderControl1.Visible")));
			// 
			// panelToolbar
			// 
			this.panelToolbar.AccessibleDescription = resources.GetString("panelToolbar.AccessibleDescription");
			this.panelToolbar.AccessibleName = resources.GetString("panelToolbar.AccessibleName");
			this.panelToolbar.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("panelToolbar.Anchor")));
			this.panelToolbar.AutoScroll = ((bool)(resources.GetObject("panelToolbar.AutoScroll")));
			this.panelToolbar.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("panelToolbar.AutoScrollMargin")));
			this.panelToolbar.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("panelToolbar.AutoScrollMinSize")));
			this.panelToolbar.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panelToolbar.BackgroundImage")));
			this.panelToolbar.Controls.Add(this.toolBar3);
			this.panelToolbar.Controls.Add(this.toolBar1);
			this.panelToolbar.Controls.Add(this.toolBar2);
			this.panelToolbar.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("panelToolbar.Dock")));
			this.panelToolbar.Enabled = ((bool)(resources.GetObject("panelToolbar.Enabled")));
			this.panelToolbar.Font = ((System.Drawing.Font)(resources.GetObject("panelToolbar.Font")));
			this.panelToolbar.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("panelToolbar.ImeMode")));
			this.panelToolbar.Location = ((System.Drawing.Point)(resources.GetObject("panelToolbar.Location")));
			this.panelToolbar.Name = "panelToolbar";
			this.panelToolbar.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("panelToolbar.RightToLeft")));
			this.panelToolbar.Size = ((System.Drawing.Size)(resources.GetObject("panelToolbar.Size")));
			this.panelToolbar.TabIndex = ((int)(resources.GetObject("panelToolbar.TabIndex")));
			this.panelToolbar.Text = resources.GetString("panelToolbar.Text");
			this.toolTip1.SetToolTip(this.panelToolbar, resources.GetString("panelToolbar.ToolTip"));
			this.panelToolbar.Visible = ((bool)(resources.GetObject("panelToolbar.Visible")));
			// 
			// toolBar3
			// 
			this.toolBar3.AccessibleDescription = resources.GetString("toolBar3.AccessibleDescription");
			this.toolBar3.AccessibleName = resources.GetString("toolBar3.AccessibleName");
			this.toolBar3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar3.Anchor")));
			this.toolBar3.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar3.Appearance")));
			this.toolBar3.AutoSize = ((bool)(resources.GetObject("toolBar3.AutoSize")));
			this.toolBar3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar3.BackgroundImage")));
			this.toolBar3.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonLibraryStuff});
			this.toolBar3.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar3.ButtonSize")));
			this.toolBar3.Divider = false;
			this.toolBar3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar3.Dock")));
			this.toolBar3.DropDownArrows = ((bool)(resources.GetObject("toolBar3.DropDownArrows")));
			this.toolBar3.Enabled = ((bool)(resources.GetObject("toolBar3.Enabled")));
			this.toolBar3.Font = ((System.Drawing.Font)(resources.GetObject("toolBar3.Font")));
			this.toolBar3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar3.ImeMode")));
			this.toolBar3.Location = ((System.Drawing.Point)(resources.GetObject("toolBar3.Location")));
			this.toolBar3.Name = "toolBar3";
			this.toolBar3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar3.RightToLeft")));
			this.toolBar3.ShowToolTips = ((bool)(resources.GetObject("toolBar3.ShowToolTips")));
			this.toolBar3.Size = ((System.Drawing.Size)(resources.GetObject("toolBar3.Size")));
			this.toolBar3.TabIndex = ((int)(resources.GetObject("toolBar3.TabIndex")));
			this.toolBar3.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar3.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar3, resources.GetString("toolBar3.ToolTip"));
			this.toolBar3.Visible = ((bool)(resources.GetObject("toolBar3.Visible")));
			this.toolBar3.Wrappable = ((bool)(resources.GetObject("toolBar3.Wrappable")));
			// 
			// toolBarButtonLibraryStuff
			// 
			this.toolBarButtonLibraryStuff.Enabled = ((bool)(resources.GetObject("toolBarButtonLibraryStuff.Enabled")));
			this.toolBarButtonLibraryStuff.ImageIndex = ((int)(resources.GetObject("toolBarButtonLibraryStuff.ImageIndex")));
			this.toolBarButtonLibraryStuff.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonLibraryStuff.Text = resources.GetString("toolBarButtonLibraryStuff.Text");
			this.toolBarButtonLibraryStuff.ToolTipText = resources.GetString("toolBarButtonLibraryStuff.ToolTipText");
			this.toolBarButtonLibraryStuff.Visible = ((bool)(resources.GetObject("toolBarButtonLibraryStuff.Visible")));
			// 
			// toolBar1
			// 
			this.toolBar1.AccessibleDescription = resources.GetString("toolBar1.AccessibleDescription");
			this.toolBar1.AccessibleName = resources.GetString("toolBar1.AccessibleName");
			this.toolBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar1.Anchor")));
			this.toolBar1.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar1.Appearance")));
			this.toolBar1.AutoSize = ((bool)(resources.GetObject("toolBar1.AutoSize")));
			this.toolBar1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar1.BackgroundImage")));
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonBack,
																						this.toolBarButtonForward,
																						this.toolBarButtonSep1,
																						this.toolBarButtonPlay,
																						this.toolBarButtonStop,
																						this.toolBarButtonAutoPreview,
																						this.toolBarButtonSep4,
																						this.toolBarButtonView});
			this.toolBar1.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar1.ButtonSize")));
			this.toolBar1.Divider = false;
			this.toolBar1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar1.Dock")));
			this.toolBar1.DropDownArrows = ((bool)(resources.GetObject("toolBar1.DropDownArrows")));
			this.toolBar1.Enabled = ((bool)(resources.GetObject("toolBar1.Enabled")));
			this.toolBar1.Font = ((System.Drawing.Font)(resources.GetObject("toolBar1.Font")));
			this.toolBar1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar1.ImeMode")));
			this.toolBar1.Location = ((System.Drawing.Point)(resources.GetObject("toolBar1.Location")));
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar1.RightToLeft")));
			this.toolBar1.ShowToolTips = ((bool)(resources.GetObject("toolBar1.ShowToolTips")));
			this.toolBar1.Size = ((System.Drawing.Size)(resources.GetObject("toolBar1.Size")));
			this.toolBar1.TabIndex = ((int)(resources.GetObject("toolBar1.TabIndex")));
			this.toolBar1.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar1.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar1, resources.GetString("toolBar1.ToolTip"));
			this.toolBar1.Visible = ((bool)(resources.GetObject("toolBar1.Visible")));
			this.toolBar1.Wrappable = ((bool)(resources.GetObject("toolBar1.Wrappable")));
			// 
			// toolBarButtonBack
			// 
			this.toolBarButtonBack.Enabled = ((bool)(resources.GetObject("toolBarButtonBack.Enabled")));
			this.toolBarButtonBack.ImageIndex = ((int)(resources.GetObject("toolBarButtonBack.ImageIndex")));
			this.toolBarButtonBack.Text = resources.GetString("toolBarButtonBack.Text");
			this.toolBarButtonBack.ToolTipText = resources.GetString("toolBarButtonBack.ToolTipText");
			this.toolBarButtonBack.Visible = ((bool)(resources.GetObject("toolBarButtonBack.Visible")));
			// 
			// toolBarButtonForward
			// 
			this.toolBarButtonForward.Enabled = ((bool)(resources.GetObject("toolBarButtonForward.Enabled")));
			this.toolBarButtonForward.ImageIndex = ((int)(resources.GetObject("toolBarButtonForward.ImageIndex")));
			this.toolBarButtonForward.Text = resources.GetString("toolBarButtonForward.Text");
			this.toolBarButtonForward.ToolTipText = resources.GetString("toolBarButtonForward.ToolTipText");
			this.toolBarButtonForward.Visible = ((bool)(resources.GetObject("toolBarButtonForward.Visible")));
			// 
			// toolBarButtonSep1
			// 
			this.toolBarButtonSep1.Enabled = ((bool)(resources.GetObject("toolBarButtonSep1.Enabled")));
			this.toolBarButtonSep1.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep1.ImageIndex")));
			this.toolBarButtonSep1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep1.Text = resources.GetString("toolBarButtonSep1.Text");
			this.toolBarButtonSep1.ToolTipText = resources.GetString("toolBarButtonSep1.ToolTipText");
			this.toolBarButtonSep1.Visible = ((bool)(resources.GetObject("toolBarButtonSep1.Visible")));
			// 
			// toolBarButtonPlay
			// 
			this.toolBarButtonPlay.Enabled = ((bool)(resources.GetObject("toolBarButtonPlay.Enabled")));
			this.toolBarButtonPlay.ImageIndex = ((int)(resources.GetObject("toolBarButtonPlay.ImageIndex")));
			this.toolBarButtonPlay.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonPlay.Text = resources.GetString("toolBarButtonPlay.Text");
			this.toolBarButtonPlay.ToolTipText = resources.GetString("toolBarButtonPlay.ToolTipText");
			this.toolBarButtonPlay.Visible = ((bool)(resources.GetObject("toolBarButtonPlay.Visible")));
			// 
			// toolBarButtonStop
			// 
			this.toolBarButtonStop.Enabled = ((bool)(resources.GetObject("toolBarButtonStop.Enabled")));
			this.toolBarButtonStop.ImageIndex = ((int)(resources.GetObject("toolBarButtonStop.ImageIndex")));
			this.toolBarButtonStop.Text = resources.GetString("toolBarButtonStop.Text");
			this.toolBarButtonStop.ToolTipText = resources.GetString("toolBarButtonStop.ToolTipText");
			this.toolBarButtonStop.Visible = ((bool)(resources.GetObject("toolBarButtonStop.Visible")));
			// 
			// toolBarButtonAutoPreview
			// 
			this.toolBarButtonAutoPreview.Enabled = ((bool)(resources.GetObject("toolBarButtonAutoPreview.Enabled")));
			this.toolBarButtonAutoPreview.ImageIndex = ((int)(resources.GetObject("toolBarButtonAutoPreview.ImageIndex")));
			this.toolBarButtonAutoPreview.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonAutoPreview.Text = resources.GetString("toolBarButtonAutoPreview.Text");
			this.toolBarButtonAutoPreview.ToolTipText = resources.GetString("toolBarButtonAutoPreview.ToolTipText");
			this.toolBarButtonAutoPreview.Visible = ((bool)(resources.GetObject("toolBarButtonAutoPreview.Visible")));
			// 
			// toolBarButtonSep4
			// 
			this.toolBarButtonSep4.Enabled = ((bool)(resources.GetObject("toolBarButtonSep4.Enabled")));
			this.toolBarButtonSep4.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep4.ImageIndex")));
			this.toolBarButtonSep4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep4.Text = resources.GetString("toolBarButtonSep4.Text");
			this.toolBarButtonSep4.ToolTipText = resources.GetString("toolBarButtonSep4.ToolTipText");
			this.toolBarButtonSep4.Visible = ((bool)(resources.GetObject("toolBarButtonSep4.Visible")));
			// 
			// toolBarButtonView
			// 
			this.toolBarButtonView.DropDownMenu = this.toolBar1ContextMenu;
			this.toolBarButtonView.Enabled = ((bool)(resources.GetObject("toolBarButtonView.Enabled")));
			this.toolBarButtonView.ImageIndex = ((int)(resources.GetObject("toolBarButtonView.ImageIndex")));
			this.toolBarButtonView.Style = System.Windows.Forms.ToolBarButtonStyle.DropDownButton;
			this.toolBarButtonView.Text = resources.GetString("toolBarButtonView.Text");
			this.toolBarButtonView.ToolTipText = resources.GetString("toolBarButtonView.ToolTipText");
			this.toolBarButtonView.Visible = ((bool)(resources.GetObject("toolBarButtonView.Visible")));
			// 
			// toolBar1ContextMenu
			// 
			this.toolBar1ContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuItemGrid,
																								 this.menuItemList,
																								 this.menuItemThumbnail});
			this.toolBar1ContextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar1ContextMenu.RightToLeft")));
			// 
			// menuItemGrid
			// 
			this.menuItemGrid.Enabled = ((bool)(resources.GetObject("menuItemGrid.Enabled")));
			this.menuItemGrid.Index = 0;
			this.menuItemGrid.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemGrid.Shortcut")));
			this.menuItemGrid.ShowShortcut = ((bool)(resources.GetObject("menuItemGrid.ShowShortcut")));
			this.menuItemGrid.Text = resources.GetString("menuItemGrid.Text");
			this.menuItemGrid.Visible = ((bool)(resources.GetObject("menuItemGrid.Visible")));
			// 
			// menuItemList
			// 
			this.menuItemList.Enabled = ((bool)(resources.GetObject("menuItemList.Enabled")));
			this.menuItemList.Index = 1;
			this.menuItemList.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemList.Shortcut")));
			this.menuItemList.ShowShortcut = ((bool)(resources.GetObject("menuItemList.ShowShortcut")));
			this.menuItemList.Text = resources.GetString("menuItemList.Text");
			this.menuItemList.Visible = ((bool)(resources.GetObject("menuItemList.Visible")));
			// 
			// menuItemThumbnail
			// 
			this.menuItemThumbnail.Enabled = ((bool)(resources.GetObject("menuItemThumbnail.Enabled")));
			this.menuItemThumbnail.Index = 2;
			this.menuItemThumbnail.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemThumbnail.Shortcut")));
			this.menuItemThumbnail.ShowShortcut = ((bool)(resources.GetObject("menuItemThumbnail.ShowShortcut")));
			this.menuItemThumbnail.Text = resources.GetString("menuItemThumbnail.Text");
			this.menuItemThumbnail.Visible = ((bool)(resources.GetObject("menuItemThumbnail.Visible")));
			// 
			// toolBar2
			// 
			this.toolBar2.AccessibleDescription = resources.GetString("toolBar2.AccessibleDescription");
			this.toolBar2.AccessibleName = resources.GetString("toolBar2.AccessibleName");
			this.toolBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("toolBar2.Anchor")));
			this.toolBar2.Appearance = ((System.Windows.Forms.ToolBarAppearance)(resources.GetObject("toolBar2.Appearance")));
			this.toolBar2.AutoSize = ((bool)(resources.GetObject("toolBar2.AutoSize")));
			this.toolBar2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("toolBar2.BackgroundImage")));
			this.toolBar2.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																						this.toolBarButtonAddFiles,
																						this.toolBarButtonSaveProps,
																						this.toolBarButtonSep5,
																						this.toolBarButtonReferenceLibToggle,
																						this.toolBarButtonSep2});
			this.toolBar2.ButtonSize = ((System.Drawing.Size)(resources.GetObject("toolBar2.ButtonSize")));
			this.toolBar2.Divider = false;
			this.toolBar2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("toolBar2.Dock")));
			this.toolBar2.DropDownArrows = ((bool)(resources.GetObject("toolBar2.DropDownArrows")));
			this.toolBar2.Enabled = ((bool)(resources.GetObject("toolBar2.Enabled")));
			this.toolBar2.Font = ((System.Drawing.Font)(resources.GetObject("toolBar2.Font")));
			this.toolBar2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("toolBar2.ImeMode")));
			this.toolBar2.Location = ((System.Drawing.Point)(resources.GetObject("toolBar2.Location")));
			this.toolBar2.Name = "toolBar2";
			this.toolBar2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar2.RightToLeft")));
			this.toolBar2.ShowToolTips = ((bool)(resources.GetObject("toolBar2.ShowToolTips")));
			this.toolBar2.Size = ((System.Drawing.Size)(resources.GetObject("toolBar2.Size")));
			this.toolBar2.TabIndex = ((int)(resources.GetObject("toolBar2.TabIndex")));
			this.toolBar2.TextAlign = ((System.Windows.Forms.ToolBarTextAlign)(resources.GetObject("toolBar2.TextAlign")));
			this.toolTip1.SetToolTip(this.toolBar2, resources.GetString("toolBar2.ToolTip"));
			this.toolBar2.Visible = ((bool)(resources.GetObject("toolBar2.Visible")));
			this.toolBar2.Wrappable = ((bool)(resources.GetObject("toolBar2.Wrappable")));
			// 
			// toolBarButtonAddFiles
			// 
			this.toolBarButtonAddFiles.Enabled = ((bool)(resources.GetObject("toolBarButtonAddFiles.Enabled")));
			this.toolBarButtonAddFiles.ImageIndex = ((int)(resources.GetObject("toolBarButtonAddFiles.ImageIndex")));
			this.toolBarButtonAddFiles.Text = resources.GetString("toolBarButtonAddFiles.Text");
			this.toolBarButtonAddFiles.ToolTipText = resources.GetString("toolBarButtonAddFiles.ToolTipText");
			this.toolBarButtonAddFiles.Visible = ((bool)(resources.GetObject("toolBarButtonAddFiles.Visible")));
			// 
			// toolBarButtonSaveProps
			// 
			this.toolBarButtonSaveProps.Enabled = ((bool)(resources.GetObject("toolBarButtonSaveProps.Enabled")));
			this.toolBarButtonSaveProps.ImageIndex = ((int)(resources.GetObject("toolBarButtonSaveProps.ImageIndex")));
			this.toolBarButtonSaveProps.Text = resources.GetString("toolBarButtonSaveProps.Text");
			this.toolBarButtonSaveProps.ToolTipText = resources.GetString("toolBarButtonSaveProps.ToolTipText");
			this.toolBarButtonSaveProps.Visible = ((bool)(resources.GetObject("toolBarButtonSaveProps.Visible")));
			// 
			// toolBarButtonSep5
			// 
			this.toolBarButtonSep5.Enabled = ((bool)(resources.GetObject("toolBarButtonSep5.Enabled")));
			this.toolBarButtonSep5.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep5.ImageIndex")));
			this.toolBarButtonSep5.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep5.Text = resources.GetString("toolBarButtonSep5.Text");
			this.toolBarButtonSep5.ToolTipText = resources.GetString("toolBarButtonSep5.ToolTipText");
			this.toolBarButtonSep5.Visible = ((bool)(resources.GetObject("toolBarButtonSep5.Visible")));
			// 
			// toolBarButtonReferenceLibToggle
			// 
			this.toolBarButtonReferenceLibToggle.Enabled = ((bool)(resources.GetObject("toolBarButtonReferenceLibToggle.Enabled")));
			this.toolBarButtonReferenceLibToggle.ImageIndex = ((int)(resources.GetObject("toolBarButtonReferenceLibToggle.ImageIndex")));
			this.toolBarButtonReferenceLibToggle.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
			this.toolBarButtonReferenceLibToggle.Text = resources.GetString("toolBarButtonReferenceLibToggle.Text");
			this.toolBarButtonReferenceLibToggle.ToolTipText = resources.GetString("toolBarButtonReferenceLibToggle.ToolTipText");
			this.toolBarButtonReferenceLibToggle.Visible = ((bool)(resources.GetObject("toolBarButtonReferenceLibToggle.Visible")));
			// 
			// toolBarButtonSep2
			// 
			this.toolBarButtonSep2.Enabled = ((bool)(resources.GetObject("toolBarButtonSep2.Enabled")));
			this.toolBarButtonSep2.ImageIndex = ((int)(resources.GetObject("toolBarButtonSep2.ImageIndex")));
			this.toolBarButtonSep2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			this.toolBarButtonSep2.Text = resources.GetString("toolBarButtonSep2.Text");
			this.toolBarButtonSep2.ToolTipText = resources.GetString("toolBarButtonSep2.ToolTipText");
			this.toolBarButtonSep2.Visible = ((bool)(resources.GetObject("toolBarButtonSep2.Visible")));
			// 
			// uiQueryViewerControl1
			// 
			this.uiQueryViewerControl1.AccessibleDescription = resources.GetString("uiQueryViewerControl1.AccessibleDescription");
			this.uiQueryViewerControl1.AccessibleName = resources.GetString("uiQueryViewerControl1.AccessibleName");
			this.uiQueryViewerControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiQueryViewerControl1.Anchor")));
			this.uiQueryViewerControl1.AutoScroll = ((bool)(resources.GetObject("uiQueryViewerControl1.AutoScroll")));
			this.uiQueryViewerControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.AutoScrollMargin")));
			this.uiQueryViewerControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.AutoScrollMinSize")));
			this.uiQueryViewerControl1.BackColor = System.Drawing.SystemColors.Info;
			this.uiQueryViewerControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiQueryViewerControl1.BackgroundImage")));
			this.uiQueryViewerControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiQueryViewerControl1.Dock")));
			this.uiQueryViewerControl1.Enabled = ((bool)(resources.GetObject("uiQueryViewerControl1.Enabled")));
			this.uiQueryViewerControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiQueryViewerControl1.Font")));
			this.uiQueryViewerControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiQueryViewerControl1.ImeMode")));
			this.uiQueryViewerControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiQueryViewerControl1.Location")));
			this.uiQueryViewerControl1.Name = "uiQueryViewerControl1";
			this.uiQueryViewerControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiQueryViewerControl1.RightToLeft")));
			this.uiQueryViewerControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiQueryViewerControl1.Size")));
			this.uiQueryViewerControl1.TabIndex = ((int)(resources.GetObject("uiQueryViewerControl1.TabIndex")));
			this.uiQueryViewerControl1.ToolTip = null;
			this.toolTip1.SetToolTip(this.uiQueryViewerControl1, resources.GetString("uiQueryViewerControl1.ToolTip"));
			this.uiQueryViewerControl1.Visible = ((bool)(resources.GetObject("uiQueryViewerControl1.Visible")));
			// 
			// uiStatusControl1
			// 
			this.uiStatusControl1.AccessibleDescription = resources.GetString("uiStatusControl1.AccessibleDescription");
			this.uiStatusControl1.AccessibleName = resources.GetString("uiStatusControl1.AccessibleName");
			this.uiStatusControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiStatusControl1.Anchor")));
			this.uiStatusControl1.AutoScroll = ((bool)(resources.GetObject("uiStatusControl1.AutoScroll")));
			this.uiStatusControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.AutoScrollMargin")));
			this.uiStatusControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.AutoScrollMinSize")));
			this.uiStatusControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiStatusControl1.BackgroundImage")));
			this.uiStatusControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiStatusControl1.Dock")));
			this.uiStatusControl1.Enabled = ((bool)(resources.GetObject("uiStatusControl1.Enabled")));
			this.uiStatusControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiStatusControl1.Font")));
			this.uiStatusControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiStatusControl1.ImeMode")));
			this.uiStatusControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiStatusControl1.Location")));
			this.uiStatusControl1.Name = "uiStatusControl1";
			this.uiStatusControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiStatusControl1.RightToLeft")));
			this.uiStatusControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiStatusControl1.Size")));
			this.uiStatusControl1.TabIndex = ((int)(resources.GetObject("uiStatusControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiStatusControl1, resources.GetString("uiStatusControl1.ToolTip"));
			this.uiStatusControl1.Visible = ((bool)(resources.GetObject("uiStatusControl1.Visible")));
			// 
			// uiSearchResultsControl1
			// 
			this.uiSearchResultsControl1.AccessibleDescription = resources.GetString("uiSearchResultsControl1.AccessibleDescription");
			this.uiSearchResultsControl1.AccessibleName = resources.GetString("uiSearchResultsControl1.AccessibleName");
			this.uiSearchResultsControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiSearchResultsControl1.Anchor")));
			this.uiSearchResultsControl1.AutoScroll = ((bool)(resources.GetObject("uiSearchResultsControl1.AutoScroll")));
			this.uiSearchResultsControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.AutoScrollMargin")));
			this.uiSearchResultsControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.AutoScrollMinSize")));
			this.uiSearchResultsControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiSearchResultsControl1.BackgroundImage")));
			this.uiSearchResultsControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiSearchResultsControl1.Dock")));
			this.uiSearchResultsControl1.Enabled = ((bool)(resources.GetObject("uiSearchResultsControl1.Enabled")));
			this.uiSearchResultsControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiSearchResultsControl1.Font")));
			this.uiSearchResultsControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiSearchResultsControl1.ImeMode")));
			this.uiSearchResultsControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiSearchResultsControl1.Location")));
			this.uiSearchResultsControl1.Name = "uiSearchResultsControl1";
			this.uiSearchResultsControl1.ResultsView = Sony.RaldaVo.MediaMgr.UI.SearchResultsView.First;
			this.uiSearchResultsControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiSearchResultsControl1.RightToLeft")));
			this.uiSearchResultsControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiSearchResultsControl1.Size")));
			this.uiSearchResultsControl1.TabIndex = ((int)(resources.GetObject("uiSearchResultsControl1.TabIndex")));
			this.toolTip1.SetToolTip(this.uiSearchResultsControl1, resources.GetString("uiSearchResultsControl1.ToolTip"));
			this.uiSearchResultsControl1.Visible = ((bool)(resources.GetObject("uiSearchResultsControl1.Visible")));
			// 
			// toolBar3ContextMenu
			// 
			this.toolBar3ContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								 this.menuItemNewLib,
																								 this.menuItemOpenLib,
																								 this.menuItemBackupLib,
																								 this.menuItemSep7,
																								 this.menuItemRefresh,
																								 this.menuItemSep8,
																								 this.menuItemOptions});
			this.toolBar3ContextMenu.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("toolBar3ContextMenu.RightToLeft")));
			// 
			// menuItemNewLib
			// 
			this.menuItemNewLib.Enabled = ((bool)(resources.GetObject("menuItemNewLib.Enabled")));
			this.menuItemNewLib.Index = 0;
			this.menuItemNewLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemNewLib.Shortcut")));
			this.menuItemNewLib.ShowShortcut = ((bool)(resources.GetObject("menuItemNewLib.ShowShortcut")));
			this.menuItemNewLib.Text = resources.GetString("menuItemNewLib.Text");
			this.menuItemNewLib.Visible = ((bool)(resources.GetObject("menuItemNewLib.Visible")));
			// 
			// menuItemOpenLib
			// 
			this.menuItemOpenLib.Enabled = ((bool)(resources.GetObject("menuItemOpenLib.Enabled")));
			this.menuItemOpenLib.Index = 1;
			this.menuItemOpenLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemOpenLib.Shortcut")));
			this.menuItemOpenLib.ShowShortcut = ((bool)(resources.GetObject("menuItemOpenLib.ShowShortcut")));
			this.menuItemOpenLib.Text = resources.GetString("menuItemOpenLib.Text");
			this.menuItemOpenLib.Visible = ((bool)(resources.GetObject("menuItemOpenLib.Visible")));
			// 
			// menuItemBackupLib
			// 
			this.menuItemBackupLib.Enabled = ((bool)(resources.GetObject("menuItemBackupLib.Enabled")));
			this.menuItemBackupLib.Index = 2;
			this.menuItemBackupLib.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemBackupLib.Shortcut")));
			this.menuItemBackupLib.ShowShortcut = ((bool)(resources.GetObject("menuItemBackupLib.ShowShortcut")));
			this.menuItemBackupLib.Text = resources.GetString("menuItemBackupLib.Text");
			this.menuItemBackupLib.Visible = ((bool)(resources.GetObject("menuItemBackupLib.Visible")));
			// 
			// menuItemSep7
			// 
			this.menuItemSep7.Enabled = ((bool)(resources.GetObject("menuItemSep7.Enabled")));
			this.menuItemSep7.Index = 3;
			this.menuItemSep7.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemSep7.Shortcut")));
			this.menuItemSep7.ShowShortcut = ((bool)(resources.GetObject("menuItemSep7.ShowShortcut")));
			this.menuItemSep7.Text = resources.GetString("menuItemSep7.Text");
			this.menuItemSep7.Visible = ((bool)(resources.GetObject("menuItemSep7.Visible")));
			// 
			// menuItemRefresh
			// 
			this.menuItemRefresh.Enabled = ((bool)(resources.GetObject("menuItemRefresh.Enabled")));
			this.menuItemRefresh.Index = 4;
			this.menuItemRefresh.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemRefresh.Shortcut")));
			this.menuItemRefresh.ShowShortcut = ((bool)(resources.GetObject("menuItemRefresh.ShowShortcut")));
			this.menuItemRefresh.Text = resources.GetString("menuItemRefresh.Text");
			this.menuItemRefresh.Visible = ((bool)(resources.GetObject("menuItemRefresh.Visible")));
			// 
			// menuItemSep8
			// 
			this.menuItemSep8.Enabled = ((bool)(resources.GetObject("menuItemSep8.Enabled")));
			this.menuItemSep8.Index = 5;
			this.menuItemSep8.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemSep8.Shortcut")));
			this.menuItemSep8.ShowShortcut = ((bool)(resources.GetObject("menuItemSep8.ShowShortcut")));
			this.menuItemSep8.Text = resources.GetString("menuItemSep8.Text");
			this.menuItemSep8.Visible = ((bool)(resources.GetObject("menuItemSep8.Visible")));
			// 
			// menuItemOptions
			// 
			this.menuItemOptions.Enabled = ((bool)(resources.GetObject("menuItemOptions.Enabled")));
			this.menuItemOptions.Index = 6;
			this.menuItemOptions.Shortcut = ((System.Windows.Forms.Shortcut)(resources.GetObject("menuItemOptions.Shortcut")));
			this.menuItemOptions.ShowShortcut = ((bool)(resources.GetObject("menuItemOptions.ShowShortcut")));
			this.menuItemOptions.Text = resources.GetString("menuItemOptions.Text");
			this.menuItemOptions.Visible = ((bool)(resources.GetObject("menuItemOptions.Visible")));
			// 
			// toolTip1
			// 
			this.toolTip1.AutomaticDelay = 333;
			this.toolTip1.ShowAlways = true;
			// 
			// labelNoLibraryOpen
			// 
			this.labelNoLibraryOpen.AccessibleDescription = resources.GetString("labelNoLibraryOpen.AccessibleDescription");
			this.labelNoLibraryOpen.AccessibleName = resources.GetString("labelNoLibraryOpen.AccessibleName");
			this.labelNoLibraryOpen.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("labelNoLibraryOpen.Anchor")));
			this.labelNoLibraryOpen.AutoSize = ((bool)(resources.GetObject("labelNoLibraryOpen.AutoSize")));
			this.labelNoLibraryOpen.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("labelNoLibraryOpen.Dock")));
			this.labelNoLibraryOpen.Enabled = ((bool)(resources.GetObject("labelNoLibraryOpen.Enabled")));
			this.labelNoLibraryOpen.Font = ((System.Drawing.Font)(resources.GetObject("labelNoLibraryOpen.Font")));
			this.labelNoLibraryOpen.Image = ((System.Drawing.Image)(resources.GetObject("labelNoLibraryOpen.Image")));
			this.labelNoLibraryOpen.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelNoLibraryOpen.ImageAlign")));
			this.labelNoLibraryOpen.ImageIndex = ((int)(resources.GetObject("labelNoLibraryOpen.ImageIndex")));
			this.labelNoLibraryOpen.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("labelNoLibraryOpen.ImeMode")));
			this.labelNoLibraryOpen.Location = ((System.Drawing.Point)(resources.GetObject("labelNoLibraryOpen.Location")));
			this.labelNoLibraryOpen.Name = "labelNoLibraryOpen";
			this.labelNoLibraryOpen.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("labelNoLibraryOpen.RightToLeft")));
			this.labelNoLibraryOpen.Size = ((System.Drawing.Size)(resources.GetObject("labelNoLibraryOpen.Size")));
			this.labelNoLibraryOpen.TabIndex = ((int)(resources.GetObject("labelNoLibraryOpen.TabIndex")));
			this.labelNoLibraryOpen.Text = resources.GetString("labelNoLibraryOpen.Text");
			this.labelNoLibraryOpen.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("labelNoLibraryOpen.TextAlign")));
			this.toolTip1.SetToolTip(this.labelNoLibraryOpen, resources.GetString("labelNoLibraryOpen.ToolTip"));
			this.labelNoLibraryOpen.UseMnemonic = false;
			this.labelNoLibraryOpen.Visible = ((bool)(resources.GetObject("labelNoLibraryOpen.Visible")));
			// 
			// UIMainCenterControl
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.labelNoLibraryOpen);
			this.Controls.Add(this.uiSearchResultsControl1);
			this.Controls.Add(this.uiStatusControl1);
			this.Controls.Add(this.uiQueryViewerControl1);
			this.Controls.Add(this.panelToolbar);
			this.Controls.Add(this.uiHeaderControl1);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "UIMainCenterControl";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.panelToolbar.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
