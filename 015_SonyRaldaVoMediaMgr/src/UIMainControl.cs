using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Controls;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.MediaMgr.UI;
using Microsoft.Win32;
using System.Collections;
using System.Data;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Main UI Control for MediaMgrApplication.
    /// </summary>
    public class UIMainControl : SonyUserControl
    {
        // private members
        private MediaMgrController m_Controller = null;

        private MainControlState m_mainControlState = null;

        private ILog m_log = null;

        private int m_totalItemCount = 0;

        private ResourceFactory m_rf = null;

        // Will help us throttle back the number of unique background threads
        // that can be started.
        private WorkerManager m_WorkerManager = null;

        // a flag to keep track whether the media browser is open/closed
        // we want to keep the library open when user goes back to full screen mode
        // (switch to Internet Explorer) and the control is disposed
        // when the user switch back to MB, the library will not be reopened since the library is already open
        private bool m_libraryOpenLook = true;

        #region COMPONENT ARCHITECTURE CODE

        private UIMainLeftControl uiMainLeftControl1;

        private UIMainRightControl uiMainRightControl1;

        private HotSplitter hotSplitter1;

        private HotSplitter hotSplitter2;

        private UIMainCenterControl uiMainCenterControl1;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UIMainControl()
        {
            // reduces flicker
            this.EnableDoubleBuffering();

            // get a logger
            m_log = log4net.LogManager.GetLogger(GetType());

            // get singleton resource factory
            m_rf = ResourceFactory.GetInstance();

            InitializeComponent();

            #region INIT THE SPLITTERS
            hotSplitter1.ControlToResize = this.uiMainLeftControl1;
            hotSplitter2.ControlToResize = this.uiMainRightControl1;
            #endregion

            // accept dropped files
            this.AllowDrop = true;

            // do we have designer support in the class?
            if (MediaMgrController.NotInVisualStudioDesignMode)
            {
                // get the MediaMgrController singleton
                m_Controller = MediaMgrController.GetInstance();

                // attach a handler to the search control
                m_Controller.UIObjects.SearchControl.QueryEvent += new QueryEventHandler(UISearchControl_QueryEvent);

                // attach a handler to the tag event for search bar
                m_Controller.UIObjects.SearchControl.TagEvent += new TagEventHandler(UISearchControl_TagEvent);
                m_Controller.UIObjects.SearchControl.ItemTagEvent += new ItemTagEventHandler(GenericHandler_ItemTagEvent);

                // attach handler for vector queries
                m_Controller.UIObjects.SearchResultsControl.VectorQueryEvent += new VectorQueryEventHandler(UISearchControl_VectorQueryEvent);

                // attach a handler to the sort event
                m_Controller.UIObjects.SearchResultsControl.SortEvent += new Sony.RaldaVo.MediaMgr.UI.SortEventHandler(UISearchResultsControl_SortEvent);
                
                // attach a handler to the tag event for sreach result grid
                m_Controller.UIObjects.SearchResultsControl.ItemTagEvent += new ItemTagEventHandler(GenericHandler_ItemTagEvent);

                // attach a handler to the item remove event
                m_Controller.UIObjects.SearchResultsControl.ItemRemoveEvent += new ItemRemoveEventHandler(UISearchResultsControl_ItemRemoveEvent);

                // attach a handler to the selection changed event
                m_Controller.UIObjects.SearchResultsControl.SelectionChangedEvent += new SelectionChangedEventHandler(UISearchResultsControl_SelectionChangedEvent);

                // attach event to handle drag and drop
                DragEnter += new DragEventHandler(UIMainControl_DragEnter);
                DragOver += new DragEventHandler(UIMainControl_DragOver);
                DragDrop += new DragEventHandler(UIMainControl_DragDrop);                

                // attach a handler to the forward / back event
                m_Controller.ForwardBackMgr.QueryEvent += new ForwardBackQueryEventHandler(ForwardBack_QueryEvent);

                // handle system log off event
                SystemEvents.SessionEnding += new SessionEndingEventHandler(SystemEvents_SessionEnding);
                
                // set an UI property of MediaMgr Frame Window
                m_Controller.UIObjects.MediaMgrFrameWindow = this;
            }
        }

        void UIMainControl_DragEnter(object sender, DragEventArgs e)
        {
            // Only external file drops are accepted. Data that also carries the internal
            // SmartItems format comes from a drag that started inside this application, so it is
            // refused here and left for the controls that handle it.
            if ((null != e.Data)
                && (e.Data.GetDataPresent(DataFormats.FileDrop))
                && (!e.Data.GetDataPresent("Sony.RaldaVo.MediaMgr.SmartItems")))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        void UIMainControl_DragDrop(object sender, DragEventArgs e)
        {
            // The same test as in DragEnter is repeated here, because a drop is delivered even
            // when the effect was set to None.
            if ((null != e.Data) 
                && (e.Data.GetDataPresent(DataFormats.FileDrop))
                && (!e.Data.GetDataPresent("Sony.RaldaVo.MediaMgr.SmartItems")))
            {
                m_Controller.HandleFileDrop(e);
            }
        }

        void UIMainControl_DragOver(object sender, DragEventArgs e)
        {
            if ((null != e.Data) 
                && (e.Data.GetDataPresent(DataFormats.FileDrop))
                && (!e.Data.GetDataPresent("Sony.RaldaVo.MediaMgr.SmartItems")))
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.None;
            }
        }

        void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            //logoff, restart, and shutdown

            if (!AssemblyLoad.GetInstance().QueryDestroyUI())
            {
                // Setting Cancel vetoes logoff or shutdown while a worker thread is still active,
                // according to QueryDestroyUI on the assembly loader.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // the opening and closing of the library should not effect 
            // the save of UI state xml and database indices, so the UI
            // state is only saved here while the library is open.

            if (disposing)
            {
                // we may have no control if the app configuration file could 
                // not be found at startup..
                if (m_Controller != null)
                {
                    // save the changes that were made to the UI state when 
                    // library is still open
                    if (m_libraryOpenLook)
                    {
                        // The splitter positions are written back only while the library look is
                        // active. In the closed look both positions are forced to 0, and saving
                        // those would wipe out the user's layout.
                        m_mainControlState.SplitterLeftPosition = this.hotSplitter1.SplitPosition;
                        m_mainControlState.SplitterRightPosition = this.hotSplitter2.SplitPosition;
                        m_mainControlState.Save(MediaMgrController.GetInstance().HostAppConfigMgr);
                    }

                    // dispose background worker                    
                    m_WorkerManager.Dispose();
                    // The worker manager is disposed before the handlers are detached. Any worker
                    // completions it raises while shutting down can then still reach this
                    // control's handlers.
                    m_WorkerManager = null;

                    // detach the handler from the search control
                    m_Controller.UIObjects.SearchControl.QueryEvent -= new QueryEventHandler(UISearchControl_QueryEvent);
                    m_Controller.UIObjects.SearchControl.TagEvent -= new TagEventHandler(UISearchControl_TagEvent);
                    m_Controller.UIObjects.SearchControl.ItemTagEvent -= new ItemTagEventHandler(GenericHandler_ItemTagEvent);

                    // detach handler for vector queries
                    m_Controller.UIObjects.SearchResultsControl.VectorQueryEvent -= new VectorQueryEventHandler(UISearchControl_VectorQueryEvent);

                    // detach the handler from the search result
                    m_Controller.UIObjects.SearchResultsControl.SortEvent -= new Sony.RaldaVo.MediaMgr.UI.SortEventHandler(UISearchResultsControl_SortEvent);
                    m_Controller.UIObjects.SearchResultsControl.ItemTagEvent -= new ItemTagEventHandler(GenericHandler_ItemTagEvent);
                    m_Controller.UIObjects.SearchResultsControl.ItemRemoveEvent -= new ItemRemoveEventHandler(UISearchResultsControl_ItemRemoveEvent);
                    m_Controller.UIObjects.SearchResultsControl.SelectionChangedEvent -= new SelectionChangedEventHandler(UISearchResultsControl_SelectionChangedEvent);

                    // detach event to handle drag and drop
                    DragEnter -= new DragEventHandler(UIMainControl_DragEnter);
                    DragOver -= new DragEventHandler(UIMainControl_DragOver);
                    DragDrop -= new DragEventHandler(UIMainControl_DragDrop); 

                    // we do not dispose the controller singleton
                    // that is done when the application's main window
                    // is disposed..
                    m_Controller.ForwardBackMgr.QueryEvent -= new ForwardBackQueryEventHandler(ForwardBack_QueryEvent);

                    // detach system log off event
                    SystemEvents.SessionEnding -= new SessionEndingEventHandler(SystemEvents_SessionEnding);

                    // release ref
                    m_Controller = null;
                }

                if (components != null)
                {
                    components.Dispose();
                }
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
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UIMainControl));
            this.uiMainLeftControl1 = new Sony.RaldaVo.MediaMgr.UIMainLeftControl();
            this.uiMainRightControl1 = new Sony.RaldaVo.MediaMgr.UIMainRightControl();
            this.hotSplitter1 = new Sony.RaldaVo.Controls.HotSplitter();
            this.hotSplitter2 = new Sony.RaldaVo.Controls.HotSplitter();
            this.uiMainCenterControl1 = new Sony.RaldaVo.MediaMgr.UIMainCenterControl();
            this.SuspendLayout();
            // 
            // uiMainLeftControl1
            // 
            this.uiMainLeftControl1.AccessibleDescription = resources.GetString("uiMainLeftControl1.AccessibleDescription");
            this.uiMainLeftControl1.AccessibleName = resources.GetString("uiMainLeftControl1.AccessibleName");
            this.uiMainLeftControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiMainLeftControl1.Anchor")));
            this.uiMainLeftControl1.AutoScroll = ((bool)(resources.GetObject("uiMainLeftControl1.AutoScroll")));
            this.uiMainLeftControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiMainLeftControl1.AutoScrollMargin")));
            this.uiMainLeftControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiMainLeftControl1.AutoScrollMinSize")));
            this.uiMainLeftControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiMainLeftControl1.BackgroundImage")));
            this.uiMainLeftControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiMainLeftControl1.Dock")));
            this.uiMainLeftControl1.Enabled = ((bool)(resources.GetObject("uiMainLeftControl1.Enabled")));
            this.uiMainLeftControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiMainLeftControl1.Font")));
            this.uiMainLeftControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiMainLeftControl1.ImeMode")));
            this.uiMainLeftControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiMainLeftControl1.Location")));
            this.uiMainLeftControl1.Name = "uiMainLeftControl1";
            this.uiMainLeftControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiMainLeftControl1.RightToLeft")));
            this.uiMainLeftControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiMainLeftControl1.Size")));
            this.uiMainLeftControl1.TabIndex = ((int)(resources.GetObject("uiMainLeftControl1.TabIndex")));
            this.uiMainLeftControl1.Visible = ((bool)(resources.GetObject("uiMainLeftControl1.Visible")));
            // 
            // uiMainRightControl1
            // 
            this.uiMainRightControl1.AccessibleDescription = resources.GetString("uiMainRightControl1.AccessibleDescription");
            this.uiMainRightControl1.AccessibleName = resources.GetString("uiMainRightControl1.AccessibleName");
            this.uiMainRightControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiMainRightControl1.Anchor")));
            this.uiMainRightControl1.AutoScroll = ((bool)(resources.GetObject("uiMainRightControl1.AutoScroll")));
            this.uiMainRightControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiMainRightControl1.AutoScrollMargin")));
            this.uiMainRightControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiMainRightControl1.AutoScrollMinSize")));
            this.uiMainRightControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiMainRightControl1.BackgroundImage")));
            this.uiMainRightControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiMainRightControl1.Dock")));
            this.uiMainRightControl1.Enabled = ((bool)(resources.GetObject("uiMainRightControl1.Enabled")));
            this.uiMainRightControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiMainRightControl1.Font")));
            this.uiMainRightControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiMainRightControl1.ImeMode")));
            this.uiMainRightControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiMainRightControl1.Location")));
            this.uiMainRightControl1.Name = "uiMainRightControl1";
            this.uiMainRightControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiMainRightControl1.RightToLeft")));
            this.uiMainRightControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiMainRightControl1.Size")));
            this.uiMainRightControl1.TabIndex = ((int)(resources.GetObject("uiMainRightControl1.TabIndex")));
            this.uiMainRightControl1.Visible = ((bool)(resources.GetObject("uiMainRightControl1.Visible")));
            // 
            // hotSplitter1
            // 
            this.hotSplitter1.AccessibleDescription = resources.GetString("hotSplitter1.AccessibleDescription");
            this.hotSplitter1.AccessibleName = resources.GetString("hotSplitter1.AccessibleName");
            this.hotSplitter1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("hotSplitter1.Anchor")));
            this.hotSplitter1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("hotSplitter1.BackgroundImage")));
            this.hotSplitter1.ControlToResize = null;
            this.hotSplitter1.Cursor = System.Windows.Forms.Cursors.VSplit;
            this.hotSplitter1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("hotSplitter1.Dock")));
            this.hotSplitter1.Enabled = ((bool)(resources.GetObject("hotSplitter1.Enabled")));
            this.hotSplitter1.Font = ((System.Drawing.Font)(resources.GetObject("hotSplitter1.Font")));
            this.hotSplitter1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("hotSplitter1.ImeMode")));
            this.hotSplitter1.Interval = 4;
            this.hotSplitter1.Location = ((System.Drawing.Point)(resources.GetObject("hotSplitter1.Location")));
            this.hotSplitter1.Name = "hotSplitter1";
            this.hotSplitter1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("hotSplitter1.RightToLeft")));
            this.hotSplitter1.Size = ((System.Drawing.Size)(resources.GetObject("hotSplitter1.Size")));
            this.hotSplitter1.SplitPosition = 0;
            this.hotSplitter1.TabIndex = ((int)(resources.GetObject("hotSplitter1.TabIndex")));
            this.hotSplitter1.Text = resources.GetString("hotSplitter1.Text");
            this.hotSplitter1.Visible = ((bool)(resources.GetObject("hotSplitter1.Visible")));
            // 
            // hotSplitter2
            // 
            this.hotSplitter2.AccessibleDescription = resources.GetString("hotSplitter2.AccessibleDescription");
            this.hotSplitter2.AccessibleName = resources.GetString("hotSplitter2.AccessibleName");
            this.hotSplitter2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("hotSplitter2.Anchor")));
            this.hotSplitter2.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("hotSplitter2.BackgroundImage")));
            this.hotSplitter2.ControlToResize = null;
            this.hotSplitter2.Cursor = System.Windows.Forms.Cursors.VSplit;
            this.hotSplitter2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("hotSplitter2.Dock")));
            this.hotSplitter2.Enabled = ((bool)(resources.GetObject("hotSplitter2.Enabled")));
            this.hotSplitter2.Font = ((System.Drawing.Font)(resources.GetObject("hotSplitter2.Font")));
            this.hotSplitter2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("hotSplitter2.ImeMode")));
            this.hotSplitter2.Interval = 4;
            this.hotSplitter2.Location = ((System.Drawing.Point)(resources.GetObject("hotSplitter2.Location")));
            this.hotSplitter2.Name = "hotSplitter2";
            this.hotSplitter2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("hotSplitter2.RightToLeft")));
            this.hotSplitter2.Size = ((System.Drawing.Size)(resources.GetObject("hotSplitter2.Size")));
            this.hotSplitter2.SplitPosition = 176;
            this.hotSplitter2.TabIndex = ((int)(resources.GetObject("hotSplitter2.TabIndex")));
            this.hotSplitter2.Text = resources.GetString("hotSplitter2.Text");
            this.hotSplitter2.Visible = ((bool)(resources.GetObject("hotSplitter2.Visible")));
            // 
            // uiMainCenterControl1
            // 
            this.uiMainCenterControl1.AccessibleDescription = resources.GetString("uiMainCenterControl1.AccessibleDescription");
            this.uiMainCenterControl1.AccessibleName = resources.GetString("uiMainCenterControl1.AccessibleName");
            this.uiMainCenterControl1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("uiMainCenterControl1.Anchor")));
            this.uiMainCenterControl1.AutoScroll = ((bool)(resources.GetObject("uiMainCenterControl1.AutoScroll")));
            this.uiMainCenterControl1.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("uiMainCenterControl1.AutoScrollMargin")));
            this.uiMainCenterControl1.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("uiMainCenterControl1.AutoScrollMinSize")));
            this.uiMainCenterControl1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("uiMainCenterControl1.BackgroundImage")));
            this.uiMainCenterControl1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("uiMainCenterControl1.Dock")));
            this.uiMainCenterControl1.Enabled = ((bool)(resources.GetObject("uiMainCenterControl1.Enabled")));
            this.uiMainCenterControl1.Font = ((System.Drawing.Font)(resources.GetObject("uiMainCenterControl1.Font")));
            this.uiMainCenterControl1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("uiMainCenterControl1.ImeMode")));
            this.uiMainCenterControl1.Location = ((System.Drawing.Point)(resources.GetObject("uiMainCenterControl1.Location")));
            this.uiMainCenterControl1.Name = "uiMainCenterControl1";
            this.uiMainCenterControl1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("uiMainCenterControl1.RightToLeft")));
            this.uiMainCenterControl1.Size = ((System.Drawing.Size)(resources.GetObject("uiMainCenterControl1.Size")));
            this.uiMainCenterControl1.TabIndex = ((int)(resources.GetObject("uiMainCenterControl1.TabIndex")));
            this.uiMainCenterControl1.Visible = ((bool)(resources.GetObject("uiMainCenterControl1.Visible")));
            // 
            // UIMainControl
            // 
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.Controls.Add(this.uiMainCenterControl1);
            this.Controls.Add(this.hotSplitter1);
            this.Controls.Add(this.uiMainLeftControl1);
            this.Controls.Add(this.hotSplitter2);
            this.Controls.Add(this.uiMainRightControl1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.Name = "UIMainControl";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
            this.ResumeLayout(false);

        }
        #endregion

        #endregion

        /// <summary>
        /// OnLoad - override sets the UI to the last state...
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Both split positions are applied inside one layout suspension. Without it, OnLayout
            // would run between the two assignments and push the right splitter based on a
            // half-restored left position.
            SuspendLayout();

            // The saved state comes from the host application's configuration. Dispose and
            // SetLibraryOpenLook write back to this same object, so it must be loaded before
            // either of them runs.
            m_mainControlState = MainControlState.Load(MediaMgrController.GetInstance().HostAppConfigMgr);
            // -1 in both positions means no layout has been saved yet. Each pane then gets a third
            // of the current width, for example 300 px each when Width is 900. If only one
            // position is -1, it is applied as it stands.
            if (m_mainControlState.SplitterLeftPosition == -1 && m_mainControlState.SplitterRightPosition == -1)
            {
                int ctrlWidth = Width / 3;
                m_mainControlState.SplitterLeftPosition = ctrlWidth;
                m_mainControlState.SplitterRightPosition = ctrlWidth;
            }

            this.hotSplitter1.SplitPosition = m_mainControlState.SplitterLeftPosition;
            this.hotSplitter2.SplitPosition = m_mainControlState.SplitterRightPosition;

            ResumeLayout();

            // instantiate the worker manager
            this.m_WorkerManager = new WorkerManager(
                                    m_Controller.UIObjects.MediaMgrFrameWindow,
                                    m_Controller.UIObjects.StatusControl,
                                    new Control[] { m_Controller.UIObjects.MediaMgrFrameWindow }
                                    );
        }

        /// <summary>
        /// Called to query if we can destroy the UI.
        /// </summary>
        /// <returns></returns>
        public Boolean QueryDestroyUI()
        {
            // cancel all pending query result renders...
            m_Controller.CancelAllIdleWorkers();

            // return TRUE if there is no active worker thread running
            return (null == m_Controller.GetActiveWorker());
        }

        #region SEARCH CONTROL QUERY HANDLERS

        /// <summary>
        /// The search control has sent a query event.
        /// </summary>
        private void UISearchControl_QueryEvent(object sender, QueryEventArgs e)
        {
            // stop any playing preview
            m_Controller.PreviewManager.Stop();

            // do a background item count...
            this.PerformBackgroundItemCount();

            // get the list of sort states from the result control
            ArrayList sortStates = m_Controller.UIObjects.SearchResultsControl.SortStates;

            // create a new query worker
            DatabaseQueryWorker worker = new DatabaseQueryWorker(e, sortStates);
            // Each completion handler detaches itself from its worker, so a worker never holds a
            // reference back to this control once it is done.
            worker.Complete += new WorkerCompleteEventHandler(DbQueryWorker_Complete);

            // add it to the queue
            m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("searching"));

            // The right-hand status text is cleared until the query completes. A stale count would
            // otherwise stay on screen while the new search runs.
            m_Controller.UIObjects.StatusControl.SetTextRight(string.Empty);

            m_Controller.UIObjects.QueryViewerControl.UpdateCurrentSearchNode(e.SearchNode);

            // if the sender is the ForwardBack Manager then don't add this query
            // as a new state. It will get handled in the restore UI
            if (sender != m_Controller.ForwardBackMgr)
            {
                // The bundle captures the search UI and the advanced editors at the moment of the
                // query, so ForwardBack_QueryEvent can restore exactly this state.
                ForwardBackBundle bundle = new ForwardBackBundle();
                bundle.QueryArgs = e;
                bundle.SearchUIStateData = m_Controller.UIObjects.SearchControl.SaveSearchUIState();
                bundle.AdvancedEditorsStateData = m_Controller.UIObjects.SearchControl.SaveAdvancedEditors();
                m_Controller.ForwardBackMgr.Add(bundle);
            }
        }

        /// <summary>
        /// Event complete handler.
        /// </summary>
        private void DbQueryWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            // remove our complete handler...
            WorkerBase worker = (WorkerBase)sender;
            worker.Complete -= new WorkerCompleteEventHandler(DbQueryWorker_Complete);

            // see if the worker was canceled...
            if (!e.WasCanceled)
            {
                // see if any exceptions were found...
                if (e.WorkerException == null)
                {
                    // get the result
                    FindResults results = (FindResults)e.GenericResult;

                    // update the search results...
                    m_Controller.UIObjects.SearchResultsControl.SetFoundItems(results);

                    // Compare the rows this query returned against the full library count.
                    // m_totalItemCount is -1 while a count is still running, so a query that
                    // finishes first always takes one of the "partial" branches below.
                    if (results.Objects.Count != m_totalItemCount)
                    {
                        // When the result was cut off at MaxItems, the status text ends with a
                        // "show all" link. idx is where the link text starts inside statusText,
                        // and showAll.Length is how long it is. The link span is worked out after
                        // the " - " separator is added, so it covers only the link words.
                        if (results.ResultsTruncated)
                        {
                            string format = m_rf.GetString( "count1" );
                            // Example: with 1000 found and 25000 total, the "n0" format gives
                            // grouped digits such as "1,000" and "25,000" in the current culture.
                            // These two strings fill the resource format, and then " - " is added.
                            string statusText = string.Format( format, results.Objects.Count.ToString("n0"), m_totalItemCount.ToString("n0") ) + " - ";
                            int idx = statusText.Length;
                            string showAll = m_rf.GetString( "showAll" );
                            statusText = statusText + showAll;
                            m_Controller.UIObjects.StatusControl.SetTextRight( statusText, idx, showAll.Length, null, new UIStatusControl.StatusLinkClickedHandler( StatusLinkClickedHandler ) );
                        }
                        else
                        {
                            // This branch covers a result that is smaller than the library but was
                            // not truncated, that is, the query filtered items out.
                            string format = m_rf.GetString( "count2" );
                            string statusText = string.Format(format, results.Objects.Count.ToString("n0"), this.m_totalItemCount.ToString("n0"));
                            m_Controller.UIObjects.StatusControl.SetTextRight(statusText);
                        }
                    }
                    else
                    {
                        // The result count equals the library total, so only the total is shown.
                        string format = m_rf.GetString( "count3" );
                        string statusText = string.Format(format, m_totalItemCount.ToString("n0"));
                        m_Controller.UIObjects.StatusControl.SetTextRight(statusText);
                    }
                }
                else
                {
                    HandleWorkerException(worker, e.WorkerException);
                }
            }
        }

        private void StatusLinkClickedHandler( object linkCookie )
        {
            // perform the query w/ no result limit...
            m_Controller.UIObjects.SearchControl.ForceSearch( -1 );
        }

        #endregion

        #region TAGGING QUERY HANDLERS

        /// <summary>
        /// The search control has sent a tag event.
        /// </summary>
        private void UISearchControl_TagEvent(object sender, TagEventArgs e)
        {
            // create a new tag worker
            DatabaseTagWorker worker = new DatabaseTagWorker(e);
            worker.Complete += new WorkerCompleteEventHandler(TagEvent_Complete);

            // add it to the queue
            m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("deletingTags"));
        }

        /// <summary>
        /// Event complete handler.
        /// </summary>
        private void TagEvent_Complete(object sender, WorkerCompleteEventArgs e)
        {
            // remove our complete handler...
            WorkerBase worker = (WorkerBase)sender;
            worker.Complete -= new WorkerCompleteEventHandler(TagEvent_Complete);

            // see if the worker was canceled...
            if (!e.WasCanceled)
            {
                // see if any exceptions were found...
                if (e.WorkerException == null)
                {
                    // get the result code
                    TagOperation op = (TagOperation)e.GenericResult;

                    // if the operation was a delete - then we might need to update
                    // the resulting grid (items could be removed...)
                    if ((TagOperation.Delete == op)
                        || (TagOperation.Dirty == op))
                    {
                        // invalidate the datagrid
                        m_Controller.UIObjects.SearchResultsControl.Invalidate();
                    }
                }
                else
                {
                    HandleWorkerException(worker, e.WorkerException);
                }
            }
        }

        /// <summary>
        /// Handles ItemTagEvents that are not from the SearchResultsControl.
        /// </summary>
        private void GenericHandler_ItemTagEvent(object sender, ItemTagEventArgs e)
        {
            // create a new tag worker
            DatabaseItemTagWorker worker = new DatabaseItemTagWorker(e);
            worker.Complete += new WorkerCompleteEventHandler(DatabaseItemTagWorker_Complete);

            // create an appropriate worker description
            string workerDesc = string.Empty;
            // Only Add and Delete have a description. Any other operation is queued with an empty
            // status text.
            switch (e.TagOperation)
            {
                case TagOperation.Add:
                    workerDesc = m_rf.GetString("addingTags");
                    break;
                case TagOperation.Delete:
                    workerDesc = m_rf.GetString("removingTags");
                    break;
            }

            // add it to the queue
            m_Controller.AddWorkerToQueue(worker, true, workerDesc);
        }

        /// <summary>
        /// Event complete handler.
        /// </summary>
        private void DatabaseItemTagWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            // remove our complete handler...
            WorkerBase worker = (WorkerBase)sender;
            worker.Complete -= new WorkerCompleteEventHandler(DatabaseItemTagWorker_Complete);

            // see if the worker was canceled...
            if (!e.WasCanceled)
            {
                // see if any exceptions were found...
                if (e.WorkerException == null)
                {
                    // for now we will only send the Item Properties Changed in the RefreshLibraryEventArgs
                    m_Controller.RequestMediaLibraryRefresh(
                        false, new MediaLibraryChanges(LibraryChange.ItemProperties));
                }
                else
                {
                    HandleWorkerException(worker, e.WorkerException);
                }
            }
        }

        #endregion

        #region Item Count Handlers

        /// <summary>
        /// Starts a background worker to perform a full item count.
        /// </summary>
        private void PerformBackgroundItemCount()
        {
            // only perform items if we have an active library...
            if (null != m_Controller.MediaLibraryManager.GetActiveLibrary())
            {
                // reset count
                this.m_totalItemCount = -1;

                // start an item count worker
                DatabaseItemCountWorker worker = new DatabaseItemCountWorker();
                worker.Complete += new WorkerCompleteEventHandler(DbItemCountWorker_Complete);

                // add it to the queue
                m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("countingItems"));
            }
        }

        /// <summary>
        /// Event complete handler
        /// </summary>
        private void DbItemCountWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            // remove our complete handler...
            WorkerBase worker = (WorkerBase)sender;
            worker.Complete -= new WorkerCompleteEventHandler(DbItemCountWorker_Complete);

            // see if the worker was canceled...
            if (!e.WasCanceled)
            {
                // see if any exceptions were found...
                if (e.WorkerException == null)
                {
                    // The count worker's result is assumed to be a boxed int. Any other type
                    // throws InvalidCastException here on the UI completion path.
                    m_totalItemCount = (int)e.GenericResult;
                }
                else
                {
                    HandleWorkerException(worker, e.WorkerException);
                }
            }
        }

        #endregion

        /// <summary>
        /// Worker exception handler.
        /// </summary>
        private void HandleWorkerException(WorkerBase worker, Exception e)
        {
            // if it is an opt lock exception then we need to reload...
            if (e is OptimisticLockException)
            {
                m_log.Warn(worker + " hit an OptimisticLockException - refreshing the media library.", e);
                m_Controller.HandleOptimisticLockException((OptimisticLockException)e);
            }
            else
            {
                // hmmm - there was an exception of some sort...
                m_log.Fatal(worker + " died unexpectedly.", e);
                m_Controller.HandleFatalException(e);
            }
        }

        #region VECTOR QUERY HANDLERS

        /// <summary>
        /// A new vector query has occured.
        /// </summary>
        private void UISearchControl_VectorQueryEvent(object sender, VectorQueryEventArgs e)
        {
            // update the back end state of the search control...
            m_Controller.UIObjects.SearchControl.SetupVector(e.VectorInfo);

            // create query event args
            QueryEventArgs queryArgs = new QueryEventArgs();
            queryArgs.SearchNode = e.SearchNode;
            // A vector query has no limit of its own, so it uses the configured item search limit.
            // It then goes through the normal query path, including history and counting.
            queryArgs.MaxItems = m_Controller.UIState.ItemSearchLimit;

            // handle the rest of the query as if it came from the controls...
            this.UISearchControl_QueryEvent(sender, queryArgs);
        }

        /// <summary>
        /// If there is a new sort situation, we need to toss out the current query
        /// and perform a new query...
        /// </summary>
        /// <param name="sender"></param>
        private void UISearchResultsControl_SortEvent(object sender)
        {
            // hmmm - let the search control fire us a new query event...
            m_Controller.UIObjects.SearchControl.ForceSearch();
        }

        #endregion

        #region ITEM REMOVE HANDLERS

        /// <summary>
        /// An item(s) removal from the library has occured...
        /// </summary>
        private void UISearchResultsControl_ItemRemoveEvent(object sender, ItemRemoveEventArgs e)
        {
            // stop any currently playing preview
            m_Controller.PreviewManager.Stop();

            // create a new delete worker
            DatabaseItemRemoveWorker worker = new DatabaseItemRemoveWorker(e);
            worker.Complete += new WorkerCompleteEventHandler(DbItemRemoveWorker_Complete);

            // add it to the queue
            m_Controller.AddWorkerToQueue(worker, true, m_rf.GetString("removingItems"));
            // The total is reduced as soon as the removal is queued, before the worker has run. If
            // the removal is cancelled or fails, the count stays low until the next background
            // count.
            this.m_totalItemCount -= e.Items.Count;
        }

        /// <summary>
        /// Event complete handler
        /// </summary>
        private void DbItemRemoveWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            // remove our complete handler...
            WorkerBase worker = (WorkerBase)sender;
            worker.Complete -= new WorkerCompleteEventHandler(DbItemRemoveWorker_Complete);

            // see if the worker was canceled...
            if (!e.WasCanceled)
            {
                // see if any exceptions were found...
                if (e.WorkerException == null)
                {
                    // remove worked, re-query the UI to reflect the change
                    m_Controller.UIObjects.SearchControl.ForceSearch();
                }
                else
                {
                    HandleWorkerException(worker, e.WorkerException);
                }
            }
        }

        #endregion

        #region SELECTION CHANGED HANDLER

        /// <summary>
        /// A (potentially new) selection has occured - update the UI.
        /// </summary>
        private void UISearchResultsControl_SelectionChangedEvent(object sender, SelectionChangedEventArgs e)
        {
            // send it to the right controls...
            if (e.ItemList.Count > 0)
            {
                IItem item = (IItem)e.ItemList[0];
                m_Controller.UIObjects.ProductControl.Product = item.Product;
            }
            else
            {
                m_Controller.UIObjects.ProductControl.Product = null;
            }

            m_Controller.UIObjects.PropertiesControl.SelectedItemsChanged(e.ItemList);

            // notify the preview manager that the list of previewable items
            // has changed
            m_Controller.PreviewManager.SetPreviewItems(e.ItemList);
        }

        #endregion

        #region Activate / Deactive Control

        /// <summary>
        /// Both controls are null-checked because the UI objects may not have been created when
        /// activation changes.
        /// </summary>
        public void ApplicationActivate(bool hasActivated)
        {
            if (null != m_Controller.UIObjects.SearchResultsControl)
                m_Controller.UIObjects.SearchResultsControl.ApplicationActivate(hasActivated);

            if (null != m_Controller.UIObjects.SearchControl)
                m_Controller.UIObjects.SearchControl.ApplicationActivate(hasActivated);
        }

        #endregion

        /// <summary>
        /// OnLayout - keeps the right splitter from overlapping the left one.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // If the left splitter's right edge passes the start of the right splitter, the right
            // one is moved over. Its split position is reduced by the same overlap, so the right
            // pane gives up that space. Example: the left edge ends at 510 and the right splitter
            // starts at 500, so the right splitter moves to 510 and SplitPosition shrinks by 10.
            int leftSplitterRight = hotSplitter1.Location.X + hotSplitter1.Width;
            if (leftSplitterRight > hotSplitter2.Location.X)
            {
                int overlap = leftSplitterRight - hotSplitter2.Location.X;
                hotSplitter2.Location = new Point(leftSplitterRight, hotSplitter2.Location.Y);
                hotSplitter2.SplitPosition -= overlap;
            }
        }

        #region Explicit UI Modification Methods

        /// <summary>
        /// Called to "animate" the properties panel...
        /// </summary>
        public void ShowProperties()
        {
            // The properties pane slides open to a third of the control's width, whatever width it
            // had before.
            hotSplitter2.SlideToSplitPosition(Width / 3);
        }

        #endregion

        #region Forward / Back handler.

        /// <summary>
        /// A query event came from the Forward / Back handler...
        /// </summary>
        private void ForwardBack_QueryEvent(object sender, ForwardBackQueryEventArgs e)
        {
            // restore the search state
            m_Controller.UIObjects.SearchControl.RestoreSearchUIState(e.bundle.SearchUIStateData);
            m_Controller.UIObjects.SearchControl.RestoreAdvancedEditors(e.bundle.AdvancedEditorsStateData);
            m_Controller.UIObjects.SearchControl.SyncTreeToQuery(e.bundle.QueryArgs);

            // The forward/back manager is passed as the sender. That is what keeps this replay
            // from being recorded as a new history entry.
            UISearchControl_QueryEvent(sender, e.bundle.QueryArgs);
        }

        #endregion

        public void SetLibraryOpenLook(bool libraryOpenLook)
        {
            // Repeated calls with the same value do nothing. Without this guard, closing twice
            // would save the closed-look zeros over the real layout.
            if (m_libraryOpenLook != libraryOpenLook)
            {
                m_libraryOpenLook = libraryOpenLook;
                // Reopening restores the positions that were saved when the library was closed.
                // This relies on m_mainControlState having been loaded in OnLoad.
                if (m_libraryOpenLook)
                {
                    //go back the previous "Library Open" looks
                    SuspendLayout();

                    hotSplitter1.SplitPosition = m_mainControlState.SplitterLeftPosition;
                    hotSplitter2.SplitPosition = m_mainControlState.SplitterRightPosition;
                    hotSplitter1.Visible = true;
                    hotSplitter2.Visible = true;
                    uiMainLeftControl1.Visible = true;
                    uiMainRightControl1.Visible = true;

                    ResumeLayout();
                }
                else
                {
                    //save the changes that were made to the "Library Open" look
                    m_mainControlState.SplitterLeftPosition = this.hotSplitter1.SplitPosition;
                    m_mainControlState.SplitterRightPosition = this.hotSplitter2.SplitPosition;
                    m_mainControlState.Save(MediaMgrController.GetInstance().HostAppConfigMgr);

                    //setup "Library Close" looks
                    SuspendLayout();

                    // Both side panes are collapsed and hidden. Only the center control stays
                    // visible while no library is open.
                    hotSplitter1.SplitPosition = 0;
                    hotSplitter2.SplitPosition = 0;
                    hotSplitter1.Visible = false;
                    hotSplitter2.Visible = false;
                    uiMainLeftControl1.Visible = false;
                    uiMainRightControl1.Visible = false;

                    ResumeLayout();
                }
            }
        }
    }
}
