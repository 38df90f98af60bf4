/*
 * Carries the search-state bundle that ForwardBack hands to QueryEvent handlers after Back or
 * Forward.
 */
using System;

namespace Sony.RaldaVo.MediaMgr
{
  // Supporting classes for the event handler:
  // ==========================================
	public class ForwardBackQueryEventArgs : EventArgs
	{
		public ForwardBackBundle bundle;

		public ForwardBackQueryEventArgs(ForwardBackBundle bundle)
		{
			this.bundle = bundle;
		}
	}
}
