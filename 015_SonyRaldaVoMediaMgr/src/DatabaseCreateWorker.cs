using System;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Thread originated activity to create a database.
	/// </summary>
	public class DatabaseCreateWorker : WorkerBase
	{
		/// <summary>
		/// New library.
		/// </summary>
		private MediaLibrary m_newLib;
		/// <summary>
		/// template library
		/// </summary>
		private MediaLibrary m_templateLib;
		/// <summary>
		/// SQL server utility
		/// </summary>
		private Sony.RaldaVo.MediaMgr.DataAccess.SqlServerUtil m_ssUtil;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="lib">the library to create</param>
		public DatabaseCreateWorker( MediaLibrary lib, MediaLibrary templateLib, Sony.RaldaVo.MediaMgr.DataAccess.SqlServerUtil ssutil ) 
		{
			m_newLib        = lib;
			m_templateLib   = templateLib;
			m_ssUtil        = ssutil;
		}
		/// <summary>
		/// Do work routine. This manages the instantiation of the new library in a 
		/// worked area. 
		/// Please ensure to call IsCancelRequested() for each long loop so that the 
		/// method is responsive to client's cancel request.
		/// </summary>
		/// <param name="cancelRequested">specifies whether this process has to be cancelled</param>
		/// <param name="genericArg">object parameter as part of StartWorker method interface</param>
		/// <returns>WorkerCompleteEventArgs instance</returns>
		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			// A cancel requested before starting returns at once with WasCanceled set and no
			// exception.
			if (IsCancelRequested())
			{
				WorkerCompleteEventArgs args = new WorkerCompleteEventArgs((Exception)null);
                args.WasCanceled = true;
				return args;
			}


			ResourceFactory rFac           = ResourceFactory.GetInstance();
			string message                 = rFac.GetString("creatingMediaLibrary", m_newLib.Name);
			// Progress is sent before the copy begins, since the copy itself reports no progress.
			WorkerProgressEventArgs pargs  = new WorkerProgressEventArgs( 0, 0, -1, message );
			DispatchProgressEvent( pargs );

			/*
			 * Make the actual database copy.
			 */
			m_ssUtil.CreateSqlServerDatabase( m_newLib, m_templateLib );

			return new WorkerCompleteEventArgs((Exception)null);
		}
	}
}
