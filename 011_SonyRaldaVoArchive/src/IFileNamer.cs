/*
 * Contract for building destination file names and checking a proposed name.
 */
namespace Sony.RaldaVo.Archive {
	public interface IFileNamer {
		string MakeName(string outDir, string baseName, int index, string ext);
		bool CheckName(string srcPath, string destPath);
	}
}
