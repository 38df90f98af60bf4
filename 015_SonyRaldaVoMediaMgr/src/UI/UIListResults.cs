using System;
using System.Collections;
using System.Diagnostics;

using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr.UI.Resolver;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Controls;
using System.ComponentModel;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr;

namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Shows search results as a list, greys out offline items, and acts as both a drag source
    /// (files) and a drop target (tags and files). Selection changes are reported once per user
    /// action through SelectionChangedEvent.
    /// </summary>
    public class UIListResults : Sony.RaldaVo.Controls.SonyUserControl
    {
        #region Events

        private event System.EventHandler SelectionChanged;
        public event SelectionChangedEventHandler SelectionChangedEvent;
        public event ItemTagEventHandler ItemTagEvent;
        public event ItemRemoveEventHandler ItemRemoveEvent;

        #endregion

        #region Protected Data Members and Constants

        Sony.RaldaVo.Controls.CustomListViewEx listView1;

        #endregion

        #region Private Data Members

        /// <summary>
        /// While this count is above zero, listView1_SelectedIndexChanged raises no
        /// SelectionChangedEvent. Bulk selection raises it, sets rows, lowers it, then raises the
        /// event once.
        /// </summary>
        int m_suppressSelectionChangedEventCount;
        SonyListViewItemTracker m_ItemTracker;
        ListViewDataManager m_DataSource;
        IGeneralHost m_General;
        MediaMgrController m_Controller;
        System.Windows.Forms.ImageList m_DragImages;
        Sony.RaldaVo.Tools.ImageDragNDraw m_DragCandy;
        System.Drawing.Color m_SelectedColor;
        int m_lastDragKeyState;
        private ListViewItem m_currentPreviewLVI = null;
        #endregion

        #region Constructor and Destructor

        public UIListResults()
        {
            EnableDoubleBuffering();

            InitializeComponent();

            m_DragImages = new ImageList();

            // The tracker is bound to listView1, so it must be created after InitializeComponent.
            m_ItemTracker = new SonyListViewItemTracker(listView1);

            // This forces List view over whatever the resources set.
            this.listView1.View = System.Windows.Forms.View.List;

            listView1.DoubleClick += new EventHandler(listView1_DoubleClick);
            listView1.KeyDown += new KeyEventHandler(listView1_KeyDown);
            listView1.ItemDrag += new ItemDragEventHandler(listView1_ItemDrag);
            listView1.DragEnter += new DragEventHandler(listView1_DragEnter);
            listView1.DragOver += new DragEventHandler(listView1_DragOver);
            listView1.DragDrop += new DragEventHandler(listView1_DragDrop);
            listView1.DragLeave += new EventHandler(listView1_DragLeave);
            listView1.QueryContinueDrag += new QueryContinueDragEventHandler(listView1_QueryContinueDrag);
            listView1.GiveFeedback += new GiveFeedbackEventHandler(listView1_GiveFeedback);
            listView1.QueryCustomDraw += new Sony.RaldaVo.Controls.QueryCustomDrawHandler(listView1_QueryCustomDraw);
            listView1.PaintItem += new Sony.RaldaVo.Controls.ItemPaintEventHandler(listView1_PaintItem);
            listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);

            // Alpha 80 of 255 gives a translucent highlight tint, so the background and thumbnail
            // still show through the selection fill.
            m_SelectedColor = Color.FromArgb(80, SystemColors.Highlight.R, SystemColors.Highlight.G, SystemColors.Highlight.B);

            // The controller singleton is not touched in the designer. Dispose checks the same
            // condition before unsubscribing.
            if (MediaMgrController.NotInVisualStudioDesignMode)
            {
                m_Controller = MediaMgrController.GetInstance();
                m_Controller.MediaLibraryRefresh += OnMediaLibraryRefresh;
                m_Controller.MediaLibraryOpening += OnMediaLibraryOpening;
                m_Controller.MediaLibraryClosing += OnMediaLibraryClosing;

                m_Controller.PreviewManager.OnPreviewStart += new PreviewEventHandler(OnPreviewStart);
                m_Controller.PreviewManager.OnPreviewStop += new System.EventHandler(OnPreviewStop);
            }

            SelectionChanged += new System.EventHandler(UIListResults_SelectionChanged);
        }


        /// <summary>
        /// Unsubscribing keeps the singleton controller from holding this control and calling into
        /// it after disposal. A new delegate with the same target and method removes the one added.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Unsubscribe this from the singleton
            if (disposing && MediaMgrController.NotInVisualStudioDesignMode)
            {
                m_Controller.MediaLibraryRefresh -= OnMediaLibraryRefresh;
                m_Controller.MediaLibraryOpening -= OnMediaLibraryOpening;
                m_Controller.MediaLibraryClosing -= OnMediaLibraryClosing;
                m_Controller.PreviewManager.OnPreviewStart -= new PreviewEventHandler(OnPreviewStart);
                m_Controller.PreviewManager.OnPreviewStop -= new System.EventHandler(OnPreviewStop);
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIListResults));
            this.listView1 = new Sony.RaldaVo.Controls.CustomListViewEx();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.AccessibleDescription = resources.GetString("listView1.AccessibleDescription");
            this.listView1.AccessibleName = resources.GetString("listView1.AccessibleName");
            this.listView1.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("listView1.Alignment")));
            this.listView1.AllowDrop = true;
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("listView1.Anchor")));
            this.listView1.AutoArrange = false;
            this.listView1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("listView1.BackgroundImage")));
            this.listView1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("listView1.Dock")));
            this.listView1.Enabled = ((bool)(resources.GetObject("listView1.Enabled")));
            this.listView1.Font = ((System.Drawing.Font)(resources.GetObject("listView1.Font")));
            this.listView1.HideSelection = false;
            this.listView1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("listView1.ImeMode")));
            this.listView1.LabelWrap = ((bool)(resources.GetObject("listView1.LabelWrap")));
            this.listView1.Location = ((System.Drawing.Point)(resources.GetObject("listView1.Location")));
            this.listView1.Name = "listView1";
            this.listView1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("listView1.RightToLeft")));
            this.listView1.Size = ((System.Drawing.Size)(resources.GetObject("listView1.Size")));
            this.listView1.TabIndex = ((int)(resources.GetObject("listView1.TabIndex")));
            this.listView1.Text = resources.GetString("listView1.Text");
            this.listView1.Visible = ((bool)(resources.GetObject("listView1.Visible")));
            // 
            // UIListResults
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.listView1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UIListResults";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);
        }
        #endregion

        #region Public Properties

        public View View
        {
            get { return listView1.View; }
            set { listView1.View = View.List; }
        }

        public void SetFoundItems(FindResults value)
        {
            // Nothing happens until a library has created m_DataSource. Passing the same
            // FindResults instance again skips the rebuild.
            if (null != m_DataSource && !object.ReferenceEquals(value, m_DataSource.FoundItems))
            {
                m_DataSource.FoundItems = value;
                PopulateTheControlWithItems();
            }
        }

        /// <summary>
        /// Determines if one or more items has been selected
        /// </summary>
        /// <returns>Returns true if the items are selected false if no items are selected</returns>
        public bool HasSelection
        {
            get { return listView1.SelectedItems.Count > 0;  }
        }

        /// <summary>
        /// Gets a IDictionary of the objects that the user has selected
        /// Keys and values are the items.
        /// </summary>
        public IDictionary SelectedItemsDictionary
        {
            get
            {
                //when we say Hashtable we are referencing the .NET Hashtable to create the dictionary
                Hashtable ItemDictionary = new Hashtable( listView1.SelectedItems.Count );

                foreach (ListViewItem lvi in listView1.SelectedItems)
                {
                    // Hashtable.Add throws ArgumentException if two rows carry the same item as
                    // Tag.
                    ItemDictionary.Add(lvi.Tag, lvi.Tag);
                }

                return ItemDictionary;
            }
        }
        
        /// <summary>
        /// Gets or Sets a IList containing the selected items being displayed
        /// The list returned to the caller is a list of the items that the user has currently selected
        /// The list passed to the control via the property set are items to select.
        /// </summary>
        public IList SelectedItems
        {
            get
            {
                ArrayList selectedItems = new ArrayList();
                foreach (ListViewItem lvi in listView1.SelectedItems)
                {
                    // The list follows the ListView's selection order and holds the IItems, not
                    // the rows.
                    selectedItems.Add(lvi.Tag);
                }

                return selectedItems;
            }

            set
            {
                SelectTheseItems(value);
            }
        }

        #endregion Properties

        private void DeleteItemsIfUserAgrees(IList items)
        {
            // Yes is the default so that deletion goes ahead without a prompt when confirmation is
            // turned off.
            MessageBoxCustomResult result = MessageBoxCustomResult.Yes; // by default, assume it is okay to delete
            MediaMgrController controller = MediaMgrController.GetInstance();
            if (controller.UIState.ConfirmItemRemove)
            {
                // Confirm that the user really wants to do this if necessary based on preferences
                bool doNotAskAgain = false;
                ResourceFactory rm = ResourceFactory.GetInstance();
                result = MessageBoxCustom.Show(this, rm.GetString("confirmItemRemove"),
                            rm.GetString("itemRemoveTitle"),
                            null, rm.GetString("doNotAskMeAgain"), ref doNotAskAgain,
                            MessageBoxCustomButtons.YesNo, MessageBoxCustomIcon.Warning, MessageBoxCustomMode.Scan);

                if (MessageBoxCustomResult.Yes == result)
                {
                    // "Do not ask again" is saved only on Yes. Answering No keeps the prompt
                    // enabled even if the box was ticked.
                    controller.UIState.ConfirmItemRemove = !doNotAskAgain;
                }
            }

            // if it is okay, let the listeners take the items out of the library
            if (MessageBoxCustomResult.Yes == result)
            {
                // Removal is left to subscribers. With none attached, confirming removes nothing.
                if (ItemRemoveEvent != null)
                {
                    ItemRemoveEventArgs e = new ItemRemoveEventArgs();
                    e.Items = items;
                    ItemRemoveEvent(this, e);
                }
            }
        }

        private void SelectTheseItems(IList items)
        {
            listView1.BeginUpdate(); 

            // hide intermediate UI updates of selecting items by one by one
            m_suppressSelectionChangedEventCount++;
            try
            {
                // Items not shown in the view are ignored. items must not be null, and matching
                // uses items.Contains, that is, the items' own equality.
                listView1.SelectedItems.Clear();
                // if an item is in the list view, mark its item as selected
                foreach (ListViewItem lvi in listView1.Items)
                {
                   IItem item = (IItem)lvi.Tag;
                   if (items.Contains(item))
                   {
                      lvi.Selected = true;
                   }
                }
            }
            finally
            {
               // The finally block keeps the count balanced and still raises the single event if
               // selecting throws part way.
               m_suppressSelectionChangedEventCount--;
                // generate ONE selection changed event to reflect the net effect of all the item selections.
               listView1_SelectedIndexChanged(this, EventArgs.Empty);
            }

            listView1.EndUpdate();
        }

        // Deals with switching to a new item list.  It's important that this leaves the selected items the same (if there were any).
        private void PopulateTheControlWithItems()
        {
            listView1.BeginUpdate();

            // The selection has to be captured before Clear, which empties SelectedItems. The rows
            // are rebuilt as new ListViewItems and re-selected by matching their IItem as a
            // Hashtable key.
            IDictionary previousSelectedItems = SelectedItemsDictionary;
            // Remove existing items from the list view
            this.listView1.Items.Clear();

            FindResults items = m_DataSource.FoundItems;
            if (null != items)
            {
                for (int i = 0; i < items.Objects.Count; i++)
                {
                    IItem item = (IItem)items.Objects[i];
                    ListViewItem lvi = new ListViewItem(item.DisplayName);
                    lvi.Tag = item;

                    // if the item is offline, then render its text in gray color
                    lvi.ForeColor = (item.IsOffline ? Color.Gray : this.ForeColor);

                    lvi.ImageIndex = m_DataSource.ImageIndexForItem(item);

                    // mark item as selected if 1) it has been selected previously and 2) it still exists in the result
                    lvi.Selected = previousSelectedItems.Contains(item);
                    listView1.Items.Add(lvi);
                }
            }

            //assign the small and large image lists in the listView to be populated with the thumbnail images provided from the data manager
            System.Windows.Forms.ImageList smallImgList = new System.Windows.Forms.ImageList();
            ArrayList smallImages = m_DataSource.SmallImageList;
            foreach (Image img in smallImages)
            {
                smallImgList.Images.Add(img);
            }
            {
                System.Windows.Forms.ImageList largeImgList = new System.Windows.Forms.ImageList();
                ArrayList largeImages = m_DataSource.LargeImageList;
                foreach (Image img in largeImages)
                {
                    largeImgList.Images.Add(img);
                }

                listView1.SmallImageList = smallImgList;
                listView1.LargeImageList = largeImgList;
                listView1.EndUpdate();
            }
        }

        private void InitializeForDatabase()
        {
            m_DataSource = new ListViewDataManager();
            m_General = AssemblyLoad.GetInstance().IGeneralHost;
        }

        private void AddItemToApplication(IItem myItem, bool StopPlayback)
        {
            if (StopPlayback)
            {
                m_Controller.PreviewManager.Stop();  // stop playback if previewing something
            }

            // make sure we have the newest valid reference to the media file
            OfflineMediaResolver offlineMedia = new OfflineMediaResolver();
            IList itemNeeds = new System.Collections.ArrayList(1);
            itemNeeds.Add(myItem);
            // The resolver may return an empty list. In that case nothing is sent to the host.
            itemNeeds = offlineMedia.ResolveItems(itemNeeds);

            if (itemNeeds.Count > 0)
            {
                myItem = (IItem)itemNeeds[0];  // replace with resolved media
                m_General.AddMedia(myItem.FullPath);
            }
        }

        void listView1_QueryCustomDraw(object sender, QueryCustomDrawEventArgs e)
        {
            if (e.View != View.Details)
            {
                e.Inform = true;
                e.Subitems = true;
            }
        }

        void listView1_PaintItem(object sender, ListViewItemPaintEventArgs e)
        {
            Graphics g = e.Graphics;
            ListViewItem item = e.Item;
            Rectangle r = e.ItemRect;
            switch (e.View)
            {
                case View.LargeIcon:
                {
                    // this is a visual style specific to our media manager clients such as our logger
                    // other media apps choosing to use media manager should instead have its own graphics style handler
                    // so different media apps could have different draw style
                    using (SolidBrush b = new SolidBrush(item.ListView.BackColor))
                    {
                        g.FillRectangle(b, r);
                        if (item.Selected)
                        {
                            b.Color = m_SelectedColor;
                            g.FillRectangle(b, r);
                        }

                         Image largeImg = (Image)m_DataSource.LargeImageList[item.ImageIndex];

                        // full size of the thumbnail
                        Rectangle targetRect = new Rectangle(Math.Max(r.Left + r.Width / 2 - largeImg.Width / 2, r.Left), r.Top + 2, Math.Min(largeImg.Width, r.Width), Math.Min(largeImg.Height, r.Height));
                        e.Graphics.DrawImage(largeImg, targetRect, 0, 0, largeImg.Width, largeImg.Height, System.Drawing.GraphicsUnit.Pixel);

                        // area to draw the text below the thumbnails
                        Rectangle textRect = e.ItemRect;
                        // The text goes below the thumbnail: it starts 2 + image height below the
                        // item top and uses the remaining height.
                        Rectangle tRect = new Rectangle(textRect.Left, e.ItemRect.Top + 2 + largeImg.Height, e.ItemRect.Width, e.ItemRect.Height - (2 + largeImg.Height));

                        StringFormat sf = new StringFormat(StringFormatFlags.LineLimit);
                          sf.Trimming = StringTrimming.EllipsisCharacter;
                        sf.Alignment = StringAlignment.Center;

                        b.Color = item.ForeColor;

                        g.DrawString(item.Text, item.ListView.Font, b, tRect, sf);
                        break;
                    }
                }
                case View.List:
                {
                    using (SolidBrush b = new SolidBrush(item.ListView.BackColor))
                    {
                        g.FillRectangle(b, e.ItemRect);
                        if (e.Item.Selected)
                        {
                            b.Color = m_SelectedColor;
                            g.FillRectangle(b, e.ItemRect);
                        }

                        int iconWidth=0;
                        // If the image index is outside the small list, no icon is drawn and
                        // iconWidth stays 0, so the text starts at the item's left edge.
                        if (item.ImageIndex < m_DataSource.SmallImageList.Count)
                        {
                            Image smallImg = (Image)m_DataSource.SmallImageList[item.ImageIndex];

                            // full size of the thumbnail
                            Rectangle targetRect = new Rectangle(r.Left, Math.Max(r.Top + r.Height / 2 - smallImg.Height / 2, r.Top), Math.Min(smallImg.Width, r.Width), Math.Min(smallImg.Height, r.Height));
                            g.DrawImage(smallImg, targetRect, 0, 0, smallImg.Width, smallImg.Height, System.Drawing.GraphicsUnit.Pixel);
                            iconWidth = smallImg.Width;
                        }

                        // area to draw the text beside the thumbnails
                        Rectangle textRect = new Rectangle(r.Left + iconWidth, r.Top + 2, r.Width - iconWidth, r.Height);

                        StringFormat sf = new StringFormat(StringFormatFlags.LineLimit);
                          sf.Trimming = StringTrimming.EllipsisCharacter;
                        sf.Alignment = StringAlignment.Near;

                        b.Color = item.ForeColor;

                        g.DrawString(item.Text, item.ListView.Font, b, textRect, sf);
                        break;
                    }
                }
            }
        }

        public void ShowPlayIcon(IItem playingItem)
        {
            foreach (ListViewItem item in listView1.SelectedItems)
            {
                if ((IItem)item.Tag == playingItem)
                {
                    // The row is remembered so OnPreviewStop can restore its normal image. Only
                    // selected rows are searched, so an unselected playing item gets no image
                    // change.
                    m_currentPreviewLVI = item;
                    m_currentPreviewLVI.ImageIndex = 0;
                    listView1.Invalidate(item.Bounds);
                    break;
                }
            }
        }

        void OnPreviewStart(object source, PreviewEventArgs e)
        {
            if (this.listView1.Visible == true)
            {
                ShowPlayIcon(e.Item);
            }
        }

        void OnPreviewStop(object source, EventArgs e)
        {
            if (this.listView1.Visible == true && m_currentPreviewLVI != null)
            {
                // The normal image index comes from the data manager, undoing the index 0 set in
                // ShowPlayIcon.
                m_currentPreviewLVI.ImageIndex = m_DataSource.ImageIndexForItem((IItem)m_currentPreviewLVI.Tag);
                listView1.Invalidate(m_currentPreviewLVI.Bounds);
                m_currentPreviewLVI = null;
            }
        }

        private void OnMediaLibraryOpening(object sender, System.EventArgs e)
        {
            // Each open, close or qualifying refresh creates a new data manager and rebuilds the
            // rows from it.
            InitializeForDatabase();
            PopulateTheControlWithItems();
        }

        private void OnMediaLibraryClosing(object sender, System.EventArgs e)
        {
            InitializeForDatabase();
            PopulateTheControlWithItems();
        }

        /// <summary>
        /// Only item additions and removals rebuild the list. Other library changes leave it as is.
        /// </summary>
        private void OnMediaLibraryRefresh(object sender, MediaLibraryRefreshEventArgs e)
        {
            // We minimize the refresh only to those necessary changes we are interested in
            if (e.Changes.IsChanged(LibraryChange.ItemsAdded) || e.Changes.IsChanged(LibraryChange.ItemsRemoved))
            {
                InitializeForDatabase();
                PopulateTheControlWithItems();
            }
        }

        private void listView1_DoubleClick(object sender, EventArgs e)
        {
            // if need doubleclick add to project... add all selected items
            if (MediaMgrController.GetInstance().UIState.DblClickAddToProject)
            {
                foreach (ListViewItem lvi in listView1.SelectedItems)
                {
                    IItem myItem = (IItem)lvi.Tag;
                    AddItemToApplication(myItem, true);
                }
            }
        }

        private void listView1_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            // remember the KeyState since it is transient and XP DragOver will overwrite it by None always
            m_lastDragKeyState = e.KeyState;

            // Effect starts as None so unrecognised data is refused. Tracking starts only for tag
            // drags and is stopped in DragDrop and DragLeave.
            if (null != e.Data && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                USCClipboard data = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
                if (data.Description.Equals("DNDTreeViewNodes") 
                    && data.ProcessID == Process.GetCurrentProcess().Id)
                {
                   e.Effect = DragDropEffects.Copy; // a visual cue that "copy" of dnd is about to enter here
                   m_ItemTracker.StartTracking();
                }
            }
            else if (null != e.Data && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void listView1_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            // remember the KeyState since it is transient and XP DragOver will overwrite it by None always
            m_lastDragKeyState = e.KeyState;

            if (null != e.Data && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                USCClipboard data = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
                if (data.Description.Equals("DNDTreeViewNodes") 
                    && data.ProcessID == Process.GetCurrentProcess().Id)
                {
                    e.Effect = DragDropEffects.Copy; // a visual cue that "copy" of dnd will be performed
                }
            }
            else if (null != e.Data && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void listView1_DragDrop(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;

            m_ItemTracker.StopTracking();

            if (null != e.Data && e.Data.GetDataPresent(typeof(USCClipboard)))
            {
                USCClipboard data = (USCClipboard)e.Data.GetData(typeof(USCClipboard));
                // Only tree-node drags from this same process are accepted, because node.Tag is
                // cast to PropertyType in-process.
                if (data.Description.Equals("DNDTreeViewNodes")
                    && data.ProcessID == Process.GetCurrentProcess().Id)
                {
                    // The tag mode from UIState is the default operation. The menu below can
                    // override it.
                    ItemTagEventArgs tagEvent = new ItemTagEventArgs(MediaMgrController.GetInstance().UIState.TagMode);

                    bool skipThisRound = false;

                    // if the right mouse button dragged, we pop up a choices menu to pick add or remove tags
                    if ((m_lastDragKeyState & (int)DragAndDrop.RightMouseButton) == (int)DragAndDrop.RightMouseButton)
                    {
                        TagDragContextMenu some = new TagDragContextMenu();
                        Point pointClient = listView1.PointToClient(new Point(e.X, e.Y));
                        TagDragContextMenu.DragChoice decision = some.Show(listView1, pointClient);
                        if (TagDragContextMenu.DragChoice.Add == decision)
                        {
                            tagEvent.TagOperation = TagOperation.Add;
                        }
                        else if (TagDragContextMenu.DragChoice.Remove == decision)
                        {
                            tagEvent.TagOperation = TagOperation.Delete;
                        }
                        else
                        {
                            // Closing the menu without a choice cancels the whole drop: no tag
                            // event and no animation.
                            skipThisRound = true;
                        }
                    }

                    if (!skipThisRound)
                    {
                        // Create an animator for the drop
                        UIMiniAnimate animate = new UIMiniAnimate(this.ParentForm);
                        animate.AnimateBaseImage = data.AnimationImage;
                        // Image 0 animates an add. Image 1 animates any other operation.
                        int whichImage = (TagOperation.Add == tagEvent.TagOperation) ? 0 : 1;

                        foreach (TreeNode node in data.Nodes)
                        {
                            PropertyType propType = (PropertyType)node.Tag;
                            tagEvent.TagPropertyTypes.Add(propType);
                        }

                        Point dropPosition = listView1.PointToClient(new Point(e.X, e.Y));
                        ListViewItem selected = listView1.PointToItem(dropPosition);

                        // the event passes the object to handle it forward and the drop location
                        if (null != selected)
                        {
                            if (selected.Selected)
                            {
                                // shift every icon by the distance between the dropped-on item and the cursor
                                Rectangle dropRect = selected.GetBounds(ItemBoundsPortion.Entire);
                                Point dropScreen = listView1.PointToScreen(new Point(dropRect.Left, dropRect.Top));
                                // The whole selection is shifted right by one offset so that the
                                // dropped-on item's icon lands 18 px left of the cursor. Example:
                                // cursor at screen X 500 and the item's left edge at 450 gives 500
                                // - 18 - 450 = 32, so every selected icon moves 32 px right. Y is
                                // not shifted.
                                int offsetX = (e.X - 18) - dropScreen.X;

                                // add all selected item offset effect
                                foreach (ListViewItem lvi in listView1.SelectedItems)
                                {
                                    IItem item = (IItem)lvi.Tag;
                                    tagEvent.Items.Add(item);

                                    // render the hand icon at where the cursor is at
                                    Rectangle iconRect = lvi.GetBounds(ItemBoundsPortion.Entire);
                                    Point pt = new Point(iconRect.Left, iconRect.Top);
                                    Point ptScreen = listView1.PointToScreen(pt);
                                    ptScreen.X = ptScreen.X + offsetX;
                                    Rectangle listRect = listView1.RectangleToScreen(listView1.ClientRectangle);

                                    // Icons whose shifted corner falls outside the visible list
                                    // area get no animation point, but their items are still
                                    // tagged.
                                    if (listRect.Contains(ptScreen))
                                    {
                                        UIMiniAnimatePoint iconPos = new UIMiniAnimatePoint(ptScreen, whichImage);
                                        animate.AddAnimatePoint(iconPos);
                                    }
                                }
                                e.Effect = DragDropEffects.Copy; // move cursor to its final shape signify ready to tag since we figured out where it will be dropped.
                            }
                            else
                            {
                                // add the one item and render the hand icon at where the cursor is at. unselected item drop effect
                                IItem item = (IItem)selected.Tag;
                                tagEvent.Items.Add(item);

                                // render the hand icon at where the cursor is at
                                Rectangle iconRect = selected.GetBounds(ItemBoundsPortion.Entire);
                                Point pt = new Point(iconRect.Left, iconRect.Top);
                                Point ptScreen = listView1.PointToScreen(pt);
                                ptScreen.X = e.X - 18; // offset base on the mouse x position so the icon shows not far from the cursor

                                UIMiniAnimatePoint iconPos = new UIMiniAnimatePoint(ptScreen, whichImage);
                                animate.AddAnimatePoint(iconPos);
                                e.Effect = DragDropEffects.Copy; // move cursor to its final shape signify ready to tag since we figured out where it will be dropped.
                            }
                        }

                        if (null != ItemTagEvent)
                        {
                            ItemTagEvent(this, tagEvent);
                        }

                        animate.Start();
                    }
                }
            }
            else if (null != e.Data && e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // File drops from outside are handed to the controller and are not added here.
                MediaMgrController.GetInstance().HandleFileDrop(e);
                e.Effect = DragDropEffects.Copy;
            }
        }
        
        private void listView1_DragLeave(object sender, EventArgs e)
        {
            // Clearing the saved key state keeps a later drop from reusing keys from an abandoned
            // drag.
            m_lastDragKeyState = 0;
            m_ItemTracker.StopTracking();
        }

        private void UIListResults_SelectionChanged(object sender, EventArgs e)
        {
            BeginInvoke(SelectionChanged);
        }

        private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_suppressSelectionChangedEventCount == 0)
            {
               if (SelectionChangedEvent != null)
               {
                  SelectionChangedEvent(this, new SelectionChangedEventArgs(SelectedItems));
               }
            }
        }

        private void listView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.A:
                {
                    if (e.Control) // Control + A select all
                    {
                        listView1.BeginUpdate();

                        // hide intermediate UI updates of selecting items by one by one
                        m_suppressSelectionChangedEventCount++;

                        // if an item is in the list view, mark its item as selected
                        try
                        {
                            listView1.SelectedItems.Clear();
                            foreach (ListViewItem lvi in listView1.Items)
                            {
                                lvi.Selected = true;
                            }
                        }
                        finally
                        {
                            m_suppressSelectionChangedEventCount--;
                            // generate ONE selection changed event to reflect the net effect of all the item selections.
                            listView1_SelectedIndexChanged(this, EventArgs.Empty);
                        }

                        listView1.EndUpdate();
                        e.Handled = true;
                    }
                    break;
                }
                case Keys.Return:
                {
                    if (e.Control) // Control + Enter key to commit to editor
                    {
                        // Ctrl+Enter sends the item being previewed, not the selection, and passes
                        // false so preview playback keeps running.
                        IItem item = m_Controller.PreviewManager.PreviewingItem;
                        if (null != item)
                        {
                            AddItemToApplication(item, false);
                        }

                        e.Handled = true;
                    }
                    break;
                }
                case Keys.Delete:
                {
                    // Handle the Delete key stroke by removing the selected items    
                    IList items = this.SelectedItems;
                    if (items.Count > 0)
                    {
                        this.DeleteItemsIfUserAgrees(items);
                    }
                    // Delete is marked handled even when nothing is selected.
                    e.Handled = true;
                    break;
                }
            }
        }

        private void listView1_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // this is called continuously while the drag and drop operation is in progress
            // the drag image follows the cursor
            e.UseDefaultCursors = true;
            // GiveFeedback fires only on the drag source, so this runs only for drags started in
            // listView1_ItemDrag, after m_DragCandy is set.
            m_DragCandy.Move(Cursor.Position);
        }

        private void listView1_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // this is called continuously while the drag and drop operation is in progress
            if ((e.KeyState & (3)) == 0)
            {
                // we've detected no mouse button being pressed.
                // done with drag & drop for sure at this point
                m_DragCandy.Stop();
            }
        }

        void listView1_ItemDrag(object sender, ItemDragEventArgs e)
        {
            // The active library's ID is stamped on every dragged item so the receiving side can
            // find the item again.
            string libraryUID = this.m_Controller.MediaLibraryManager.GetActiveLibrary().UniqueID;
            IList selectedItems = listView1.SelectedItems;
            if (selectedItems.Count > 0)
            {
                this.m_Controller.PreviewManager.Stop();
                bool exitEarly = false;
                OfflineMediaResolver offlineMedia = new OfflineMediaResolver();
                // The resolver gets the IItems from this.SelectedItems. Its return value is
                // discarded, and only exitEarly decides whether the drag goes ahead.
                offlineMedia.ResolveItems(this.SelectedItems, out exitEarly);

                if (!exitEarly)
                {
                    // index always equals i, so the paths and smartItems are in the same order as
                    // the selection.
                    string[] nativePath = new string[selectedItems.Count];
                    ArrayList smartItems = new ArrayList(selectedItems.Count);

                    int index = 0;
                    // disassemble the items in the clipboard into the native objects we understand
                    for (int i = 0; i < selectedItems.Count; i++)
                    {
                        ListViewItem lvi = (ListViewItem)selectedItems[i];
                        IItem item = (IItem)lvi.Tag;
                        nativePath[index] = item.FullPath;
                        index++;

                        SmartItem obj = new SmartItem();
                        obj.MediaLibraryUniqueID = libraryUID;
                        obj.ItemUniqueID = item.UniqueId;

                        smartItems.Add(obj);
                    }

                    // refill the composite objects into the clipboard 
                    DataObject data = new DataObject(DataFormats.FileDrop, nativePath);
                    data.SetData("Sony.RaldaVo.MediaMgr.SmartItems", smartItems);
                    data.SetData("MediaLibraryUniqueID", libraryUID);

                    // The drag image is built into the shared m_DragImages, with the multi-item
                    // form when more than one item is dragged.
                    UISearchResultsControl.ConstructDragImageForItems(m_DragImages, 1 < selectedItems.Count);
                    m_DragCandy = new Sony.RaldaVo.Tools.ImageDragNDraw( m_DragImages.Images[0] );
                    m_DragCandy.Start();

                    // DoDragDrop blocks until the drop ends or is cancelled. While it runs,
                    // GiveFeedback and QueryContinueDrag use m_DragCandy, which is why it is
                    // assigned first.
                    listView1.DoDragDrop(data, DragDropEffects.Copy);

                    // Stopping again after the drag makes sure the drag image is hidden however
                    // the drag ended.
                    m_DragCandy.Stop();

                }
            }
        }
    }
}
