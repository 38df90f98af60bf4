using System.Collections.Generic;
using System;
using System.IO;

namespace Sony.RaldaVo.Archive {
	//
	// SuperGroup represents a group of MediaFileGroups that have to behave as though they
	// were a single file. For example, the JPEG group and RAW group in a Canon
	// 5D Mark II.
	//
	class SuperGroup<T> {
		/// <summary>
		/// Reading needs at least one group, because it returns the first group's index. Setting it
		/// updates every group, which also clears their cached paths.
		/// </summary>
		internal int Index {
			get { return groups[0].Index; }
			set {
				foreach (var x in groups) {
					x.Index = value;
				}
			}
		}

		/// <summary>
		/// Gives every group the first member namer that all groups accept, so the files share one
		/// naming scheme. With zero or one group there is nothing to align. If no candidate fits,
		/// the namers stay unchanged.
		/// </summary>
		internal void FixNamers() {
			int n = groups.Count;
			if (n <= 1) {
				return;
			}

			for (int i = 0; i < n; ++i) {
				IFileNamer candidate = groups[i].FileNamer;
				bool OK = true;
				for (int j = 0; j < n; ++j) {
					if (!groups[j].CanAcceptNamer(candidate)) {
						OK = false;
						break;
					}
				}
				if (OK) {
					// Set all subordinate groups to the same namer choice
					for (int j = 0; j < n; ++j) {
						groups[j].FileNamer = candidate;
					}
					break;
				}
			}
		}

