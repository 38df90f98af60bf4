namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// Information about a dnd column header event.
	/// </summary>
	public class DNDColumnHeaderInfo
	{
		/// <summary>
		/// Column index of the thing.
		/// </summary>
		public int ColIndex;
		/// <summary>
		/// Property type
		/// </summary>
		public PropertyType PropertyType;
	}
}
