using System.IO;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Summary description for ReadOnlyException.
	/// </summary>
	public class ReadOnlyException : IOException
	{
		/// <summary>
		/// Raised as an IOException so callers handling I/O failures also catch it.
		/// </summary>
		public ReadOnlyException() : base() {}
	}
}
