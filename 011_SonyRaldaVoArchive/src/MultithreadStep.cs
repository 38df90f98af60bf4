/*
 * A Step backed by a ProgressWorker: progress, text and cancel state are read from the worker, and
 * the worker's status events are passed on to the Step's OnStatus methods.
 */
namespace Sony.RaldaVo.Archive
{
	public abstract class MultithreadStep :
		Step
	{
		internal Sony.Vegas.ProgressWorker Worker { get { return m_worker; } }

		protected readonly Sony.Vegas.ProgressWorker m_worker = new Sony.Vegas.ProgressWorker();

		protected MultithreadStep() {
			m_worker.StatusBegin += (s, e) => OnStatusBegin(s, e);
			m_worker.StatusUpdate += (s, e) => OnStatusUpdate(s, e);
			m_worker.StatusEnd += (s, e) => OnStatusEnd(s, e);
		}

		public override int PercentComplete {
			get {
				return m_worker.PercentComplete;
			}
		}

		public override string ProgressText {
			get {
				return m_worker.ProgressText;
			}
		}

		public override bool Canceled {
			get {
				return m_worker.Canceled;
			}
		}
	}
}
