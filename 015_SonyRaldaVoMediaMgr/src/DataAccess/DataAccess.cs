/*
 * Defines a serializable exception hierarchy rooted at DataAccessException, itself a
 * MediaMgrException. Each subclass only forwards a message and an optional inner cause to its
 * base, so a handler catching DataAccessException also receives the three more specific kinds.
 */
using System;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	[System.Serializable]
	public class DataAccessException : MediaMgrException
	{
		public DataAccessException(string msg)
			: base(msg)
		{}

		public DataAccessException(string msg, Exception cause)
			: base(msg, cause)
		{}
	}
	/// <summary>
	/// The three subclasses add no members, so only their type distinguishes one failure from
	/// another for a catch clause.
	/// </summary>
	[System.Serializable]
	public class DataUniquenessException : DataAccessException
	{
		public DataUniquenessException(string msg)
			: base(msg)
		{}

		public DataUniquenessException(string msg, Exception cause)
			: base(msg, cause)
		{}
	}

	[System.Serializable]
	public class TxDeadlockVictimException : DataAccessException
	{
		public TxDeadlockVictimException(string msg)
			: base(msg)
		{}

		public TxDeadlockVictimException(string msg, Exception cause)
			: base(msg, cause)
		{}
	}

	[System.Serializable]
	public class DiskSpaceException : DataAccessException
	{
		public DiskSpaceException(string msg)
			: base(msg)
		{}

		public DiskSpaceException(string msg, Exception cause)
			: base(msg, cause)
		{}
	}

}
