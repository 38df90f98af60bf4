/*
 * Completion result of DiscOrderWorker, which adds to the base worker result the number of orders
 * finished in the run.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.Resources;
	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Kernel.Threading;
	
	public class DiscOrderWorkerCompleteEventArgs : WorkerCompleteEventArgs
	{
		public DiscOrderWorkerCompleteEventArgs(Object genericResult)
			: base(genericResult)
		{
		}

		public DiscOrderWorkerCompleteEventArgs(Exception workerException)
			: base(workerException)
		{
		}

		public int OrdersFinished 
		{ 
			get
			{
				return m_ordersFinished;
			}
			set
			{
				m_ordersFinished = value;
			}
		}
		
		int m_ordersFinished;
	}
}
