/*
 * Progress event of DiscOrderWorker. The copy constructor clones the worker's template and copies
 * Order, while OrderException, byte counts and FileName start at their defaults.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.Resources;
	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Kernel.Threading;
	
	
	public class DiscOrderWorkerProgressEventArgs : WorkerProgressEventArgs
	{
		public DiscOrderWorkerProgressEventArgs()
		{
		}

		public DiscOrderWorkerProgressEventArgs(DiscOrderWorkerProgressEventArgs copy)
			: base(copy)
		{
			Order = copy.Order;
		}


		public DiscOrder Order;
		public Exception OrderException;

		public long BytesTransferred;
		public long TotalBytes;
		public String FileName;
	}
}
