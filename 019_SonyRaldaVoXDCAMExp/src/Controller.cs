/*
 * Acts as the central object behind the host's COM-facing explorer interface. Initialize and
 * CreateUI set up logging, configuration, skin colours, preview and UI, and Terminate saves state
 * and releases the host objects. It keeps the list of discs, which a background parser fills
 * lazily from the configured capture folders through progress events, and mirrors each disc into
 * an offline database used later to recapture media. Work runs three ways: queued workers run one
 * at a time from the head of a queue, idle workers run at once and are tracked until complete, and
 * progress-manager workers are handed to the host.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Skins;
using Sony.RaldaVo.IO;
using log4net;
using Sony.Vegas;

namespace Sony.RaldaVo.XDCAMExp
{
    /// <summary>
    /// Every call is expected on the thread that ran Initialize. Cross-thread entry points marshal
    /// their database work onto that thread through the hidden null form.
    /// </summary>
    public class Controller : IXDCAMExp, IDisposable, IWorkerQueue
    {
        /// <summary>
        /// Set on XP or newer during Initialize and overridable by SetXPThemeMode.
        /// </summary>
        private bool                            m_xpThemeMode;
        /// <summary>
        /// Read and written through ActiveDisc so that changes raise ActiveDiscChanged.
        /// </summary>
        private Disc                            m_activeDisc;
        private PreviewMgr					    m_previewMgr;
        private UIState                         m_uiState;
        private IFileIOHost                     m_fileIOHost;
        private IGeneralHost                    m_generalHost;
        private IProgManHost                    m_progManHost;
        /// <summary>
        /// Exists only between CreateUI and destruction of its window handle, so callers check it
        /// for null.
        /// </summary>
        private UIMainForm                      m_UI;
        /// <summary>
        /// Hidden form whose handle gives workers and Invoke calls a target on the thread that
        /// created it.
        /// </summary>
        private NullForm                        m_nullForm;
        private IWin32Window                    m_appFrameWindow;
        private ILog			                m_log;
        /// <summary>
        /// Holds WorkerQueueItem entries; the head is the only item TryToStartNextWorker may start,
        /// and WorkerBase_Complete removes it.
        /// </summary>
        private Queue                           m_workerQueue;
        /// <summary>
        /// Idle workers that are still running; each is removed by IdleWorkerBase_Complete, which
        /// CancelAllIdleWorkers waits on.
        /// </summary>
        private IList                           m_idleWorkers;
        /// <summary>
        /// Disc objects, unique by ID because AddDisc skips an ID already present.
        /// </summary>
        private IList                           m_discs;
        /// <summary>
        /// Starts true so that the first read of Discs launches a parse; after that only
        /// RefreshXDCAMCaptureFolders parses again.
        /// </summary>
        private bool                            m_discCaptureFoldersParseNeeded;
        /// <summary>
        /// Maps each running transfer worker to its disc, from StartDiscTransferWorker until
        /// ClipXferWorker_Complete.
        /// </summary>
        private IDictionary                     m_xferWorkerToDiscMap;
        private Sony.Vegas.Vegas                m_vegasScripting;
		/// <summary>
		/// Loaded from and saved to VersionIndependentConfigDirPerUser, not to the per-user host
		/// path.
		/// </summary>
		private OfflineDiscDatabase             m_offlineDiscDB;
        /// <summary>
        /// Captured in Initialize, not in the constructor.
        /// </summary>
        private uint                            m_tidUI;    // tid of thread we were construct on closely approximates UI thread id

        /// <summary>
        /// Set to true by every construction of a Controller; stays false while no Controller has
        /// been built.
        /// </summary>
        public static bool NotInVisualStudioDesignMode = false;

        private static string ConfigRepositoryID = "XDCAMExplorer";
        /// <summary>
        /// Filled with the host's local data path by Initialize; null until then.
        /// </summary>
        public static string ConfigDirPerUser = null;   // local
        /// <summary>
        /// A fixed subfolder of the per-user local application data folder, so the offline disc
        /// database is found at the same place whatever host data path is passed to Initialize.
        /// </summary>
        public static readonly string VersionIndependentConfigDirPerUser = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"/Sony/Vegas Pro";

        // Disc event handling
        public class DiscEventArgs : EventArgs
        {
            /// <summary>
            /// Carries the disc added or removed when DiscAdded or DiscDeleted is raised.
            /// </summary>
            public Disc Disc;

            public DiscEventArgs(Disc d)
            {
                Disc = d;
            }
        }

        public delegate void DiscEventHandler(object sender, DiscEventArgs e);  // hosts should subscribe to this
        /// <summary>
        /// Raised by AddDisc only for a disc whose ID is new.
        /// </summary>
        public event DiscEventHandler DiscAdded;    
        /// <summary>
        /// Raised by DeleteDisc and, once per disc, by RefreshXDCAMCaptureFolders.
        /// </summary>
        public event DiscEventHandler DiscDeleted;  

        public delegate void WorkerQueueChangeHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by TryToStartNextWorker before it checks the queue, so on every enqueue and every
        /// completion of a queued worker.
        /// </summary>
        public event WorkerQueueChangeHandler WorkerQueueChange;

        public event EventHandler ActiveDiscChanged;

        /// <summary>
        /// Only allocates the collections; nothing that needs the host is usable until Initialize
        /// has run.
        /// </summary>
        public Controller()
        {
            NotInVisualStudioDesignMode = true; // special setting if we're executing robots

            m_workerQueue = new Queue(10);
            m_idleWorkers = new ArrayList(5);
            m_discs = new ArrayList(10);
            m_discCaptureFoldersParseNeeded = true;
            m_xferWorkerToDiscMap = new Hashtable(3);
        }

        /// <summary>
        /// Steps run in a fixed order: exception hooks, logging, thread id, locale, hidden form,
        /// scripting object, configuration store, UI state, preview manager, host objects, offline
        /// database, skin colours, help path. The configuration repository must be initialised
        /// before UIState.Load reads it, and the general host must be stored before
        /// InitializeSkinMode queries it. The preview manager built here is handed back to the
        /// caller through paComObject.
        /// </summary>
        public void Initialize(string hostLocalDataPath, string hostCommonAppDataPath, int hostAppID, bool resetConfig, int userLCID,
                               object scriptingDomainManager, IGeneralHost ghComObject, IFileIOHost fioComObject, IProgManHost progManHostObject,
                               IPreviewHost phComObject, out IPreviewAdapter paComObject)
        {
            // Hooked first, so that exceptions raised during the rest of initialisation reach the
            // fatal log handlers.
            SetupToCatchUnhandledExceptions();

            try
            {
                // Must run before LogManager.GetLogger so the logger picks up this configuration.
                InitializeLog4Net(hostLocalDataPath);

				ConfigDirPerUser = hostLocalDataPath;
                m_log = LogManager.GetLogger( this.GetType() );
                m_tidUI = NativeWin32.GetCurrentThreadId();

                using (new XPThemeActivationContext(true))  // have to do this so message boxes look good even though we're in a managed C++ XPPS that lacks the manifest
                {
                    m_log.Info("XDCAM Explorer initialized with LCID of " + userLCID);

                    ResourceFactory.GetInstance().LCID = userLCID;
                    ResourceFactory.GetInstance().LocalizeThread();

                    m_nullForm = new NullForm();

                    // The scripting domain manager arrives as a plain object and is cast here to
                    // reach the host's scripting object.
                    DomainManager dm = scriptingDomainManager as DomainManager;
                    m_vegasScripting = dm.GetVegas();

                    Sony.RaldaVo.Kernel.ConfigMgrFactory.InitializeRepository(ConfigRepositoryID, hostCommonAppDataPath, hostLocalDataPath, resetConfig);
                    m_uiState = UIState.Load(ConfigMgrFactory.GetInstance(ConfigRepositoryID));

                    m_previewMgr = new PreviewMgr(this, phComObject);
                    m_fileIOHost = fioComObject;
                    m_generalHost = ghComObject;
                    m_progManHost = progManHostObject;

					m_offlineDiscDB = OfflineDiscDatabase.Create(VersionIndependentConfigDirPerUser);

                    if (NativeWin32.IsWinXPOrNewer())
                    {
                        m_xpThemeMode = true;
                    }

                    InitializeSkinMode();

                    HelpManager hm = HelpManager.GetInstance();
                    // A missing help file is logged and ignored; initialisation goes on without
                    // it.
                    try
                    {
                        hm.SetHelpFilePath(HelpManager.HelpFileType.Manual, HelpManager.GetHelpFilePath(HelpManager.HelpPathType.ConfigFolder, HelpManager.HelpFileType.Manual));
                    }
                    catch (Exception ex)
                    {
                        m_log.Error("Controller.Initialize() failed to find help files.", ex);
                    }

                    paComObject = m_previewMgr;
                }
            
                // Subscribed outside the theme context; Terminate removes the same handler.
                VegasApp.RulerFormatChanged += new EventHandler( HandleRulerFormatChanged );

            }
            catch (Exception ex)
            {
                m_log.Fatal("Controller.Initialize() failed with an unhandled exception.", ex);
                // Saves whatever state was created and releases host objects before the exception
                // propagates to the host.
                Terminate();    // just to make sure
                throw ex;
            }
        }

        public uint GUIThreadId
        {
            get { return m_tidUI; }
        }

        public OfflineDiscDatabase OfflineDiscDatabase
        {
            get { return m_offlineDiscDB; }
        }

        /// <summary>
        /// Looks for "&lt;product&gt;LogConfig.xml" in the host data folder, where the product name
        /// comes from the assembly's AssemblyProduct attribute. For a product "Explorer" that is
        /// "ExplorerLogConfig.xml". If the file exists, it decides everything. If not, a file
        /// appender writing to XDCAMExp.log in the same folder is set up and only Error and Fatal
        /// events are kept.
        /// </summary>
        private void InitializeLog4Net(string hostLocalDataPath)
        {
            /* 
               CAVEAT: Log4Net configuration file will always override the following logic, so don't set the module stuck with
                       trimming the leading \XdcamEx.ex path crap unless you clean out the config file permanently!
             */

            string strLogDirectory = hostLocalDataPath;
            System.Reflection.Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.Reflection.AssemblyProductAttribute attribute = (System.Reflection.AssemblyProductAttribute)System.Attribute.GetCustomAttribute(thisExe, typeof(System.Reflection.AssemblyProductAttribute));
            string strAssemblyProduct = attribute.Product;

            string strLogConfigPath = Path.Combine(strLogDirectory, String.Format("{0}LogConfig.xml", strAssemblyProduct));

            FileInfo logConfigFile = new FileInfo(strLogConfigPath);
            if (logConfigFile.Exists)
            {
                log4net.Config.XmlConfigurator.Configure(logConfigFile);
            }
            else
            {
                log4net.Layout.PatternLayout layout = new log4net.Layout.PatternLayout();
                layout.ConversionPattern = "%d [%t] %-5p %c [%x] - %m%n";
                layout.ActivateOptions();

                log4net.Appender.FileAppender fileAppender = new log4net.Appender.FileAppender();
                // Appending keeps earlier sessions' entries, and immediate flushing keeps the last
                // entries on disk if the process dies.
                fileAppender.AppendToFile = true;
                fileAppender.ImmediateFlush = true;
                fileAppender.Layout = layout;
                fileAppender.File = hostLocalDataPath + @"/XDCAMExp.log";
                fileAppender.ActivateOptions();

                log4net.Config.BasicConfigurator.Configure(fileAppender);
                log4net.Repository.ILoggerRepository thisLog = log4net.LogManager.GetRepository();
                // Without a config file this threshold drops every Info call made elsewhere in
                // this class.
                thisLog.Threshold = log4net.Core.Level.Error;	// Only Error/Fatal logging
            }

            log4net.Repository.ILoggerRepository repo = log4net.LogManager.GetRepository();
            // Added in both branches so AccessViolationException objects are logged through the
            // custom renderer.
            repo.RendererMap.Put(typeof(AccessViolationException), new Log4NetExceptionRenderer());
        }

        /// <summary>
        /// Asks the host for the colour of a system colour index and turns the 32-bit value into a
        /// Color with Color.FromArgb(int).
        /// </summary>
        Color GetHostColor(Win32COLOR colorid)
        {
            uint rgbColor = 0;
            m_generalHost.GetCustomAppColor((uint)colorid, out rgbColor);
            return Color.FromArgb((int)rgbColor);
        }

        /// <summary>
        /// When the host reports custom colours (any non-zero flag), each skin colour is copied
        /// from the host. Several skin colours share one system colour; ControlDark and
        /// ControlDarkDark both take the button shadow. Otherwise the skins fall back to their
        /// normal colours.
        /// </summary>
        void InitializeSkinMode()
        {
            uint usingCustom = 0;
            m_generalHost.GetUsingCustomAppColors(out usingCustom);

            if (usingCustom != 0)
            {
                Skins.Skins.UsingCustomColors = true;

                Skins.Skins.Colors.ButtonFace         = GetHostColor(Win32COLOR.COLOR_BTNFACE);
                Skins.Skins.Colors.ButtonHighlight    = GetHostColor(Win32COLOR.COLOR_BTNHIGHLIGHT);
                Skins.Skins.Colors.ButtonShadow       = GetHostColor(Win32COLOR.COLOR_BTNSHADOW);
                Skins.Skins.Colors.ButtonText         = GetHostColor(Win32COLOR.COLOR_BTNTEXT);
                Skins.Skins.Colors.ControlDark        = GetHostColor(Win32COLOR.COLOR_BTNSHADOW);
                Skins.Skins.Colors.ControlDarkDark    = GetHostColor(Win32COLOR.COLOR_BTNSHADOW);
                Skins.Skins.Colors.ControlLight       = GetHostColor(Win32COLOR.COLOR_3DLIGHT);
                Skins.Skins.Colors.ControlLightLight  = GetHostColor(Win32COLOR.COLOR_BTNHIGHLIGHT);
                Skins.Skins.Colors.GrayText           = GetHostColor(Win32COLOR.COLOR_GRAYTEXT);
                Skins.Skins.Colors.Highlight          = GetHostColor(Win32COLOR.COLOR_HIGHLIGHT);
                Skins.Skins.Colors.HighlightText      = GetHostColor(Win32COLOR.COLOR_HIGHLIGHTTEXT);
                Skins.Skins.Colors.MenuBackground     = GetHostColor(Win32COLOR.COLOR_MENU);
                Skins.Skins.Colors.MenuText           = GetHostColor(Win32COLOR.COLOR_MENUTEXT);
                Skins.Skins.Colors.WindowBackground   = GetHostColor(Win32COLOR.COLOR_WINDOW);
                Skins.Skins.Colors.WindowText         = GetHostColor(Win32COLOR.COLOR_WINDOWTEXT);
            }
            else
            {
                Skins.Skins.UsingCustomColors = false;
            }
        }

        /// <summary>
        /// Can be called after a partial Initialize, so each step checks its field for null. A
        /// failure while saving configuration or the offline database is logged and the release
        /// steps still run. Host COM objects are released only if they are real COM objects, and
        /// fields are nulled so a second call does nothing more.
        /// </summary>
        public void Terminate()
        {
            try
            {
                if (m_uiState != null)
                {
                    m_uiState.Save(ConfigMgrFactory.GetInstance(ConfigRepositoryID));
                }

                // Pushed even when m_uiState is null, so settings changed elsewhere still reach
                // permanent storage.
                IConfigMgr configMgr = ConfigMgrFactory.GetInstance(ConfigRepositoryID);
                if (configMgr != null)
                {
                    configMgr.PushToPermanentStorage();
                }

				if (m_offlineDiscDB != null)
                {
					m_offlineDiscDB.Save( VersionIndependentConfigDirPerUser );
                }
            }
            catch (System.Exception ex)
            {
                if (m_log != null)
                {
                    m_log.Error("Unable to save configuration.", ex);
                }
            }

            if (m_previewMgr != null)
            {
                m_previewMgr.Dispose();
                m_previewMgr = null;
            }

            if (m_fileIOHost != null)
            {
                if (Marshal.IsComObject(m_fileIOHost)) Marshal.ReleaseComObject(m_fileIOHost);
                m_fileIOHost = null;
            }

            if (m_generalHost != null)
            {
                if (Marshal.IsComObject(m_generalHost)) Marshal.ReleaseComObject(m_generalHost);
                m_generalHost = null;
            }

            if (VegasApp != null)
            {
                // Removing a new delegate instance works because delegates with the same target
                // and method compare equal.
                VegasApp.RulerFormatChanged -= new EventHandler( HandleRulerFormatChanged );
            }
        }

        public void SetAppFrame(IntPtr hwndAppFrame)
        {
            // Wraps the raw window handle so it can parent dialogs and message boxes through
            // AppFrameWindow.
            m_appFrameWindow = new Win32WindowWrapper(hwndAppFrame);
        }

        public void SetXPThemeMode(bool isActive)
        {
            m_xpThemeMode = isActive;
        }

        /// <summary>
        /// Logs the new ruler format at Error level so it survives the default Error threshold,
        /// then refreshes the status line if the UI exists.
        /// </summary>
        public void HandleRulerFormatChanged(object sender, EventArgs e)
        {
            if (m_log.IsErrorEnabled)
                m_log.Error(VegasApp.Project.Ruler.Format.ToString());

            if (m_UI != null) 
                m_UI.ForceStatusLineUpdate();
        }

        /// <summary>
        /// Returns the form's window handle so the host can embed it. HandleDestroyed is hooked so
        /// the form is disposed and m_UI cleared when the host destroys the window. Any failure is
        /// logged and rethrown wrapped in a new exception.
        /// </summary>
        public void CreateUI(out IntPtr hwndChild)
        {
            try
            {
                using (new XPThemeActivationContext(true))  // have to do this so message boxes look good even though we're in a managed C++ XPPS that lacks the manifest
                {
                    m_UI = new UIMainForm(this);
                    hwndChild = m_UI.Handle;

                    m_UI.HandleDestroyed += new EventHandler(m_UI_HandleDestroyed);
                    m_UI.OnLoad();
                }
            }
            catch (Exception ex)
            {
                m_log.Fatal("CreateUI failed due to exception.", ex);
                throw new Exception("Rethrow", ex);
            }
        }

        /// <summary>
        /// Cancels idle workers and blocks until they finish, then always agrees to the UI being
        /// destroyed.
        /// </summary>
        public bool QueryDestroyUI()
        {
            CancelAllIdleWorkers();
            return(true);
        }

        private void SetupToCatchUnhandledExceptions()
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(this.ThreadExceptionEventHandler);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.UnhandledExceptionEventHandler);
        }

        /// <summary>
        /// Only logs; the exception is not rethrown, so the UI thread carries on.
        /// </summary>
        private void ThreadExceptionEventHandler(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            m_log.Fatal("UI thread had an unhandled exception!", e.Exception);
        }

        private void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception) e.ExceptionObject;

            m_log.Fatal("Non-UI thread had an unhandled exception!", ex);

            // When the runtime is already terminating nothing more can be done; otherwise the user
            // is shown the error and the application is asked to exit.
            if (!e.IsTerminating)
            {
                MessageBox.Show(ex.Message, "Non UI Thread - Unhandled Exception\r\n\r\n" + ex.ToString());
                Application.Exit();
            }
        }

        public void ApplicationActivate(bool hasActivated)
        {
            if (m_UI != null)
            {
                m_UI.ApplicationActivate(hasActivated);
            }
        }

        public IWin32Window AppFrameWindow
        {
            get {return m_appFrameWindow;}
            set {m_appFrameWindow = value;}
        }

        /// <summary>
        /// Setting the same disc again raises no event; only a change fires ActiveDiscChanged.
        /// </summary>
        public Disc ActiveDisc
        {
            get { return m_activeDisc; }
            set
            {
                if (m_activeDisc != value)
                {
                    m_activeDisc = value;
                    if (ActiveDiscChanged != null)
                    {
                        ActiveDiscChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by ID; returns the first match, or null if none matches.
        /// </summary>
        public Disc FindDiscByID(string ID)
        {
            foreach (Disc d in m_discs)
            {
                if (d.ID == ID) return d;
            }

            return null;
        }

        /// <summary>
        /// A disc whose ID is already listed is ignored, with no event and no database write. A new
        /// disc is also added to the offline database, which is saved to disk at once, so each new
        /// disc costs one database write.
        /// </summary>
        public void AddDisc( Disc newDisc )
        {
            if( FindDiscByID( newDisc.ID ) == null ) // if not yet in our list...
            {
                m_discs.Add( newDisc );
				m_offlineDiscDB.AddDisc( newDisc );
				m_offlineDiscDB.Save( VersionIndependentConfigDirPerUser );

                if (DiscAdded != null)
                {
                    DiscAdded( this, new DiscEventArgs( newDisc ) );
                }
            }
        }

        /// <summary>
        /// Walks backwards so RemoveAt does not shift the items still to visit. For three discs it
        /// removes indexes 2, 1 and 0, raising DiscDeleted each time, then starts a fresh parse
        /// that re-adds discs through AddDisc. The offline database is left as it is.
        /// </summary>
        public void RefreshXDCAMCaptureFolders()
        {
            for( int k = m_discs.Count - 1; k >= 0; k-- ) // until all discs have been removed from our list
            {
                Disc d = (Disc)m_discs[k];
                m_discs.RemoveAt(k);

                if ( DiscDeleted != null )
                {
                    DiscDeleted( this, new DiscEventArgs( d ) );
                }
            }

            StartParsingXDCAMCaptureFolders();
        }

        /// <summary>
        /// The first read starts the background parse and returns the list straight away, often
        /// still empty; discs appear later through DiscAdded.
        /// </summary>
        public IList Discs
        {
            get
            {
                if (m_discCaptureFoldersParseNeeded)
                {
                    m_discCaptureFoldersParseNeeded = false;
                    StartParsingXDCAMCaptureFolders();
                }

                return m_discs; 
            }
        }

        /// <summary>
        /// Clears the active disc first, so ActiveDiscChanged fires before DiscDeleted. When
        /// deleteAllFiles is set, the disc's root folder is deleted recursively and any error is
        /// swallowed. DiscDeleted is raised even if the disc was not in the list.
        /// </summary>
        public void DeleteDisc(Disc corpse, bool deleteAllFiles)
        {
            if (m_activeDisc == corpse)
            {
                ActiveDisc = null;
            }

            if (deleteAllFiles)
            {
                // recursively delete the entire disc
                try
                {
                    System.IO.Directory.Delete(corpse.RootPath, true);  // we don't notice here if the dir is locked by another process and no changes are made
                }
                catch (System.Exception)
                {
                }
            }

            m_discs.Remove(corpse); // remove corpse from our list

            if (DiscDeleted != null)
            {
                DiscDeleted(this, new DiscEventArgs(corpse));
            }
        }

        public PreviewMgr PreviewMgr
		{
			get { return m_previewMgr; }
		}
        
        public IGeneralHost GeneralHost
        {
            get { return m_generalHost; }
        }

        public IFileIOHost FileIOHost
        {
            get { return m_fileIOHost; }
        }

        public Sony.Vegas.Vegas VegasApp
        {
            get { return m_vegasScripting; }
        }

        /// <summary>
        /// Holds no resources; cleanup lives in Terminate.
        /// </summary>
        public void Dispose()
        {
        }

        public UIState UIState
        {
            get { return m_uiState; }
        }

        /// <summary>
        /// Unhooks before disposing so the handler holds no reference to the form.
        /// </summary>
        private void m_UI_HandleDestroyed(object sender, EventArgs e)
        {
            m_UI.HandleDestroyed -= new EventHandler(m_UI_HandleDestroyed);
            m_UI.Dispose();
            m_UI = null;
        }
		

        /// <summary>
        /// Idle workers bypass the queue and start at once; each stays in m_idleWorkers until its
        /// Complete event fires.
        /// </summary>
        public void StartIdleWorker(WorkerBase workerBase, string statusText)
        {
            m_log.Info("Starting idle worker " + workerBase.GetType().FullName );

            workerBase.Complete += new WorkerCompleteEventHandler(this.IdleWorkerBase_Complete);

            m_idleWorkers.Add(workerBase);
            workerBase.Start(m_nullForm, null);
        }

        /// <summary>
        /// The host runs these workers. The status interface is whatever the progress-manager host
        /// also implements, or null if it implements none.
        /// </summary>
        public void StartProgManWorker(ProgManWorkerBase workerBase)
        {
            IProgManHostStatus wbstatus = m_progManHost as IProgManHostStatus;
            workerBase.PrepareForStart(m_nullForm, m_progManHost, wbstatus);
            m_progManHost.StartWorker(workerBase);
        }

        /// <summary>
        /// Every item is queued at Normal priority. Complete is hooked before the enqueue so a fast
        /// finish still removes the item. TryToStartNextWorker then starts the item only if it is
        /// at the head and Ready. For example, with A running, adding B leaves B waiting; when A
        /// completes it is dequeued and B is started.
        /// </summary>
        public void AddWorkerToQueue(WorkerBase workerBase, bool needsPlexiglass, string statusText)
        {
            m_log.Info("Adding " + workerBase.GetType().FullName + " to worker queue.");

            workerBase.Complete += new WorkerCompleteEventHandler(this.WorkerBase_Complete);

            WorkerQueueItem myItem = new WorkerQueueItem();

            myItem.Worker           = workerBase;
            myItem.StatusText       = statusText;
            myItem.NeedsPlexiglass  = needsPlexiglass;
            myItem.Priority         = WorkerQueueItem.WorkerPriority.Normal;

            m_workerQueue.Enqueue(myItem);

            TryToStartNextWorker();
        }

        /// <summary>
        /// The head of the queue is the running or next worker; null when the queue is empty.
        /// </summary>
        public WorkerQueueItem GetActiveWorker()
        {
            WorkerQueueItem worker = null;

            if (m_workerQueue.Count > 0)
            {
                worker = (WorkerQueueItem) m_workerQueue.Peek();
            }

            return worker;
        }

        /// <summary>
        /// Pumps messages between checks so queued workers can raise Complete on this thread and
        /// drain the queue; calling it from another thread would pump the wrong message loop.
        /// </summary>
        public void WaitForWorkerQueueToEmpty()
        {
            while (m_workerQueue.Count > 0)  // block until the queue empties and the light gets turned off
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Only the head item is ever started. If the head is Idle priority, the loop goes on
        /// through the items behind it and, for each non-Idle one, asks the head to cancel so the
        /// higher-priority work can run. A non-Idle head stops the loop at once. The head is
        /// started only when its state is Ready, so a running or finishing head is not started
        /// twice.
        /// </summary>
        private void TryToStartNextWorker()
        {
            m_log.Info("Controller firing WorkerQueueChange event");

            if (WorkerQueueChange != null)
            {
                WorkerQueueChange(this, EventArgs.Empty);
            }

            if (m_workerQueue.Count > 0)
            {
                WorkerQueueItem firstQueuedItem = null;

                foreach (WorkerQueueItem wqi in m_workerQueue)
                {
                    if (firstQueuedItem == null)
                    {
                        firstQueuedItem = wqi;

                        // Keep going to look for other idle workers created after we started this one
                        if (firstQueuedItem.Priority == WorkerQueueItem.WorkerPriority.Idle)
                            continue;
                        else
                            break;
                    }
                        
                    if ( wqi.Priority != WorkerQueueItem.WorkerPriority.Idle )  // if another non-idle is behind our current worker...
                    {
                        firstQueuedItem.Worker.RequestCancel(); // request immediate high priority worker(s)
                    }
                }

                if (firstQueuedItem.Worker.State == WorkerState.Ready) // if we can start the worker...
                {
                    m_log.Info("Controller about to start worker " + firstQueuedItem.Worker.GetType().FullName);
                    firstQueuedItem.Worker.Start(m_nullForm, null);
                }
            }
        }

        /// <summary>
        /// Requests cancellation of all idle workers, then pumps messages until each has raised
        /// Complete and been removed. This blocks the calling thread until the list is empty.
        /// </summary>
        public void CancelAllIdleWorkers()
        {
            foreach (WorkerBase worker in m_idleWorkers)
            {
                worker.RequestCancel();
            }

            // block until all cancelables end!
            while (m_idleWorkers.Count > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Removes the finished idle worker, which lets CancelAllIdleWorkers stop waiting.
        /// </summary>
        private void IdleWorkerBase_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerRaw = (WorkerBase) sender;
            workerRaw.Complete -= new WorkerCompleteEventHandler(this.IdleWorkerBase_Complete);

            m_idleWorkers.Remove(workerRaw);
        }

        /// <summary>
        /// Dequeues the head item, which is the one TryToStartNextWorker started, then tries to
        /// start the next.
        /// </summary>
        private void WorkerBase_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerRaw = (WorkerBase) sender;
            workerRaw.Complete -= new WorkerCompleteEventHandler(this.WorkerBase_Complete);

            WorkerQueueItem item = (WorkerQueueItem) m_workerQueue.Dequeue();

            TryToStartNextWorker();
        }

        /// <summary>
        /// Scans every configured capture folder at disc and marker depth; each disc found arrives
        /// through DiscParserWorker_Progress.
        /// </summary>
        private void StartParsingXDCAMCaptureFolders()
        {
            String[] folders = m_uiState.CaptureFolders.AsStringArray();
 
            DiscParserWorker parser = new DiscParserWorker(this, DiscParserWorker.ParseDepth.Disc | DiscParserWorker.ParseDepth.Markers, folders );
            parser.Progress += new ProgManWorkerProgressEventHandler(this.DiscParserWorker_Progress);
            parser.Complete += new ProgManWorkerCompleteEventHandler(this.DiscParserWorker_Complete);
            StartProgManWorker(parser);
        }

        private void DiscParserWorker_Progress(ProgManWorkerBase worker, WorkerProgressEventArgs e)
        {
            // Progress reports without a disc carry a null GenericStatus and are skipped.
            Disc newDisc = (Disc) e.GenericStatus;
            if (newDisc != null)
            {
                // Display strings are built before AddDisc so DiscAdded subscribers see them
                // filled in.
                newDisc.UpdateDisplayStrings(m_generalHost);
                AddDisc(newDisc);
            }
        }

        private void DiscParserWorker_Complete(ProgManWorkerBase worker, WorkerCompleteEventArgs e)
        {
            worker.Progress -= new ProgManWorkerProgressEventHandler(DiscParserWorker_Progress);
            worker.Complete -= new ProgManWorkerCompleteEventHandler(DiscParserWorker_Complete);
        }

        /// <summary>
        /// Hashtable.Add throws if the same worker is already mapped, so each worker may be started
        /// here only once while it runs.
        /// </summary>
        public void StartDiscTransferWorker(ProgManWorkerBase worker, Disc disc)
        {
            m_xferWorkerToDiscMap.Add(worker, disc);    // so the disc object can do online checking (via Workers event notifications) properly when the worker performs transfers

            worker.Progress += new ProgManWorkerProgressEventHandler(this.ClipXferWorker_Progress);
            worker.Complete += new ProgManWorkerCompleteEventHandler(this.ClipXferWorker_Complete);
            StartProgManWorker(worker);
        }

        /// <summary>
        /// For each progress report naming a local file, the first clip of the worker's disc whose
        /// full or proxy path matches that file exactly is re-checked and redrawn. Reports made
        /// while no UI exists are ignored.
        /// </summary>
        private void ClipXferWorker_Progress(ProgManWorkerBase worker, WorkerProgressEventArgs e)
        {
            DiscTransferWorkerProgressEventArgs xferArgs = (DiscTransferWorkerProgressEventArgs)e;
            if (m_UI != null && xferArgs.LocalFilePath != null)
            {
                Disc disc = (Disc)m_xferWorkerToDiscMap[worker];
                foreach (Clip c in disc.Clips)
                {
                    if (c.FullPath == xferArgs.LocalFilePath || c.ProxyFullPath == xferArgs.LocalFilePath)
                    {
                        c.PerformOnlineChecks();
                        m_UI.RefreshClipWithThumbnailPurge( c );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Drops the map entry so the worker and disc are no longer referenced.
        /// </summary>
        private void ClipXferWorker_Complete(ProgManWorkerBase worker, WorkerCompleteEventArgs e)
        {
            worker.Progress -= new ProgManWorkerProgressEventHandler(ClipXferWorker_Progress );
            worker.Complete -= new ProgManWorkerCompleteEventHandler(ClipXferWorker_Complete);
            m_xferWorkerToDiscMap.Remove(worker);
        }

        public void TransferFullResMediaForProject()
        {
            MediaSwitcher ms = new MediaSwitcher( this );
            ms.ProxyToHighResolution();
       }

        /// <summary>
        /// Shows the export dialog. The source is either a render of the timeline or an existing
        /// file, and the destination is "Clip/" plus the dialog's next clip name. A failed or
        /// cancelled render deletes the partial output, shows an error unless it was cancelled, and
        /// leaves sourceFilePath null so nothing is sent. The transfer worker runs while a modal
        /// progress dialog is shown, and its result is read after the dialog closes.
        /// </summary>
        public void ExportToXDCAMDisc()
        {
            ResourceFactory resFact = ResourceFactory.GetInstance();

            using (UIPrintToDisc printUI = new UIPrintToDisc(this))
            {
                DialogResult result = printUI.ShowDialog(AppFrameWindow);

                if (result == DialogResult.OK)
                {
                    string sourceFilePath = null;
                    string destFileName = @"Clip/" + printUI.NextClipFileName;

                    if (printUI.Source == UIPrintToDisc.InputSource.RenderFromTimeline)
                    {
                        RenderStatus renderStatus = VegasApp.Render(printUI.RenderArgs);

                        if (renderStatus == RenderStatus.Complete)
                        {
                            sourceFilePath = printUI.RenderArgs.OutputFile;
                        }
                        else
                        {
                            // delete the file we just created since no one listens for worker cancels that happen during rendering
                            try
                            {
                                File.Delete(printUI.RenderArgs.OutputFile);
                            }
                            catch (System.IO.IOException)
                            {
                            }

                            // A cancel made by the user gets no error message; any other
                            // unfinished status does.
                            if (renderStatus != RenderStatus.Canceled)
                            {
                                string renderError = resFact.GetString("printToDiscRenderFailed");
                                MessageBoxCustom.Show(AppFrameWindow, renderError, resFact.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
                            }
                        }
                    }
                    else
                    {
                        sourceFilePath = printUI.ExistingFilePath;
                    }

                    if (sourceFilePath != null)
                    {
                        PutToDiscWorkerPhase3 worker = new PutToDiscWorkerPhase3(this, m_uiState.DeviceSettings, sourceFilePath, destFileName );

                        using (GenericProgress progressForm = new GenericProgress(worker, string.Empty, resFact.GetString("transferDialogCancel")))
                        {
                            // Started after the progress form exists and before ShowDialog, so the
                            // form can follow the worker from the start.
                            StartProgManWorker( worker ); // kick off the work only when everything has been prepped
                            progressForm.ShowDialog(AppFrameWindow);

                            // No exception and no cancel means success; a cancel with no exception
                            // shows nothing.
                            if (worker.CompleteEventArgs.WorkerException == null)
                            {
                                if (worker.CompleteEventArgs.WasCanceled == false)
                                {
                                    // Checked whichever source was chosen; a failed delete is
                                    // ignored.
                                    if (printUI.DeleteRenderedFileAfterPrint)
                                    {
                                        // delete the file we rendered
                                        try
                                        {
                                            File.Delete(sourceFilePath);
                                        }
                                        catch (System.IO.IOException)
                                        {
                                        }
                                    }
 
                                    // All done
                                    string strMessageContent = resFact.GetString("printToDiscSuccess", destFileName);
                                    MessageBoxCustom.Show( AppFrameWindow, strMessageContent, 
                                        resFact.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
                                }
                            }
                            else
                            {
                                string strMessageContent;
                                // Connection failures name the device address from the settings;
                                // IO errors get their own message; anything else is logged and
                                // shown as a generic device error.
                                if (worker.CompleteEventArgs.WorkerException is NoConnectException)
                                {
                                    strMessageContent = resFact.GetString("ftpNoConnectWithAddressArg", this.UIState.DeviceSettings.IpAddress);
                                }
                                else if (worker.CompleteEventArgs.WorkerException is System.IO.IOException)
                                {
                                    strMessageContent = resFact.GetString("ioErrorOnPrintToDisc");
                                }
                                else
                                {
                                    m_log.Error("Unexpected exception during put to disc phase 3", worker.CompleteEventArgs.WorkerException);
                                    strMessageContent = resFact.GetString("unexpectedDeviceError");
                                }
                                MessageBoxCustom.Show(AppFrameWindow, strMessageContent,
                                    resFact.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error);
                            }
                        }
                    }
                }
             
            }
        }

        /// <summary>
        /// Only entries with the XDCAM capture method are considered, and the loop runs to
        /// mediaList.Length. Each clip UMID is looked up in the offline database; a disc or clip it
        /// cannot find is logged and skipped. The remaining clips become whole-clip orders for the
        /// order dialog. Each order that comes back Finished is reported to the host with its
        /// original media Guid and destination path.
        /// </summary>
        public void RecaptureMedia( int count, CaptureMediaInfo[] mediaList, IVidCapFeedback feedback )
        {
            // create secondary lists of just the xdcam capability types, but maintain a temporary lookup dict
            // to speedup the reverse mapping between our lists that we have to do later before finalizing the 
            // results back to Vegas:

            Dictionary<DiscOrder, Guid>  discOrderToMediaInfoMap = new Dictionary<DiscOrder, Guid>();
            // The same order objects are later used as dictionary keys, so each finished order
            // finds its Guid again.
            List<DiscOrder> orders = new List<DiscOrder>();

            for (int x = 0; x < mediaList.Length; x++)
            {
                if (mediaList[x].captureMethod == CaptureMediaMethod.XDCAM)
                {
                    UMID umid = new UMID(mediaList[x].umid);

                    // get internal info about where and how to capture it

                    OfflineDisc parentDisc = m_offlineDiscDB.FindDiscByClipUMID(umid);
                    if (parentDisc != null)
                    {
                        OfflineClip clip;
                        if (parentDisc.Clips.TryGetValue(umid, out clip) == true)
                        {
                            DiscOrder order = new DiscOrder();
                            order.DiscID = parentDisc.ID;
                            order.DiscName = parentDisc.UserDiscID;
                            order.ClipType = clip.Type;
                            order.SourceClipBaseFileName = clip.BaseFileName;   // 'A001C001_080520AB.MXF'
                            // Zero start frame and frame count, as set for every order in this
                            // class.
                            order.StartFrameIndex = 0;
                            order.FrameCount = 0;
                            order.MediaID = 0;
                            order.UsedRegionIndex = -1; // -1 indicates none

                            order.DestClipFullPath = StringHelpers.NullTerminatedCharArrayToString(mediaList[x].fileName); // DestClipFullPath is an expected argument for Vegas recapture.

                            orders.Add(order);
                            discOrderToMediaInfoMap.Add(order, mediaList[x].mediaIdentity);
                        }
                        else
                        {
                            // Some invariant is false
                            m_log.Info("Cannot recapture clip with umid " + umid.ToString() + " since it isn't in the offline disc's clip map.");
                        }
                    }
                    else
                    {
                        m_log.Info("Cannot recapture clip with umid " + umid.ToString() + " since it isn't in offline disc database.");
                    }
                }
            }

            // kick UIDiscOrder, collecting any finished attributes when we're done

            feedback.MediaCaptureBeginning();
            // MediaCaptureBeginning and MediaCaptureEnded always come as a pair, even when no
            // orders were built or the dialog throws.
            try
            {
                if (orders.Count > 0)
                {
                    using (UIDiscOrder dsd = new UIDiscOrder(this, orders))
                    {
                        dsd.Text = ResourceFactory.GetInstance().GetString("recaptureClips");
                        dsd.ShowDialog(AppFrameWindow);
                    }

                    foreach (DiscOrder order in orders)
                    {
                        if (order.Finished)
                        {
                            feedback.MediaCaptured(discOrderToMediaInfoMap[order], order.DestClipFullPath);
                        }
                        else
                        {
                            // Clip was not recaptured
                        }
                    }
                }
            }
            finally
            {
	            feedback.MediaCaptureEnded();
            }
        }

        /// <summary>
        /// Builds one order per clip, taking full-resolution or proxy names and paths as asked,
        /// preferring the name the file had on the disc when one was recorded. After the dialog
        /// every clip's online state is checked again. The UI must exist, since the status line is
        /// refreshed through m_UI without a null check.
        /// </summary>
        public void GetClipFiles(List<Clip> clips, OfflineClip.ClipType clipTypeToGet)
        {
            List<DiscOrder> orders = new List<DiscOrder>();

            foreach (Clip c in clips)
            {
                DiscOrder order = new DiscOrder();
                order.DiscID = c.Disc.ID;
                order.DiscName = c.Disc.UserDiscID;
                order.ClipType = clipTypeToGet;

                order.StartFrameIndex = 0;
                order.FrameCount = 0;
                order.MediaID = 0;
                order.UsedRegionIndex = -1; // -1 indicates none

                if (clipTypeToGet == OfflineClip.ClipType.FullRes) // CR-305: For high-res, we want the original disc source names
                {
                    if (c.OriginalNameOnDisc != null)
                    {
                        order.SourceClipBaseFileName = c.OriginalNameOnDisc;
                    }
                    else
                    {
                        order.SourceClipBaseFileName = c.Name;   // 'A001C001_080520AB.MXF'
                    }

                    order.DestClipFullPath = c.FullPath; // DestClipFullPath is an expected argument for Vegas recapture.
                }
                else
                {
                    if (c.OriginalProxyNameOnDisc != null)  
                    {
                        order.SourceClipBaseFileName = c.OriginalProxyNameOnDisc;
                    }
                    else
                    {
                        order.SourceClipBaseFileName = c.ProxyName;   // 'A001C001_080520AB.MXF'
                    }

                    order.DestClipFullPath = c.ProxyFullPath; // DestClipFullPath is an expected argument for Vegas recapture.
                }

                orders.Add(order);
            }
             
            // kick UIDiscOrder, collecting any finished attributes when we're done
            {
                // With no clips the dialog is skipped, but the checks and status update below
                // still run.
                if (orders.Count > 0)
                {
                    using (UIDiscOrder dsd = new UIDiscOrder(this, orders))
                    {
                        dsd.ShowDialog(AppFrameWindow);
                    }
                }

                // Try to redo the online/offline info for each of the clips in the clips list
                foreach (Clip c in clips)
                {
                    c.PerformOnlineChecks();
                }
                m_UI.ForceStatusLineUpdate();
            }
        }

        private delegate void WriteXDCAMDiscRecaptureInfoDelegate(Stream dataStream, List<UMID> umidList);

        /// <summary>
        /// Runs on the hidden form's thread through Invoke; the exception is logged here and
        /// rethrown to the Invoke caller.
        /// </summary>
        private void WriteXDCAMDiscRecaptureInfoOnUIThread(Stream dataStream, List<UMID> umidList)
        {
            try
            {
                m_offlineDiscDB.SaveToStream(dataStream, umidList);
            }
            catch (Exception ex)
            {
                m_log.Error("WriteXDCAMDiscRecaptureInfoOnUIThread failed", ex);
                throw ex;
            }
        }

        /// <summary>
        /// The host may call this from any thread. UMIDs are copied out of the raw array; count
        /// only sizes the list. The database is serialised into memory on the UI thread through
        /// m_nullForm.Invoke, and the bytes are then written to the COM stream. The stream's COM
        /// reference is fully released in every case, so the caller's copy must not be used
        /// afterwards.
        /// </summary>
        public void WriteXDCAMDiscRecaptureInfo(System.Runtime.InteropServices.ComTypes.IStream stream, int count, 
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] RawUmid[] umidArray)
        {
            try
            {
                //----- convert unmanaged array of umids to a list -----

                List<UMID> umidList = new List<UMID>(count);

                for (int y = 0; y < umidArray.Length; y++)
                {
                    UMID umid = new UMID(umidArray[y].umid);
                    umidList.Add(umid);
                }

                //----- create savedata byte buffer -----

                System.IO.MemoryStream dataStreamToWriteTo = new System.IO.MemoryStream();
                // Always goes through Invoke; called on the UI thread, it still runs synchronously
                // on that thread.
                m_nullForm.Invoke(new WriteXDCAMDiscRecaptureInfoDelegate(WriteXDCAMDiscRecaptureInfoOnUIThread), new object[] { dataStreamToWriteTo, umidList } );

                //----- write out the data buffer into the istream -----

                byte[] dataArray = dataStreamToWriteTo.GetBuffer();

                IStreamAdapter destination = new IStreamAdapter(stream);
                destination.Write(dataArray, 0, Convert.ToInt32(dataStreamToWriteTo.Length));
            }
            catch (Exception ex)
            {
                m_log.Error("Write XDCAM disc recapture info failed", ex);
                throw ex;
            }
            finally
            {
                if (Marshal.IsComObject(stream)) Marshal.FinalReleaseComObject(stream);
                stream = null;
            }
        }

        private delegate void MergeXDCAMDiscRecaptureInfoDelegate(OfflineDiscDatabase db);

        /// <summary>
        /// Merges the loaded database into the live one on the UI thread; failures are logged and
        /// rethrown to the caller.
        /// </summary>
        private void MergeXDCAMDiscRecaptureInfoOnUIThread(OfflineDiscDatabase db)
        {
            try
            {
                m_offlineDiscDB.Merge(db);
            }
            catch (Exception ex)
            {
                m_log.Error("MergeXDCAMDiscRecaptureInfoOnUIThread failed", ex);
                throw ex;
            }
        }

        /// <summary>
        /// Reads the whole COM stream into memory. Only if every byte arrived is it parsed into a
        /// database and merged into the live one. A short read does nothing and reports no error.
        /// Parsing runs on the calling thread; only the merge is moved onto the UI thread. The
        /// stream's COM reference is fully released in every case.
        /// </summary>
        public void ReadXDCAMDiscRecaptureInfo(System.Runtime.InteropServices.ComTypes.IStream stream)
        {
            try
            {
                IStreamAdapter source = new IStreamAdapter(stream);
                byte[] dataArray = new byte[source.Length];
                int actual = source.Read(dataArray, 0, dataArray.Length);

                if (actual == dataArray.Length)
                {
                    using (System.IO.MemoryStream dataStream = new System.IO.MemoryStream(dataArray))
                    {
                        // Parsing before the merge means a stream that fails to parse throws here
                        // and leaves the live database untouched.
                        OfflineDiscDatabase db = OfflineDiscDatabase.CreateFromStream(dataStream); // Parse first

                        if (m_nullForm.InvokeRequired)
                        {
                            m_nullForm.Invoke(new MergeXDCAMDiscRecaptureInfoDelegate(MergeXDCAMDiscRecaptureInfoOnUIThread), new object[] { db } );
                        }
                        else
                        {
                            // If we don't check for InvokeRequired, we'll assert if we're already on the UI thread

                            MergeXDCAMDiscRecaptureInfoOnUIThread(db);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.Error("Read XDCAM disc recapture info failed", ex);
                throw ex;
            }
            finally
            {
                if (Marshal.IsComObject(stream)) Marshal.FinalReleaseComObject(stream);
                stream = null;
            }
        }

        /// <summary>
        /// Returns the drive letter, the first character of the drive name, of each drive whose
        /// file system format equals one of the two names below, in the order DriveInfo.GetDrives
        /// reports them.
        /// </summary>
        private List<char> GetXDCamDrives()
        {
            List<char> driveList = new List<char>();

            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives)
            {
                if (d.DriveFormat == "ProDiscFS" || d.DriveFormat == "ProDiscVFS")
                {
                    driveList.Add(d.Name[0]);
                }
            }

            return driveList;
        }
    }
}
