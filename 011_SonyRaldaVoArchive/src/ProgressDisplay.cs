using System;

namespace Sony.RaldaVo.Archive {
	public delegate void CancelledHandler();

	public interface IProgressDisplay {
		/// <summary>
		/// Provide a way for a archive step to dispatch UI actions to the main thread, since
		/// most of the code here runs on a secondary thread.
		/// </summary>
		void Dispatch(Action action);

		event CancelledHandler Cancelled;
		/// <summary>
		/// Takes progress across all steps and within the current step, plus the current step's
		/// label.
		/// </summary>
		void SetProgress(int overallPercent, int currentPercent, string currentLabel);
		void Finish();
		void Abort();
	}
}
