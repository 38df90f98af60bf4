using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.XDCAMExp;
using Sony.Vegas;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// The device explorer's entry class: the editor creates it, calls it through IDeviceExp and
    /// docks the window CreateUI gives. It keeps the devices, the active one, the worker queue
    /// and the host objects.
    /// </summary>
    public class Controller : IDeviceExp, IDisposable, IWorkerQueue
    {
        private DeviceStorage                   m_activeDevice;
        private PreviewMgr                      m_previewMgr;
        private UIState                         m_uiState;
        private IFileIOHost                     m_fileIOHost;
        private IGeneralHost                    m_generalHost;
        private UIMainForm                      m_UI;
        private NullForm                        m_nullForm;
        private IWin32Window                    m_appFrameWindow;
        private ILog                            m_log;
        private Queue                           m_workerQueue;
        private IList                           m_idleWorkers;
        private List<DeviceStorage>             m_devices;
        private List<IDevice>                   m_deviceTypes;
        private ThumbnailManager                m_thumbnailManager;
        private Sony.Vegas.Vegas                m_vegasScripting;

        public static bool NotInVisualStudioDesignMode = false;

        private static string ConfigRepositoryID = "DeviceExplorer";
        public static string ConfigDirPerUser = null;   // local

        // Device event handling
        public class DeviceEventArgs : EventArgs
        {
            public DeviceStorage Storage;

            public DeviceEventArgs(DeviceStorage s)
            {
                Storage = s;
            }
        }

        public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);  // hosts should subscribe to this
        public event DeviceEventHandler DeviceAdded;
        public event DeviceEventHandler DeviceDeleted;

        public event XDCAMExp.Controller.WorkerQueueChangeHandler WorkerQueueChange;

        public event EventHandler ActiveDeviceChanged;

        public Controller()
        {
            NotInVisualStudioDesignMode = true;

            m_workerQueue = new Queue(10);
            m_idleWorkers = new ArrayList(5);
            m_devices = new List<DeviceStorage>();
            // The device layouts the explorer knows, tried in this order.
            m_deviceTypes = new List<IDevice>();
            m_deviceTypes.Add(new SonyVideoDevice());
            m_deviceTypes.Add(new PanasonicP2.PanasonicP2Device());
            m_deviceTypes.Add(new XDCAMEX.XDCAMEXDevice());
            m_deviceTypes.Add(new XAVCDevice());
            m_deviceTypes.Add(new REDDevice());
            m_deviceTypes.Add(new HDDDevice());
            m_deviceTypes.Add(new DVDDevice());
            m_deviceTypes.Add(new SRMUDevice());
        }

        public void Initialize(string hostLocalDataPath, string hostCommonAppDataPath, int hostAppID, bool resetConfig, int userLCID,
                               object scriptingDomainManager, IGeneralHost ghComObject, IFileIOHost fioComObject,
                               IPreviewHost phComObject, out IPreviewAdapter paComObject)
        {
            ConfigDirPerUser = hostLocalDataPath;
            m_log = LogManager.GetLogger(this.GetType());
            m_log.Info("Device Explorer initialized with LCID of " + userLCID);

            ResourceFactory.GetInstance().LCID = userLCID;
            ResourceFactory.GetInstance().LocalizeThread();

            m_nullForm = new NullForm();

            DomainManager dm = scriptingDomainManager as DomainManager;
            if (dm != null)
                m_vegasScripting = dm.GetVegas();

            ConfigMgrFactory.InitializeRepository(ConfigRepositoryID, hostCommonAppDataPath, hostLocalDataPath, resetConfig);
            m_uiState = UIState.Load(ConfigMgrFactory.GetInstance(ConfigRepositoryID));

            m_fileIOHost = fioComObject;
            m_generalHost = ghComObject;
            m_previewMgr = new PreviewMgr(this, phComObject);
            m_thumbnailManager = new ThumbnailManager(this);

            paComObject = m_previewMgr;
        }

        public void Terminate()
        {
            try
            {
                if (m_uiState != null)
                    m_uiState.Save(ConfigMgrFactory.GetInstance(ConfigRepositoryID));
                IConfigMgr configMgr = ConfigMgrFactory.GetInstance(ConfigRepositoryID);
                if (configMgr != null)
                    configMgr.PushToPermanentStorage();
            }
            catch (System.Exception ex)
            {
                if (m_log != null)
                    m_log.Error("Unable to save configuration.", ex);
            }

            if (m_thumbnailManager != null)
            {
                m_thumbnailManager.Dispose();
                m_thumbnailManager = null;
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
        }

        public void SetAppFrame(IntPtr hwndAppFrame)
        {
            m_appFrameWindow = new Win32WindowWrapper(hwndAppFrame);
        }

        public void CreateUI(out IntPtr hwndChild)
        {
            m_UI = new UIMainForm(this);
            hwndChild = m_UI.Handle;
            m_UI.HandleDestroyed += new EventHandler(m_UI_HandleDestroyed);
            m_UI.OnLoad();
        }

        public bool QueryDestroyUI()
        {
            CancelAllIdleWorkers();
            return true;
        }

        public void ApplicationActivate(bool hasActivated)
        {
            if (m_UI != null)
                m_UI.ApplicationActivate(hasActivated);
        }

        private void m_UI_HandleDestroyed(object sender, EventArgs e)
        {
            m_UI.HandleDestroyed -= new EventHandler(m_UI_HandleDestroyed);
            m_UI.Dispose();
            m_UI = null;
        }

        public void Dispose()
        {
        }

        #region properties

        public IWin32Window AppFrameWindow
        {
            get { return m_appFrameWindow; }
            set { m_appFrameWindow = value; }
        }

        public UIMainForm UI
        {
            get { return m_UI; }
        }

        public UIState UIState
        {
            get { return m_uiState; }
        }

        public PreviewMgr PreviewMgr
        {
            get { return m_previewMgr; }
        }

        public ThumbnailManager ThumbnailManager
        {
            get { return m_thumbnailManager; }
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

        /// <summary>The device layouts the explorer detects.</summary>
        public List<IDevice> DeviceTypes
        {
            get { return m_deviceTypes; }
        }

        public List<DeviceStorage> Devices
        {
            get { return m_devices; }
        }

        public DeviceStorage ActiveDevice
        {
            get { return m_activeDevice; }
            set
            {
                // Setting the same device again raises no event.
                if (m_activeDevice != value)
                {
                    m_activeDevice = value;
                    if (ActiveDeviceChanged != null)
                        ActiveDeviceChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region devices

        /// <summary>True when one of the known device layouts is found at path.</summary>
        public bool IsPathAValidDeviceImage(string path)
        {
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return false;
            foreach (IDevice device in m_deviceTypes)
            {
                if (device.CanHandleMedia(path))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the device(s) found at path, one for each layout that recognises it, and adds
        /// them; a device already listed is given back as it is. capturePath null means the
        /// capture folder of the settings. Empty when nothing there is a device.
        /// </summary>
        public List<DeviceStorage> AddDevice(string path, string capturePath)
        {
            List<DeviceStorage> added = new List<DeviceStorage>();
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
                return added;
            if (capturePath == null)
                capturePath = m_uiState.CaptureFolder;

            foreach (IDevice device in m_deviceTypes)
            {
                if (!device.CanHandleMedia(path))
                    continue;
                DeviceStorage existing = m_devices.Find(delegate(DeviceStorage s) { return s.RootPath == path && s.Device.GetType() == device.GetType(); });
                if (existing != null)
                {
                    added.Add(existing);
                    continue;
                }
                DeviceStorage storage = new DeviceStorage(path, capturePath);
                storage.Device = device;
                device.GetMediaInformation(storage);
                m_devices.Add(storage);
                added.Add(storage);
                if (DeviceAdded != null)
                    DeviceAdded(this, new DeviceEventArgs(storage));
            }
            return added;
        }

        public void DeleteDevice(DeviceStorage storage)
        {
            if (m_devices.Remove(storage))
            {
                if (m_activeDevice == storage)
                    ActiveDevice = null;
                if (DeviceDeleted != null)
                    DeviceDeleted(this, new DeviceEventArgs(storage));
            }
        }

        #endregion

        #region import

        /// <summary>
        /// Copies the clips into their devices' capture folders (spans joined) in a queued worker
        /// with a progress dialog, then adds each imported file to the project media through the
        /// host and marks the clip imported. The device explorer has no trim, so the flag is not
        /// read.
        /// </summary>
        public void ImportAndAddToProjectMedia(List<DeviceClip> clips, bool useTrimmedSetting)
        {
            ImportWorker worker = new ImportWorker(clips, this, m_log);
            worker.Complete += new WorkerCompleteEventHandler(ImportWorker_Complete);
            ResourceFactory rf = ResourceFactory.GetInstance();
            using (GenericProgress progForm = new GenericProgress(worker, rf.GetString("importingClipsDescription"), rf.GetString("importCancelButtonText")))
            {
                AddWorkerToQueue(worker, true, rf.GetString("importingClipsStatusLine"));
                progForm.ShowDialog(m_appFrameWindow);
            }
        }

        private void ImportWorker_Complete(object sender, WorkerCompleteEventArgs e)
        {
            ImportWorker worker = (ImportWorker)sender;
            worker.Complete -= new WorkerCompleteEventHandler(ImportWorker_Complete);
            foreach (DeviceClip clip in worker.Clips)
            {
                List<string> files = ImportedFiles(clip);
                if (files.Count == 0)
                    continue;
                clip.Status |= DeviceClip.StatusFlags.Imported;
                foreach (string file in files)
                    m_generalHost.AddMedia(file);
            }
            if (m_UI != null)
                m_UI.UpdateClipStatus();
        }

        /// <summary>
        /// The files an import left in the capture folder: the clip's file, or the numbered parts
        /// of a span that could not be joined.
        /// </summary>
        private static List<string> ImportedFiles(DeviceClip clip)
        {
            List<string> files = new List<string>();
            if (File.Exists(clip.LocalFilePath))
            {
                files.Add(clip.LocalFilePath);
                return files;
            }
            string fileName = Path.Combine(Path.GetDirectoryName(clip.LocalFilePath), Path.GetFileNameWithoutExtension(clip.LocalFilePath));
            string extension = Path.GetExtension(clip.LocalFilePath);
            for (int i = 1; File.Exists(string.Format("{0}-{1}{2}", fileName, i, extension)); i++)
                files.Add(string.Format("{0}-{1}{2}", fileName, i, extension));
            return files;
        }

        #endregion

        #region worker queue

        public void StartIdleWorker(WorkerBase workerBase, string statusText)
        {
            workerBase.Complete += new WorkerCompleteEventHandler(this.IdleWorkerBase_Complete);
            m_idleWorkers.Add(workerBase);
            workerBase.Start(m_nullForm, null);
        }

        public void AddWorkerToQueue(WorkerBase workerBase, bool needsPlexiglass, string statusText)
        {
            workerBase.Complete += new WorkerCompleteEventHandler(this.WorkerBase_Complete);

            WorkerQueueItem myItem = new WorkerQueueItem();
            myItem.Worker           = workerBase;
            myItem.StatusText       = statusText;
            myItem.NeedsPlexiglass  = needsPlexiglass;
            myItem.Priority         = WorkerQueueItem.WorkerPriority.Normal;

            m_workerQueue.Enqueue(myItem);

            TryToStartNextWorker();
        }

        public WorkerQueueItem GetActiveWorker()
        {
            WorkerQueueItem worker = null;
            if (m_workerQueue.Count > 0)
                worker = (WorkerQueueItem) m_workerQueue.Peek();
            return worker;
        }

        /// <summary>
        /// Pumps messages while waiting so that worker completion events, raised through the UI
        /// thread, can drain the queue.
        /// </summary>
        public void WaitForWorkerQueueToEmpty()
        {
            while (m_workerQueue.Count > 0 || m_idleWorkers.Count > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        private void TryToStartNextWorker()
        {
            if (WorkerQueueChange != null)
                WorkerQueueChange(this, EventArgs.Empty);

            if (m_workerQueue.Count > 0)
            {
                WorkerQueueItem firstQueuedItem = (WorkerQueueItem) m_workerQueue.Peek();
                if (firstQueuedItem.Worker.State == WorkerState.Ready)
                    firstQueuedItem.Worker.Start(m_nullForm, null);
            }
        }

        public void CancelAllIdleWorkers()
        {
            foreach (WorkerBase worker in m_idleWorkers)
                worker.RequestCancel();

            while (m_idleWorkers.Count > 0)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(1);
            }
        }

        private void IdleWorkerBase_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerRaw = (WorkerBase) sender;
            workerRaw.Complete -= new WorkerCompleteEventHandler(this.IdleWorkerBase_Complete);
            m_idleWorkers.Remove(workerRaw);
        }

        private void WorkerBase_Complete(object sender, WorkerCompleteEventArgs e)
        {
            WorkerBase workerRaw = (WorkerBase) sender;
            workerRaw.Complete -= new WorkerCompleteEventHandler(this.WorkerBase_Complete);
            m_workerQueue.Dequeue();
            TryToStartNextWorker();
        }

        #endregion
    }
}
