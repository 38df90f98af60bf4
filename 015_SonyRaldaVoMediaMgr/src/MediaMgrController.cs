/*
 * Acts as the central object between a hosting application and the media library layers. It loads
 * two configuration repositories and starts a background worker that builds the library manager.
 * It then builds the data access managers, item manager and tag tree for whichever library is
 * active. Long-running work goes through one FIFO queue in which only the head item is ever
 * started; each worker's completion dequeues the head and starts the next. Refresh requests made
 * while workers are pending are merged and replayed once the queue drains. Library lifecycle
 * changes are announced through events, and Dispose cancels the factory worker, saves UI state and
 * pushes both configurations to permanent storage.
 */
using System;

using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.MediaMgr.UI.Resolver;
using Sony.RaldaVo.Tools;



namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// This is the main MediaMgr object factory. It tries to provide access to most of the MediaMgr object's without the hosting application needing to know about the MediaMgr data access layer and business object layer.
    /// </summary> 
    public class MediaMgrController : IDisposable
    {
        #region NotInVisualStudioDesignMode member

        /// <summary>
        /// Stays false until CreateSingleton runs, so code that constructs the controller directly,
        /// without the factory method, leaves it false.
        /// </summary>
        public static bool NotInVisualStudioDesignMode = false;

        #endregion NotInVisualStudioDesignMode member

        #region Public constants

        /// <summary>
        /// Machine-wide configuration folder: the common application data folder plus a fixed
        /// subfolder path, resolved once at type initialization and handed to both repository
        /// initializations in the constructor.
        /// </summary>
        public static readonly string ConfigDirAllUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
+ "\\Sony\\Media Manager";
        /// <summary>
        /// Per-user counterpart of ConfigDirAllUsers, built on the roaming application data folder
        /// with the same subfolder path.
        /// </summary>
        public static readonly string ConfigDirPerUser = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
+ "\\Sony\\Media Manager";
        /// <summary>
        /// The folder name comes from the resource table, so ResourceFactory must already be usable
        /// when this type is first touched.
        /// </summary>
        public static readonly string StandardMediaLibraryDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
+ "\\" + ResourceFactory.GetInstance().GetString("sonyMediaLibsFolderName");
        /// <summary>
        /// Base repository ID; the host-specific repository ID is derived from it by appending "_"
        /// and the host product number, e.g. product number 7 gives "MediaManagerConfig.3_7".
        /// </summary>
        public static readonly string MediaMgrConfigRepositoryID = "MediaManagerConfig.3";

        
        #endregion Public constants

        #region Public TagTreeEventHandler delegate

        public delegate void TagTreeEventHandler(object sender, TagTreeEventArgs e);

        #endregion Public TagTreeEventHandler delegate
        #region Public TagTreeEvent event

        /// <summary>
        /// Raised by SaveTagTree with this controller as sender and by AddNodesToTagTree with the
        /// caller-supplied object as sender; the args' Operation field tells the two apart.
        /// </summary>
        public event TagTreeEventHandler TagTreeEvent;

        #endregion Public TagTreeEvent event

        #region Public MediaLibraryOpeningHandler delegate

        public delegate void MediaLibraryOpeningHandler(object sender, EventArgs e);

        #endregion Public MediaLibraryOpeningHandler delegate

        #region Public MediaLibraryOpening event

        /// <summary>
        /// Raised both after a normal library change and after HandleFatalException has torn down
        /// the data layer, so handlers must cope with the data access properties being null.
        /// </summary>
        public event MediaLibraryOpeningHandler MediaLibraryOpening;

        #endregion Public MediaLibraryOpening event

        #region Public MediaLibraryOpenedHandler delegate

        public delegate void MediaLibraryOpenedHandler(object sender, EventArgs e);

        #endregion Public MediaLibraryOpenedHandler delegate

        #region Public MediaLibraryOpened event

        /// <summary>
        /// Raised only by MediaLibraryChanged, after MediaLibraryOpening handlers have returned.
        /// </summary>
        public event MediaLibraryOpenedHandler MediaLibraryOpened;

        #endregion Public MediaLibraryOpened event

        #region Public MediaLibraryClosingHandler delegate

        public delegate void MediaLibraryClosingHandler(object sender, EventArgs e);

        #endregion Public MediaLibraryClosingHandler delegate

        #region Public MediaLibraryClosing event

        /// <summary>
        /// Raised through FireMediaLibraryClosingEvent, which Dispose also calls while a library is
        /// still active.
        /// </summary>
        public event MediaLibraryClosingHandler MediaLibraryClosing;

        #endregion Public MediaLibraryClosing event

        #region Public MediaLibraryRefreshHandler delegate

        public delegate void MediaLibraryRefreshHandler(object sender, MediaLibraryRefreshEventArgs e);

        #endregion Public MediaLibraryRefreshHandler delegate

        #region Public MediaLibraryRefresh event

        /// <summary>
        /// Raised at the end of RefreshMediaLibrary, after the item manager and tag tree have been
        /// rebuilt for the reported changes.
        /// </summary>
        public event MediaLibraryRefreshHandler MediaLibraryRefresh;

        #endregion Public MediaLibraryRefresh event

        #region Public MediaLibraryRefreshItems event

        public delegate void MediaLibraryRefreshItemsHandler(object sender, MediaLibraryRefreshItemsArgs e);

        public event MediaLibraryRefreshItemsHandler MediaLibraryRefreshItems;

        #endregion Public MediaLibraryRefreshItems event

        #region Public WorkerQueueChangeHandler delegate

        public delegate void WorkerQueueChangeHandler(object sender, EventArgs e);

        #endregion Public WorkerQueueChangeHandler delegate

        #region Public WorkerQueueChange event

        /// <summary>
        /// Raised on every call to TryToStartNextWorker, which means on every enqueue and on every
        /// worker completion, before the next worker is chosen.
        /// </summary>
        public event WorkerQueueChangeHandler WorkerQueueChange;

        #endregion Public WorkerQueueChange event

        #region Public MediaLibraryBackupPrepHandler delegate

        public delegate void MediaLibraryBackupPrepHandler(object sender, MediaLibraryBackupPrepEventArgs e);

        #endregion Public MediaLibraryBackupPrepHandler delegate

        #region Public MediaLibraryBackupPrep event

        public event MediaLibraryBackupPrepHandler MediaLibraryBackupPrep;

        #endregion Public MediaLibraryBackupPrep event

        #region Public BeginDestroyUI event

        /// <summary>
        /// Raised only when FireBeginDestroyUIEvent is called; nothing else in this class raises
        /// it.
        /// </summary>
        public event EventHandler BeginDestroyUI;

        #endregion Public BeginDestroyUI event

        #region Static singleton implementation

        /// <summary>
        /// Null until CreateSingleton runs, so GetInstance returns null before that point.
        /// </summary>
        private static MediaMgrController singleton = null;

        /// <summary>
        /// CreateSingleton creates a singleton instance for this class
        /// </summary>
        /// <param name="hostAppID">the ID of the host application</param>
        /// <param name="resetConfig">if true, the config database will be reset to the vanilla database. Can be true if an exception was detected when loading the existing config database.</param>
        static public MediaMgrController CreateSingleton(int hostAppID, bool resetConfig)
        {
            // Each call builds a new controller and overwrites the stored reference; any earlier
            // instance is not disposed here.
            singleton = new MediaMgrController(hostAppID, resetConfig);
            MediaMgrController.NotInVisualStudioDesignMode = true;
            return singleton;
        }

        /// <summary>
        /// Gets the singleton instance of this class
        /// </summary>
        static public MediaMgrController GetInstance()
        {
            return singleton;
        }

        #endregion Static singleton implementation

        #region Ctor
        /// <summary>
        /// Created eagerly at field initialization and never replaced; UIObjects returns this same
        /// instance.
        /// </summary>
        private UIObjects m_UIObjects = new UIObjects();
        



        /// <summary>
        /// Note: A single instance of this class is created via the CreateSingleton() factory method. GetInstance() can be used to retrieve this singleton.
        /// </summary>
        public MediaMgrController(int hostAppID, bool resetConfig)
        {
            // Must instantiate this first since it's used by the Dispose method
            m_log = LogManager.GetLogger(this.GetType());


            // Set false explicitly because Dispose may run from the finally block below before the
            // constructor finishes, and it checks this flag first.
            m_isDisposed = false;
            // Becomes true only as the last step of the try block; any exception before that makes
            // the finally block run Dispose to release what was already built. Exceptions thrown
            // by Dispose are logged and swallowed, and the original exception still propagates.
            bool successful = false;

            try
            {
                // Records the constructing thread as the GUI thread; GUIThreadId exposes this
                // value for the lifetime of the object.
                m_guiThreadId = NativeWin32.GetCurrentThreadId();

                // The hidden form is passed as the first argument to every worker's Start call and
                // is disposed at the very end of Dispose.
                m_nullForm = new NullForm();

                // Must be assigned before the host repository ID is built below, because
                // HostAppProductNumber reads this field.
                m_hostApplicationID = hostAppID;

                // Starts as a wrapper around a zero handle; the host is expected to assign a real
                // owner window for the message boxes and progress dialogs shown later.
                AppFrameWindow = new Win32WindowWrapper(IntPtr.Zero);

                // Demand throws a SecurityException unless every caller holds full reflection
                // permission; Assert then stops later stack walks for reflection permission during
                // the rest of the constructor.
                ReflectionPermission reflectionPerm = new ReflectionPermission(ReflectionPermissionFlag.AllFlags);
                reflectionPerm.Demand();
                reflectionPerm.Assert();

                // Initial capacity only; the Queue grows as workers are added.
                m_workerQueue = new Queue(10);

                // Both repositories are initialized before GetInstance is called for either, and
                // resetConfig is applied to both the shared and the host-specific repository.
                ConfigMgrFactory.InitializeRepository(MediaMgrConfigRepositoryID, ConfigDirAllUsers, ConfigDirPerUser, resetConfig);
                string hostAppRepositoryId = MediaMgrConfigRepositoryID + "_" + HostAppProductNumber.ToString();
                ConfigMgrFactory.InitializeRepository(hostAppRepositoryId, ConfigDirAllUsers, ConfigDirPerUser, resetConfig);
                m_configMgrMediaManager = ConfigMgrFactory.GetInstance(MediaMgrConfigRepositoryID);
                m_configMgrHostApp = ConfigMgrFactory.GetInstance(hostAppRepositoryId);

                m_previewMgr = new PreviewMgr();
                // UI state is loaded from the shared repository and saved back to it in Dispose.
                m_UIState = UIState.Load(m_configMgrMediaManager);

                m_tagMatcher = new TagMatcher(this);
                m_forwardBackMgr = new ForwardBack();
                
                
                
                // The library manager is built on a worker rather than inline; until its
                // completion handler runs, m_libraryMgr is null and
                // IsMediaLibraryManagerConstructionInProgress reports true.
                m_mediaLibraryMgrFactoryWorker = new MediaLibraryMgrFactoryWorker(this);
                // The handler is attached before Start so a fast completion cannot be missed. This
                // worker is not placed in the worker queue, so its completion does not dequeue
                // anything.
                m_mediaLibraryMgrFactoryWorker.Complete += new WorkerCompleteEventHandler(MediaLibraryMgrFactoryWorker_Complete);
                m_mediaLibraryMgrFactoryWorker.Start(m_nullForm, null);

                successful = true;
            }
            finally
            {
                if (!successful)
                {
                    try
                    {
                        Dispose();
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("Ignoring exception during finally clause of MediaMgrController ctor", ex);
                    }
                }
            }
        }

        #endregion Ctor

        #region Public properties

        /// <summary>
        /// Owner window for every dialog this class shows; it starts as a wrapper around a zero
        /// handle.
        /// </summary>
        public IWin32Window AppFrameWindow
        {
            get { return m_appFrameWindow; }
            set { m_appFrameWindow = value; }
        }

        public IConfigMgr MediaMgrConfigMgr
        {
            get { return m_configMgrMediaManager; }
        }

        public IConfigMgr HostAppConfigMgr
        {
            get { return m_configMgrHostApp; }
        }

        #endregion Public properties

        #region Private methods

        /// <summary>
        /// Rebuilds the data layer for the active library. It requires m_libraryMgr to be set,
        /// which happens when the factory worker completes. The old layer is always disposed first,
        /// so with no active library every data field ends up null.
        /// </summary>
        private void SetupDataAccessLayer()
        {
            DisposeDataAccessLayer();

            if(m_libraryMgr.GetActiveLibrary() != null)
            {
                // The data access manager and transaction manager come back as out parameters; the
                // unit of work, item manager and tag tree root are then derived from them in that
                // order.
                m_libraryMgr.CreateDataAccessMgrs(m_libraryMgr.GetActiveLibrary(), out m_dataMgr, out m_txMgr);
            
                m_unitOfWork = m_dataMgr.GetUnitOfWork();

                m_itemMgr = ItemMgrFactory.Create(m_dataMgr,  m_txMgr);

                m_rootNode = m_itemMgr.FindTagTree();
            }
        }

        /// <summary>
        /// References are cleared and the item manager is disposed before the data access manager
        /// it was created from. It is safe to call repeatedly, because each Dispose is guarded by a
        /// null check and followed by nulling the field.
        /// </summary>
        private void DisposeDataAccessLayer()
        {
            m_rootNode = null;
            m_unitOfWork = null;
            if (m_itemMgr != null)
            {
                m_itemMgr.Dispose();
                m_itemMgr = null;
            }
            m_txMgr = null;
            if (m_dataMgr != null)
            {
                m_dataMgr.Dispose();
                m_dataMgr = null;
            }
        }

        #endregion Private methods

        #region Internal member methods

        /// <summary>
        /// Handles a switch of the active library: idle workers are cancelled first, then the data
        /// layer is rebuilt, then Opening and Opened are raised in that order. CancelAllIdleWorkers
        /// can block, pumping messages, until the queue is empty.
        /// </summary>
        public void MediaLibraryChanged()
        {
            ThrowIfDisposedAlready();

            CancelAllIdleWorkers();
            SetupDataAccessLayer();

            if(MediaLibraryOpening != null)
            {
                // The counter is raised around the handler call and lowered afterwards; since it
                // is a count, not a flag, nested raises from re-entrant handlers stack correctly.
                m_workersNotPermittedState++;
                MediaLibraryOpening(this, EventArgs.Empty);
                m_workersNotPermittedState--;
            }

            if(MediaLibraryOpened != null)
            {
                MediaLibraryOpened(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises MediaLibraryClosing inside the same counter bracket used for the other library
        /// events; with no subscribers nothing happens.
        /// </summary>
        public void FireMediaLibraryClosingEvent()
        {
            if(MediaLibraryClosing != null)
            {
                m_workersNotPermittedState++;
                MediaLibraryClosing(this, EventArgs.Empty);
                m_workersNotPermittedState--;
            }
        }

        /// <summary>
        /// The backup event args wrap the given library; the counter is not raised for this event.
        /// </summary>
        public void FireMediaLibraryBackupPrepEvent(MediaLibrary lib)
        {
            if(MediaLibraryBackupPrep != null)
            {
                MediaLibraryBackupPrepEventArgs mlBackupPrepArgs = 
                    new MediaLibraryBackupPrepEventArgs(lib);
                MediaLibraryBackupPrep(this, mlBackupPrepArgs);
            }
        }

        /// <summary>
        /// A queued item counts as pending while its worker's state is anything other than Done; an
        /// empty queue gives false.
        /// </summary>
        private bool AreWorkersPending()
        {
            foreach (WorkerQueueItem workerQueueItem in m_workerQueue)
            {
                if(workerQueueItem.Worker.State != WorkerState.Done)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only asks workers to cancel; items leave the queue later through workerBase_Complete,
        /// not here.
        /// </summary>
        private void CancelAllPendingWorkers()
        {
            foreach (WorkerQueueItem workerQueueItem in m_workerQueue)
            {
                if(workerQueueItem.Worker.State != WorkerState.Done)
                {
                    workerQueueItem.Worker.RequestCancel();
                }
            }
        }

        /// <summary>
        /// Passes the caller's list straight into the event args and raises
        /// MediaLibraryRefreshItems inside the counter bracket.
        /// </summary>
        public void RefreshItems(IList iItems)
        {
            if(MediaLibraryRefreshItems != null)
            {
                m_workersNotPermittedState++;
                MediaLibraryRefreshItems(this, new MediaLibraryRefreshItemsArgs(iItems));
                m_workersNotPermittedState--;
            }

        }

        /// <summary>
        /// Postpones a refresh while any queued worker is unfinished or an earlier refresh is
        /// already waiting, so later requests merge rather than overtake. The flush flags are ORed:
        /// a request with false followed by one with true replays with true. TryToStartNextWorker
        /// replays the merged request once the queue is empty.
        /// </summary>
        public void RequestMediaLibraryRefresh(bool flushPersistentObjects, MediaLibraryChanges changes)
        {
            if(AreWorkersPending() || m_pendingRefreshChanges != null)
            {
                m_log.Info("Postponing media library refresh due to pending workers");
                m_pendingPersistentObjectCacheFlush |= flushPersistentObjects;

                if(m_pendingRefreshChanges == null)
                {
                    // The first postponed change set is stored as given; later ones are merged
                    // into that same object with Add.
                    m_pendingRefreshChanges = changes;
                }
                else
                {
                    m_pendingRefreshChanges.Add(changes);
                }
            }
            else
            {
                RefreshMediaLibrary(flushPersistentObjects, changes);
            }
        }

        /// <summary>
        /// Requires an active library, since it uses the unit of work, item manager and data
        /// managers without null checks.
        /// </summary>
        private void RefreshMediaLibrary(bool flushPersistentObjects, MediaLibraryChanges changes)
        {
            ThrowIfDisposedAlready();
            if(m_log.IsInfoEnabled)
            {
                m_log.Info("RefreshMediaLibrary changes: " + changes.ToString());
            }

            if(flushPersistentObjects)
            {
                m_unitOfWork.FlushAll();
            }

            // Setup a new itemMgr if necessary
            if(changes.IsChanged(LibraryChange.UserDefinedPropertyTypes))
            {
                m_itemMgr.Dispose();
                m_itemMgr = ItemMgrFactory.Create(m_dataMgr,  m_txMgr);
            }

            // The cached tag tree root is reloaded only when the tag tree changed in ways flagged
            // as TagTreeOther.
            if(changes.IsChanged(LibraryChange.TagTreeOther))
            {
                m_rootNode = m_itemMgr.FindTagTree();
            }

            if(MediaLibraryRefresh != null)
            {
                m_workersNotPermittedState++;
                MediaLibraryRefresh(this, new MediaLibraryRefreshEventArgs(changes));
                m_workersNotPermittedState--;
            }
            
            // A forced search runs when the object cache was flushed or when items were added or
            // removed, the tag tree changed, or user-defined property types changed. A change set
            // holding only item property changes does not trigger one.
            if( flushPersistentObjects || changes.IsChanged(LibraryChange.ItemsAdded) || 
                changes.IsChanged(LibraryChange.ItemsRemoved) ||
                changes.IsChanged(LibraryChange.TagTreeOther) ||
                changes.IsChanged(LibraryChange.UserDefinedPropertyTypes))
            {
                if(m_forceSearchDelegate != null)
                {
                    m_forceSearchDelegate();
                }
            }
        }

        /// <summary>
        /// Callback that the host registers through SetForceSearchDelegate; RefreshMediaLibrary
        /// invokes it when the refresh conditions are met.
        /// </summary>
        public delegate void ForceSearchDelegate();

        /// <summary>
        /// Only one delegate is kept; each call replaces the previous one, and passing null turns
        /// forced searches off.
        /// </summary>
        public void SetForceSearchDelegate(ForceSearchDelegate searchDelegate)
        {
            m_forceSearchDelegate = searchDelegate;
        }

        /// <summary>
        /// Data access failures close the active library and are reported to the user. Any other
        /// exception type is passed to FatalExceptionManager.
        /// </summary>
        public void HandleFatalException(Exception e)
        {
            if(e is DataAccessException)
            {
                m_log.Error("MediaMgrController.HandleFatalException - closing the active library.", e);

                ResourceFactory rf = ResourceFactory.GetInstance();
                bool unusedDontShowAgain = false;
                MessageBoxCustom.Show(m_appFrameWindow,
                    rf.GetString("fatalMediaLibraryError"),
                    rf.GetString("msgBoxTitle"),
                    e == null ? string.Empty : e.ToString(), 
                    null,
                    ref unusedDontShowAgain,
                    MessageBoxCustomButtons.OK,
                    MessageBoxCustomIcon.Information,
                    MessageBoxCustomMode.FreeFormText);

                // Teardown order: pending workers are asked to cancel, the data layer is disposed,
                // and the library manager handles the exception. MediaLibraryOpening is then
                // raised without MediaLibraryOpened, so handlers see a state with no data layer.
                CancelAllPendingWorkers();
                DisposeDataAccessLayer();
                m_libraryMgr.HandleException(e as DataAccessException);

                if(MediaLibraryOpening != null)
                {
                    m_workersNotPermittedState++;
                    MediaLibraryOpening(this, EventArgs.Empty);
                    m_workersNotPermittedState--;
                }
            }
            else
            {
                FatalExceptionManager.HandleException(e, m_log, "MediaMgrController.HandleFatalException");
            }
        }

        /// <summary>
        /// Replaces the cached root at once. The persistSynchronously flag chooses between saving
        /// and committing on the calling thread and queuing a worker that runs the save later.
        /// TagTreeEvent fires in both cases, in the async case before the save has actually run.
        /// </summary>
        public void SaveTagTree(TagTreeNode rootNode, bool persistSynchronously)
        {
            m_rootNode = rootNode;

            if (persistSynchronously)
            {
                m_itemMgr.SaveTagTree(rootNode);
                m_unitOfWork.Commit();
            }
            else
            {
                ResourceFactory rf = ResourceFactory.GetInstance();

                // The async save gets a completion handler that turns optimistic lock failures
                // into a reload and other failures into HandleFatalException.
                DatabaseTagTreeWorker worker = new DatabaseTagTreeWorker(rootNode);
                worker.Complete += new WorkerCompleteEventHandler(DatabaseTagTreeWorker_Complete);

                AddWorkerToQueue(worker, true, rf.GetString("savingTagTree"));
            }

            if (TagTreeEvent != null)
            {
                TagTreeEventArgs tagTreeArgs = new TagTreeEventArgs();
                tagTreeArgs.Operation = TagTreeEventArgs.TreeOperation.SaveTagTree;
                TagTreeEvent(this, tagTreeArgs);
            }
        }

        /// <summary>
        /// An empty list does nothing at all, including no event. A null parent means the nodes go
        /// under the cached root. The new nodes are added to the in-memory tree first, and then a
        /// worker saves the whole tree from the root.
        /// </summary>
        public void AddNodesToTagTree(object caller, TagTreeNode treeNodeParent, IList treeNodesInsert)
        {
            ThrowIfDisposedAlready();

            if (treeNodesInsert.Count > 0)
            {
                if (treeNodeParent == null)
                {
                    treeNodeParent = m_rootNode;
                }

                foreach (TagTreeNode newNode in treeNodesInsert)
                {
                    treeNodeParent.Nodes.Add(newNode);
                }

                ResourceFactory rf = ResourceFactory.GetInstance();

                // The worker saves m_rootNode, the whole tree, even when the new nodes went under
                // a deeper parent. No completion handler is attached here, so failures are not
                // routed to the lock or fatal handlers.
                DatabaseTagTreeWorker worker = new DatabaseTagTreeWorker(m_rootNode);
                AddWorkerToQueue(worker, true, rf.GetString("savingTagTree"));

                if (TagTreeEvent != null)
                {
                    TagTreeEventArgs tagTreeArgs = new TagTreeEventArgs();

                    tagTreeArgs.Operation = TagTreeEventArgs.TreeOperation.NewNodes;
                    tagTreeArgs.ParentNode = treeNodeParent;
                    tagTreeArgs.NewNodes = treeNodesInsert;
                    TagTreeEvent(caller, tagTreeArgs);
                }
            }
        }

        /// <summary>
        /// Uses the two-argument worker constructor, which has no value to write; it shares the
        /// completion handler with SetPropertyForItemsUsingWorker.
        /// </summary>
        public void DeletePropertyForItemsUsingWorker(ICollection items, PropertyType propertyType)
        {
            ThrowIfDisposedAlready();

            DatabaseItemPropSetWorker worker = new DatabaseItemPropSetWorker(items, propertyType);
            worker.Complete += new WorkerCompleteEventHandler(SetItemProperty_Complete);

            AddWorkerToQueue(worker, true, ResourceFactory.GetInstance().GetString("savingProperties"));
        }

        /// <summary>
        /// Same queuing as the delete variant but passes newValue to the worker; plexiglass is
        /// requested in both.
        /// </summary>
        public void SetPropertyForItemsUsingWorker(ICollection items, PropertyType propertyType, object newValue)
        {
            ThrowIfDisposedAlready();

            DatabaseItemPropSetWorker worker = new DatabaseItemPropSetWorker(items, propertyType, newValue);
            worker.Complete += new WorkerCompleteEventHandler(SetItemProperty_Complete);

            AddWorkerToQueue(worker, true, ResourceFactory.GetInstance().GetString("savingProperties"));
        }

        /// <summary>
        /// Runs before workerBase_Complete, because AddWorkerToQueue subscribes the queue handler
        /// after the caller's own handler, and multicast delegates run in subscription order. So
        /// when it requests a refresh the item is still queued; if it still counts as pending, the
        /// refresh waits until the queue drains.
        /// </summary>
        private void SetItemProperty_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerBase = (WorkerBase) sender;
            workerBase.Complete -= SetItemProperty_Complete;

            if (e.WorkerException != null)
            {
                if (e.WorkerException is OptimisticLockException)
                {
                    HandleOptimisticLockException(e.WorkerException as OptimisticLockException);
                }
                else
                {
                    HandleFatalException(e.WorkerException);
                }
            }
            else
            {
                MediaLibraryChanges mediaLibraryChanges = 
                    new MediaLibraryChanges(LibraryChange.ItemProperties);
                // On success only item properties are reported as changed and the cache is not
                // flushed, so RefreshMediaLibrary triggers no forced search for this change.
                RequestMediaLibraryRefresh(false, mediaLibraryChanges);
            }
        }
        
        /// <summary>
        /// Warns the user and then asks for a full refresh with a cache flush, so the stale objects
        /// that caused the conflict are reloaded.
        /// </summary>
        public void HandleOptimisticLockException(OptimisticLockException ex)
        {
            ResourceFactory rf = ResourceFactory.GetInstance();

            MessageBoxCustom.Show(m_appFrameWindow,
                rf.GetString("optimisticLockViolation"), rf.GetString("msgBoxTitle"),
                MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Warning);

            RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
        }

        /// <summary>
        /// Casts the low 16 bits of the host ID to HostProductNumber and returns true for two
        /// specific members of that enum.
        /// </summary>
        public bool IsVegas
        {
            get
            {
                HostProductNumber hpn = (HostProductNumber)this.HostAppProductNumber;
                return HostProductNumber.Vegas6 == hpn || HostProductNumber.Vegas7 == hpn;
            }
        }

        /// <summary>
        /// Same test as IsVegas against two other HostProductNumber members.
        /// </summary>
        public bool IsACID
        {
            get
            {
                HostProductNumber hpn = (HostProductNumber)this.HostAppProductNumber;
                return HostProductNumber.ACID5 == hpn || HostProductNumber.ACIDPro6 == hpn;
            }
        }

        #endregion Internal member methods

        #region Public member methods


        /// <summary>
        /// Keeps only the low 16 bits of the host application ID, e.g. 0x00030007 gives 7. The
        /// default field value of -1 would give 0xFFFF, which is 65535.
        /// </summary>
        public int HostAppProductNumber
        {
            get
            {
                return m_hostApplicationID & 0xffff;
            }
        }

        /// <summary>
        /// Null while no library is active or after the data layer has been torn down.
        /// </summary>
        public TagTreeNode RootTagNode {
            get { return m_rootNode; }

        }
	
        public IItemMgr ItemManager
        {
            get { return m_itemMgr; }
        }

        public IDataAccessMgr DataManager
        {
            get { return m_dataMgr; }
        }

        public IUnitOfWork UnitOfWork
        {
            get { return m_unitOfWork; }
        }

        /// <summary>
        /// True from construction until the factory worker's completion handler clears the field,
        /// whether the worker succeeded, failed or was cancelled.
        /// </summary>
        public bool IsMediaLibraryManagerConstructionInProgress
        {
            get { return m_mediaLibraryMgrFactoryWorker != null; }
        }

        /// <summary>
        /// Null until the factory worker completes successfully, and again after Dispose.
        /// </summary>
        public IMediaLibraryMgr MediaLibraryManager
        {
            get { return m_libraryMgr; }
        }

        public IPreviewMgr PreviewManager
        {
            get { return m_previewMgr; }
        }

        public UIState UIState
        {
            get { return m_UIState; }
        }

        public uint GUIThreadId
        {
            get { return m_guiThreadId; }
        }

        /// <summary>
        /// This get's the one-per-lifetime tag matcher that will try to find text matches for
        /// directory names in the format of vegas scenes having your wife's name: "2003 Vacation".
        /// </summary>
        public TagMatcher TagMatcher
        {
            get { return m_tagMatcher; }
        }

        /// <summary>
        /// Built on first access and cached for the lifetime of the controller, so changes to the
        /// host's extension list later on are not seen.
        /// </summary>
        public IList MediaFileExtensions
        {
            get
            {
                if (m_mediaFileExtensions == null) m_mediaFileExtensions = GetFileExtensions();
                return m_mediaFileExtensions;
            }
        }


        /// <summary>
        /// Runs its body only once, guarded by m_isDisposed, which is set only at the end. Steps
        /// run in this order: cancel the factory worker, raise Closing for an active library, save
        /// UI state, dispose the data and library managers, push both configurations, dispose the
        /// hidden form.
        /// </summary>
        public void Dispose()
        {
            if (!m_isDisposed)
            {
                if (m_mediaLibraryMgrFactoryWorker != null)
                {
                    // After the cancel request and wait, the loop pumps messages until the
                    // completion handler has set the field to null. So it depends on that handler
                    // being delivered while DoEvents runs.
                    m_mediaLibraryMgrFactoryWorker.RequestCancel();
                    m_mediaLibraryMgrFactoryWorker.WaitUntilDone();

                    while (m_mediaLibraryMgrFactoryWorker != null)
                    {
                        Application.DoEvents();
                    }
                }
                
                if (m_libraryMgr != null)
                {
                    // Make sure we save the config for the last active media library
                    if(m_libraryMgr.GetActiveLibrary() != null)
                    {
                        FireMediaLibraryClosingEvent();
                    }
                }

                // UI state goes back into the shared repository before that repository is pushed
                // to permanent storage below.
                if(m_UIState != null)
                {
                    m_UIState.Save(MediaMgrConfigMgr);
                }

                if (m_dataMgr != null)
                {
                    m_dataMgr.Dispose();
                    m_dataMgr = null;
                }

                if (m_libraryMgr != null)
                {
                    m_libraryMgr.Dispose();
                    m_libraryMgr = null;
                }
                
                // Each push has its own try block, so a failure saving the host configuration is
                // logged and does not stop the shared configuration from being saved.
                try
                {
                    HostAppConfigMgr.PushToPermanentStorage();
                }
                catch (Exception e)
                {
                    m_log.Error("Exception occurred while trying to save host app config to permanent storage.", e);
                }

                try
                {
                    MediaMgrConfigMgr.PushToPermanentStorage();
                }
                catch (Exception e)
                {
                    m_log.Error("Exception occurred while trying to save media mgr config to permanent storage.", e);
                }

                m_nullForm.Dispose();
                m_nullForm = null;

                m_isDisposed = true;
            }
        }

        #endregion Public member methods

        #region Package protection/private members

        /// <summary>
        /// Null until SetForceSearchDelegate is called; RefreshMediaLibrary checks for null before
        /// invoking it.
        /// </summary>
        private ForceSearchDelegate m_forceSearchDelegate = null;
        
        private IMediaLibraryMgr m_libraryMgr = null;
        
        /// <summary>
        /// These four fields are created together by SetupDataAccessLayer and cleared together by
        /// DisposeDataAccessLayer; all are null while no library is active.
        /// </summary>
        private IItemMgr m_itemMgr = null;
        private IDataAccessMgr m_dataMgr = null;
        private ITxMgr m_txMgr = null;
        private IUnitOfWork m_unitOfWork = null;

        private IWin32Window m_appFrameWindow;

        private IPreviewMgr m_previewMgr = null;
        private UIState m_UIState = null;
        /// <summary>
        /// The constructor overwrites this; the -1 default only matters if HostAppProductNumber
        /// were read earlier.
        /// </summary>
        private int m_hostApplicationID = -1;
        private TagTreeNode m_rootNode = null;
        /// <summary>
        /// Lazy cache for MediaFileExtensions; null means not computed yet.
        /// </summary>
        private IList m_mediaFileExtensions = null;

        private bool m_isDisposed;

        private readonly uint m_guiThreadId;
        private ILog m_log = null;

        /// <summary>
        /// Guard called at the start of most public operations. The message is passed through
        /// ResourceFactory.UT before the MediaMgrException is thrown.
        /// </summary>
        void ThrowIfDisposedAlready()
        {
            if (m_isDisposed)
            {
                string message = ResourceFactory.UT("MediaMgrController already disposed!");
                throw new MediaMgrException(message);
            }
        }

        /// <summary>
        /// Builds the scan pattern list from the host's extension strings. Each string is split on
        /// ';'. "*.*" is dropped, and a pattern is dropped when it starts with one already kept, so
        /// order matters: "*.mp" then "*.mp3" keeps one pattern, but "*.mp3" then "*.mp" keeps
        /// both.
        /// </summary>
        private IList GetFileExtensions()
        {
            IFileIOHost fileIOHost = AssemblyLoad.GetInstance().IFileIOHost;

            string[] mediaManagerExt = null;
            string[] unSupportedExt = null;
            fileIOHost.GetFileExtensionInfo(out mediaManagerExt, out unSupportedExt);

            // When the host supplies no list, an empty list is returned and cached, so media scans
            // get no extensions.
            if (mediaManagerExt != null)
            {
                // The capacity guesses about four patterns per host string; it is only a starting
                // size.
                ArrayList extensions = new ArrayList(mediaManagerExt.Length * 4);

                char[] separator = {';'};
                for (int i = 0; i < mediaManagerExt.Length; i++)
                {
                    string[] extensionList = mediaManagerExt[i].Split(separator);
                    foreach (string extension in extensionList)
                    {
                        bool ignore = false;

                        if(extension == ("*.*"))
                        {
                            m_log.Info("Ignoring scan extension " + extension + " because it is too inclusive.");
                            ignore = true;
                        }
                        else
                        {
                            foreach (string addedExtension in extensions)
                            {
                                if(extension.StartsWith(addedExtension))
                                {
                                    m_log.Info("Ignoring scan extension " + extension + " because the " + addedExtension + " will find those files already.");
                                    ignore = true;
                                    break;
                                }
                            }
                        }

                        if(!ignore)
                        {
                            extensions.Add(extension);
                            m_log.Info("Media scan extension: " + extension);
                        }
                    }
                }

                return extensions;
            }

            return new ArrayList(0 /*initial capacity*/);
        }

        /// <summary>
        /// Returns the head of the queue, which is the only item TryToStartNextWorker starts, or
        /// null when the queue is empty.
        /// </summary>
        public WorkerQueueItem GetActiveWorker()
        {
            ThrowIfDisposedAlready();

            WorkerQueueItem result = null;

            if (m_workerQueue.Count > 0)
            {
                result = (WorkerQueueItem) m_workerQueue.Peek();
            }

            return result;
        }

        /// <summary>
        /// Asks every idle-priority worker to cancel and notes whether any other kind is queued. If
        /// none is, it blocks, pumping messages with a 1 ms sleep, until workerBase_Complete has
        /// emptied the queue. With an empty queue it returns at once.
        /// </summary>
        public void CancelAllIdleWorkers()
        {
            bool mandatoryWorkersHaveBeenFound = false;
            
            foreach (WorkerQueueItem workerItem in m_workerQueue)
            {
                if(workerItem.Priority == WorkerQueueItem.WorkerPriority.Idle)
                {
                    workerItem.Worker.RequestCancel();
                }
                else
                {
                    mandatoryWorkersHaveBeenFound = true;
                }
            }

            if (!mandatoryWorkersHaveBeenFound)
            {
                // If there aren't any "mandatory" workers, then we don't get the worker completion event
                // to decrement the queue, so we have to do it here.                
                while(m_workerQueue.Count > 0)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1);
                }
            }
        }

        /// <summary>
        /// Like AddWorkerToQueue but marks the item Idle with no plexiglass, which lets
        /// CancelAllIdleWorkers and TryToStartNextWorker cancel it in favour of normal work.
        /// </summary>
        public void AddIdleWorkerToQueue(WorkerBase workerBase, string statusText)
        {
            ThrowIfDisposedAlready();

            m_log.Info("Adding " + workerBase.GetType().FullName + " to worker queue.");

            // The queue's completion handler is subscribed after any handler the caller attached
            // earlier, so the caller's handler runs first and the item is still queued while it
            // runs.
            workerBase.Complete += new WorkerCompleteEventHandler(workerBase_Complete);

            WorkerQueueItem workerItem = new WorkerQueueItem();

            workerItem.Worker = workerBase;
            workerItem.StatusText = statusText;
            workerItem.NeedsPlexiglass = false;
            workerItem.Priority = WorkerQueueItem.WorkerPriority.Idle;

            m_workerQueue.Enqueue(workerItem);

            TryToStartNextWorker();
        }

        /// <summary>
        /// Enqueues at Normal priority and immediately tries to start the head; the new worker only
        /// starts at once if the queue was empty.
        /// </summary>
        public void AddWorkerToQueue(WorkerBase workerBase, bool needsPlexiglass, string statusText)
        {
            ThrowIfDisposedAlready();

            m_log.Info("Adding " + workerBase.GetType().FullName + " to worker queue.");

            workerBase.Complete += new WorkerCompleteEventHandler(workerBase_Complete);

            WorkerQueueItem workerItem = new WorkerQueueItem();

            workerItem.Worker = workerBase;
            workerItem.StatusText = statusText;
            workerItem.NeedsPlexiglass = needsPlexiglass;
            workerItem.Priority = WorkerQueueItem.WorkerPriority.Normal;

            m_workerQueue.Enqueue(workerItem);

            TryToStartNextWorker();
        }

        /// <summary>
        /// Blocks the caller while pumping its message queue, sleeping 1 ms per pass, until every
        /// queued worker has completed and been dequeued. With an empty queue it returns
        /// immediately.
        /// </summary>
        public void WaitForWorkerQueueToEmpty()
        {
            while(m_workerQueue.Count > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The head item is always the one chosen. If the head is idle and any later item is not,
        /// the idle head is asked to cancel so its completion moves the queue on. For example, with
        /// a running idle A followed by normal B, A gets RequestCancel, and B starts when A's
        /// completion dequeues A.
        /// </summary>
        void TryToStartNextWorker()
        {
            m_log.Info("Controller firing WorkerQueueChange event");
            if(WorkerQueueChange != null)
                WorkerQueueChange (this, EventArgs.Empty);

            if (m_workerQueue.Count > 0)
            {
                // Get the first enqueued item
                WorkerQueueItem workerQueueItem = null;
                foreach (WorkerQueueItem wqi in m_workerQueue)
                {
                    if (workerQueueItem == null)
                    {
                        workerQueueItem = wqi;
                        if(workerQueueItem.Priority != WorkerQueueItem.WorkerPriority.Idle)
                        {
                            // A normal-priority head stops the scan immediately, so idle items
                            // queued behind it are left alone.
                            break; // leave the worker in workerQueueItem only if it is not an idle worker
                        }
                    }
                    else if (wqi.Priority != WorkerQueueItem.WorkerPriority.Idle)
                        workerQueueItem.Worker.RequestCancel();

                }
                // Only start the worker if it hasn't been started yet.
                if (workerQueueItem.Worker.State == WorkerState.NotStarted)
                {
                    m_log.Info("Controller about to start worker " + workerQueueItem.Worker.GetType().FullName);
                    workerQueueItem.Worker.Start(m_nullForm, null);
                }
            }
            else if (m_pendingRefreshChanges != null)
            {
                // The pending fields are copied and cleared before the replay, so
                // RequestMediaLibraryRefresh does not see its own stored request and postpone it
                // again.
                bool pendingPersistentObjectCacheFlush = m_pendingPersistentObjectCacheFlush;
                m_pendingPersistentObjectCacheFlush = false;
                
                MediaLibraryChanges postponedChanges = m_pendingRefreshChanges;
                m_pendingRefreshChanges = null;

                m_log.Info("Clearing out postponed media library refresh now that workers are done.");

                RequestMediaLibraryRefresh(pendingPersistentObjectCacheFlush, postponedChanges);
            }
        }


        private Queue m_workerQueue = null;
        private NullForm m_nullForm = null;
        /// <summary>
        /// Raised and lowered around every event raise except the backup event; it is only ever
        /// changed here, not read.
        /// </summary>
        private int m_workersNotPermittedState = 0;
        // 0 means normal operation.
        // Non-zero means the code is executing within a call to one of the user defined
        // events and that code in turn called RequestRefresh which is not permitted because
        // the Media Library has not been completely reopened and has no plexiglass installed.

        private bool m_pendingPersistentObjectCacheFlush = false;
        /// <summary>
        /// Null means no refresh is waiting; while it holds a value, every new refresh request is
        /// merged into it instead of running.
        /// </summary>
        private MediaLibraryChanges m_pendingRefreshChanges = null;

        #endregion Package protection/private members

        #region workerBase_Complete

        /// <summary>
        /// Removes the head item without checking that it belongs to the finishing worker. This
        /// relies on only the head ever being started, so completions arrive in queue order.
        /// Dequeuing then starting the next worker also replays any postponed refresh once the
        /// queue is empty.
        /// </summary>
        void workerBase_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerBase = (WorkerBase) sender;
            workerBase.Complete -= workerBase_Complete;
          
            WorkerQueueItem workerItem = (WorkerQueueItem) m_workerQueue.Dequeue();
            
            TryToStartNextWorker();
        }

        #endregion workerBase_Complete



        #region Public custom methods

        #region SavePropertiesToFiles

        /// <summary>
        /// Offline items are resolved first. The host, if it offers the second host interface, is
        /// told that metadata updating begins and ends. The End call is in a finally so it runs
        /// even if queuing or the dialog throws.
        /// </summary>
        public void SavePropertiesToFiles(IList items) 
        {
            OfflineMediaResolver resolver = new OfflineMediaResolver();
            items = resolver.ResolveItems(items);

            if (AssemblyLoad.GetInstance().IGeneralHost2 != null)
                AssemblyLoad.GetInstance().IGeneralHost2.UpdatingMediaMetaBegin();
            try
            {
                ResourceFactory rf = ResourceFactory.GetInstance();

                string progressText = rf.GetString("propertyUpdateWorkerStatus");
                FilePropertyUpdateWorker filePropWorker = new FilePropertyUpdateWorker(this, items);
                filePropWorker.Complete += new WorkerCompleteEventHandler(SavePropsWorker_Complete);
                // Queued without plexiglass because the modal progress dialog below blocks the
                // user interface instead; the dialog is tied to the same worker so its cancel
                // button can stop it.
                AddWorkerToQueue(filePropWorker, false, progressText);

                string cancelText = rf.GetString("savePropsToFiles.CancelButtonText");
                using(GenericProgress progressDialog = new GenericProgress(filePropWorker, progressText, cancelText))
                {
                    // ShowDialog does not return until the dialog closes, so the End notification
                    // in the finally block follows the end of the progress display.
                    progressDialog.ShowDialog(AppFrameWindow);
                }
            }
            finally 
            {
                if (AssemblyLoad.GetInstance().IGeneralHost2 != null)
                    AssemblyLoad.GetInstance().IGeneralHost2.UpdatingMediaMetaEnd();
            }        
        }

        /// <summary>
        /// Reports up to four failure categories, each in a separate warning box that lists the
        /// affected paths one per line. Categories that are null or empty are skipped, and args of
        /// any other type produce no message at all.
        /// </summary>
        private void SavePropsWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerBase = (WorkerBase) sender;
            workerBase.Complete -= SavePropsWorker_Complete;

            FilePropertyUpdateCompleteEventArgs filePropComplete = e as FilePropertyUpdateCompleteEventArgs;

            if (filePropComplete != null)
            {
                if(filePropComplete.FileOpenFilePaths != null && filePropComplete.FileOpenFilePaths.Count > 0)
                {
                    // The buffer is sized at 180 characters per path, e.g. 3 paths reserve 540; it
                    // grows if needed.
                    StringBuilder sb = new StringBuilder(filePropComplete.FileOpenFilePaths.Count * 180);
                    foreach(string result in filePropComplete.FileOpenFilePaths)
                    {
                        sb.Append(result);
                        sb.Append("\r\n");
                    }

                    ResourceFactory rf = ResourceFactory.GetInstance();
                    bool unused = false;
                    MessageBoxCustom.Show(AppFrameWindow,
                        rf.GetString("savePropFileOpenFailure"),
                        rf.GetString("msgBoxTitle"),
                        sb.ToString(),
                        string.Empty,
                        ref unused,
                        MessageBoxCustomButtons.OK,
                        MessageBoxCustomIcon.Warning,
                        MessageBoxCustomMode.FreeFormText);
                }

                if(filePropComplete.ReadOnlyFilePaths != null && filePropComplete.ReadOnlyFilePaths.Count > 0)
                {
                    StringBuilder sb = new StringBuilder(filePropComplete.ReadOnlyFilePaths.Count * 180);
                    foreach(string result in filePropComplete.ReadOnlyFilePaths)
                    {
                        sb.Append(result);
                        sb.Append("\r\n");
                    }

                    ResourceFactory rf = ResourceFactory.GetInstance();
                    bool unused = false;
                    MessageBoxCustom.Show(AppFrameWindow,
                        rf.GetString("savePropReadOnlyFailure"),
                        rf.GetString("msgBoxTitle"),
                        sb.ToString(),
                        string.Empty,
                        ref unused,
                        MessageBoxCustomButtons.OK,
                        MessageBoxCustomIcon.Warning,
                        MessageBoxCustomMode.FreeFormText);
                }

                if(filePropComplete.UnsupportedFormatPaths != null && filePropComplete.UnsupportedFormatPaths.Count > 0)
                {
                    StringBuilder sb = new StringBuilder(filePropComplete.UnsupportedFormatPaths.Count * 180);
                    foreach(string result in filePropComplete.UnsupportedFormatPaths)
                    {
                        sb.Append(result);
                        sb.Append("\r\n");
                    }

                    ResourceFactory rf = ResourceFactory.GetInstance();
                    bool unused = false;
                    MessageBoxCustom.Show(AppFrameWindow,
                        rf.GetString("savePropUnsupportedFormatFailure"),
                        rf.GetString("msgBoxTitle"),
                        sb.ToString(),
                        string.Empty,
                        ref unused,
                        MessageBoxCustomButtons.OK,
                        MessageBoxCustomIcon.Warning,
                        MessageBoxCustomMode.FreeFormText);
                }

                if(filePropComplete.FailedFilePaths != null && filePropComplete.FailedFilePaths.Count > 0)
                {
                    StringBuilder sb = new StringBuilder(filePropComplete.FailedFilePaths.Count * 180);
                    foreach(string result in filePropComplete.FailedFilePaths)
                    {
                        sb.Append(result);
                        sb.Append("\r\n");
                    }

                    ResourceFactory rf = ResourceFactory.GetInstance();
                    bool unused = false;
                    MessageBoxCustom.Show(AppFrameWindow,
                        rf.GetString("savePropGenericFailure"),
                        rf.GetString("msgBoxTitle"),
                        sb.ToString(),
                        string.Empty,
                        ref unused,
                        MessageBoxCustomButtons.OK,
                        MessageBoxCustomIcon.Warning,
                        MessageBoxCustomMode.FreeFormText);
                }
            }
        }

        #endregion SavePropertiesToFiles

        #region DatabaseTagTreeWorker_Complete

        /// <summary>
        /// Cancelled runs are ignored even if they carry an exception; otherwise lock conflicts
        /// trigger a reload and all other failures go to HandleFatalException.
        /// </summary>
        void DatabaseTagTreeWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerBase = (WorkerBase) sender;
            workerBase.Complete -= DatabaseTagTreeWorker_Complete;

            if (!e.WasCanceled && e.WorkerException != null)
            {
                if (e.WorkerException is OptimisticLockException)
                {
                    HandleOptimisticLockException(e.WorkerException as OptimisticLockException);
                }
                else
                {
                    HandleFatalException(e.WorkerException);
                }
            }
        }

        #endregion DatabaseTagTreeWorker_Complete

        #region Public HandleFileDrop

        /// <summary>
        /// The drop effect is set to Copy before anything is checked. Drags that come from the
        /// active library, recognised by a matching unique ID or, when no ID is present, by the
        /// smart items format, are ignored. Other file drops are scanned into the active library.
        /// With no active library the user is warned instead.
        /// </summary>
        public void HandleFileDrop(DragEventArgs e)
        {
            ResourceFactory rf = ResourceFactory.GetInstance();
            e.Effect = DragDropEffects.Copy;

            if (e.Data != null)
            {
                // if we are dragging an item from the library views
                // and we are within the same library to which we are dragging, ignore
                if(MediaLibraryManager.GetActiveLibrary() != null)
                {
                    bool isLocalLibraryDataObject = false;
                    if(e.Data.GetDataPresent("MediaLibraryUniqueID"))
                    {
                        string uniqueIDStr = MediaLibraryManager.GetActiveLibrary().UniqueID;
                        string dataStr   = (string) e.Data.GetData("MediaLibraryUniqueID");
                        isLocalLibraryDataObject = (dataStr == uniqueIDStr);
                    } 
                    else
                    {
                        isLocalLibraryDataObject = e.Data.GetDataPresent("Sony.RaldaVo.MediaMgr.SmartItems");
                    }
                    
                    if(!isLocalLibraryDataObject)
                    {
                        // Every dropped path becomes a FolderInfo with 0 as its second argument,
                        // the same form AddMediaToCurrentLibrary uses.
                        string[] files = (string[]) e.Data.GetData(DataFormats.FileDrop);
                        IList list = new ArrayList(files.Length);
                        for (int index = 0; index < files.Length; index++)
                        {
                            FolderInfo info = new FolderInfo(files[index], 0);
                            list.Add(info);
                        }

                        ItemFactoryCreateParams itemFactoryCreateParams = new ItemFactoryCreateParams();
                        itemFactoryCreateParams.AllowAudio	= true;
                        itemFactoryCreateParams.AllowVideo	= true;
                        itemFactoryCreateParams.AllowImage	= true;
                        itemFactoryCreateParams.AllowMIDI	= true;
                        itemFactoryCreateParams.IncludeUserDefinedProps = this.UIState.AddMediaMgrChunk;

                        FileScanWorker fileWorker = new FileScanWorker(list, this,
                            MediaFileExtensions, itemFactoryCreateParams, true, true, this.UIState.AutoTagFiles, false);
                        fileWorker.Complete += new WorkerCompleteEventHandler(HandleFileDrop_ScanWorker_Complete);
                        // Queued without plexiglass and shown through a modal progress dialog. The
                        // refresh requested after the dialog closes is postponed automatically if
                        // the worker is still queued.
                        AddWorkerToQueue(fileWorker, false, rf.GetString("UIScanForMedia.addingItems"));
                        using(GenericProgress xx = new GenericProgress(fileWorker,  rf.GetString("UIScanForMedia.addingItems"),
                                                                       rf.GetString("UIScanForMedia.stop")))
                        {
                            xx.ShowDialog(AppFrameWindow);
                        }
                        RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
                        
                        // Returning here skips the no-library warning, which belongs only to the
                        // branch where no library is active.
                        return;
                    }
                }
                else
                {
                    MessageBoxCustom.Show(AppFrameWindow,
                        rf.GetString("dropFileIgnored"),
                        rf.GetString("msgBoxTitle"),
                        MessageBoxCustomButtons.OK,
                        MessageBoxCustomIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Only detaches itself; the drop path requests its refresh after the modal dialog rather
        /// than here.
        /// </summary>
        void HandleFileDrop_ScanWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            FileScanWorker worker = (FileScanWorker)sender;
            worker.Complete -= HandleFileDrop_ScanWorker_Complete;
        }

        #endregion Public HandleFileDrop

        #region Public UpdateMediaInCurrentLibrary

        /// <summary>
        /// When no identity is given but an old file name is, the item is looked up by that name.
        /// If it is not found the identity stays Guid.Empty and is still passed on. The update is
        /// wrapped in a one-element list for a plexiglass-covered worker.
        /// </summary>
        public void UpdateMediaInCurrentLibrary(Guid mediaIdentity, string oldFileName, string newFileName)
        {
            if (mediaIdentity == Guid.Empty && oldFileName != null && oldFileName.Length > 0)
            {
                IItem item = m_itemMgr.FindItem(oldFileName);
                if (item != null)
                    mediaIdentity = item.UniqueId;
            }

            ItemFactoryCreateParams factoryParams = new ItemFactoryCreateParams();
            factoryParams.AllowAll();
            factoryParams.IncludeUserDefinedProps = this.UIState.AddMediaMgrChunk;

            MediaLibrary library = m_libraryMgr.GetActiveLibrary();
            IList list = new ArrayList(1);
            DatabaseItemUpdateWorker.ItemUpdateInfo info = 
                new DatabaseItemUpdateWorker.ItemUpdateInfo(mediaIdentity, newFileName);
            list.Add(info);
            DatabaseItemUpdateWorker updateWorker = new DatabaseItemUpdateWorker(library, factoryParams, list, true);
            updateWorker.Complete +=
                new WorkerCompleteEventHandler(UpdateMediaInCurrentLibrary_Complete);
            ResourceFactory rf = ResourceFactory.GetInstance();
            AddWorkerToQueue(updateWorker, true, rf.GetString("propertyUpdateWorkerStatus"));
        }

        /// <summary>
        /// Reads the exception from the worker's own CompleteEventArgs rather than the handler
        /// argument. Success or failure, it always ends with a full refresh that flushes cached
        /// objects.
        /// </summary>
        void UpdateMediaInCurrentLibrary_Complete(object sender, WorkerCompleteEventArgs e)
        {
            DatabaseItemUpdateWorker worker = (DatabaseItemUpdateWorker)sender;
            worker.Complete -= UpdateMediaInCurrentLibrary_Complete;
            if(worker.CompleteEventArgs.WorkerException != null)
            {
                m_log.Error("Updating item properties failed due to exception", worker.CompleteEventArgs.WorkerException);
                ResourceFactory rf = ResourceFactory.GetInstance();
                bool unused = false;
                MessageBoxCustom.Show(GetInstance().AppFrameWindow, 
                    rf.GetString("updatingItemsFailed"), rf.GetString("msgBoxTitle"),
                    worker.CompleteEventArgs.WorkerException.ToString(), null, 
                    ref unused, 
                    MessageBoxCustomButtons.OK, 
                    MessageBoxCustomIcon.Information, 
                    MessageBoxCustomMode.FreeFormText);

            }
            RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
        }
        #endregion Public UpdateMediaInCurrentLibrary

        #region Public AddMediaToCurrentLibrary

        /// <summary>
        /// Does nothing at all when no library is active. Unlike a file drop, it shows no progress
        /// dialog, uses plexiglass, and requests its refresh from the completion handler.
        /// </summary>
        public void AddMediaToCurrentLibrary(string[] fileAndFolderNames)
        {
            ResourceFactory rf = ResourceFactory.GetInstance();
            if (MediaLibraryManager.GetActiveLibrary() != null)
            {
                IList list = new ArrayList(fileAndFolderNames.Length);
                for (int index = 0; index < fileAndFolderNames.Length; index++)
                {
                    FolderInfo info = new FolderInfo(fileAndFolderNames[index], 0);
                    list.Add(info);
                }

                ItemFactoryCreateParams itemFactoryCreateParams = new ItemFactoryCreateParams();
                itemFactoryCreateParams.AllowAudio	= true;
                itemFactoryCreateParams.AllowVideo	= true;
                itemFactoryCreateParams.AllowImage	= true;
                itemFactoryCreateParams.AllowMIDI	= true;
                itemFactoryCreateParams.IncludeUserDefinedProps = this.UIState.AddMediaMgrChunk;

                FileScanWorker fileWorker = new FileScanWorker(list, this,
                    MediaFileExtensions, itemFactoryCreateParams, true, true, this.UIState.AutoTagFiles, false);
                fileWorker.Complete += new WorkerCompleteEventHandler(AddMediaToCurrentLibrary_ScanWorker_Complete);
                AddWorkerToQueue(fileWorker, true, rf.GetString("UIScanForMedia.addingItems"));
            }
        }

        /// <summary>
        /// Requests a full refresh with a cache flush. Since this runs before the queue handler
        /// dequeues the worker, the refresh may be postponed until the queue is empty.
        /// </summary>
        void AddMediaToCurrentLibrary_ScanWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            FileScanWorker worker = (FileScanWorker)sender;
            worker.Complete -= AddMediaToCurrentLibrary_ScanWorker_Complete;
            RequestMediaLibraryRefresh(true, MediaLibraryChanges.All);
        }

        #endregion Public AddMediaToCurrentLibrary

        #endregion Public custom methods

        public void FireBeginDestroyUIEvent()
        {
            if(this.BeginDestroyUI != null)
            {
                this.BeginDestroyUI(this, EventArgs.Empty);
            }
        }

        public System.Windows.Forms.Form NullForm
        {
            get { return m_nullForm; }
        }

        /// <summary>
        /// Clears the field first so IsMediaLibraryManagerConstructionInProgress turns false and
        /// Dispose's wait loop can end. On an exception m_libraryMgr stays null. On cancellation
        /// the manager is kept but the last active library is not reopened.
        /// </summary>
        private void MediaLibraryMgrFactoryWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase worker = (WorkerBase) sender;
            worker.Complete -= MediaLibraryMgrFactoryWorker_Complete;
            m_mediaLibraryMgrFactoryWorker = null;

            if (e.WorkerException != null)
            {
                m_log.Error("Creating the MediaLibraryMgr failed with exception.", e.WorkerException);
                return;
            }

            m_libraryMgr = (IMediaLibraryMgr) e.GenericResult;

            if (!e.WasCanceled)
            {
                m_libraryMgr.OpenLastActiveLibrary();
            }
        }

        public UIObjects UIObjects
        {
            get { return m_UIObjects; }
        }

        private MediaLibraryMgrFactoryWorker m_mediaLibraryMgrFactoryWorker = null;

        /// <summary>
        /// Created in the constructor and exposed unchanged through ForwardBackMgr.
        /// </summary>
        private ForwardBack m_forwardBackMgr = null;

        public ForwardBack ForwardBackMgr
        {
            get { return m_forwardBackMgr; }
        }

        /// <summary>
        /// This get's the one-per-lifetime tag matcher that will try to find text matches for
        /// directory names in the format of vegas scenes having your wife's name: "2003 Vacation".
        /// </summary>
        private TagMatcher m_tagMatcher = null;

        /// <summary>
        /// Shared and host-specific configuration managers, both fetched in the constructor after
        /// their repositories are initialized, and both pushed to permanent storage in Dispose.
        /// </summary>
        private IConfigMgr m_configMgrMediaManager = null;
        private IConfigMgr m_configMgrHostApp = null;

        static public readonly string REGKEYBASE = "SOFTWARE\\Sony RaldaVo\\Shared Information\\Media Manager";
    }
}
