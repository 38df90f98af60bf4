/*
 * Serializable base exception derived from ApplicationException, whose constructors pass the
 * message and cause straight to it.
 */
using System;

namespace Sony.RaldaVo.MediaMgr
{
	[System.Serializable]
	public class MediaMgrException : ApplicationException 
	{
		public MediaMgrException() {}

		public MediaMgrException(string msg)
		: base(msg)
		{}

		public MediaMgrException(string msg, Exception cause)
		: base(msg, cause)
		{}
	}
}
