using System;
using System.Threading;
using System.ComponentModel;

namespace Sony.RaldaVo.Kernel.Threading
{
	/// <summary>
	/// Life cycle of a WorkerBase. Ready is the same state as NotStarted: a worker that was
	/// never started may be started.
	/// </summary>
	public enum WorkerState
	{
		NotStarted = 0,
		Ready = NotStarted,
		Running,
		Done,
	}

	public delegate void WorkerProgressEventHandler(object sender, WorkerProgressEventArgs e);
	public delegate void WorkerCompleteEventHandler(object sender, WorkerCompleteEventArgs e);

	/// <summary>
	/// The outcome of a worker: either a generic result or the exception that ended DoWork.
	/// </summary>
	public class WorkerCompleteEventArgs : EventArgs
	{
		private object m_genericResult;
		private Exception m_workerException;
		private bool m_wasCanceled;

		public WorkerCompleteEventArgs(object genericResult)
		{
			m_genericResult = genericResult;
		}

		public WorkerCompleteEventArgs(Exception workerException)
		{
			m_workerException = workerException;
		}

		public object GenericResult
		{
			get { return m_genericResult; }
			set { m_genericResult = value; }
		}

		public Exception WorkerException
		{
			get { return m_workerException; }
			set { m_workerException = value; }
		}

		public bool WasCanceled
		{
			get { return m_wasCanceled; }
			set { m_wasCanceled = value; }
		}
	}

	/// <summary>
	/// Runs DoWork on a background thread. Progress and Complete are delivered through the
	/// ISynchronizeInvoke context given to Start (the UI thread of a control).
	/// </summary>
	public abstract class WorkerBase
	{
		#region Protected Abstract Methods
		protected abstract WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg);
		#endregion

		#region Constructors
		public WorkerBase()
		{
			this.m_workerCompleteEvent = new ManualResetEvent(false);
		}
		#endregion

		#region Public Events
		public event WorkerProgressEventHandler Progress = null;
		public event WorkerCompleteEventHandler Complete = null;
		#endregion

		#region Public Methods
		public void Start(ISynchronizeInvoke delegateContext, object genericArg)
		{
			lock (this)
			{
				this.m_delegateContext = delegateContext;
				this.m_genericArg = genericArg;
				this.m_state = WorkerState.Running;
			}
			Thread thread = new Thread(new ThreadStart(this.DoWorkWrapper));
			thread.Name = this.GetType().Name;
			thread.IsBackground = true;
			thread.Start();
		}

		public void RequestCancel()
		{
			lock (this)
			{
				this.m_cancelRequested = true;
			}
		}

		public bool IsCancelRequested()
		{
			lock (this)
			{
				return this.m_cancelRequested;
			}
		}

		public WorkerState State
		{
			get
			{
				lock (this)
				{
					return this.m_state;
				}
			}
		}

		/// <summary>
		/// Blocks until DoWork has ended and Complete has been queued.
		/// </summary>
		public void WaitUntilDone()
		{
			this.m_workerCompleteEvent.WaitOne();
		}

		public bool WaitUntilDone(TimeSpan timeout)
		{
			return this.m_workerCompleteEvent.WaitOne(timeout, false);
		}

		public object DoUIInvoke(Delegate uiDelegate, object[] args)
		{
			return this.m_delegateContext.Invoke(uiDelegate, args);
		}

		public WorkerCompleteEventArgs CompleteEventArgs
		{
			get
			{
				lock (this)
				{
					return this.m_completeEventArgs;
				}
			}
		}
		#endregion

		#region Protected Methods
		protected void DispatchProgressEvent(WorkerProgressEventArgs progressArgs)
		{
			WorkerProgressEventHandler handler = this.Progress;
			if (handler != null)
			{
				this.m_delegateContext.BeginInvoke(handler, new object[] { this, progressArgs });
			}
		}

		protected void DispatchProgressEventSync(WorkerProgressEventArgs progressArgs)
		{
			WorkerProgressEventHandler handler = this.Progress;
			if (handler != null)
			{
				this.m_delegateContext.Invoke(handler, new object[] { this, progressArgs });
			}
		}
		#endregion

		#region Private Methods
		private void DoWorkWrapper()
		{
			WorkerCompleteEventArgs completeEventArgs = null;
			try
			{
				// Code called by DoWork finds the current worker through this named data slot.
				Thread.SetData(Thread.GetNamedDataSlot("CurrentWorker"), this);
				completeEventArgs = this.DoWork(this.IsCancelRequested(), this.m_genericArg);
			}
			catch (Exception ex)
			{
				completeEventArgs = new WorkerCompleteEventArgs(ex);
			}
			finally
			{
				Thread.SetData(Thread.GetNamedDataSlot("CurrentWorker"), null);
			}
			if (completeEventArgs == null)
			{
				completeEventArgs = new WorkerCompleteEventArgs((object)null);
			}

			lock (this)
			{
				this.m_completeEventArgs = completeEventArgs;
				this.m_state = WorkerState.Done;
			}
			WorkerCompleteEventHandler handler = this.Complete;
			if (handler != null)
			{
				this.m_delegateContext.BeginInvoke(handler, new object[] { this, completeEventArgs });
			}
			this.m_workerCompleteEvent.Set();
		}
		#endregion

		#region Data Members
		private WorkerState m_state = WorkerState.NotStarted;
		private bool m_cancelRequested = false;
		private object m_genericArg = null;
		private ManualResetEvent m_workerCompleteEvent = null;
		private WorkerCompleteEventArgs m_completeEventArgs = null;
		private ISynchronizeInvoke m_delegateContext = null;
		#endregion
	}
}
