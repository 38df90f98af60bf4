namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
	/// <summary>
	/// Tolerances for matching a file on disk against an offline item by its last-write time.
	/// The library keeps times rounded to the second, so the disk time may lie up to one
	/// rounding step away; the epsilon adds the slack of file systems with a coarser clock.
	/// Together they give the 4.5 second window the resolver has always used.
	/// </summary>
	public sealed class SniffConsts
	{
		public const double ROUND_TO_NEAREST_SEC_MS = 1000;
		public const double EPSILON_DELTA_MS = 3500;

		private SniffConsts()
		{
		}
	}
}
