/*
 * Delegate used to ask whether a file exists at a path.
 */
namespace Sony.RaldaVo.Archive {
	public delegate bool FileExists(string path);
}
