/*
 * Empties the common thumbnail bucket folder on a worker thread: it reports indeterminate
 * progress, purges unless cancellation is already requested, and returns a result whose
 * WasCanceled reflects the cancel state at the end.
 */
using System;

using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
	public class StrategyBucketEmptyWorker : WorkerBase
	{
		string m_fileCachePath;

		public StrategyBucketEmptyWorker( string fileCachePath )
		{
			m_fileCachePath = fileCachePath;
		}//ctor

		#region WorkerBase derived members

		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, Object genericArg)
		{
			//indeterminate
			DispatchProgressEvent(new WorkerProgressEventArgs(0,0, -1 ));


			// the work of the worker
			if( !IsCancelRequested() )
			{
				FileCacheStategyBucket fileCacheBucket = new FileCacheStategyBucket();
				// Passing this worker lets the purge check for cancellation before each file, so a
				// cancel can leave the folder partly emptied.
				fileCacheBucket.PurgeBucket( this, m_fileCachePath );
			}

			// set up the results of the worker
			WorkerCompleteEventArgs complete = new WorkerCompleteEventArgs(null);
			complete.WasCanceled = IsCancelRequested();
			return complete;
		}
		#endregion
	}//class
}//namespace
