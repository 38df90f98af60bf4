namespace Sony.Capture.Controls
{
	/// <summary>
	/// Declare the options for the various captioned button states.
	/// </summary>
	public enum EButtonState
	{
		/// <summary>
		/// Count must stay last, so that it equals the number of button states.
		/// </summary>
		Normal,
		Hot,
		Pressed,
		Disabled,
		CheckedNormal,
		CheckedHot,
		CheckedPressed,
		CheckedDisabled,
		Count
	}
}
