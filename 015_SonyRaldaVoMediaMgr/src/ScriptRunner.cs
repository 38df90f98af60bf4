/*
 * Runs a SQL script file through osql.exe as a WorkerBase job, against an instance on the local
 * SQL Server chosen by configuration, using Windows authentication. The constructor loads the
 * instance settings once. DoWork finds osql.exe through the registry and checks that the tool and
 * the script exist. It then makes sure a per-user log directory exists, runs osql to completion
 * and treats a nonzero exit code as failure. Every failure is reported by throwing
 * ApplicationException, and a "success" result is returned only after a zero exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// ScriptRunner runs a script using osql.exe against the
	/// local SQL Server instance with Windows authentication.
	/// </summary>
	public class ScriptRunner : WorkerBase
	{
	    //------------------------- private members -----------------------------
	    private log4net.ILog m_log;
        private SqlServerState m_sqlServerState;

	    //------------------------- public methods ------------------------------
        public ScriptRunner(IConfigMgr cm)
        {
            m_log = log4net.LogManager.GetLogger(GetType());
            // The instance name is read here once, so each DoWork call on this runner uses the
            // configuration as it stood at construction.
            m_sqlServerState = SqlServerState.Load(cm);
        }

	    //------------------------- protected methods ---------------------------    
	    /// <summary>
	    /// genericArg must be a string that 
	    /// represents a fully qualified path
	    /// to the script to run.
	    /// </summary>
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            // A non-string argument fails this cast with InvalidCastException. A null passes the
            // cast, and File.Exists(null) is false, so it ends at the missing-script exception
            // below.
            string scriptPath = (string)genericArg;
            m_log.Info("ScriptRunner about to run " + scriptPath + ".");

            // start process to run osql
            using (Process p = new Process()) 
            {
                // find install path for MSSQL
                string sqlInstallPath=string.Empty;

                RegistryKey key = Registry.LocalMachine;
                // If this key or its SQLPath value is absent, sqlInstallPath stays empty and
                // FileName becomes "\Binn\osql.exe", rooted at the current drive; the existence
                // check decides whether that is usable.
                string keyName = @"SOFTWARE\Microsoft\Microsoft SQL Server\80\Tools\ClientSetup";
                string keyValue = "SQLPath";
                using (RegistryKey subKey = key.OpenSubKey(keyName, false))
                {
                    if (subKey != null) 
                    {
                        object value = subKey.GetValue(keyValue);
                        if (value != null) 
                        {
                            sqlInstallPath=(string)value;
                        }
                    }
                }
                p.StartInfo.FileName = sqlInstallPath + @"\Binn\osql.exe";

                // Both existence checks run before any directory is created or any process is
                // started.
                if (!File.Exists(p.StartInfo.FileName)) 
                {
                    throw (new ApplicationException("Unable to locate osql.exe tool."));
                }

                // check target script file
                if (!File.Exists(scriptPath)) 
                {
                    throw (new ApplicationException("Unable to locate script file " + scriptPath + "."));
                }
                
                // create a directory for the log if needed...
                string errorLog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // The osql output log goes under the current user's application data folder.
                errorLog = Path.Combine(errorLog,@"Sony\Media Manager");
                try 
                {
                    FileSystemUtils.CreateDirectoryIfNeeded(errorLog);
                }
                catch (IOException ex) 
                {
                    throw (new ApplicationException("ScriptRunner failed to create directory " + errorLog,ex));
                } 
                catch (UnauthorizedAccessException ex)
                {
                    throw (new ApplicationException("ScriptRunner failed to create directory " + errorLog,ex));
                }
                errorLog = errorLog + @"\MediaMgrSqlWrapper.osql.log";

                p.StartInfo.CreateNoWindow = true;
                // The osql switches are -S for the (LOCAL)\instance server, -E for a trusted
                // connection, -i for the script and -b to end with an error exit code when a batch
                // fails. They also include -l 60 as a login timeout in seconds, -e to echo the
                // input and -o to write output to the log. Both paths are quoted so that spaces
                // survive.
                p.StartInfo.Arguments = @"-S (LOCAL)\" + m_sqlServerState.SqlServerInstanceName + @" -E -i " + '"' + scriptPath + '"' + @" -b -l 60 -e -o " + '"' + errorLog + "\"";
                p.StartInfo.WorkingDirectory = Environment.CurrentDirectory;
                // UseShellExecute must be false so the executable starts directly and
                // CreateNoWindow takes effect.
                p.StartInfo.UseShellExecute = false;
                

                m_log.Info("ScriptRunner about to start: " + p.StartInfo.FileName + " " + p.StartInfo.Arguments);
                p.Start();
                // WaitForExit has no timeout here, so the worker thread blocks until osql ends.
                p.WaitForExit();
                m_log.Info("ScriptRunner finished waiting for osql.exe tool.");


                // check for an errorlevel...
                if (p.ExitCode != 0) 
                {
                    // Because of -b, SQL errors give a nonzero exit code; the log file written
                    // through -o holds the details.
                    throw (new ApplicationException("Script failed with exit code " + p.ExitCode + "."));
                }
            }

            return (new WorkerCompleteEventArgs("success"));
        }
	}
}
