using System;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// A worker run by the host's progress manager: the host calls DoWorkWrapper on its own thread.
	/// </summary>
	public interface IProgManWorker
	{
		void DoWorkWrapper();
		void RequestCancel();
	}

	/// <summary>
	/// The host's progress manager (played by the editor).
	/// </summary>
	public interface IProgManHost
	{
		void StartWorker(IProgManWorker worker);
		void RequestCancel(IProgManWorker worker);
	}

	/// <summary>
	/// What a running worker asks of the progress manager.
	/// </summary>
	public interface IProgManHostStatus
	{
		bool IsCancelRequested(IProgManWorker worker);
		void UpdateProgress(IProgManWorker worker, int percentageDone, string description);
	}

	public delegate void ProgManWorkerProgressEventHandler(ProgManWorkerBase worker, WorkerProgressEventArgs e);
	public delegate void ProgManWorkerCompleteEventHandler(ProgManWorkerBase worker, WorkerCompleteEventArgs e);
}
