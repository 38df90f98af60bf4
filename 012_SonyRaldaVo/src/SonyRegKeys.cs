/*
 * Defines constant key path strings for reuse.
 */
namespace Sony.RaldaVo
{
	public class SonyRegKeys
	{
		public const string BASE = @"SOFTWARE\Sony Creative Software";
		/// <summary>
		/// Concatenated at compile time; the leading backslash nests this under the base path.
		/// </summary>
		public const string SHARED_INFO = BASE+@"\Shared Information";
	}
}
