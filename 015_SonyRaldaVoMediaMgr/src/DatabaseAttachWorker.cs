/*
 * Attaches a media library's database file to the SQL server as a worker task. It reports a status
 * message, then builds the data file path from the library's directory, name and a
 * resource-defined extension. It runs sp_attach_single_file_db through a connection from the
 * injected factory. A missing file raises DbFileNotFoundException, and the already-attached SQL
 * error is logged and ignored. Other failures come out as converted or wrapped data access
 * exceptions, and cancellation is checked only once, before any work starts.
 */
using System;
using System.IO;
using System.Text;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;
using System.Data;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Media manager worker for attaching a media library file to the database
    /// </summary>
    public class DatabaseAttachWorker : WorkerBase
    {
        /// <summary>
        /// Logger named after the runtime type; the attach command text is written to it before the
        /// command runs.
        /// </summary>
        private log4net.ILog m_log;
        private MediaLibrary m_lib;
        private SqlConnectionFactory m_sqlConnFactory;

        /// <summary>
        /// The library supplies the database name and file location; the factory supplies both the
        /// pool flushing and the connection used for the attach.
        /// </summary>
        public DatabaseAttachWorker
            (MediaLibrary lib, SqlConnectionFactory connFactory)
        {
            m_log = log4net.LogManager.GetLogger(this.GetType());
            m_lib = lib;
            m_sqlConnFactory = connFactory;
        }

        #region Overrides


        /// <summary>
        /// Executes the main processing for the worker
        /// </summary>
        /// <returns>true if worker completed processing request fully</returns>
        protected override WorkerCompleteEventArgs DoWork
            (bool cancelRequested, Object genericArg)
        {

            // There is no later cancellation check, so a canceled result can only come from this
            // early exit.
            if (IsCancelRequested())
            {
                WorkerCompleteEventArgs c = new WorkerCompleteEventArgs(null);
                c.WasCanceled = true;
                return c;
            }

            ResourceFactory resFact = ResourceFactory.GetInstance();
            string displayName = resFact.
                GetString("openingMediaLibrary", m_lib.Name);

            // The status text is sent before the file check, so it appears even when the data file
            // turns out to be missing.
            WorkerProgressEventArgs p = new WorkerProgressEventArgs(0, 0, -1, displayName);
            DispatchProgressEvent(p);

            // For Directory C:\Libs and Name Show, fullName is C:\Libs\Show and the data path is
            // that plus a dot and the dbFileExtension resource string.
            string fullName = Path.Combine(m_lib.Directory, m_lib.Name);
            string fullDataName = fullName + "." + resFact.
                GetString("dbFileExtension");

            if (File.Exists(fullDataName))
            {
                try
                {
                    // flush the current pools in case a previous version of this
                    // library was already attached.
                    m_sqlConnFactory.FlushPools();

                    // create the connection to the server
                    using (IDbConnection conn = m_sqlConnFactory.CreateConnection(m_lib))
                    {
                        // prepare the attach command
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            // Both values go in as parameters: the library name becomes the
                            // database name and the full data path becomes the file to attach.
                            cmd.CommandText = "exec sp_attach_single_file_db @dbName, @fileName";

                            IDbDataParameter nameParam = cmd.CreateParameter();
                            nameParam.ParameterName = "@dbName";
                            nameParam.Value = m_lib.Name;
                            cmd.Parameters.Add(nameParam);

                            IDbDataParameter fileParam = cmd.CreateParameter();
                            fileParam.ParameterName = "@fileName";
                            fileParam.Value = fullDataName;
                            cmd.Parameters.Add(fileParam);
                
                            m_log.Info(DbCmdLogger.Log(cmd));

                            // ExecuteNonQuery returns -1 when the statement reports no
                            // affected-row count, and that is the only outcome treated as success
                            // here.
                            int result = cmd.ExecuteNonQuery();

                            if (result != -1)
                            {
                                throw new DataAccessException("Unknown error trying to attach " +
                                    "media library " + m_lib.Name + ".");
                            }
                        }
                    }
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Ignore exception if database is already attached.
                    if (ex.Class == 16 && ex.Number == 5105)
                    {
                        m_log.Error("Ignoring SqlException during database attach - seems harmless.", ex);
                    }
                    else
                    {
                        // Any other SqlException is converted by AdoHelper into a
                        // GenericSqlException, which is rethrown in its place.
                        GenericSqlException gEx = AdoHelper.GetInstance().ConvertException(ex);
                        throw gEx;
                    }
                }
                catch (Exception ex)
                {
                    // Any non-SQL failure is rethrown as DataAccessException, with the original
                    // kept as the inner exception.
                    throw new DataAccessException("Unknown error trying to attach " +
                        "media library " + m_lib.Name + ".", ex);
                }
            }
            else
            {
                throw new DbFileNotFoundException(fullDataName, "Could not open " +
                    "media library " + m_lib.Name + " as the data file is missing.");
            }

            // Reached after a successful attach or an ignored already-attached error; the result
            // carries no payload.
            return new WorkerCompleteEventArgs(null);
        }




        #endregion
    }
}
