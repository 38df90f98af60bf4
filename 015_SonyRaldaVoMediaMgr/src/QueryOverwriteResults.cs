using System;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// The answer the user gave when a file's property value differs from the media library's:
	/// which value wins, whether to ask again for later properties and files, and whether to stop.
	/// </summary>
	public class QueryOverwriteResults
	{
		/// <summary>
		/// Which value is kept.
		/// </summary>
		public enum Decision
		{
			UseMediaLibraryValue,
			UseFileValue
		}

		public Decision UserDecision = Decision.UseMediaLibraryValue;

		public bool DoNotAskAgain = false;

		public bool Stop = false;
	}
}
