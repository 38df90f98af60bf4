/*
 * Serves as the entry object a host application drives: Initialize installs exception hooks,
 * localizes the thread, creates the MediaMgrController singleton and opens the last active
 * library. The host then passes its host interfaces through the HandShake methods and gets
 * adapters back, and asks CreateUI for a window handle. The controller made in Initialize is
 * shared state read by SetAppFrame, HandShakeIPreviewHost, the deferred UI handler and DestroyUI,
 * so Initialize must run before them. Terminate tears down in reverse: UI first, then pending
 * worker jobs, host references and finally the controller. Utility wraps the C runtime _controlfp
 * call to reset, mask or unmask floating-point exceptions.
 */
using System;
using System.Windows.Forms;
using Sony.RaldaVo.MediaMgr.UI;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using System.Threading;
using System.Runtime.InteropServices;
using log4net;
using log4net.Config;

namespace Sony.RaldaVo.MediaMgr
{
	public class AssLoad : IInstantiate, IGeneralAdapter
	{
        #region Static Members

		/// <summary>
		/// Holds the most recently constructed instance; GetInstance returns null until a
		/// constructor has run.
		/// </summary>
		private static AssLoad singleton = null;

        /// <summary>
        /// Signature of the deferred call that CreateUI queues on the UI thread.
        /// </summary>
        private delegate void PostCreateUI();

        #endregion


        #region Members

        private IPreviewHost m_PreviewHost;
        private IFileIOHost m_FileIOHost;
        private IGeneralHost m_GeneralHost;
        private RelationManager m_RelationManager;
        private MediaMgrController m_Controller;
        private UIFrameBound m_UI;
        private ILog m_log;

        #endregion


        #region Constructor

        public AssLoad()
		{
            // Each construction replaces the static instance, so if two exist GetInstance returns
            // the later one.
            singleton = this;
            m_PreviewHost = null;
            m_FileIOHost = null;
            m_GeneralHost = null;
            m_UI = null;
            m_RelationManager = null;
            m_Controller = null;
		}

        public static AssLoad GetInstance()
        {
            return singleton;
        }

        #endregion


        #region IOs

        public IFileIOHost IFileIOHost
        {
            get { return m_FileIOHost; }
        }

        public IGeneralHost IGeneralHost
        {
            get { return m_GeneralHost; }
        }