		/// <summary>
		/// True when any source path of this supergroup is also a source path in other.
		/// </summary>
		internal bool Overlaps(SuperGroup<T> other) {
			var myPaths = new HashSet<string>();
			foreach (var g in this.groups) {
				myPaths.UnionWith(g.Paths.Keys);
			}
			foreach (var g in other.groups) {
				if (myPaths.Overlaps(g.Paths.Keys)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when any destination path of this supergroup is already in dests.
		/// </summary>
		internal bool HasDestOverlap(HashSet<string> dests) {
			foreach (var g in this.groups) {
				if (dests.Overlaps(g.Paths.Values)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Valid only if every member group is valid; an empty supergroup counts as valid.
		/// </summary>
		public bool IsValid {
			get {
				foreach (var g in this.groups) {
					if (!g.isValid) {
						return false;
					}
				}
				return true;
			}
		}

		internal List<MediaFileGroup<T>> groups = new List<MediaFileGroup<T>>();
	}

	//
	// MediaFileGroup represents one clip, and knows about all the natively-natively
	// associated files. The Paths property is a dictionary from source to destination
	// path for moving the read-only clip (not the project files) into the archive directory
	//
	// If movie files are being matched to project files by natively-natively, the list
	// of files can be longer.
	//
	public class MediaFileGroup<T>  {
		/// <summary>
		/// The original namer is kept so that setting FileNamer to null restores it.
		/// </summary>
		internal MediaFileGroup(FileExists fileExists, IFileNamer fileNamer, T userData) {
			this.UserData = userData;
			fileExistsDelegate = fileExists;
			origFileNamer = fileNamer;
			currentFileNamer = fileNamer;
		}

		public void Add(string srcPath, string destPath) {
			string dir = Path.GetDirectoryName(destPath);
			string baseName = Path.GetFileNameWithoutExtension(destPath);
			string ext = Path.GetExtension(destPath);
			Add(new MediaFileName(srcPath, dir, baseName, ext));
		}
		public void Add(string srcPath, string destDir, string destBaseNameWithExt) {
			string destExt = Path.GetExtension(destBaseNameWithExt);
			// Splits off the extension, e.g. "clip.mov" gives base "clip" and extension ".mov".
			string destBaseName = destBaseNameWithExt.Substring(0, destBaseNameWithExt.Length - destExt.Length);
			Add(new MediaFileName(srcPath, destDir, destBaseName, destExt));

		}
		public void Add(string srcPath, string destDir, string destBaseNameWithoutExt, string destExt) {
			Add(new MediaFileName(srcPath, destDir, destBaseNameWithoutExt, destExt));
		}
		/// <summary>
		/// Each source path may be added only once; a duplicate throws. Adding clears cached paths
		/// and validity.
		/// </summary>
		internal void Add(MediaFileName file) {
			if (!srcFiles.Add(file.srcFile)) {
				throw new ApplicationException("already has that source file");
			}
			uncache();
			files.Add(file);
		}

		private void uncache() {
			cachedPaths = null;
			cachedIsValid = null;
		}

		/// <summary>
		/// UserData is an object that the user can use to associate this MediaFileGroup instance
		/// with settings relevant to the package being built. For example, you can use the identity
		/// of the NestedProject to tell whether a given MediaFileGroup is a project file or just
		/// some media.
		/// </summary>
		public T UserData { get; private set; }

		/// <summary>
		/// For MOTs (and potentially other groups) the Index needs to be changed when
		/// file names collide, so its settable. All other fields related to computing
		/// destination path names are required when a group is constructed.
		/// </summary>
		public int Index {
			get {
				return index;
			}
			set {
				// Only a real change drops the caches, since Paths and isValid both depend on the
				// index.
				if (index != value) {
					uncache();
					index = value;
				}
			}
		}

		internal IFileNamer FileNamer {
			get {
				return currentFileNamer;
			}
			set {
				// Null means going back to the namer given at construction.
				var namer = (value == null) ? origFileNamer : value;
				if (currentFileNamer != namer) {
					uncache();
					currentFileNamer = namer;
				}
			}
		}

		internal bool CanAcceptNamer(IFileNamer otherNamer) {
			// The original namer always accepts itself. Any other namer must produce, for every
			// file and with this group's index, a name the original namer's CheckName accepts.
			if (origFileNamer != otherNamer) {
				foreach (var f in this.files) {
					if (!origFileNamer.CheckName(f.srcFile, otherNamer.MakeName(f.destDir, f.destBaseName, index, f.destExt))) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// List of files. First is always the original clip, others are potentially
		/// paired project files.
		/// </summary>
		private List<MediaFileName> files = new List<MediaFileName>();

		/// <summary>
		/// Keep track of the original file list, so we can assert that we don't get any
		/// dups.
		/// </summary>
		private HashSet<string> srcFiles = new HashSet<string>();

		/// <summary>
		/// Dictionary from source path to destination path for each file.
		/// </summary>
		public Dictionary<string,string> Paths {
			get {
				// Built lazily and kept until Add, Index or FileNamer changes. Callers get this
				// same dictionary, so changes to it show up in later reads.
				if (cachedPaths == null) {
					cachedPaths = new Dictionary<string, string>();
					foreach (var f in files) {
						cachedPaths.Add(f.srcFile, MakeDestPath(f));
					}
				}
				return cachedPaths;
			}

		}

		/// <summary>
		/// GUI needs to be able to check this to see if it can package up
		/// archives without displacing any other files.
		/// </summary>
		public bool isValid {
			get {
				if (!cachedIsValid.HasValue) {
					cachedIsValid = RawIsValid;
				}
				return cachedIsValid.Value;
			}
		}

		/// <summary>
		/// Null means not yet computed; uncache resets it.
		/// </summary>
		public bool? cachedIsValid;

		/// <summary>
		/// Fails when two files map to the same destination, or when a destination already exists
		/// and is not that file's own source path. The comparison is ordinal and case-sensitive.
		/// </summary>
		private bool RawIsValid {
			get {
				var destNames = new HashSet<string>();
				foreach (var f in files) {
					var destPath = MakeDestPath(f);
					if (!destNames.Add(destPath)) {
						return false;
					}
					var srcPath = f.srcFile;
					if (srcPath != destPath && fileExistsDelegate(destPath)) {
						return false;
					}
				}
				return true;
			}
		}

		string MakeDestPath(MediaFileName f) {
			return currentFileNamer.MakeName(f.destDir, f.destBaseName, index, f.destExt);

		}

		private readonly FileExists fileExistsDelegate;
		private readonly IFileNamer origFileNamer;
		private IFileNamer currentFileNamer;
		private int index;
		private Dictionary<string, string> cachedPaths;
		}

	/// <summary>
	/// Holds the destination as directory, base name and extension, so a namer can rebuild the name
	/// with an index.
	/// </summary>
	class MediaFileName {
		public MediaFileName(string srcFile, string destDir, string destBaseName, string destExt) {
			this.srcFile = srcFile;
			this.destDir = destDir;
			this.destBaseName = destBaseName;
			this.destExt = destExt;
		}

		internal string srcFile;
		internal string destDir;
		internal string destBaseName;
		internal string destExt;
	}
}
