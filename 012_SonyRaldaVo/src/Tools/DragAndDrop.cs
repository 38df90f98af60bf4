namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// Bits of DragEventArgs.KeyState / QueryContinueDragEventArgs.KeyState.
	/// </summary>
	public enum DragAndDrop
	{
		LeftMouseButton = 1,
		RightMouseButton = 2,
	}
}
