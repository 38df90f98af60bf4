using System;

namespace Sony.RaldaVo.MediaMgr.UI
{

	/// <summary>
	/// For our grid possible implementation of talking about 
	/// deleting a column from a row of items.
	/// </summary>
	public class DeleteColumnEventArgs : EventArgs
	{
		/// <summary>
		/// The property type to be removed;
		/// </summary>
		public PropertyType PropertyTypeRemoved;
	}
}
