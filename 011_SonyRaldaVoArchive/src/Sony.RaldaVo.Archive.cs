/*
 * Holds the data types and file-naming rules used in archiving. Replacement pairs a project with
 * an old path and media, plus an optional SaveProject. SaveProject links projects into a tree
 * through its children list. DefaultFileNamers shares one instance of each IFileNamer
 * implementation through static fields. Each namer builds an indexed output name and checks
 * whether a destination name fits its source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using Sony.Vegas;
using Sony.RaldaVo.Skins;

namespace Sony.RaldaVo.Archive {
public class Replacement {
	internal Project project;
	internal string oldPath;
	internal Media oldMedia;

	internal SaveProject subSaveProject;
	internal bool applied;

	public Replacement(Project project, string oldPath, Media oldMedia)
		: this(project, oldPath, oldMedia, null) {
	}

	public Replacement(Project project, string oldPath, Media oldMedia, SaveProject subSaveProject) {
		this.project = project;
		this.oldPath = oldPath;
		this.oldMedia = oldMedia;
		this.subSaveProject = subSaveProject;
	}
}



public sealed class DefaultFileNamers {
	public static IFileNamer Media = new DefaultFileNamer();
	public static IFileNamer ImageSequence = new DefaultImageSequenceFileNamer();
}



public class DefaultFileNamer : IFileNamer {
	private string m_separator;

	public DefaultFileNamer()
		: this(" - ") {
	}

	public DefaultFileNamer(string separator) {
		m_separator = separator;
	}

	/// <summary>
	/// Index 0 gives the bare name; otherwise out, clip, 2 and .avi give out\clip - 2.avi with the
	/// default separator.
	/// </summary>
	public string MakeName(string outDir, string baseName, int index, string ext) {
		string path = Path.Combine(outDir, baseName);
		if (index == 0) {
			return path + ext;
		}
		return path + m_separator + index + ext;
	}

	/// <summary>
	/// Only the extensions are compared, with case-sensitive string equality.
	/// </summary>
	public bool CheckName(string srcPath, string destPath) {
		return Path.GetExtension(srcPath) == Path.GetExtension(destPath);
	}
}



public class DefaultImageSequenceFileNamer : IFileNamer {

	public string MakeName(string outDir, string baseName, int index, string ext) {
		if (index == 0) {
			return Path.Combine(outDir, baseName + ext);
		}
		string bn = baseName;
		string suffix = "";
		// Trailing digits are split off so the index goes before them: shot_0001, index 3 and .png
		// give shot_3_0001.png, while img gives img_3_.png.
		Match m = Regex.Match(baseName, @"\d+$");
		if (m.Success) {
			bn = baseName.Substring(0, m.Index);
			suffix = baseName.Substring(m.Index);
		}
		if (bn.EndsWith("_")) {
			return Path.Combine(outDir, bn + index + "_" + suffix + ext);
		}
		return Path.Combine(outDir, bn + "_" + index + "_" + suffix + ext);
	}

	/// <summary>
	/// Both paths must end in digits, a dot and a word, with equal tails, as a0012.png and
	/// b0012.png have.
	/// </summary>
	public bool CheckName(string srcPath, string destPath) {
		Match srcTail = Regex.Match(srcPath, @"\d+\.\w+$");
		if (!srcTail.Success) {
			return false;
		}
		Match destTail = Regex.Match(destPath, @"\d+\.\w+$");
		if (!destTail.Success) {
			return false;
		}
		if (srcTail.Value != destTail.Value) {
			return false;
		}
		return true;
	}
}

public class SaveProject {
	public string oldPath, newPath;
	public Project origProject, project;
	public NestedProject nestedMedia;
	public List<SaveProject> children = new List<SaveProject>();
	public UndoBlock undo;
	public bool saved;
}

}
