namespace Sony.RaldaVo.Tools
{
	/// <summary>
	/// The icon of a balloon tip; the numbers are the tooltip control's TTI_ icon ids.
	/// </summary>
	public enum BalloonToolTipIcon
	{
		None = 0,
		Info = 1,
		Warning = 2,
		Error = 3,
	}
}
