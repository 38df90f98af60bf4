using System.IO;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Summary description for NoConnectException.
	/// </summary>
	public class NoConnectException : IOException
	{
		/// <summary>
		/// Raised as an IOException so callers handling I/O failures also catch it.
		/// </summary>
		public NoConnectException() : base() {}
	}
}
