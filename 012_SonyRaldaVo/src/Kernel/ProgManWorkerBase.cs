/*
 * Base class for background jobs run under a progress-manager host. A subclass supplies DoWork;
 * PrepareForStart hands over a synchronization context plus the host interfaces, and DoWorkWrapper
 * then runs the job. While DoWork runs, the subclass can poll IsCancelRequested and report
 * progress; progress updates the host status directly and marshals Progress handlers onto the
 * context's thread. When DoWork returns or throws, the result is stored, Complete is posted
 * asynchronously and a manual-reset event is signalled.
 */
using System;
using System.Threading;
using System.ComponentModel;

using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.Kernel
{
	public abstract class ProgManWorkerBase : IProgManWorker
	{
		#region Protected Abstract Methods
		protected abstract WorkerCompleteEventArgs DoWork(object genericArg);
		#endregion

		#region Constructors
		public ProgManWorkerBase()
		{
			// Starts unsignalled; DoWorkWrapper sets it once the completion has been posted, and
			// nothing here resets it.
			this.m_workerCompleteEvent = new ManualResetEvent(false);
		}

		public ProgManWorkerBase(object genericArg) : this()
		{
			this.m_genericArg = genericArg;
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Must be called before DoWorkWrapper or any dispatch, because those calls dereference
		/// these fields without null checks.
		/// </summary>
		public void PrepareForStart(ISynchronizeInvoke delegateContext, 
									  IProgManHost host, 
									  IProgManHostStatus hostStatus)
		{
			this.m_delegateContext = delegateContext;
			this.m_host = host;
			this.m_hostStatus = hostStatus;
		}
		#endregion

		#region Public Events
		public event ProgManWorkerProgressEventHandler	Progress = null;
		public event ProgManWorkerCompleteEventHandler	Complete = null;
		#endregion

		#region Public Methods
		public void	RequestCancel()
		{
			this.m_host.RequestCancel(this);
		}

		protected bool IsCancelRequested()
		{
			return this.m_hostStatus.IsCancelRequested(this);
		}

		protected void DispatchProgressEvent(WorkerProgressEventArgs progressArgs)
		{
			this.m_hostStatus.UpdateProgress(this,
				progressArgs.PercentageDone,
				progressArgs.Description);

			if (this.Progress != null)
			{
				// BeginInvoke returns at once, so handlers may read progressArgs after the worker
				// has moved on; use the Sync variant when the worker must wait.
				this.m_delegateContext.BeginInvoke(
					this.Progress,
					new object[] { this, progressArgs });
			}
		}

		protected void DispatchProgressEventSync(WorkerProgressEventArgs progressArgs)
		{
			this.m_hostStatus.UpdateProgress(this,
				progressArgs.PercentageDone,
				progressArgs.Description);

			// This call will cause the calling thread to wait until the progress
			// event has been dispatched
			if (this.Progress != null)
			{
				this.m_delegateContext.Invoke(
					this.Progress,
					new object[] { this, progressArgs });
			}
		}

		private void DispatchCompleteEvent(WorkerCompleteEventArgs completeArgs)
		{
			lock (this)
			{
				// This lock pairs with the one in the CompleteEventArgs getter, so another thread
				// reads either null or the finished args.
				this.m_completeEventArgs = completeArgs;
			}
			if (this.Complete != null)
			{
				this.m_delegateContext.BeginInvoke(
					this.Complete,
					new object[] { this, completeArgs });
			}
		}

		public object DoUIInvoke(Delegate uiDelegate, object[] args)
		{
			// Blocks the calling worker until the delegate has run on the context thread, then
			// returns the delegate's result.
			return this.m_delegateContext.Invoke(uiDelegate, args);
		}

		public void DoWorkWrapper()
		{
			WorkerCompleteEventArgs completeEventArgs = null;
			try
			{
				// Publishes this worker in the thread's named data slot so that code called from
				// DoWork can find it; the finally block clears the slot even when DoWork throws.
				Thread.SetData(Thread.GetNamedDataSlot("CurrentProgManWorker"), this);
				completeEventArgs = this.DoWork(this.m_genericArg);
			}
			catch (Exception ex)
			{
				// Exceptions become completion args, so Complete is raised for failures as well as
				// for successful runs.
				completeEventArgs = new WorkerCompleteEventArgs(ex);
			}
			finally
			{
				Thread.SetData(Thread.GetNamedDataSlot("CurrentProgManWorker"), null);
			}
			this.DispatchCompleteEvent(completeEventArgs);
			// Signalled after Complete has been posted, not after its handlers have run, because
			// BeginInvoke does not wait.
			this.m_workerCompleteEvent.Set();
		}

		public WorkerCompleteEventArgs CompleteEventArgs
		{
			get
			{
				WorkerCompleteEventArgs workerCompleteEventArgs = null;
				lock (this)
				{
					workerCompleteEventArgs = this.m_completeEventArgs;
				}
				return workerCompleteEventArgs;
			}
		}
		#endregion

		#region Data Members
		private IProgManHost				m_host = null;
		private IProgManHostStatus			m_hostStatus = null;
		private object						m_genericArg = null;
		private ManualResetEvent			m_workerCompleteEvent = null;
		private WorkerCompleteEventArgs		m_completeEventArgs = null;
		private ISynchronizeInvoke			m_delegateContext = null;
		#endregion
	}
}