        public IPreviewHost IPreviewHost
        {
            get { return m_PreviewHost; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Called first in Initialize, so failures later in startup already reach the handlers.
        /// </summary>
        private void SetupToCatchUnhandledExceptions()
        {
            Application.ThreadException += new ThreadExceptionEventHandler(ThreadExceptionEventHandler);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionEventHandler);
        }

        /// <summary>
        /// Logs and lets the controller give up the media library, but does not exit, so the
        /// Windows Forms message loop keeps running after a UI-thread exception.
        /// </summary>
        private void ThreadExceptionEventHandler(object sender, ThreadExceptionEventArgs e)
        {
            m_log.Fatal("UI thread had an unhandled exception!", e.Exception);

            // make sure on an exit to relinquish the database for the media library...
            if (m_Controller != null)
            {
                m_Controller.FatalMediaLibraryError(e.Exception);
            }
        }

        private void UnhandledExceptionEventHandler(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = (Exception)e.ExceptionObject;
            m_log.Fatal("Non-UI thread had an unhandled exception!", ex);

            // Unlike the UI-thread handler, this path shows the error and then ends the message
            // loops.
            MessageBox.Show(ex.Message, "Non UI Thread - Unhandled Exception" + "\r\n\r\n" + ex.ToString());
            Application.Exit();
        }

        public void ApplicationActivate(bool hasActivated)
        {
            if (m_UI != null)
            {
                m_UI.ApplicationActivate(hasActivated);
            }
        }
        
        /// <summary>
        /// hostApp is not read here; resetConfig goes to controller creation, and the LCID is set
        /// before the controller exists so text it loads is localized.
        /// </summary>
        public void Initialize(int hostApp, bool resetConfig, int userLCID)
        {
            SetupToCatchUnhandledExceptions();
            try
            {
                m_log = LogManager.GetLogger(typeof(AssLoad));
                // The theme context is disposed when the block ends, so it covers controller
                // creation and help setup only.
                using (XPThemeActivationContext xpThemeContext = new XPThemeActivationContext(true))
                {
                    // set the CultureManager's LCID to the user's LCID (userLCID) and invoke its LocalizeThread() method
                    // to make all further text in this assembly localized...
                    ResourceFactory.GetInstance().LCID = userLCID;
                    ResourceFactory.GetInstance().LocalizeThread();

                    m_Controller = MediaMgrController.CreateSingleton(resetConfig);
                    m_Controller.MediaLibraryManager.OpenLastActiveLibrary();

                    // Load and setup the help manager with the main Mediamanager help file.
                    HelpManager helpManager = HelpManager.GetInstance();
                    // A missing help file is only logged; initialization continues without help.
                    try
                    {
                        helpManager.SetHelpFilePath(HelpManager.HelpFileType.MediaMgrHelpFile, HelpManager.GetHelpFilePath(HelpManager.HelpPathType.BaseComponentPath, HelpManager.HelpFileType.MediaMgrHelpFile));
                    }
                    catch (Exception error)
                    {
                        m_log.Error("AssLoad.Initialize() failed to find help files.", error);
                        // can't find the help file?!
                    }
                }
            }
            catch (Exception error)
            {
                // Any other failure tears down partial state through Terminate, which checks each
                // field for null, then rethrows to the host.
                m_log.Fatal("AssLoad.Initialize() failed with an unhandled exception.", error);
                Terminate();
                throw error;
            }
        }

        /// <summary>
        /// DestroyUI runs first because it stops preview through the controller, and the worker
        /// queue is drained before the controller is disposed.
        /// </summary>
        public void Terminate()
        {
            DestroyUI();

            if (m_Controller != null)
            {
                m_Controller.WaitForWorkerQueueToEmpty();
            }

            // Host references are only dropped here, not released explicitly; the garbage
            // collector reclaims them later.
            if (m_RelationManager != null)
            {
                m_RelationManager = null;
            }

            if (m_PreviewHost != null)
            {
                m_PreviewHost = null;
            }

            if (m_FileIOHost != null)
            {
                m_FileIOHost = null;
            }

            if (m_GeneralHost != null)
            {
                m_GeneralHost = null;
            }

            if (m_Controller != null)
            {
                // NOTE: This method cleans up some COM wrapper objects, so it must 
                // be done before the MediaManagerController is disposed.
                m_Controller.Dispose();
                m_Controller = null;
            }

        }

        /// <summary>
        /// Requires Initialize to have created the controller.
        /// </summary>
        public void SetAppFrame(IntPtr hwndAppFrame)
        {
            // Pass window handle to app frame to the controller. Used to set client windows in resolution dialog.
            m_Controller.AppFrameWindow = new Win32WindowWrapper(hwndAppFrame);
        }

        /// <summary>
        /// Keeps the host's preview object and hands back the controller's preview manager as the
        /// adapter.
        /// </summary>
        public IPreviewAdapter HandShakeIPreviewHost(IPreviewHost comObject)
        {
            m_PreviewHost = comObject;
            return m_Controller.PreviewManager;
        }

        public void HandShakeIFileIOHost(IFileIOHost comObject)
        {
            m_FileIOHost = comObject;
        }

        /// <summary>
        /// This object itself serves as the general adapter.
        /// </summary>
        public IGeneralAdapter HandShakeIGeneralHost(IGeneralHost comObject)
        {
            m_GeneralHost = comObject;
            return this;
        }

        /// <summary>
        /// Created lazily; repeated calls return the same manager until Terminate clears it.
        /// </summary>
        public IRelationAdapter HandShakeIRelationHost()
        {
            if (m_RelationManager == null)
            {
                m_RelationManager = new RelationManager();
            }
            return m_RelationManager;
        }

        public void CreateUI(ref IntPtr rMe)
        {
            try
            {
                using (XPThemeActivationContext xpThemeContext = new XPThemeActivationContext(true))
                {
                    // Create UI
                    m_UI = new UIFrameBound();
                    m_UI.Dock = DockStyle.Fill;

                    // Reading Handle forces the window to be created, which the following
                    // BeginInvoke needs, and gives the host the handle to parent; the queued
                    // handler runs after this method returns.
                    rMe = m_UI.Handle;

                    // post a delegate to finish the window things after the creation has taken place on the proper thread.
                    m_UI.BeginInvoke(new PostCreateUI(PostCreateUIHandler));

                }
            }
            catch (Exception e)
            {
                m_log.Fatal("CreateUI failed due to exception.", e);
                // The original exception is kept as the inner exception.
                throw new Exception("Rethrow", e);
            }
        }

        /// <summary>
        /// Runs on the UI's own thread, attaching the controller before the window is shown.
        /// </summary>
        private void PostCreateUIHandler()
        {
            // Init Controller
            m_UI.InitializeController(m_Controller);

            m_UI.Show();
            m_UI.OnPostShow();
        }

        public void DestroyUI()
        {
            if (m_UI != null)
            {
                using (XPThemeActivationContext xpThemeContext = new XPThemeActivationContext(true))
                {
                    // Preview is stopped and the controller detached before closing, so the
                    // closing form no longer works through it.
                    m_Controller.PreviewManager.Stop();

                    m_UI.InitializeController(null);

                    m_UI.Close();
                    m_UI.Dispose();
                    m_UI = null;
                }
            }

            // Force CollectAndClear() to free the COM objects allocated.
            GC.Collect();
            // The first collect queues finalizers, the wait runs them, and the second collect
            // reclaims objects those finalizers released.
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// With no UI, destruction is always allowed; otherwise the UI decides.
        /// </summary>
        public bool QueryDestroyUI()
        {
            // Query UI to see if we can destroy
            bool retVal = true;
            if (m_UI != null)
            {
                retVal = m_UI.QueryDestroyUI();
            }
            return retVal;
        }


        #endregion

	}

    /// <summary>
    /// Tool functions to control floating-point unit.
    /// </summary>
    class Utility
    {
        /// <summary>
        /// Enable floating-point exceptions. We could get exceptions from 
        /// FFmpeg's code (yadif filter).
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "_controlfp", CallingConvention = CallingConvention.Cdecl)] 
        private static extern int _controlfp(int bits, int mask);
        
