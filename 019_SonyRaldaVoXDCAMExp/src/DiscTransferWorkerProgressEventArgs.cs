/*
 * Progress event of DiscTransferWorker. LocalFilePath is set only on events that close a file's
 * progress sequence, and it names the local file that is now ready.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.Resources;
	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Kernel.Threading;
	
	public class DiscTransferWorkerProgressEventArgs : WorkerProgressEventArgs
	{
		public DiscTransferWorkerProgressEventArgs()
		{
		}

		public DiscTransferWorkerProgressEventArgs(DiscTransferWorkerProgressEventArgs copy)
			: base(copy)
		{
			LocalFilePath = copy.LocalFilePath;
		}


		public String LocalFilePath;
	}
}
