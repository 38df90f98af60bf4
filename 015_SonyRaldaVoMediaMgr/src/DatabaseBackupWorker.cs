using System;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Backs a media library up into a file on a worker thread.
	/// </summary>
	public class DatabaseBackupWorker : WorkerBase
	{
		private MediaLibrary m_library;
		private string m_fileName;
		private SqlServerUtil m_sqlServerUtil;

		public DatabaseBackupWorker(MediaLibrary library, string fileName, SqlServerUtil sqlServerUtil)
		{
			m_library = library;
			m_fileName = fileName;
			m_sqlServerUtil = sqlServerUtil;
		}

		public MediaLibrary MediaLibrary
		{
			get { return m_library; }
		}

		public string FileName
		{
			get { return m_fileName; }
		}

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			if (IsCancelRequested())
			{
				WorkerCompleteEventArgs canceled = new WorkerCompleteEventArgs(null);
				canceled.WasCanceled = true;
				return canceled;
			}

			m_sqlServerUtil.BackupSqlServerDatabase(m_library, m_fileName);
			return new WorkerCompleteEventArgs(m_fileName);
		}
	}
}
