using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Windows.Forms;

using log4net;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;
using Sony.RaldaVo.Dialogs;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// Utility methods for creating/modifying the underlying SQL Server.
	/// </summary>
	public class SqlServerUtil
	{
		#region Constants

		/// <summary>
		/// Logical file names inside the template backup; the restore's move clauses only work if
		/// they match the names stored in that backup set.
		/// </summary>
		private const string LOGICAL_DATA_FILENAME = "SonyMediaLib"; // from template media library
		private const string LOGICAL_TXLOG_FILENAME = "SonyMediaLib_log"; // from template media library
		/// <summary>
		/// Appended directly to the library name, so library "Music" in dir D gives the log file
		/// D\Music_log.LDF.
		/// </summary>
		public const string TXLOG_SUFFIX = "_log.LDF"; // from template media library

		/// <summary>
		/// This is the minimum schema version for invoking maintenance logic
		/// against the database.  This constant is used to block maintenance from 
		/// being performed against an older version database which does not harbor
		/// the requisite maintenance stored procedure.
		/// </summary>
		private const int DATABASE_SCHEMA_MIN_VERSION_FOR_MAINTENANCE = 33;

		#endregion

		#region Data Members

		private ILog m_log;
		private SqlConnectionFactory m_sqlConnFactory;
		private string m_serverHostName;
		private string m_serverInstanceName;
		/// <summary>
		/// Compared case-insensitively both when listing databases and when validating new library
		/// names.
		/// </summary>
		private readonly string[] m_systemDatabases = new string[]{ "master", "model", "msdb", "tempdb" };

		#endregion

		#region Constructors - no default

		/// <summary>
		/// Host and instance name are used only for server-wide queries; per-library calls get
		/// their connection from the library itself.
		/// </summary>
		public SqlServerUtil( string serverHostName, string serverInstanceName, SqlConnectionFactory connFactory )
		{
			m_log = LogManager.GetLogger( GetType() );
			m_serverHostName = serverHostName;
			m_serverInstanceName = serverInstanceName;
            m_sqlConnFactory = connFactory;
		}

		#endregion

		#region Public methods

        public void FlushPools()
        {
            m_sqlConnFactory.FlushPools();
        }
		/// <summary>
		/// Create a new media library by restoring it from a template
		/// database (which itself is stored as SQL Server backup set).
		/// 
		/// This method does not open/close the connection.  The connetion
		/// must be closed by the calling party in order for the admisitrative
		/// commands to succceed.
		/// </summary>
		public void CreateSqlServerDatabase( MediaLibrary newLib, MediaLibrary templateLib ) 
		{
			ResourceFactory resFact = ResourceFactory.GetInstance();
			DirectoryInfo libDir = new DirectoryInfo( newLib.Directory );

			// The target directory must already exist; it is never created here.
			if ( libDir.Exists )
			{
				string baseFilename = Path.Combine( newLib.Directory, newLib.Name );
				string dataFilename = baseFilename + "." + resFact.GetString("dbFileExtension");
				string txLogFilename = baseFilename + TXLOG_SUFFIX;	

				// Refuses to run if either file is present, so a restore can never overwrite an
				// existing library's data or log.
				if ( ! File.Exists(dataFilename) && ! File.Exists(txLogFilename) ) 
				{
					try 
					{
						// Drops pooled connections first so no idle session is still holding the
						// server while the restore runs.
						m_sqlConnFactory.FlushPools();
						using ( IDbConnection temconn = m_sqlConnFactory.CreateConnection( newLib ) )
						{
							using ( IDbCommand cmd = temconn.CreateCommand() )
							{
								
								StringBuilder sb = new StringBuilder(1024);
								sb.Append("restore database [");
								// Closing brackets are doubled so a name containing "]" cannot end
								// the bracketed identifier early.
								sb.Append(newLib.Name.Replace( "]", "]]" ));
								sb.Append("] from disk = N'");
		        
								string templateFilename = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance().GetString("backupFileExtension");
        
								string backupFilename = templateLib.Name;
								// An empty culture leaves the name with no culture part: template
								// "Lib", culture "de" gives "Lib.de.<ext>", while culture "" gives
								// "Lib.<ext>".
								if ( templateLib.Culture.Length > 0 ) 
								{
									backupFilename = backupFilename + "." + templateLib.Culture;
								}
								backupFilename = backupFilename + "." + templateFilename;
            
								string fullBackupFilename = Path.Combine( templateLib.Directory, backupFilename );
								// Single quotes are doubled because each path is placed inside an
								// N'...' string literal.
								fullBackupFilename = fullBackupFilename.Replace( "'", "''" );
								dataFilename = dataFilename.Replace( "'", "''" );
								txLogFilename = txLogFilename.Replace( "'", "''" );
            
								sb.Append( fullBackupFilename );
								sb.Append("' with recovery, move N'");
								sb.Append(LOGICAL_DATA_FILENAME);
								sb.Append("' to N'");
								sb.Append(dataFilename);
								sb.Append("',move N'");
								sb.Append(LOGICAL_TXLOG_FILENAME);
								sb.Append("' to N'");
								sb.Append(txLogFilename);
								sb.Append("'");

								cmd.CommandText = sb.ToString();
								m_log.Info( DbCmdLogger.Log(cmd) );

								int retVal = cmd.ExecuteNonQuery();
								// A non-query that affects no rows returns -1; any other count is
								// treated as an unexpected result.
								if ( -1 != retVal ) 
								{
									string msg = string.Format( "Unexpected database error while trying to create media library {0}.", newLib.Name );
									throw new DataAccessException( msg );
								}
							} // end using IDbCommand cmd = conn.CreateCommand()
						}
					} 
					catch ( SqlException sqlex ) 
					{
						// NOTE: The restore of a database seems to always generate a SqlException with this
						// class and number.  Apparently, this is harmless.
						if ( 16 == sqlex.Class && 5105 == sqlex.Number ) 
						{
							m_log.Error( "Ignoring SqlException during database create - seems harmless." , sqlex );
						}
						else 
						{
							string msg = string.Format( "Unexpected database error while trying to create media library {0}.", newLib.Name );
							GenericSqlException ex = AdoHelper.GetInstance().ConvertException(sqlex);
							throw new DataAccessException( msg, ex );
						}					
					}
					catch ( Exception ex ) 
					{
						string msg = string.Format( "Unexpected database error while trying to create media library {0}.", newLib.Name );
						throw new DataAccessException( msg, ex );
					}							
				}
				else 
				{
					string msg = string.Format( "The new media library {0} would overwrite existing files:\n{1}\n{2}", 
						newLib.Name, dataFilename, txLogFilename );
					throw new DataAccessException( msg );
				}
			} // if directory exists
			else
			{
				throw new DataAccessException( "Directory for new media library does not exist (" + newLib.Directory + ")." );
			}
		}

		/// <summary>
		/// Create a new media library by restoring it from a 
		/// via background worker thread.
		/// 
		/// This method does not open/close the connection.  The connetion
		/// must be closed by the calling party in order for the admisitrative
		/// commands to succceed.
		/// </summary>
		public void CreateSqlServerDatabaseUsingWorker( MediaLibrary newLib, MediaLibrary templateLib ) 
		{
			MediaMgrController mmc = MediaMgrController.GetInstance();

			// The worker is given this instance, so it runs with the same connection factory and
			// server settings.
			DatabaseCreateWorker worker = new DatabaseCreateWorker( newLib, templateLib, this );

			using ( GenericProgress gprog = new GenericProgress( worker, string.Empty ) )
			{
				mmc.AddWorkerToQueue( worker, false, string.Empty );
				// With no window handle a dialog cannot be shown, so the method blocks until the
				// queue drains instead.
				if (mmc.AppFrameWindow.Handle == IntPtr.Zero)
				{
					mmc.WaitForWorkerQueueToEmpty();
				}
				else 
				{
					gprog.ShowDialog(mmc.AppFrameWindow);
				}
				// The worker's exception is rethrown on the calling thread so callers see the same
				// failures as with the direct call.
				if ( worker.CompleteEventArgs.WorkerException != null )
				{
					throw worker.CompleteEventArgs.WorkerException;
				}
			}
		}

		/// <summary>
		/// Attach a teh media library witha a background worker thread
		/// </summary>
		/// <param name="lib">The library to attach</param>
		public void AttachSqlServerDatabaseUsingWorker( MediaLibrary lib )
		{
			MediaMgrController mmc = MediaMgrController.GetInstance();

			// Unlike the create worker, this one gets only the connection factory.
			DatabaseAttachWorker worker = new DatabaseAttachWorker( lib, m_sqlConnFactory );

			using ( GenericProgress gprog = new GenericProgress( worker, string.Empty ) )
			{
				mmc.AddWorkerToQueue( worker, false, string.Empty );
				// Same handle check as the create path: with no window, wait on the queue instead
				// of showing the dialog.
				if (mmc.AppFrameWindow.Handle == IntPtr.Zero)
				{
					mmc.WaitForWorkerQueueToEmpty();
				}
				else 
				{
					gprog.ShowDialog(mmc.AppFrameWindow);
				}
				if ( worker.CompleteEventArgs.WorkerException != null )
				{
					throw worker.CompleteEventArgs.WorkerException;
				}
			}
		}
		
		/// <summary>
		/// Detaches the underlying sql server database.  This is 
		/// primarily for stoping sql server processes.  This method does not 
		/// open/close the connection.  The connetion must be closed by the 
		/// calling party in order for the admisitrative commands to succceed.
		/// </summary>
		/// <param name="lib"></param>
		public void DetachSqlServerDatabase( MediaLibrary lib )
		{
			// Before we detach the database, we want to issue a checkpoint.  This
			// is a good idea because it will flush dirty pages out of the buffer
			// cache prior to detach/shutdown.  Otherwise, these cached pages
			// will not be written to the underlying files, which would be bad! 
			// Don't worry if something goes wrong - at worst, some of the
			// data will be missing from the next session.
            try
            {
                using (IDbConnection conn = m_sqlConnFactory.CreateConnection(lib))
                {
                    // A checkpoint applies to the current database, so the connection must switch
                    // to the library first.
                    conn.ChangeDatabase(lib.Name);
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "checkpoint";
                        m_log.Info(DbCmdLogger.Log(cmd));
                        int retVal = cmd.ExecuteNonQuery();
                        if (-1 != retVal)
                            throw new DataAccessException("Unknown error trying to checkpoint media library " + lib.Name + " prior to detach.");
                    }
                }

                // We flush the pool to ensure that all pooled connections do not released from database name cache.
                m_sqlConnFactory.FlushPools();

                // A fresh connection is opened after the flush, so no pooled session is left
                // inside the library during the detach.
                using (IDbConnection conn = m_sqlConnFactory.CreateConnection(lib))
                {
                    // Detaching needs a connection that is not using the database being detached,
                    // hence the switch to master.
                    conn.ChangeDatabase("master");
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        StringBuilder sb = new StringBuilder(1024);
                        sb.Append("exec sp_detach_db N'");
                        sb.Append(lib.Name.Replace("'", "''"));
                        // The second argument asks sp_detach_db to skip updating statistics before
                        // detaching.
                        sb.Append("','true'");
                        cmd.CommandText = sb.ToString();
                        m_log.Info(DbCmdLogger.Log(cmd));
                        int retVal = cmd.ExecuteNonQuery();

                        if (-1 == retVal)
                        {
                            string baseFilename = Path.Combine(lib.Directory, lib.Name);
                            string txLogFilename = baseFilename + TXLOG_SUFFIX;
                            // Only the log file is removed after a successful detach; the data
                            // file stays in the library directory.
                            File.Delete(txLogFilename);
                        }
                        else
                            throw new DataAccessException("Unknown error trying to detach media library " + lib.Name + ".");
                    }
                }
            }
            catch (Exception ex)
            {
                throw new DataAccessException("Could not detach sql server database " + lib.Name + ".", ex);
            }
		}

		/// <summary>
		/// Performs maintenance on the media library's underlying 
		/// sql server database. This method will flush the connection 
		/// pool to ensure that the underlying sql server database 
		/// has no connections.
		/// </summary>
		/// <param name="lib">The media library to be performed mainenance</param>
		public void PerformMaintenance( MediaLibrary lib )
		{
			// An older library has no maintenance procedure, so below the minimum version the
			// method does nothing and does not throw.
			int schemaVersion = GetSchemaVersion(lib);

			if (schemaVersion >= DATABASE_SCHEMA_MIN_VERSION_FOR_MAINTENANCE)
			{			
				try 
				{
					#region flush pools
					// Flush the pool of any open connection.  This will release all locks.
					// I am not sure this releases the locks.  Maybe it needs to wait
					// for garbage collection.  In any case, we do have access to the 
					// underlying database file.
					m_sqlConnFactory.FlushPools();
					#endregion flush pools

					using (IDbConnection conn = m_sqlConnFactory.CreateConnection(lib)) 
					{
						// change database back to the specified library
						conn.ChangeDatabase(lib.Name);
						using (IDbCommand cmd = conn.CreateCommand() ) 
						{
							// the stored procedure resides in the media library.
							cmd.CommandText = "spPerformMaintenance";
							cmd.CommandType = CommandType.StoredProcedure;
							m_log.Info( DbCmdLogger.Log(cmd) );
							cmd.ExecuteNonQuery();
						}
					}            
				}
				catch ( Exception ex ) 
				{
					string msg = string.Format( "There was an unexpected problem performing maintenance on " +
						"the media library {0}.", lib.Name );
					throw new DataAccessException( msg, ex );
				}
			}
		}

		/// <summary>
		/// Return the schema version of the specified media library.  This is likely
		/// useful for proper initialization when a new library is created/attached.
		/// </summary>
		/// <param name="lib">Media library.</param>
		/// <returns>version</returns>
		public int GetSchemaVersion( MediaLibrary lib )
		{
			try 
			{
				using (IDbConnection conn = m_sqlConnFactory.CreateConnection( lib )) 
				{
					conn.ChangeDatabase(lib.Name);
					using ( IDbCommand cmd = conn.CreateCommand() )
					{
						cmd.CommandText = "select max(schemaVersion) from databaseConfig";
						m_log.Info( DbCmdLogger.Log(cmd) );
						// The cast throws if databaseConfig is empty, because max() then returns
						// DBNull; the catch reports that as an unknown version.
						int version = (int) cmd.ExecuteScalar();
						return version;
					}            				
				}
			}
			catch ( Exception ex ) 
			{
				string msg = string.Format("Unable to determine version of media library {0}.",lib.Name );
				throw new DataAccessException( msg, ex );				
			}
		}

		/// <summary>
		/// Returns a boolean indicating whether the given version required an item update
		/// </summary>
		/// <param name="lib">Media library.</param>
		/// <param name="version">The schema version</param>
		/// <returns>Whether the specified schema version requires an item update</returns>
		public bool DoesSchemaVersionRequireItemUpdate( MediaLibrary lib, int version )
		{
			// Versions at or below 33 always report that an item update is needed, without
			// querying the database.
			if ( version <= DATABASE_SCHEMA_MIN_VERSION_FOR_MAINTENANCE ) 
			{
				// See comment for DATABASE_SCHEMA_MIN_VERSION_FOR_MAINTENANCE.
				// Maintenance is forbidden if version prior to 33 because the
				// required stored proc is not present.
				return true;
			}

			try 
			{
				using (IDbConnection conn = m_sqlConnFactory.CreateConnection( lib )) 
				{
					conn.ChangeDatabase(lib.Name);
					using ( IDbCommand cmd = conn.CreateCommand() )
					{
						// The version is an int, so building it into the SQL text cannot break the
						// statement's quoting.
						cmd.CommandText = "select requiresItemUpdate from databaseConfig where schemaVersion=" + version;
						m_log.Info( DbCmdLogger.Log(cmd) );
						// If no row matches this version, ExecuteScalar returns null and the cast
						// throws, which is reported as a DataAccessException.
						bool requiresItemUpdate = (bool) cmd.ExecuteScalar();
						return requiresItemUpdate;
					}            				
				}
			}
			catch ( Exception ex ) 
			{
				string msg = string.Format("Unable to determine version of media library {0}.",lib.Name );
				throw new DataAccessException( msg, ex );				
			}
		}



		/// <summary>
		/// Return collection of MeditLibrary objects representing the attached
		/// SqlServer databases to our server.
		/// </summary>
		/// <returns>list of MediaLibary objects</returns>
		public IList GetAllAttachedSqlServerDatabases() 
		{
			ArrayList result = new ArrayList(10);

			try 
			{
                using (IDbConnection conn = m_sqlConnFactory.CreateConnection(m_serverHostName, m_serverInstanceName))
                {
                    using (IDbCommand cmd = conn.CreateCommand())
                    {

                        // List candiate databases
                        cmd.CommandText = "select name from master.dbo.sysdatabases";
                        m_log.Info( DbCmdLogger.Log(cmd) );
                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // System databases are filtered out by name only; every other
                                // database on the server is taken as a candidate library.
                                string libraryName = (string)dr["name"];
                                bool isSystemDatabase = false;
                                for (int i = 0; i < m_systemDatabases.Length; ++i)
                                {
                                    if (string.Compare(m_systemDatabases[i], libraryName, true) == 0)
                                    {
                                        isSystemDatabase = true;
                                        break;
                                    }
                                }
                                if (!isSystemDatabase)
                                {

                                    // NOTE: The directory is initialized to null here and will be
                                    // resolved in the next loop when we have acces to the database.

                                    MediaLibrary lib = new MediaLibrary(m_serverHostName, m_serverInstanceName, libraryName, null, false);
                                    result.Add(lib);
                                }
                            }
                        }

                        // For each candidate database, check access
                        for (int i = result.Count - 1; i >= 0; --i)
                        {
                            MediaLibrary mediaLibrary = (MediaLibrary)result[i];
                            // Changes back to master on every pass, because a previous pass may
                            // have left the connection in a library database.
                            conn.ChangeDatabase("master");
                            cmd.CommandText = "select has_dbaccess(N'" + mediaLibrary.Name.Replace("'", "''") + "')";
                            m_log.Info(DbCmdLogger.Log(cmd));
                            // has_dbaccess returns 1 when the current login can use the database;
                            // anything else marks the candidate as unusable.
                            int accessResult = (int)cmd.ExecuteScalar();
                            if (accessResult == 1)
                            {
                                conn.ChangeDatabase(mediaLibrary.Name);
                                cmd.CommandText = "exec sp_helpfile";
                                using (IDataReader dr = cmd.ExecuteReader())
                                {
                                    // Only the first row is read, so the directory comes from
                                    // whichever file sp_helpfile lists first.
                                    if (dr.Read())
                                    {
                                        string mdfFileName = (string)dr["filename"];
                                        mediaLibrary.Directory = Path.GetDirectoryName(mdfFileName.Trim());
                                    }
                                }
                            }
                            else
                            {
                                // An inaccessible database is detached here as a side effect of
                                // listing, and always dropped from the result even when the detach
                                // fails.
                                m_log.Error("Detaching suspect database " + mediaLibrary.Name);
                                cmd.CommandText = "exec sp_detach_db N'" + mediaLibrary.Name.Replace("'", "''") + "','true'";
                                m_log.Info(DbCmdLogger.Log(cmd));
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception)
                                {
                                    // In many cases this exception is not helpful.  As in, the error says the database could not
                                    // be detached.  Our solution in these cases is to manually shutdown the server.  Any subsequent
                                    // attempts to access the database will result in a lot of dialogs telling the user the database
                                    // has been detached.

                                    // Yes, we may have left a suspect database attached, but we've done all we could!
                                }
                                result.RemoveAt(i);
                            }
                        }

                    }
                }
			} 
			catch ( Exception ex ) 
			{
				string msg = "Unknown error trying to list attached databases.";
				throw new DataAccessException( msg, ex );
			}
			
            
			return result;
		}


		/// <summary>
		/// Check to see that a supplied library name is valid.  This method will
		/// check for null, zero, too ling, restricted sql symbols, etc.
		/// </summary>
		/// <param name="name">The library's name.</param>
		public bool IsValidLibraryName( string name )
		{
			bool isValid = false;
			
			// The length must be 1 to 127 and the name must start with a letter; a null or empty
			// name stays invalid, and the loop below only runs while still valid.
			if ( name != null && name.Length > 0 && name.Length < 128 && Char.IsLetter(name, 0) ) 
			{
				isValid = true;
				for (int i=1;isValid && i<name.Length;++i) 
				{
					// Only letters, digits, space, hyphen and underscore are allowed after the
					// first character, e.g. "My Music-2" passes and "a.b" fails.
					isValid = Char.IsLetter(name, i)  || Char.IsDigit(name, i) || 
						name[i] == ' ' || name[i] == '-' ||name[i] == '_';
				}
			} 

			// Names such as "master" cause confusion because they may collide with a supplied,
            // reserved databases.
			for (int i=0; isValid && i<m_systemDatabases.Length; ++i ) 
			{
				// The comparison ignores case, so "Master" is rejected just like "master".
				isValid = (string.Compare(name, m_systemDatabases[i], true) != 0);
			} 

			return isValid;
		}

		/// <summary>
		/// Used to create a backup (or snapshot) of the database.
		/// </summary>
		public void BackupSqlServerDatabase( MediaLibrary lib, string filename ) 
		{			
			try 
			{
                // We flush the pool to ensure no connecitons are still active on this database.
                m_sqlConnFactory.FlushPools();

                using (IDbConnection conn = m_sqlConnFactory.CreateConnection(lib))
                {

                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        StringBuilder sb = new StringBuilder(1024);
                        sb.Append("backup database [");
                        sb.Append(lib.Name.Replace("]", "]]"));
                        sb.Append("] to disk=N'");
                        // The file name is quoted for an N'...' literal; the library name needs
                        // bracket escaping instead.
                        filename = filename.Replace("'", "''");
                        sb.Append(filename);
                        // The init option overwrites any earlier backup sets in the target file,
                        // so a backup never accumulates sets.
                        sb.Append("' with description='Backup of Sony Media Library', init");
                        cmd.CommandText = sb.ToString();

                        m_log.Info(DbCmdLogger.Log(cmd));

                        int retVal = cmd.ExecuteNonQuery();
                        if (-1 != retVal)
                            throw new DataAccessException("Unknown error trying to backup media library " + lib.Name + ".");
                    }
                }
			} 
			catch ( SqlException sqlex ) 
			{
				GenericSqlException ex = AdoHelper.GetInstance().ConvertException(sqlex);
				// SQL errors are rethrown converted but not wrapped, unlike every other failure in
				// this method, which becomes a DataAccessException.
				throw ex;
			}
			catch ( Exception ex ) 
			{
				throw new DataAccessException( "Unknown error trying to backup media library " + lib.Name + ".", ex );
			}
		}

		/// <summary>
		/// Delete the sql server medialibary (*.mdf) and transaction log (*.log)
		/// files from the supplied library directory.  This method swallows all
		/// exceptions so that the "best we can do" semantics are easily realized.
		/// </summary>
		/// <param name="libraryName">Library name.</param>
		/// <param name="libraryDir">Library directory.</param>
		public void DeleteSqlServerDatabaseFiles( string libraryName, string libraryDir )
		{
			ResourceFactory resFact = ResourceFactory.GetInstance();

			// Each file is deleted only if it exists; only IO and access errors are swallowed, and
			// any other exception still propagates.
			try 
			{
				string baseFilename = Path.Combine( libraryDir, libraryName );
				string dataFilename = baseFilename + "." + resFact.GetString("dbFileExtension");
				string txLogFilename = baseFilename + TXLOG_SUFFIX;

				if ( File.Exists(dataFilename) ) 
				{
					// If deleting the data file fails, the log file is never tried, because
					// control leaves the try block at once.
					File.Delete( dataFilename );
				}
				if ( File.Exists(txLogFilename) ) 
				{
					File.Delete( txLogFilename );
				}
			} 
			catch ( IOException ) 
			{
				// best effort
			}
			catch ( UnauthorizedAccessException ) 
			{
				// best effort
			}
		}

		/// <summary>
		/// Quick (likely) test to determine if any sql connection is active on the 
		/// server.  This is useful to establish whether you have exclusive access
		/// to the server for performing workf such as attach/detach, but be careful
		/// because this method does not test the db name, so you might have active
		/// connetions to other databases only.
		/// 
		/// Note, this method will coservatively return 1 if any connection is active
		/// stored procedures, triggers, front-trigger, etc.)
		/// </summary>
		/// <returns>Returns count of active connections or -1 on error.</returns>
        public int GetCountOfActiveMediaManagers()
		{
			try 
			{
				//Without flushing the pool, this query will count the current MediaMgr
				// User Interface connection it it is connected to this server instance
				// Specifically, it will count the "Factory Pool" once if its netwrok db is
				// master in this instance.
				// Note: The MLE idled out connections to the master db don't count
				// as counted connections here if they are flushed to zero in the driver pool.
				// Activiating the MLA idled out connection wil cause this same count to be returned 
				// by the MLE.
                m_sqlConnFactory.FlushPools();
                using (IDbConnection conn = m_sqlConnFactory.CreateConnection(m_serverHostName, m_serverInstanceName))
                {
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        StringBuilder sb = new StringBuilder(1024);
                        // Only sessions whose program_name is exactly 'MediaMgr' are counted, so
                        // the result depends on the connection string setting that name.
                        sb.Append("select count(program_name) from master..sysprocesses where program_name = 'MediaMgr'");
                        cmd.CommandText = sb.ToString();

                        m_log.Info(DbCmdLogger.Log(cmd));

                        return (int) cmd.ExecuteScalar();
                    }
                }
			} 
			catch ( Exception ex ) 
			{
				// Failures are logged and reported as -1 rather than thrown, so a caller must
				// check for a negative result.
				m_log.Error( "Unknown error trying to count connections", ex );
				return -1;					
			}
		}
		#endregion

	}
}
