/*
 * A Step whose work runs synchronously inside Run, which calls the DoWork handlers between the
 * begin and end status events. Progress is a stored percentage set through UpdatePercent, and
 * Canceled is always false.
 */
using System;
using System.Threading;

namespace Sony.RaldaVo.Archive
{
	public abstract class SinglethreadStep :
		Step
	{
		protected delegate void Worker();

		private int m_percent = 0;
		private bool m_running = false;
		protected string m_text;
		private Worker m_doWork;

		public override int PercentComplete {
			get {
				return m_percent;
			}
		}

		public override string ProgressText {
			get {
				return m_text;
			}
		}

		public override bool Canceled {
			get {
				return false;
			}
		}

		/// <summary>
		/// Outside Run the value is only stored, with no event.
		/// </summary>
		protected void UpdatePercent(int value) {
			m_percent = value;
			if (m_running) {
				OnStatusUpdate(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// If cancellation happens during the work, no end event is raised and the percentage keeps
		/// its last value.
		/// </summary>
		internal void Run() {
			if (this.Steps.IsCancelled()) { return; }
			m_percent = 0;
			m_running = true;
			OnStatusBegin(this, EventArgs.Empty);
			if (m_doWork != null) { m_doWork(); }
			if (! this.Steps.IsCancelled()) {
				m_percent = 100;
				OnStatusEnd(this, EventArgs.Empty);
			}
			m_running = false;
		}

		/// <summary>
		/// Lock-free add and remove: the compare-exchange retries when another thread changed
		/// m_doWork between the read and the swap.
		/// </summary>
		protected event Worker DoWork {
			add {
				Worker expected;
				Worker current = this.m_doWork;
				do {
					expected = current;
					Worker combined = (Worker) Delegate.Combine(expected, value);
					current = Interlocked.CompareExchange(ref this.m_doWork, combined, expected);
				} while (current != expected);
			}
			remove {
				Worker expected;
				Worker current = this.m_doWork;
				do {
					expected = current;
					Worker filtered = (Worker) Delegate.Remove(expected, value);
					current = Interlocked.CompareExchange(ref this.m_doWork, filtered, expected);
				} while (current != expected);
			}
		}
	}
}