        /// <summary>
        /// Combines the five basic exception bits with the denormal bit: 0x1F | 0x80000 = 0x8001F.
        /// </summary>
        private const int _MCW_EM = 0x0008001F; // excep mask
        private const int _EM_INEXACT         = 0x0001;
        private const int _EM_UNDERFLOW       = 0x0002;
        private const int _EM_OVERFLOW        = 0x0004;
        private const int _EM_ZERODIVIDE      = 0x0008;
        private const int _EM_INVALID         = 0x0010;
        private const int _RC_NEAR = 0x00000;  // near
        private const int _PC_53 = 0x10000;   // 53 bits
        private const int _EM_DENORMAL = 0x80000;
        /// <summary>
        /// Sums to 0x9001F: round to nearest, 53-bit precision, and all six exception bits set, so
        /// every floating-point exception is masked.
        /// </summary>
        private const int _CW_DEFAULT = ( _RC_NEAR+_PC_53+_EM_INVALID+
                                   _EM_DENORMAL+_EM_ZERODIVIDE+_EM_OVERFLOW+
                                   _EM_UNDERFLOW+_EM_INEXACT ); 

        public static void ResetFPU()
        {
            // Writes the default control word so all six exception masks and the rounding and
            // precision settings return to _CW_DEFAULT.
            _controlfp(_CW_DEFAULT, 0xFFFFF);
        }

        public static void EnableFPUExceptions()
        {
            // _controlfp keeps bits outside the mask and takes bits inside it from the value; here
            // only _EM_INEXACT (1) stays set, so underflow, overflow, divide-by-zero, invalid and
            // denormal exceptions are unmasked.
            _controlfp(1, _MCW_EM);
        }

        public static void MaskFPUExceptions()
        {
            // Sets inexact, underflow, overflow and divide-by-zero masks (0x0F) while clearing the
            // invalid and denormal bits, so those two still raise exceptions.
            _controlfp(_EM_INEXACT|_EM_UNDERFLOW|_EM_OVERFLOW|_EM_ZERODIVIDE, _MCW_EM);
        }

    }
}
