using System;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// A boolean passed by reference as an object, e.g. as the cookie of a search tree walk
	/// whose visitor reports through it.
	/// </summary>
	public class BooleanObject
	{
		public bool Value;

		public BooleanObject()
		{
		}

		public BooleanObject(bool value)
		{
			Value = value;
		}
	}
}
