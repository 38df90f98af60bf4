using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.Win32;
using System.IO;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;
using log4net;
using log4net.Config;
using log4net.Layout;
using log4net.Appender;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Entry points into managed code exposed to anything including MediaPlayer.
	/// </summary>
	public class AssemblyLoad : IInstantiate, IInstantiate2, IGeneralAdapter, IGeneralAdapter2
	{
		private const string KEYBASE = @"SOFTWARE\Sony RaldaVo\Shared Information\Media Manager";
		private static AssemblyLoad		singleton		= null;
		private	IPreviewHost			m_PreviewHost		= null;
		private	IFileIOHost				m_FileIOHost		= null;
		private	IFileIOHost2			m_FileIOHost2		= null;
		private	IGeneralHost			m_GeneralHost		= null;
		private	IGeneralHost2			m_GeneralHost2		= null;
		private RelationManager			m_RelationManager	= null;
		private IVidCapManager			m_VidCapManager		= null;
		private bool					m_xpThemeMode		= false;
		private MediaMgrController		m_Controller		= null;
		private UIMainControl			m_UI				= null;
		private log4net.ILog			m_log;
		private bool					m_destroyUIStarted	= false;

		public AssemblyLoad()
		{
			// Each construction replaces the shared instance; GetInstance returns the most recent
			// one, or null before any.
			singleton = this;
			if( NativeWin32.IsWinXP() )
			{
				m_xpThemeMode = true;
			}
		}

		public static AssemblyLoad GetInstance()
		{
			return singleton;
		}

		#region IFileIOHost
		public IFileIOHost IFileIOHost
		{
			get
			{
				return m_FileIOHost;
			}
		}

		public IFileIOHost2 IFileIOHost2
		{
			get
			{
				return m_FileIOHost2;
			}
		}
		#endregion

		#region IGeneralHost
		public IGeneralHost IGeneralHost
		{
			get
			{
				return m_GeneralHost;
			}
		}

		public IGeneralHost2 IGeneralHost2
		{
			get
			{
				return m_GeneralHost2;
			}
		}
		#endregion

		#region IPreviewHost
		public IPreviewHost IPreviewHost
		{
			get
			{
				return m_PreviewHost;
			}
		}
		#endregion

		#region IVidCapManager
		public IVidCapManager IVidCapManager
		{
			get
			{
				return m_VidCapManager;
			}
		}
		#endregion

		#region XPThemeMode
		public bool XPThemeMode
		{
			get
			{
				return m_xpThemeMode;
			}
		}
		#endregion

		/// <summary>
		/// Both handlers route to FatalExceptionManager; the AppDomain handler sees exceptions from
		/// any thread.
		/// </summary>
		private void SetupToCatchUnhandledExceptions()
		{
			System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler( ThreadExceptionEventHandler );

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler( UnhandledExceptionEventHandler );
		}

		private void ThreadExceptionEventHandler( object sender, System.Threading.ThreadExceptionEventArgs e )
		{
			// Catch Non-UI exceptions in a UI thread.
			FatalExceptionManager.HandleException( e.Exception, m_log, "UI thread" );
		}

		//Handle all unmanaged exceptions in a common way. The .NET runtime has already handled
		//the exception so is too late to recover. Therefore, the application is going to die.
		private void UnhandledExceptionEventHandler( object sender, UnhandledExceptionEventArgs e )
		{
			// Catch exceptions in non-UI threads.
			Exception ex = (Exception)e.ExceptionObject;
			FatalExceptionManager.HandleException( ex, m_log, "non-UI thread" );
		}
		
		public void ApplicationActivate( bool hasActivated )
		{
			// Notify that the application has gained or lost focus.
			if( m_UI != null )
			{
				m_UI.ApplicationActivate( hasActivated );
			}
		}

		#region IInstantiate2
		/// <summary>
		/// Uses the per-user XML file when present; otherwise logs to a per-product file at Error
		/// level and above only, so Info messages are then dropped.
		/// </summary>
		private void InitializeLog4Net( int spikeProductNumber )
		{
			// If there is a configuration file use it.
			string confPath = MediaMgrController.ConfigDirPerUser + @"\MediaMgrLogConfig.xml";
			FileInfo conf = new System.IO.FileInfo( confPath );
			if( conf.Exists )
			{
				// Configure using our XML file.
				XmlConfigurator.Configure( conf );
			}
			else
			{
				// Setup a pattern based layout.
				PatternLayout layout = new PatternLayout();
				layout.ConversionPattern = "%d [%t] %-5p %c [%x] - %m%n"; // %c defaults to the entire fully qualified class name
				layout.ActivateOptions();

				// Create a file appender and link it to the layout.
				FileAppender appender = new FileAppender();
				appender.AppendToFile = true;
				appender.ImmediateFlush = true;
				appender.Layout = layout;
				FileAppender faApp = appender as FileAppender;

				// Where log messages are written to.
				faApp.File = MediaMgrController.ConfigDirPerUser + @"\MediaMgr." + spikeProductNumber + ".log";
				appender.ActivateOptions();

				// Direct all the log messages to our file appender.
				BasicConfigurator.Configure(appender);

				//This is where we setup logging levels.
				log4net.Repository.ILoggerRepository rp = log4net.LogManager.GetRepository();
				rp.Threshold = log4net.Core.Level.Error;
			}
		}
		
		public void Initialize(int hostAppID, bool resetConfig, int userLCID )
		{
			// Registered before the try so failures in the rest of startup still reach the
			// handlers.
			SetupToCatchUnhandledExceptions();

			try
			{
				// Initialize log4net prior to constructing the MediaMgrController.
				InitializeLog4Net( hostAppID & 0xffff );
				m_log = LogManager.GetLogger( this.GetType() );
				m_log.Info( "MediaMgr using .NET 2 started." );

				// Needed as part of v2.0 to v2.5 migration to fix media recommendations feature.
				FixupOldRegistryKeysAsNeeded();

				// This code is executed during the execution context of an IPC call into the MediaMgr process.
				// A defensive means of activating the manifest if it is not currently activated.
				using( new XPThemeActivationContext( true ) )
				{ // This is used to enable XP style themes.
					// Propagate the user's LCID to the MediaMgrController.
					m_log.Info( "MediaManager initialized with LCID of " + userLCID );
					ResourceFactory.GetInstance().LCID = userLCID;
					ResourceFactory.GetInstance().LocalizeThread();

					// Later calls such as SetAppFrame, the handshakes and CreateUI assume this
					// controller exists.
					m_Controller = MediaMgrController.CreateSingleton( hostAppID, resetConfig );

					// Assign Help topics/files to the HelpManager.
					HelpManager hm = HelpManager.GetInstance();
					// A missing help file is logged and does not fail startup.
					try
					{
						// Get the streaming mode help file (used by MediaMgr and traditional Pictures module).
						hm.SetHelpFilePath( HelpManager.HelpFileType.Player,
							HelpManager.GetHelpFilePath( HelpManager.HelpPathType.Player,
							HelpManager.HelpFileType.Player ) );
					}
					catch( System.Exception ex )
					{
						m_log.Error( "AssemblyLoad.Initialize() failed to find help files.", ex );
					}
				}
			}
			catch( System.Exception ex )
			{
				m_log.Fatal( "AssemblyLoad.Initialize() failed with an unhandled exception.", ex );
				// Cleans up whatever was built before the failure; the exception is then passed on
				// to the caller.
				Terminate();

				// Throwing an exception after Terminate() avoids back-to-back calls to Terminate() as result of the exception unwinding to the C++ code.
				throw ex;
			}
		}

		/// <summary>
		/// Order matters: the UI goes first, then queued work is drained, host references are
		/// dropped and the controller is disposed last. Repeat calls find the controller already
		/// null and skip it.
		/// </summary>
		public void Terminate()
		{
			try
			{
				DestroyUI();
				if( m_Controller != null )
				{
					m_Controller.WaitForWorkerQueueToEmpty();
				}
				if( m_RelationManager != null )
				{
					m_RelationManager = null;
				}
				if( m_PreviewHost != null )
				{
					m_PreviewHost = null;
				}
				if( m_FileIOHost != null )
				{
					m_FileIOHost = null;
				}
				if( m_FileIOHost2 != null )
				{
					m_FileIOHost2 = null;
				}
				if( m_GeneralHost != null )
				{
					m_GeneralHost = null;
				}
				if( m_GeneralHost2 != null )
				{
					m_GeneralHost2 = null;
				}
				if( m_Controller != null )
				{
					m_Controller.Dispose();
					m_Controller = null;		// Needed if Terminate() is called multiple times.
				}
			}
			catch( System.Exception ex )
			{
				// Never throw from Terminate().
				m_log.Error( "AssemblyLoad.Terminate caught exception.", ex );
			}
		}

		public void SetAppFrame( IntPtr hwndAppFrame )
		{
			using( new XPThemeActivationContext( true ) )
			{
				m_Controller.AppFrameWindow = new Win32WindowWrapper( hwndAppFrame );
			}
		}

		#region IInstantiate2
			/// <summary>
			/// Requires Initialize to have created the controller; the preview manager is handed
			/// back as the adapter.
			/// </summary>
			public IPreviewAdapter HandShakeIPreviewHost( IPreviewHost comObject )
			{
				m_PreviewHost = comObject;
				return (IPreviewAdapter) m_Controller.PreviewManager;
			}

			/// <summary>
			/// Version 2 of the file host interface is required: without it the handshake throws,
			/// though the version 1 reference has already been stored.
			/// </summary>
			public void HandShakeIFileIOHost( IFileIOHost comObject )
			{
				// Check that interface version 2 is also supported.
				m_FileIOHost = comObject;
				try
				{
					// Perform a QueryInterface in parallel with the cast.
					m_FileIOHost2 = comObject as IFileIOHost2;
				}
				catch( System.InvalidCastException )
				{
					m_FileIOHost2 = null;
				}
				if( m_FileIOHost2 == null )
				{
					throw new Exception( "A critical interface is not implemented by the host application. An update is needed. (FileIOHost2)" );
				}
			}

			/// <summary>
			/// Unlike the file host, version 2 is optional here and stays null when not offered.
			/// </summary>
			public IGeneralAdapter HandShakeIGeneralHost( IGeneralHost comObject )
			{
				m_GeneralHost = comObject;
				try
				{
					// Perform a QueryInterface in parallel with the cast.
					m_GeneralHost2 = comObject as IGeneralHost2;
				}
				catch( System.InvalidCastException )
				{
					m_GeneralHost2 = null;
				}
				return this;
			}

			public IRelationAdapter HandShakeIRelationHost()
			{
                // Created on first request; later calls return the same instance until Terminate
                // clears it.
                if (m_RelationManager == null)
                {
                    m_RelationManager = new RelationManager();
                }
                return m_RelationManager;
			}

			public void HandShakeIVidCapManager( IVidCapManager comObject )
			{
				m_VidCapManager = comObject;
			}
		#endregion IInstantiate2

		public void SetXPThemeMode( bool isActive )
		{
			m_xpThemeMode = isActive;
		}

		/// <summary>
		/// Blocks, pumping messages every millisecond, until the worker thread finishes building
		/// the media library; reading Handle forces creation of the control's window.
		/// </summary>
		public void CreateUI( ref IntPtr rMe )
		{
			try
			{
				using( new XPThemeActivationContext( true ) )
				{ // This is used to enable XP style themes.
					UIPermission sec = new UIPermission(PermissionState.Unrestricted);
					sec.Demand();
					sec.Assert();

					// Create the host control.
					while( m_Controller.IsMediaLibraryManagerConstructionInProgress )
					{ // Wait for the worker thread to construct the Media Library.
						System.Windows.Forms.Application.DoEvents();
						System.Threading.Thread.Sleep( 1 );
					}
					if( m_Controller.MediaLibraryManager == null )
					{
						throw new MediaMgrException( "MediaLibraryManager construction failed so we cannot create the UI" );
					}
					m_UI = new UIMainControl();

					// Size the host control to fit.
					m_UI.Dock = DockStyle.Fill;

					// Return the window handle.
					rMe = m_UI.Handle;
				}
			}
			catch( System.Exception ex )
			{
				// Log and throw the exception to the other side.
				m_log.Fatal( "CreateUI failed due to exception.", ex );
				// The caller gets a wrapper whose inner exception is the original one.
				throw new System.Exception( "Rethrow", ex );
			}
		}

		/// <summary>
		/// The flag stops a nested call made while teardown is under way from running it twice; it
		/// is cleared afterwards so a later call can run again.
		/// </summary>
		public void DestroyUI()
		{
			// Prevent recursion;
			if( m_destroyUIStarted == false )
			{
				m_destroyUIStarted = true;
				try
				{
					try
					{
						// Don't call Terminate() since it frees objects we still
						// want to exist.
						if( m_UI != null )
						{
							// Listeners are told first, then idle workers are canceled and the
							// queue drained, all before any UI object is disposed.
							m_Controller.FireBeginDestroyUIEvent();
							m_Controller.CancelAllIdleWorkers();
							m_Controller.WaitForWorkerQueueToEmpty();

							// NOTES: WmPlayer code in UI Manager is called
							// on "MediaMgr context" here on stop and close and release.
							using( new XPThemeActivationContext( true ) )
							{
								// Stop the preview unconditionally as the app may exit now.
								m_Controller.PreviewManager.Stop();

								// App is shutting down now.
								// NOTE: VCS Kernel dependency, we must dispose
								// before the MLM is destoryed. If we do not at the moment of shut down we get an ACCESS VIOLATION.
								m_UI.Dispose();
								m_UI = null;

								// Destroy UI now to release the reference count on 
								// the preview manager so the destructor can execute.
								m_Controller.UIObjects.Clear();
							}
						}
					}
					catch( System.Exception ex )
					{
						// Log but do not throw. NULL may have been passed to the rslt arg in the throw()
						// which could lead to ANOTHER unhandled exception if we chose to rethrow here.
						m_log.Error( "AssemblyLoad.DestroyUI caught exception.", ex );
					}
				}
				finally
				{
					// Global reset.
					m_destroyUIStarted = false;
				}
			}
		}

		/// <summary>
		/// With no UI there is nothing to refuse, so destruction is allowed.
		/// </summary>
		public bool QueryDestroyUI()
		{
			bool rslt = true;
			if( m_UI != null )
			{
				rslt = m_UI.QueryDestroyUI();
			}
			return rslt;
		}

		public void AddMediaToCurrentLibrary(int count, string [] fileAndFolderNames)
		{
			// Ignored while no media library is loaded.
			if( MediaMgrController.GetInstance().MediaLibraryManager != null )
			{
				MediaMgrController.GetInstance().AddMediaToCurrentLibrary(
					fileAndFolderNames );
			}
		}

		public void UpdateMediaInCurrentLibrary( System.Guid mediaIdentity,
			[MarshalAs(UnmanagedType.LPWStr)] string oldFileName,
			[MarshalAs(UnmanagedType.LPWStr)] string newFileName )
		{
			if( MediaMgrController.GetInstance().MediaLibraryManager != null )
			{
				MediaMgrController.GetInstance().UpdateMediaInCurrentLibrary(
					mediaIdentity, oldFileName, newFileName );
			}
		}
		#endregion IInstantiate2

		/// <summary>
		/// Copies the AssemblyName2 and ClassName2 registry values over the
		/// older AssemblyName and ClassName values.
		/// </summary>
		void FixupOldRegistryKeysAsNeeded()
		{
			try
			{
				RegistryPermission sec = new RegistryPermission(PermissionState.Unrestricted);
				sec.Demand();
				sec.Assert();

				// Needs write access under HKEY_LOCAL_MACHINE; a missing key or value ends in an
				// exception that is only logged.
				using( RegistryKey key = Registry.LocalMachine.OpenSubKey( KEYBASE, true ) )
				{
					string assemblyName = (string) key.GetValue( "AssemblyName2" );
					string className = (string) key.GetValue( "ClassName2" );
					key.SetValue( "AssemblyName", assemblyName );
					key.SetValue( "ClassName", className );
				}
			}
			catch( Exception ex )
			{
				m_log.Warn( "Failed to fixup old registry keys for ClassName and AssemblyName due to exception.", ex );
			}
		}
	}
}
