using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using log4net;
using Microsoft.Win32;
using NullableTypes;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.MediaMgr.UI;
using Kernel=Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// SqlMediaLibraryMgr manages the Sql database server and the media libraries
	/// that are stored there.
	/// </summary>
	public class SqlMediaLibraryMgr : IMediaLibraryMgr, IDisposable
	{
		/// <summary>
		/// LOCAL_SQLSERVER_HOST is the MIDA-defined host name string that means the database engine runs locally on this machine.
		/// </summary>
		public const string LOCAL_SQLSERVER_HOST = "(LOCAL)";

		private class MediaLibraryComparerByName : System.Collections.IComparer
		{
			#region IComparer Members

			/// <summary>
			/// compare - since this object is meant for sorting lists of MediaLibrary objects we verify that assumption here.
			/// If that assumption is violated an exception is thrown.
			/// </summary>
			/// <param name="x"></param>
			/// <param name="y"></param>
			/// <returns></returns>
			public int Compare(Object x, Object y)
			{
				// Both arguments must be MediaLibrary. A null or any other type throws, so lists
				// to be sorted must not contain nulls.
				MediaLibrary a = x as MediaLibrary;
				MediaLibrary b = y as MediaLibrary;
				if (a != null && b != null)
				{
					// The comparison is case-sensitive and culture-sensitive.
					return String.Compare(a.Name, b.Name);
				}

				String msg = Kernel.ResourceFactory.UT("MediaLibraryNameComparer can only compare media library objects.");
				throw new Exception(msg);
			}

			#endregion
		}


		/// <summary>
		/// The version number of the relational schema the current version of this software works with.
		/// Do not change without consulting your manager and other
		/// developers as the MIDA is coupled with this.
		/// </summary>
		private const int DATABASE_SCHEMA_VERSION = 38;

		/// <summary>
		/// The lowest supported relational schema version we can upgrade from.
		/// Do not change without consulting your manager and other
		/// developers as the MIDA is coupled with this.
		/// </summary>
		private const int DATABASE_SCHEMA_VERSION_MIN_UPGRADEABLE = 22;

		/// <summary>
		/// Base of the HKLM registry key relative to name of database service
		/// for the database we use.
		/// 
		/// Empirically, it seems you need to use the Current control set and not just the 1 control set.
		/// </summary>
		private const String REGKEY_BASE = @"SYSTEM\CurrentControlSet\Services\";

		/// <summary>
		/// Name of the DWORD value under the media library manager and database specific
		/// key which indicates the startup value for the database service.
		/// </summary>
		private const String REGKEY_VALUENAME = "Start";

		/// <summary>
		/// The result returned by method CheckSchemaVersion.
		/// </summary>
		private enum SchemaVersionResult
		{
			/// <summary>
			/// Too old to be even upgradeable.
			/// </summary>
			OldAndNotUpgradeable = 0,

			/// <summary>
			/// Pre-existing schema version that is older than what
			/// we know, but we can upgrade from it.
			/// </summary>
			Old = 1,

			/// <summary>
			/// The version is equivalent to that of our updated code.
			/// </summary>
			OK = 2,

			/// <summary>
			/// The preexisting schema version is too new for our software.
			/// </summary>
			TooNew = 3
		}

		////////////////////////
		////
		#region SqlMediaLibraryMgr members

		/// <summary>
		/// ResourceFactory for localizations.
		/// </summary>
		private Kernel.ResourceFactory m_rf = null;
		
		/// <summary>
		/// basepath of reg key containing stuff for our database server
		/// </summary>
		private const String KEYBASE = @"SOFTWARE\Sony RaldaVo\Shared Information\Media Manager";

		/// <summary>
		/// Used for logging.
		/// Holds an instance associated with the current class instance.
		/// </summary>
		private ILog m_log = null;

		/// <summary>
		/// Indicates if we successfully completed our ctor or not.
		/// </summary>
		private bool m_ctorOK = false;

		/// <summary>
		/// private
		/// </summary>
		private bool m_isDisposed = false;

		/// <summary>
		/// Encapsulates the persisted state of this class.
		/// </summary>
		private SqlMediaLibraryMgrState m_state = null;

		/// <summary>
		/// Encapulates the relationship between the media manager and the
		/// overall SQL server economy.
		/// </summary>
		private SqlServerState m_sqlServerState = null;

		/// <summary>
		/// encapsulates persisted state that is specific to the host app in this
		/// media library mgr's context.
		/// </summary>
		private SqlMediaLibraryMgrHostAppState m_hostAppState = null;

		/// <summary>
		/// The media library active in this media library mgr instance's context.
		/// </summary>
		private MediaLibrary m_activeLib = null;

		/// <summary>
		/// The media library that is flagged as the contextual library
		/// with respect to this media library mgr instance.
		/// </summary>
		private MediaLibrary m_referenceLib = null;

		/// <summary>
		/// Is the previous active library - i.e. the library before the most recent library change.
		/// Is null until the library is changed once.
		/// </summary>
		private MediaLibrary m_previousActiveLib = null;

		/// <summary>
		/// Factory for creating connections to MediaLibrary aka MSDE databases.
		/// </summary>
		private SqlConnectionFactory m_sqlConnFactory = null;

		/// <summary>
		/// Object for encapsulating SQL Server related utility methods.
		/// </summary>
		private SqlServerUtil m_sqlServerUtil = null;

		/// <summary>
		/// Connection that we use to prevent MSDE/SQL from shutting itself down,
		/// noting that the default SQL/MSDE options are:
		///		AUTO_CLOSE - true
		///		AUTO_SHRINK - true
		///		
		///	This is a blunt instrument - so we should look for something less intrusive.
		/// </summary>
		private IDbConnection m_connPreventingMSDEShutdown = null;

		/// <summary>
		/// IList of MediaLibrary objects - each one known to be attached to the MSDE database
		/// via the libarary name.
		/// </summary>
		private IList m_attachedDatabases = null;

		/// <summary>
		/// Cached path to directory containing template libraries.
		/// </summary>
		private string m_templateLibraryDir = null;

		/// <summary>
		/// Cached path to directory containing reference library.
		/// </summary>
		private string m_referenceLibraryDir = null;

		/// <summary>
		/// Cached list of all template libraries.
		/// </summary>
		private ArrayList m_templateLibraries = null;

		/// <summary>
		/// Firendly MediaLibrary object for the Empty media container in the current culture if available,
		/// or the Empty container of the default culture otherwise.
		/// </summary>
		private MediaLibrary m_emptyTemplateLibrary = null;

		/// <summary>
		/// Cached list of all reference libraries.
		/// </summary>
		private ArrayList m_referenceLibraries = null;

		/// <summary>
		/// Cached reference to app controller for performance.
		/// </summary>
		private MediaMgrController m_controller = null;


		/// <summary>
		/// loads all persisted state (if any) - initializing or upgrading as necessary.
		/// </summary>
		private void LoadPersistedState(MediaMgrController controller)
		{
			// These three loads must run before the upgrade steps below, which read and write all
			// three states.
			m_sqlServerState = SqlServerState.Load(controller.MediaMgrConfigMgr);
			m_state = SqlMediaLibraryMgrState.Load(controller.MediaMgrConfigMgr);
			m_hostAppState = SqlMediaLibraryMgrHostAppState.Load(controller.HostAppConfigMgr);

			// ET3750 UPGRADE STUFF
			if (m_state.LastActiveLibrary != null &&
				String.Compare(m_state.LastActiveLibrary.ServerInstanceName, "SPDN_MEDIALIB") == 0)
			{
				m_state.LastActiveLibrary.ServerInstanceName = m_sqlServerState.SqlServerInstanceName;
			}
			// Upgrade from pre-refactor (ET3825) version to refactoring version.
			if (m_state.LastActiveLibrary != null && m_hostAppState.LastActiveLibrary == null)
			{
				m_hostAppState.LastActiveLibrary = m_state.LastActiveLibrary;
			}
		}


		/// <summary>
		/// An SQL server based media library manager to provide client
		/// services in a multi-process client-server architecture.
		/// 
		/// You must call use try-finally to associate the Dispose with the ctor.
		/// </summary>
		public SqlMediaLibraryMgr(MediaMgrController controller)
		{
			m_isDisposed = false;
			m_ctorOK = false;

			try
			{
				m_controller = controller;
				m_log = LogManager.GetLogger(this.GetType());
				m_rf = Kernel.ResourceFactory.GetInstance();

				LoadPersistedState(controller);

				ReadRequiredRegistryValues();

				Kernel.ResourceFactory resFactory = Kernel.ResourceFactory.GetInstance();
				String statusTxt = resFactory.GetString("initDatabaseService");
				String captionTxt = resFactory.GetString("msgBoxTitle");

				using (NullForm nullForm = new NullForm())
				{
					Kernel.Threading.ServiceMgr serviceMgr = new Kernel.Threading.ServiceMgr(
						m_sqlServerState.SqlServerServiceName, 
						true,	// retain ownership
						nullForm);

					// Waits up to 20000 ms for the service to start. Prompting is requested for
					// the remote case.
					bool success = serviceMgr.Start(20000, statusTxt, captionTxt, Kernel.Threading.ServiceMgr.Options.PromptIfRemote);

					if (!success)
					{
						statusTxt = resFactory.GetString("databaseServiceInitFail",  m_sqlServerState.SqlServerServiceName);
						throw new MediaMgrException(statusTxt);
					}
				}

				m_sqlConnFactory = new Sony.RaldaVo.MediaMgr.DataAccess.SqlConnectionFactory(
					m_state.DbConnectTimeoutInSeconds, m_state.DbCommandTimeoutInSeconds);


				m_sqlServerUtil = new SqlServerUtil(
					LOCAL_SQLSERVER_HOST,
					m_sqlServerState.SqlServerInstanceName,
					m_sqlConnFactory);

				m_log.Info("Database service start mode is " + GetDatabaseServiceStartMode().ToString());
				// The start mode is logged before it is forced to Manual. Any failure reading it
				// throws MediaMgrException and aborts construction.
				SetDatabaseServiceStartMode(ServiceStartMode.Manual);

				// make sure that any transient startup time issue does not cause us trouble
				for (int jj=0; jj<5; jj++)
				{
					try
					{
						m_attachedDatabases = m_sqlServerUtil.GetAllAttachedSqlServerDatabases();
						break;
					}
					catch (DataAccessException e)
					{
						m_log.Info("Suspect start-up issue with MSDE - sleeping for 100 millis on try " + jj + " to see if things resolve themselves.", e);
						System.Threading.Thread.Sleep(100);
					}
				}

				// try one last time with exception thrown else
				if (m_attachedDatabases == null)
				{
					// The last attempt has no catch, so a failure here leaves the constructor and
					// triggers the cleanup in the finally block.
					m_attachedDatabases = m_sqlServerUtil.GetAllAttachedSqlServerDatabases();
				}


				
				// Prevent even empty databases from being detached by holding a connection
				// open to the master database.
				// This is an absolute must otherwise database creation with MSDE will fail every time
				// because it will need to attach/detach a database which destroys the context of
				// executing the MSDE executable thereby causing the database creates to fail.
				// (this is not true with SQL server, if the client-server connection is completed before
				// the child process is invoked to create the database).
				m_connPreventingMSDEShutdown = m_sqlConnFactory.CreateConnection(LOCAL_SQLSERVER_HOST, m_sqlServerState.SqlServerInstanceName);

				// should only be called once during a media mgr instance's life time
				BuildTemplateLibrariesList(controller);

				// should only ever be called once during a media mgr instance's lifetime.
				BuildReferenceLibrariesList();

				// cache these for fast compare lookup in a tight loop
				String lastActiveName = (m_hostAppState.LastActiveLibrary != null ? m_hostAppState.LastActiveLibrary.Name : String.Empty);

				// Point of this is to detach libraries that are not relevant.
				// Since our database objects are encapsulated by our application
				// instances we must explictly detach databases that would otherwise
				// remain attached.
				for (int jj=m_attachedDatabases.Count-1; jj>=0; jj--)
				{
					MediaLibrary lib = (MediaLibrary)m_attachedDatabases[jj];
					// Only the last active library and the reference library stay attached. Names
					// are compared without regard to case.
					if (String.Compare(lib.Name, lastActiveName, true) != 0 &&
						String.Compare(lib.Name, m_state.ReferenceLibraryName, true) != 0)
					{
						try
						{
							m_sqlServerUtil.DetachSqlServerDatabase(lib);
							m_attachedDatabases.RemoveAt(jj);
						}
						catch(DataAccessException)
						{ 
						}
					}
				}

				m_ctorOK = true;
			}
			finally
			{
				// If any step above threw, m_ctorOK is still false and Dispose runs here. Dispose
				// then skips saving state and stopping the service, but still closes the
				// connection and the factory if they were created.
				if (!m_ctorOK)
				{
					try
					{
						Dispose();
					}
					catch (Exception e)
					{
						// m_log is assigned early in the try block, but it would still be null if
						// GetLogger itself threw.
						m_log.Error("Ignoring exception during finally clause of SqlMediaLibraryMgr ctor", e);
					}
				}
			}
		}


		/// <summary>
		/// Read any registry values that must be present for successful operation.
		/// If required values are not present, ArgumentException will be thrown.
		/// </summary>
		/// <exception cref="MediaMgrException">
		/// If registry values could not be read or are not set.
		/// </exception>
		private void ReadRequiredRegistryValues()
		{
			try
			{
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KEYBASE, false))
				{
					// A missing key makes key null, and the resulting NullReferenceException is
					// wrapped below in MediaMgrException. A value that is not a string fails the
					// cast and is wrapped the same way.
					m_templateLibraryDir = (String) key.GetValue("TemplateDir3");
					m_referenceLibraryDir =	(String)key.GetValue("ReferenceLibDir");
				}
			}
			catch (Exception e)
			{
				throw new MediaMgrException("Could not read required configuration for directories from registry.", e);
			}

			// Remember that when you add a value to the reg key (in the installer or logic change)
			// you must also add the value as null-handling to the ret val - or you need to
			// force it to be set always within your own code here.
			if (m_templateLibraryDir == null || m_referenceLibraryDir == null)
			{
				throw new MediaMgrException("Required configuration information for TemplateDir3 and/or ReferenceLibDir is not present in registry.");
			}
		}

		/// <summary>
		/// Builds the list of template libraries from the template library directory.
		/// </summary>
		private void BuildTemplateLibrariesList(MediaMgrController controller)
		{
			// The empty template name depends on the host application, and the name is compared
			// without regard to case below.
			string baseTemplateLibName = "Audio Empty Media Library";
			if (controller.IsVegas)
			{
				baseTemplateLibName = "Video Empty Media Library";
			}

			m_templateLibraries = new ArrayList();

			DirectoryInfo dir = new DirectoryInfo(m_templateLibraryDir);
			if (dir.Exists)
			{
				// Only files with the localized backup extension are taken, compared without
				// regard to case.
				string backupExt = "." + Kernel.ResourceFactory.GetInstance().GetString("backupFileExtension");

				// the fall-back template we use if the culture we need is not found
				MediaLibrary fallBackLib = null;

				FileInfo[] files = dir.GetFiles();
				for (int jj=0; jj<files.Length; jj++)
				{
					if (String.Compare(Path.GetExtension(files[jj].Name), backupExt, true) == 0)
					{
						string libName = Path.GetFileNameWithoutExtension(files[jj].Name);
						// The culture is the text after the last dot in the file name without its
						// extension. For example "Audio Empty Media Library.en-US" gives the name
						// "Audio Empty Media Library" and the culture "en-US"; a name with no dot
						// is skipped.
						int indexOf = libName.LastIndexOf('.');
						if (indexOf == -1)
						{
							m_log.Info("Ignoring template media library without culture: " + files[jj].FullName);
						}
						else
						{
							// what if more dots so use standard lastIndexOf method
							string culture = libName.Substring(indexOf + 1);
							libName = libName.Substring(0, libName.Length - (culture.Length + 1));
							MediaLibrary lib = new MediaLibrary(
								LOCAL_SQLSERVER_HOST, 
								m_sqlServerState.SqlServerInstanceName, 
								libName,	// name 
								files[jj].DirectoryName, // directory
								true); // isTemplate
							lib.Culture = culture;
							// The current time is used as a placeholder in case reading the file
							// time throws below.
							lib.TemplateLastModifiedUtc = DateTime.UtcNow;

							try
							{
								lib.TemplateLastModifiedUtc = File.GetLastWriteTimeUtc(files[jj].FullName);
							}
							catch (ArgumentOutOfRangeException aoore)
							{
								// works around .NET 1.1 exception getting file times ( .NET fixed this in 2.0 )
								m_log.Warn("Working around .NET 1.1 bug on file last write time for " + files[jj].FullName, aoore);
							}

							m_templateLibraries.Add(lib);

							if (String.Compare(libName, baseTemplateLibName, true) == 0)
							{
								// A template matching the current UI culture is preferred. en-US
								// is kept only as the fallback, and for either culture the last
								// matching file found wins.
								if (String.Compare(CultureInfo.CurrentUICulture.Name, culture, true) == 0)
								{
									 m_emptyTemplateLibrary = lib;
								}
								else if (String.Compare(culture, "en-US", true) == 0)
								{
									fallBackLib = lib;
								}
							}
						}
					}
				}

				// The fallback is applied only after every file has been scanned, so a
				// current-culture match found later still takes priority.
				if (m_emptyTemplateLibrary == null)
				{
					m_log.Info("Could not locate matching empty media library template for culture " + 
						CultureInfo.CurrentUICulture.Name + " - falling back to en-US.");
					m_emptyTemplateLibrary = fallBackLib;
				}

				// no last-ditch effort
				if (m_emptyTemplateLibrary == null)
				{
					String message = m_rf.GetString("missingTemplateLib", baseTemplateLibName, m_templateLibraryDir);
					throw new MediaMgrException(message);
				}

				// sort the template list
				SortMediaLibrary(m_templateLibraries);
			}
			else
			{
				String message = m_rf.GetString("templateLibDirMissing", m_templateLibraryDir);
				throw new MediaMgrException(message);
			}
		}

		/// <summary>
		/// Builds the list of reference libraries from the reference library directory.
		/// </summary>
		private void BuildReferenceLibrariesList()
		{
			// When the directory is missing the list stays empty and nothing is thrown.
			m_referenceLibraries = new ArrayList();

			DirectoryInfo dir = new DirectoryInfo(m_referenceLibraryDir);
			if (dir.Exists)
			{
				string backupExt = "." + Kernel.ResourceFactory.GetInstance().GetString("backupFileExtension");

				FileInfo[] files = dir.GetFiles();
				for (int jj=0; jj<files.Length; jj++)
				{
					if (String.Compare(Path.GetExtension(files[jj].Name), backupExt, true) == 0)
					{
						// Unlike the template scan, reference libraries without a culture suffix
						// are kept, with an empty Culture.
						string libName = Path.GetFileNameWithoutExtension(files[jj].Name);
						string culture = String.Empty;
						int indexOf = libName.LastIndexOf('.');
						if (indexOf != -1)
						{
							culture = libName.Substring(indexOf + 1);
							libName = libName.Substring(0, libName.Length - (culture.Length + 1));
						}
						MediaLibrary lib = new MediaLibrary(
							LOCAL_SQLSERVER_HOST, 
							m_sqlServerState.SqlServerInstanceName, 
							libName,	// name 
							files[jj].DirectoryName, // directory
							true); // isTemplate
						lib.Culture = culture;
						lib.TemplateLastModifiedUtc = DateTime.UtcNow;
						try
						{
							lib.TemplateLastModifiedUtc = File.GetLastWriteTimeUtc(files[jj].FullName);
						}
						catch (ArgumentOutOfRangeException aoore)
						{
							// works around .NET 1.1 exception getting file times ( .NET fixed this in 2.0 )
							m_log.Warn("Working around .NET 1.1 bug on file last write time for " + files[jj].FullName, aoore);
						}

						m_referenceLibraries.Add(lib);
					}
				}

				// sort the reference list
				SortMediaLibrary(m_referenceLibraries);
			}
		}

		/// <summary>
		/// InitializeReferenceLibrary
		///
		/// Make sure that the reference library exists and is up to date.
		/// </summary>
		private void InitializeReferenceLibrary()
		{
			// if we have an open library with the same name as the reference library
			// then assume it is the reference library for this call
			IsDatabaseAttached(m_state.ReferenceLibraryName, out m_referenceLib);

			// find matching template so we know whether or not the reference lib is out of sync
			MediaLibrary template = null;
			// An empty reference name skips the template lookup, so template stays null. Later
			// branches reach template only when m_referenceLib or existing files were found; the
			// create branch checks template for null itself.
			if (m_state.ReferenceLibraryName.Length > 0)
			{
				foreach (MediaLibrary lib in m_referenceLibraries)
				{
					if (String.Compare(lib.Name, m_state.ReferenceLibraryName, true) == 0)
					{
						template = lib;
						break;
					}
				}
				
				if (template == null)
				{
					// The name is cleared first so that no stale reference name survives, even if
					// the Close or Delete calls below throw.
					m_state.ReferenceLibraryName = String.Empty;

					// if we get here, then the reference library name is present but the template
					// is no longer installed, so the best thing we can do is just to remove the library
					// entirely as it is now outdated since no template is available on this machine.
					if (m_referenceLib != null)
					{
						Close(m_referenceLib);
						Delete(m_referenceLib);
						m_referenceLib = null;
					}
				}
			}

			// We don't found the open referenceLib or closed it because of a bad name - now
			// check to see if it is out of date
			if (m_referenceLib != null)
			{
				// check for non-existent or out of date (older than template) reference library
				if (m_state.ReferenceLibraryLastModifiedUtc.IsNull ||
					DateTime.Compare(m_state.ReferenceLibraryLastModifiedUtc.Value, template.TemplateLastModifiedUtc) < 0)
				{
					// out of date
					Close(m_referenceLib);
					Delete(m_referenceLib);
					m_referenceLib = null;
				}
			}

			// so now templates are up to date or they were not open and we opened them and need to check again 
			if (m_referenceLib == null)
			{
				//
				// If tried to Open and failed then Create from template
				//

				// the library dir is read from the app-specific state
				// and the temp library library dir is read from app-wide state (ok like this for now)
				string libDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Sony\Media Manager";
				// A directory creation failure is ignored here, because the Directory.Exists test
				// below then skips the whole rebuild.
				try
				{
					Kernel.FileSystemUtils.CreateDirectoryIfNeeded(libDir);
				}
				catch (UnauthorizedAccessException)
				{
					// swallow - will fail next test anyway
				}
				catch (IOException)
				{
					// swallow - will fail next test anyway
				}

				if (Directory.Exists(libDir))
				{
					bool attached = false;
					bool filesExist = DoMediaLibraryFilesExist(m_state.ReferenceLibraryName, libDir);
					if (filesExist)
					{
						// attach if date is correct else tear down 
						if (!m_state.ReferenceLibraryLastModifiedUtc.IsNull &&
							DateTime.Compare(m_state.ReferenceLibraryLastModifiedUtc.Value, template.TemplateLastModifiedUtc) >= 0)
						{
							//
							// Attach - first try to open
							//

							attached = Open(m_state.ReferenceLibraryName, libDir, out m_referenceLib);
						}
						else
						{
							// bogus non-null date or outdated date
							// destroy any preexisting files
							m_sqlServerUtil.DeleteSqlServerDatabaseFiles(m_state.ReferenceLibraryName, libDir);
						}
					}

					// must perform this test as close to the new library creation as possible
					// because after we attach/detach MSDE is much harder to work with in a direct-call manner
					// for some reason.
					if (!attached && template != null)
					{
						attached = CreateFromTemplateAndOpen(m_state.ReferenceLibraryName , libDir, template, out m_referenceLib);
						if (attached)
						{
							// The template's timestamp is recorded so that the next start sees the
							// library as up to date.
							m_state.ReferenceLibraryLastModifiedUtc = template.TemplateLastModifiedUtc;
						}
						else
						{
							// A failed create clears the reference name, so no reference library
							// is kept.
							m_state.ReferenceLibraryName = String.Empty;
						}
					}
				} // DIR EXISTED TEST
			}
		}



		#endregion // end SqlMediaLibraryMgr members


		////////////////////////////////
		#region IMediaLibraryMgr Members

		/// <summary>
		/// OpenLastActiveLibrary
		/// </summary>
		public void OpenLastActiveLibrary()
		{
			// The reference library is set up first, while m_attachedDatabases is still the list
			// built in the constructor.
			InitializeReferenceLibrary();

			// first, try to open last active library if there is one
			if (m_hostAppState.LastActiveLibrary != null)
			{
				bool opened = false;
				try
				{
					opened = Open(m_hostAppState.LastActiveLibrary);
					if (opened)
					{
						SetActiveLibrary(m_hostAppState.LastActiveLibrary);
					}
				}
				finally
				{
					//the active library is not set, remove it from the persisted state.
					if (!opened)
					{
						m_hostAppState.LastActiveLibrary = null;
					}
				}
			}
				// if no library is active, attempt to create and open default library
			else
			{
				bool success = false;
				MediaLibrary newLibrary = null;
				// The default library is opened if its database file exists, and created from the
				// empty template otherwise.
				bool filesExist = DoMediaLibraryFilesExist(DefaultLibraryName, m_state.DefaultMediaLibDir);
				if (filesExist)
				{
					success = Open(DefaultLibraryName, m_state.DefaultMediaLibDir, out newLibrary);
				}
				else
				{
					success = CreateNewAndOpen(DefaultLibraryName , m_state.DefaultMediaLibDir, out newLibrary);
				}

				if (success)
				{
					SetActiveLibrary(newLibrary);
				}
			}

			// Clearing the cached list makes later IsDatabaseAttached calls ask the server each
			// time, and the Add and Remove calls elsewhere become no-ops.
			m_attachedDatabases = null;
		}

		/// <summary>
		/// SortMediaLibrary
		///
		/// Sorts a given array list of MediaLibrary objects.
		/// </summary>
		/// <param name="mediaLibList"></param>
		private void SortMediaLibrary(ArrayList mediaLibList)
		{
			mediaLibList.Sort(new MediaLibraryComparerByName());
		}

		/// <summary>
		/// The localized name of the default media library.
		/// </summary>
		public string DefaultLibraryName
		{
			get { return m_rf.GetString("defaultMediaLibraryName"); }
		}

		/// <summary>
		/// The default media library directory context in this context.
		/// </summary>
		public string DefaultMediaLibDir
		{
			get
			{
				return m_state.DefaultMediaLibDir;
			}
			set
			{
				m_state.DefaultMediaLibDir = value;
			}
		}

		/// <summary>
		/// The reference libary name in this context.
		/// </summary>
		public string ReferenceLibraryName
		{
			get
			{
				return m_state.ReferenceLibraryName;
			}
			set
			{
				m_state.ReferenceLibraryName = value;
			}
		}

		/// <summary>
		/// <see cref="IMediaLibraryMgr.IsValidLibraryName"/>.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public bool IsValidLibraryName(string name)
		{
			return m_sqlServerUtil.IsValidLibraryName(name);
		}

		/// <summary>
		/// The possible template libraries.
		/// </summary>
		public IList GetTemplateMediaLibraries()
		{
			// The list is rebuilt on every call, so a template that is missing makes this throw
			// just as it does in the constructor. A copy is returned so that callers cannot change
			// the cache.
			BuildTemplateLibrariesList(m_controller);
			return new ArrayList(m_templateLibraries);
		}

		/// <summary>
		/// The possible reference libraries.
		/// </summary>
		public IList GetReferenceMediaLibraries()
		{
			BuildReferenceLibrariesList();
			return new ArrayList(m_referenceLibraries);
		}

		/// <summary>
		/// The media libarary that is active in this media library mgr's
		/// contextual instance.
		/// </summary>
		public MediaLibrary GetActiveLibrary()
		{
			return m_activeLib;
		}

		/// <summary>
		/// IsDatabaseAttached
		///
		/// Tests to see if the database with the given name is attached
		/// and sets the given out parameter to the attached library or null if none.
		/// </summary>
		/// <param name="libraryName"></param>
		/// <param name="lib"></param>
		/// <returns></returns>
		private bool IsDatabaseAttached(string libraryName, out MediaLibrary lib)
		{
			lib = null;

			// The cached list is used while it exists, and the server is queried otherwise. Names
			// are matched without regard to case.
			if (m_attachedDatabases != null)
			{
				foreach (MediaLibrary attachedLib in m_attachedDatabases)
				{
					if (String.Compare(attachedLib.Name, libraryName, true) == 0)
					{
						lib = attachedLib;
						return true;
					}
				}
			}
			else
			{
				IList attachedDbs = m_sqlServerUtil.GetAllAttachedSqlServerDatabases();
				foreach (MediaLibrary attachedLib in attachedDbs)
				{
					if (String.Compare(attachedLib.Name, libraryName, true) == 0)
					{
						lib = attachedLib;
						return true;
					}			
				}
			}

			return false;
		}


		/// <summary>
		/// SetActiveLibrary
		///
		/// <see cref="IMediaLibraryMgr.SetActiveLibrary"/>.
		/// </summary>
		/// <param name="lib"></param>
		/// <exception cref="MediaMgrException">If the given library is not already open.</exception>
		public void SetActiveLibrary(MediaLibrary lib)
		{
			// A check by reference, so passing the already active instance does nothing and fires
			// no events.
			if (m_activeLib != lib)
			{
				// fire the event first so clients at time of event can unsubscribe
				// if they so desire so their cleanup code is not applied to the new library
				// (the context of the event notification is still the old library)
				if (m_activeLib != null)
				{
					m_controller.FireMediaLibraryClosingEvent();
				}

				// get ready for the new library and get into sync
				// with the current reality
				// store the previous (will be null the first ime around).
				m_previousActiveLib = m_activeLib;

				// the actual change
				if (lib != null)
				{
					MediaLibrary aLib;
					// The library must already be attached. Otherwise this throws, after the
					// closing event has fired and the previous library has been recorded.
					bool apiOpen = IsDatabaseAttached(lib.Name, out aLib);
					if (apiOpen)
					{
						// set it
						m_activeLib = lib;
						m_hostAppState.LastActiveLibrary = lib;
					}
					else
					{
						throw new MediaMgrException("Library " + lib.Name + " is not open so it cannot be made the active library.");
					}
				}
				else
				{
					m_activeLib = null;
					m_hostAppState.LastActiveLibrary = null; // so if lib was no active when we start next we open the default
				}

				// Fires for both a new library and null.
				m_controller.MediaLibraryChanged();
			}
		}

		/// <summary>
		/// GetReferenceLibrary
		///
		/// The library set to be the reference library.  Could be null.
		/// </summary>
		/// <returns></returns>
		public MediaLibrary GetReferenceLibrary()
		{
			return m_referenceLib;
		}

		/// <summary>
		/// The previously actively library - used for informing clients about things like the media items that were
		/// added or removed from the library.
		/// </summary>
		/// <returns></returns>
		public MediaLibrary GetPreviouslyActiveLibrary()
		{
			return m_previousActiveLib;
		}

		/// <summary>
		/// SetReferenceLibrary
		///
		/// Sets the given media library to be the director's reference library.
		/// <see cref="IMediaLibraryMgr.SetReferenceLibrary"/>.
		/// </summary>
		/// <exception cref="MediaMgrException">If the given library is not already open.</exception>
		public void SetReferenceLibrary(MediaLibrary lib)
		{
			bool fireIntegratedEvent = false;
			if (m_referenceLib != null)
			{
				// if this is currently being used by integrated
				// we must close it.  The integrated will be pulled from
				// underneath the user and the new reference lib hashed out.
				// If the new lib is not currently opened, the call to Open will
				// take care of that, or if it is, then the app will need to close
				// it first.

				if (m_activeLib == m_referenceLib)
				{
					fireIntegratedEvent = true;
					m_controller.FireMediaLibraryClosingEvent();
				}

				Close(m_referenceLib);
				m_referenceLib = null;
			}
			
			// Set the name or empty string if null
			m_state.ReferenceLibraryName = ((lib!=null) ? lib.Name : String.Empty);
			
			// Calls Open and possibly CreateFrom template as well - depends on
			// the current state of things.
			InitializeReferenceLibrary();

			if (fireIntegratedEvent)
			{
				m_controller.MediaLibraryChanged();
			}
		}

		/// <summary>
		/// CreateNewAndOpen
		///
		/// <see cref="IMediaLibraryMgr.CreateNewAndOpen"/>.
		/// </summary>
		public bool CreateNewAndOpen(
			string libraryName,
			string libraryDir,
			out MediaLibrary newLib)
		{
			// Uses the empty template chosen for the current UI culture, or the en-US fallback.
			return CreateFromTemplateAndOpen(libraryName, libraryDir, m_emptyTemplateLibrary, out newLib);
		}

		/// <summary>
		/// CreateFromTemplateAndOpen
		///
		/// <see cref="IMediaLibraryMgr.CreateFromTemplateAndOpen"/>.
		/// </summary>
		public bool CreateFromTemplateAndOpen(
			string libraryName, 
			string libraryDir, 
			MediaLibrary templateLib,
			out MediaLibrary newLib)
		{
			bool success = false;
			newLib = null;

			if (!IsValidLibraryName(libraryName))
			{
				String msg = m_rf.GetString("invalidDatabaseName", libraryName);
				MessageBoxCustom.Show(
					m_controller.AppFrameWindow, 
					msg, 
					m_rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OK,
					MessageBoxCustomIcon.Warning);
			}
			// if the given library name is already in use as the current library
			// this call would cause massive sql server and app logic trouble so
			// we have to just error out.
			else if (m_activeLib != null &&
				String.Compare(m_activeLib.Name, libraryName, true) == 0)
			{
				String msg = m_rf.GetString("cannotCreateLibWithSameNameAsOpenLib", libraryName);
				MessageBoxCustom.Show(
					m_controller.AppFrameWindow, 
					msg, 
					m_rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OK,
					MessageBoxCustomIcon.Information);
			}
			else
			{
				bool okToProceedWithCreate = true;
				if (DoMediaLibraryFilesExist(libraryName, libraryDir))
				{
					String msg = m_rf.GetString("overwriteLibraryQuery", libraryName, libraryDir);
					MessageBoxCustomResult res = MessageBoxCustom.Show(
						m_controller.AppFrameWindow, 
						msg, 
						m_rf.GetString("msgBoxTitle"),
						MessageBoxCustomButtons.YesNo,
						MessageBoxCustomIcon.Question);

					if (res == MessageBoxCustomResult.Yes)
					{
						// Existing files are deleted only after the user answers Yes. Answering No
						// returns false and shows nothing more.
						m_sqlServerUtil.DeleteSqlServerDatabaseFiles(libraryName, libraryDir);
					}
					else
					{
						okToProceedWithCreate = false;
					}
				}

				if (okToProceedWithCreate)
				{
					MediaLibrary lib = new MediaLibrary(
						LOCAL_SQLSERVER_HOST,
						m_sqlServerState.SqlServerInstanceName,
						libraryName, 
						libraryDir, 
						false);

					try
					{
						m_sqlServerUtil.CreateSqlServerDatabaseUsingWorker(lib, templateLib);
						
						// An upgrade prompt can follow straight after creation if the template's
						// schema is older.
						SchemaVersionResult res = CheckSchemaAndUpgradeAsNecessary(lib); 
						if (res == SchemaVersionResult.OK)
						{
							newLib = lib;
							if (m_attachedDatabases != null)
							{
								m_attachedDatabases.Add(newLib);
							}
							success = true;
						}
						else
						{
							// this is a clean-up step - if the database is newer than we can handle 
							// or fragile - then destroy it.
							Delete(lib);
						}
					}
					catch (Kernel.Database.SqlDiskSpaceException dse)
					{
						m_log.Error("MediaLibraryMgr.CreateFromTemplateAndOpen could not open media library " +
									lib.Name + " because of low disk space.", dse);
						string outText = m_rf.GetString("createLibraryFailDiskSpace",
							lib.Name, Path.GetPathRoot(lib.Directory));
						MessageBoxCustom.Show(m_controller.AppFrameWindow, outText,
							m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK,
							MessageBoxCustomIcon.Warning);
					}
					catch (DataAccessException dae)
					{
						m_log.Error("MediaLibraryMgr.CreateFromTemplateAndOpen could not open media library " +
									lib.Name, dae);
						string outText = m_rf.GetString("libraryOpenFail", lib.Name);
						MessageBoxCustom.Show(m_controller.AppFrameWindow, outText,
							m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK,
							MessageBoxCustomIcon.Warning);
					}
				}
			}

			return success;
		}


		/// <summary>
		/// Check for too old schema version or too new a schema version.
		/// </summary>
		/// <param name="lib"></param>
		/// <returns></returns>
		private SchemaVersionResult CheckSchemaVersion(MediaLibrary lib)
		{
			int schemaVers = m_sqlServerUtil.GetSchemaVersion(lib);
			// With 38 as the current version and 22 as the lowest upgradeable one: 22 to 37 gives
			// Old, below 22 gives OldAndNotUpgradeable, and above 38 gives TooNew.
			if (schemaVers < DATABASE_SCHEMA_VERSION)
			{
				if (schemaVers < DATABASE_SCHEMA_VERSION_MIN_UPGRADEABLE)
				{
					return SchemaVersionResult.OldAndNotUpgradeable;
				}

				return SchemaVersionResult.Old;
			}
			else if (schemaVers > DATABASE_SCHEMA_VERSION)
			{
				return SchemaVersionResult.TooNew;
			}

			return SchemaVersionResult.OK;
		}

		/// <summary>
		/// If the database is too old an upgrade may be possible.
		/// If the database is too new, then MM cannot open the database.
		/// This method gives the user the opportunity to backup the database
		/// before any upgrade.
		/// 
		/// Must be called after library is attached.
		/// </summary>
		/// <param name="lib"></param>
		/// <returns>
		/// Value indicating state of reference libary after this call.
		/// </returns>
		private SchemaVersionResult CheckSchemaAndUpgradeAsNecessary(MediaLibrary lib)
		{	
			SchemaVersionResult schemaVer = CheckSchemaVersion(lib);
			if (schemaVer != SchemaVersionResult.OK)
			{
				//
				// Older and newer than application understands is an error.
				//
				String outText;
				if (schemaVer == SchemaVersionResult.OldAndNotUpgradeable)
				{
					outText = m_rf.GetString("oldUnsupportedSchema", lib.Name);
					MessageBoxCustom.Show(
						m_controller.AppFrameWindow,
						outText, 
						m_rf.GetString("msgBoxTitle"),
						MessageBoxCustomButtons.OK,
						MessageBoxCustomIcon.Information);
				}
				else if (schemaVer == SchemaVersionResult.TooNew)
				{
					outText = m_rf.GetString("unknownNewSchema", lib.Name);
					MessageBoxCustom.Show(
						m_controller.AppFrameWindow,
						outText,
						m_rf.GetString("msgBoxTitle"),
						MessageBoxCustomButtons.OK,
						MessageBoxCustomIcon.Information);
				}
				//
				// Upgrade available as database version is out of date but updatable.
				// We only ask if we are running in a GUI app context though.
				//
				else if (schemaVer == SchemaVersionResult.Old && AssemblyLoad.GetInstance().IFileIOHost != null) 
				{
					outText = m_rf.GetString("upgradeSchemaQuery", lib.Name);
					bool backupCheckBoxValue = true;
					MessageBoxCustomResult res = MessageBoxCustom.Show(
						m_controller.AppFrameWindow,
						outText,
						m_rf.GetString("msgBoxTitle"),
						string.Empty,
						m_rf.GetString("backupLibraryPrompt"),
						ref backupCheckBoxValue,
						MessageBoxCustomButtons.YesNo,
						MessageBoxCustomIcon.Question,
						MessageBoxCustomMode.SingleSufficePrompt);
					
					if (res == MessageBoxCustomResult.Yes)
					{
						// optional backup
						bool dontCancelFromHere = true;
						if (backupCheckBoxValue)
						{
							// A backup that fails or is cancelled stops the upgrade, and the
							// result stays Old.
							dontCancelFromHere = BackupMediaLibrary(lib);
						}

						// if we didn't cancel then continue to upgrade
						if (dontCancelFromHere)
						{
							if (UpgradeLibrary(lib))
							{
								schemaVer = SchemaVersionResult.OK;
							}
						}
					}
				}
			}

			return schemaVer;
		}


		/// <summary>
		/// Delete
		///
		/// <see cref="IMediaLibraryMgr.Delete"/>.
		/// </summary>
		public void Delete(MediaLibrary lib)
		{
			// Only the exact active instance is refused. An equal library held in another object
			// is not caught by this check.
			if (m_activeLib == lib)
			{
				string message = String.Format("The open media library {0} must be closed before it can be deleted.", m_activeLib.Name);
				throw new DataAccessException(message);
			}

			// We must attempt to detach any existing data connections to 
			// the database being deleted.
			try
			{  m_sqlServerUtil.DetachSqlServerDatabase(lib);  }
			catch (DataAccessException)
			{}

			// we must be sure to remove the object and avoid retaining
			// a reference.
			if (m_attachedDatabases != null)
			{
				m_attachedDatabases.Remove(lib);
			}

			// If file locks were not released Delete will fail
			m_sqlServerUtil.DeleteSqlServerDatabaseFiles(
				lib.Name,
				lib.Directory);
		}

		/// <summary>
		/// Open
		///
		/// <see cref="IMediaLibraryMgr.Open"/>.
		/// </summary>
		public bool Open(string libraryName, string libraryDir, out MediaLibrary newLib)
		{
			newLib = null;

			MediaLibrary lib = new MediaLibrary(
				LOCAL_SQLSERVER_HOST,
				m_sqlServerState.SqlServerInstanceName,
				libraryName, 
				libraryDir, 
				false);

			bool success = Open(lib);
			if (success)
			{
				newLib = lib;
			}

			return success;
		}

		/// <summary>
		/// Open
		///
		/// <see cref="IMediaLibraryMgr.Open"/>.
		/// </summary>
		public bool Open(MediaLibrary lib)
		{
			bool success = false;

			if (!IsValidLibraryName(lib.Name))
			{
				String msg = m_rf.GetString("invalidDatabaseName", lib.Name);
				MessageBoxCustom.Show(m_controller.AppFrameWindow,
					msg, m_rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OK,
					MessageBoxCustomIcon.Warning);
			}
			else if (lib.Equals(m_activeLib))
			{
				String msg = m_rf.GetString("libraryAlreadyOpen", lib.Name);
				MessageBoxCustom.Show(m_controller.AppFrameWindow,
					msg, m_rf.GetString("msgBoxTitle"),
					MessageBoxCustomButtons.OK,
					MessageBoxCustomIcon.Warning);
			}
			else
			{
				try
				{
					// dont attach a do-nothing state library or exception will be thrown
					MediaLibrary attachedLib;
					// A library that is already attached, for example the reference library opened
					// twice, is not attached again.
					bool attached = IsDatabaseAttached(lib.Name, out attachedLib);
					if (!attached)
					{
						m_sqlServerUtil.AttachSqlServerDatabaseUsingWorker(lib);
					}
					
					SchemaVersionResult schemaVer = CheckSchemaAndUpgradeAsNecessary(lib); 
					if (schemaVer == SchemaVersionResult.OK)
					{
						// any prior db attachment is as effective as attaching the database
						// works around the case where we open the reference library twice
						if (!attached && m_attachedDatabases != null)
						{
							m_attachedDatabases.Add(lib);
						}
						success = true;
					}
					else
					{
						// detach the db if it is not the right version
						// do not tell sql server to destroy the db
						// but destroy our app server attached references.
						Close(lib);
					}
				}
				catch (Kernel.Database.SqlDiskSpaceException dse)
				{
					m_log.Error("MediaLibraryMgr.Open could not open media library " +
								lib.Name + " because of low disk space.", dse);
					string outText = m_rf.GetString("openLibraryFailDiskSpace",
						lib.Name, Path.GetPathRoot(lib.Directory));
					MessageBoxCustom.Show(m_controller.AppFrameWindow, outText,
						m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK,
						MessageBoxCustomIcon.Information);
				}
				catch (Kernel.Database.GenericSqlException sqlex)
				{
					m_log.Error("MediaLibraryMgr.Open could not open media library " +
								lib.Name, sqlex);
					string outText = m_rf.GetString("libraryOpenFail", lib.Name);
					MessageBoxCustom.Show(m_controller.AppFrameWindow, outText,
						m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK,
						MessageBoxCustomIcon.Information);
				}
				catch (DbFileNotFoundException dbfnfe)
				{
					string outText = m_rf.GetString("libraryOpenFailMissingFile", lib.Name);
					bool ignore = false;
					MessageBoxCustom.Show(m_controller.AppFrameWindow,
						outText, m_rf.GetString("msgBoxTitle"),
						dbfnfe.FilePath, string.Empty, ref ignore,
						MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Error,
						MessageBoxCustomMode.SingleExtendedPrompt);
				}
				catch (DataAccessException dae)
				{
					m_log.Error("MediaLibraryMgr.Open could not open media library " +
								lib.Name, dae);
					string outText = m_rf.GetString("libraryOpenFail", lib.Name);
					MessageBoxCustom.Show(m_controller.AppFrameWindow, outText,
								m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK,
								MessageBoxCustomIcon.Information);
				}
			}

			return success;
		}


		/// <summary>
		/// Close
		///
		/// <see cref="IMediaLibraryMgr.Close"/>.
		/// </summary>
		public void Close(MediaLibrary lib)
		{
			// Closing the active library clears it without firing any events; it is also dropped
			// from the persisted state.
			if (m_activeLib == lib)
			{
				m_activeLib = null;
				m_hostAppState.LastActiveLibrary = null;
			}

			try
			{  m_sqlServerUtil.DetachSqlServerDatabase(lib);  }
			catch (DataAccessException e)
			{
				// Ignored
				m_log.Info("MediaLibraryMgr.Close() ignoring exception.", e);
			}

			if (m_attachedDatabases != null)
			{
				m_attachedDatabases.Remove(lib);
			}
		}

		/// <summary>
		/// CreateBackupWorker
		///
		/// <see cref="IMediaLibraryMgr.CreateBackupWorker"/>.
		/// </summary>
		/// <param name="lib"></param>
		/// <param name="filename"></param>
		/// <returns></returns>
		public WorkerBase CreateBackupWorker(MediaLibrary lib, String filename)
		{
			// The worker gets its own SqlServerUtil, which shares the connection factory, so it
			// must finish before the factory is disposed.
			return new DatabaseBackupWorker(lib, filename, new SqlServerUtil(LOCAL_SQLSERVER_HOST, m_sqlServerState.SqlServerInstanceName, m_sqlConnFactory));
		}

		/// <summary>
		/// GetDatabaseServiceStartMode
		///
		/// Returns the startup mode of the database service.
		/// </summary>
		/// <exception cref="MediaMgrException">
		/// This version of the MIDA requires that the media manager nonpersistent database
		/// instance service type is Automatic or Manual.  If the configured setting is not
		/// one of those two then we cannot guarantee correct behavior of the software.
		/// 
		/// This error could also indicate a problem with the permissions of the current user
		/// in both LocalMachine and CurrentUser context.
		/// </exception>
		public ServiceStartMode GetDatabaseServiceStartMode()
		{
			// can repro if remote server and (potentially the) remote host are down.
			string key = REGKEY_BASE + m_sqlServerState.SqlServerServiceName;
			using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key, false))
			{
				if (regKey != null)
				{
					object val = regKey.GetValue(REGKEY_VALUENAME);
					if (val != null)
					{
						// Casting assumes a DWORD. A value of another registry type throws
						// InvalidCastException, not MediaMgrException.
						switch ((int)val) 
						{ 
							case 2: 
								return ServiceStartMode.Automatic; 
							case 3: 
								return ServiceStartMode.Manual; 
							case 4: 
								return ServiceStartMode.Disabled; 
						}
					}

				}

				// if everything else fails
				String msg = Kernel.ResourceFactory.UT("Could not determine start mode for database service " +
					m_sqlServerState.SqlServerServiceName + ".");
				throw new MediaMgrException(msg);
			}
		}

		/// <summary>
		/// SetDatabaseServiceStartMode
		///
		/// Sets the startup mode of the database service.
		/// </summary>
		/// <param name="newMode"></param>
		public void SetDatabaseServiceStartMode(ServiceStartMode newMode)
		{
			try
			{
				// The Demand throws SecurityException without unrestricted registry permission.
				// That exception is swallowed below, so the mode is left unchanged without any
				// error.
				RegistryPermission rp = new RegistryPermission(PermissionState.Unrestricted);
				rp.Demand();
				rp.Assert();

				string key = REGKEY_BASE + m_sqlServerState.SqlServerServiceName;
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(key, true))
				{
					// A missing service key is silently skipped.
					if (regKey != null)
					{
						int val;
						switch (newMode)
						{ 
							case ServiceStartMode.Automatic: 
								val = 2; 
								break;
							case ServiceStartMode.Manual: 
								val = 3; 
								break;
							case ServiceStartMode.Disabled: 
								val = 4; 
								break;
							default: 
								string msg = Kernel.ResourceFactory.UT("Unsupported start mode " +
									newMode + " for database service " +
									m_sqlServerState.SqlServerServiceName + ".");
								throw new MediaMgrException(msg);
						}
						regKey.SetValue(REGKEY_VALUENAME, val);
					}
				}
			}
			catch (System.Security.SecurityException)
			{
			}
		}

		/// <summary>
		/// Check if the media library actual database files exist
		/// at the given library directory using the given library name.
		/// 
		/// Does not open (attach) the library files.
		/// </summary>
		/// <param name="libraryName"></param>
		/// <param name="libraryDir"></param>
		/// <returns></returns>
		public bool DoMediaLibraryFilesExist(string libraryName, string libraryDir)
		{
			Kernel.ResourceFactory resFactory = Kernel.ResourceFactory.GetInstance();
			string libPath = Path.Combine(libraryDir, libraryName);
			// Only the main database file with the localized extension is checked. Other files of
			// the database are not looked at.
			string dbFilePath = libPath + "." + resFactory.GetString("dbFileExtension");
			return File.Exists(dbFilePath);
		}


		#endregion // end IMediaLibraryMgr Members




		#region IDisposable Members

		/// <summary>
		/// Dispose
		///
		/// If currently open go back to attached low-impact state.
		/// Close our contact with the database server.
		/// </summary>
		public void Dispose()
		{
			if (!m_isDisposed)
			{
				if (m_activeLib != null)
				{
					// detach the library if the database service is being shutdown
					try
					{
						// The active library is detached only when the service is to be shut down
						// on exit; otherwise it stays attached on the server.
						if (m_sqlServerUtil != null && m_controller.UIState.ShutdownDatabaseServiceOnExit)
						{
							m_sqlServerUtil.DetachSqlServerDatabase(m_activeLib);
						}
					}
					catch (DataAccessException)
					{
					}
				}

				// This connection is closed before the state is saved and before the factory is
				// disposed.
				if (m_connPreventingMSDEShutdown != null)
				{
					m_connPreventingMSDEShutdown.Close();
					m_connPreventingMSDEShutdown = null;
				}

				bool shouldStopDbService = false;
				if (m_ctorOK)
				{
					// do not remember the reference library as the last active library
					if (m_activeLib != null && m_activeLib == m_referenceLib)
					{
						m_hostAppState.LastActiveLibrary = m_previousActiveLib;
					}

					// persist state
					m_state.LastActiveLibrary = m_hostAppState.LastActiveLibrary;
					m_sqlServerState.Save(m_controller.MediaMgrConfigMgr);
					m_state.Save(m_controller.MediaMgrConfigMgr);
					m_hostAppState.Save(m_controller.HostAppConfigMgr);

					// Close the database service if appropriate
					if (m_sqlServerUtil != null && m_controller.UIState.ShutdownDatabaseServiceOnExit)
					{
						int numMedMgrs = m_sqlServerUtil.GetCountOfActiveMediaManagers();
						// Stops the service only when exactly one media manager is counted as
						// active, taken to be this instance; -1 means the count could not be
						// determined, and the service is then left running.
						if (numMedMgrs != -1 && numMedMgrs == 1)
						{
							shouldStopDbService = true;
						}
					}
				}

				// Closing the factory closes the pool and causes the db engine behind to detach the db
				if (m_sqlConnFactory != null)
				{
					m_sqlConnFactory.Dispose();
					m_sqlConnFactory = null;
				}

				if (m_ctorOK)
				{
					// This is done after closing the factory because the Worker must connect to the DB server to 
					// perform its job
					if (shouldStopDbService)
					{
						Kernel.ResourceFactory resFactory = Kernel.ResourceFactory.GetInstance();
						String statusText = resFactory.GetString("shutdownDatabaseService");
						String caption = resFactory.GetString("msgBoxTitle");

						Kernel.Threading.ServiceMgr serviceMgr = new 
							Kernel.Threading.ServiceMgr(m_sqlServerState.SqlServerServiceName, true, m_controller.NullForm);

						bool success = serviceMgr.Stop(1000, statusText, caption, Kernel.Threading.ServiceMgr.Options.None);
						if (!success)
						{
							m_log.Info("Could not stop database service.");
						}
					}
				}

				m_isDisposed = true;
			} // end if not disposed
		}

		#endregion


		#region public non-interface methods

		/// <summary>
		/// CreateDataAccessMgrs
		///
		/// <see cref="IMediaLibraryMgr.CreateDataAccessMgrs"/>.
		/// </summary>
		/// <param name="mediaLib"></param>
		/// <param name="dataMgr"></param>
		/// <param name="txMgr"></param>
		/// <remarks>
		/// Callers of this method must set up exception handling for the following exceptions:
		/// 
		/// OleDbException, NotSupportedException, NotImplementedException, InvalidOperationException,
		/// and InsufficientMemoryException.
		/// </remarks>
		public void CreateDataAccessMgrs(MediaLibrary mediaLib, out IDataAccessMgr dataMgr, out ITxMgr txMgr)
		{
			SqlServerDataAccessMgr retVal = null;

			// important to create the connection before changing the DB as the error
			// that we are trying to catch comes from changeDB, not CreateConnection
			IDbConnection dbConn = m_sqlConnFactory.CreateConnection(mediaLib);
			
			try
			{
				dbConn.ChangeDatabase(mediaLib.Name);

				retVal = new SqlServerDataAccessMgr(dbConn);
			}
			finally
			{
				// in practice this will never be null, but the finally is here
				// to catch unexpected exceptions such as failure of .NET User32 to allocate the OS resource
				// underlying a Window Handle.
				if (retVal == null)
				{
					dbConn.Dispose();
				}
			}

			// assign all interface refs at once
			dataMgr = retVal as IDataAccessMgr;
			txMgr = retVal as ITxMgr;
		}

		#endregion








		#region private methods for managing UI

		/// <summary>
		///  Upgrades the given media library to the current schema version.
		///
		///  Exposes UI while the upgrade runs.
		/// </summary>
		/// <param name="lib"></param>
		/// <returns>true if the upgrade completed without exception.</returns>
		private bool UpgradeLibrary(MediaLibrary lib)
		{
			// Get current schema version and upgrade up to this schema version
			int currSchemaVer = m_sqlServerUtil.GetSchemaVersion(lib);

			// log
			m_log.Info("Starting upgrade of media library " + lib.Name + " which is currently at version " + currSchemaVer);

			// UI
			UIUpgradingLibrary upgradeScreen = new UIUpgradingLibrary(
				lib, 
				currSchemaVer, 
				DATABASE_SCHEMA_VERSION, 
				m_sqlServerUtil);
			using (upgradeScreen)
			{
				// Without a window handle on the owner, the dialog is set TopMost so that it still
				// appears in front.
				if (m_controller.AppFrameWindow.Handle == IntPtr.Zero)
				{
					upgradeScreen.TopMost = true;
				}

				upgradeScreen.ShowDialog(m_controller.AppFrameWindow);

				// Success depends only on the dialog's recorded exception. Closing the dialog
				// without any exception also counts as success.
				bool success = (upgradeScreen.FatalException == null);
				if (success)
				{
					m_log.Info("Upgrade of media library " + lib.Name + " successful.");
				}
				else
				{
					m_log.Error("Upgrade of media library " + lib.Name + " failed because of exception.", upgradeScreen.FatalException);
				}

				return success;
			}
		}

		/// <summary>
		/// BackupMediaLibrary
		///
		/// File-overwrite and default capable database backup method.
		/// </summary>
		/// <param name="lib"></param>
		/// <remarks>
		/// Previously named DatabaseBackup_FileMenuHandler.
		/// </remarks>
		public bool BackupMediaLibrary(MediaLibrary lib)
		{
			bool confirmedOK = false;

			MediaMgrController controller = m_controller;

			string defaultExt = m_rf.GetString("dbFileExtension");
			using (SaveFileDialog saveFileDialog = new SaveFileDialog())
			{
				saveFileDialog.Filter = m_rf.GetString("mediaLibraryDlgFilter");
				saveFileDialog.DefaultExt = defaultExt;
				saveFileDialog.FilterIndex = 1;
				saveFileDialog.RestoreDirectory = true;
				saveFileDialog.AddExtension = true;
				saveFileDialog.CheckPathExists = true;
				saveFileDialog.FileName = String.Format(m_rf.GetString("backupFileNameFormat"), lib.Name) + '.' + defaultExt;
				saveFileDialog.InitialDirectory = lib.Directory;
				saveFileDialog.OverwritePrompt = true;
				saveFileDialog.Title = m_rf.GetString("backupMediaLibraryDlgTitle");
				saveFileDialog.FileOk += new CancelEventHandler(BackupDialog_FileOkEventHandler);

				if (DialogResult.OK == saveFileDialog.ShowDialog(controller.AppFrameWindow))
				{
					// check other cases of previous code
					bool local = false;
					// The local flag is raised for a UNC path, and also when GetUncName resolves
					// the directory to a network share. In both cases the backup is refused with a
					// message.
					if (saveFileDialog.FileName.StartsWith(@"\\"))
					{
						local = true;
					}
					else
					{
						try
						{
							Kernel.FileSystemUtils fsu = new Kernel.FileSystemUtils();
							fsu.GetUncName(Path.GetDirectoryName(saveFileDialog.FileName));
							local = true;
						}
						catch (Kernel.KernelException)
						{
						}
					}

					if (local)
					{
						MessageBoxCustom.Show(controller.AppFrameWindow, m_rf.GetString("librariesOnLocalDrivesOnlyBackupContext"),
							m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
					}
					else
					{
						// The prepare event fires before the worker is created and queued, so that
						// listeners can get ready for the backup.
						controller.FireMediaLibraryBackupPrepEvent(lib);

						WorkerBase w = controller.MediaLibraryManager.CreateBackupWorker(lib, saveFileDialog.FileName);
						w.Complete += new WorkerCompleteEventHandler(DatabaseBackupWorker_Complete);

						string statusTxt = m_rf.GetString("backupStatus");

						using (GenericProgress gp = new GenericProgress(w, statusTxt))
						{
							controller.AddWorkerToQueue(w, false, statusTxt);
							gp.ShowDialog(controller.AppFrameWindow);

							// Completion is read after the progress dialog closes, so the worker
							// is expected to have finished by then.
							if (!w.CompleteEventArgs.WasCanceled && w.CompleteEventArgs.WorkerException == null)
							{
								confirmedOK = true;
							}
						}
					}
				}

				// The handler is removed before the dialog is disposed, so it holds no reference
				// to this object.
				saveFileDialog.FileOk -= new CancelEventHandler(BackupDialog_FileOkEventHandler);
			}

			return confirmedOK;
		}

		/// <summary>
		/// BackupDialog_FileOkEventHandler
		///
		/// Checks (prior to database backup confirm) for the user attempting to backup
		/// over an open media library, which is not allowed as the backup will fail.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BackupDialog_FileOkEventHandler(Object sender, CancelEventArgs e)
		{
			MediaMgrController mmc = this.m_controller;
			SaveFileDialog saveFileDialog = sender as SaveFileDialog;
			if (saveFileDialog != null)
			{
				string fileName = saveFileDialog.FileName;
				string libName = Path.GetFileNameWithoutExtension(fileName);
				MediaLibrary curActiveLibrary = MediaLibraryMgrFactory.GetInstance().GetActiveLibrary();
				// The backup file name without its extension is compared with the active library's
				// name without regard to case, and matching names are refused.
				if (curActiveLibrary != null && String.Compare(curActiveLibrary.Name, libName, true) == 0)
				{
					MessageBoxCustom.Show(mmc.AppFrameWindow, this.m_rf.GetString("backupOverOpenLibrary", libName),
						this.m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
					e.Cancel = true;
				}
				else if (!mmc.MediaLibraryManager.IsValidLibraryName(libName))
				{
					MessageBoxCustom.Show(mmc.AppFrameWindow, this.m_rf.GetString("invalidDatabaseName", libName),
						this.m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);

					e.Cancel = true;
				}
			}
		}


		/// <summary>
		/// DatabaseBackupWorker_Complete
		///
		/// Handles the finished notification from an attempt to backup the database.
		/// </summary>
		/// <remarks>This method does not detach or reattach the media libaries as previous versoin of the code did.
		/// The definition of the database backup worker is to assume the database itself was already properly detached
		/// and is now associated with a data dile.</remarks>
		private void DatabaseBackupWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			MediaMgrController mmc = this.m_controller;
			DatabaseBackupWorker aBackupWorker = (DatabaseBackupWorker)sender;
			// The handler detaches itself, so one worker reports at most once.
			aBackupWorker.Complete -= new WorkerCompleteEventHandler(DatabaseBackupWorker_Complete);

			// If the backup failed, then alert the user via UI
			// don't handle cancel case in this handler (not needed) - the Closing handler handles that
			if (!e.WasCanceled && e.WorkerException != null)
			{
				m_log.Error("The media library failed to backup due to an exception", e.WorkerException);

				string resLookupStr;
				if (e.WorkerException is DataAccess.DiskSpaceException)
				{
					resLookupStr = m_rf.GetString("backupLibraryFailDiskSpace",
						aBackupWorker.MediaLibrary.Name,
						Path.GetPathRoot(aBackupWorker.MediaLibrary.Directory));
				}
				else
				{
					resLookupStr = m_rf.GetString("backupDatabaseFailed");
				}

				MessageBoxCustom.Show(mmc.AppFrameWindow, resLookupStr,
					m_rf.GetString("msgBoxTitle"), MessageBoxCustomButtons.OK, MessageBoxCustomIcon.Information);
			}
		}

		#endregion










		/// <summary>
		/// GetCurrentSchemaVersion
		///
		/// <see cref="IMediaLibraryMgr.GetCurrentSchemaVersion"/>.
		/// </summary>
		/// <returns></returns>
		public int GetCurrentSchemaVersion()
		{
			return DATABASE_SCHEMA_VERSION;
		}


		/// <summary>
		/// Provides a way for the media manager controller to notify us
		/// of DataAccessException occurring in the context of 
		/// the current library.  This is important because such
		/// exceptions cause us the problem of due to the logic used in the
		/// SQLConnectionFactory that is involved in the connection pool
		/// in MediaLibrary own this logic could result in MSDE taking
		/// forever trying to detach the current database.
		/// </summary>
		/// <param name="e"></param>
		public void HandleException(DataAccessException e)
		{
			if (m_activeLib != null)
			{
				// The active library is closed first, which also clears it from the persisted
				// state.
				Close(m_activeLib);
			}

			
			try
			{
				// Any failure here is ignored. Once the field has been set to null, a second call
				// throws before FlushPools runs, and that exception is swallowed as well.
				m_connPreventingMSDEShutdown.Close();
				m_connPreventingMSDEShutdown = null;

				m_sqlServerUtil.FlushPools();
			}
			catch (Exception)
			{
				//Ignore it
				//no need to reconnect as we are quitting
			}
		}
	}
}
