using System;
using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Last stop for exceptions nothing else handled: the runtime has already unwound, so the
	/// exception is only recorded, in the caller's log and on the error stream.
	/// </summary>
	public class FatalExceptionManager
	{
		public static void HandleException(Exception e, ILog log, string context)
		{
			string msg = "Fatal exception (" + context + ")";
			if (log != null)
				log.Fatal(msg, e);
			Console.Error.WriteLine(msg + ": " + e);
		}
	}
}
