/*
 * Delegates and a Result enum for step signaling, ending as finished or canceled.
 */
using Microsoft.Win32.SafeHandles;

namespace Sony.RaldaVo.Archive {
	public delegate void ShowLogEventHandler();
	public delegate void StepsCompletedHandler();

	public enum Result { Finished, Canceled }
	public delegate void EndHandler(object sender, Result result);
}
