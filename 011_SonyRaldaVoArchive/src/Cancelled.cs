/*
 * Delegate types for parameterless cancel and finish notifications.
 */
namespace Sony.RaldaVo.Archive {
	public delegate void CancelEventHandler();
	public delegate void FinishEventHandler();
}
