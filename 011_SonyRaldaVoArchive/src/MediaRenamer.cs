using System;
using System.IO;
using System.Collections.Generic;
using Sony.Vegas;

namespace Sony.RaldaVo.Archive
{
	/// <summary>
	/// Holds groups of old-to-new media paths and renames them so every destination is unique.
	/// </summary>
	public class MediaRenamer<T>
	{
		List<MediaFileGroup<T>> groups = new List<MediaFileGroup<T>>();
		public FileExists FileExistsDelegate { get; set; }

		public MediaRenamer()
		{
			FileExistsDelegate = new FileExists(File.Exists);
		}
		
		public MediaFileGroup<T> AddGroup(T userData) {
			return AddGroup(userData, DefaultFileNamers.Media);
		}
		
		public MediaFileGroup<T> AddGroup(T userData, IFileNamer fileNamer) {
			MediaFileGroup<T> ret = new MediaFileGroup<T>(FileExistsDelegate, fileNamer, userData);
			groups.Add(ret);
			return ret;
		}
		
		/// <summary>
		/// Returns a copy, so callers cannot add or remove groups.
		/// </summary>
		public List<MediaFileGroup<T>> Groups { get { return new List<MediaFileGroup<T>>(groups); } }
		
		public Dictionary<string, string> Paths {
			get {
				Dictionary<string, string> ret = new Dictionary<string, string>();
				// When groups share an old path, the first group's mapping wins.
				foreach (MediaFileGroup<T> group in groups)
					foreach (KeyValuePair<string, string> pair in group.Paths)
						if (!ret.ContainsKey(pair.Key))
							ret.Add(pair.Key, pair.Value);
				return ret;
			}
		}
		
		/// <summary>
		/// Valid means every group is valid, each old path maps to one new path, and no two old
		/// paths share a new path.
		/// </summary>
		public bool IsValid
		{
			get {
				Dictionary<string, string> donePaths = new Dictionary<string, string>();
				Dictionary<string, string> destPaths = new Dictionary<string, string>();
				
				foreach (MediaFileGroup<T> group in groups) {
					if (!group.isValid)
						return false;
					
					foreach (KeyValuePair<string, string> pair in group.Paths) {
						string oldPath = pair.Key;
						string newPath = pair.Value;
						
						string finalPath = donePaths.ContainsKey(oldPath) ? donePaths[oldPath] : null;
						if (finalPath == null) {
							donePaths.Add(oldPath, newPath);
							// If the same dest path is being mapped from multiple orig dest, then that's bad
							if (destPaths.ContainsKey(newPath)) {
								// But we might be mapping from and to the same place by accident
								string othersFinal = destPaths[newPath];
								if (othersFinal == oldPath)
									throw new ApplicationException("unexpected");
								
								return false;
							}
							
							destPaths.Add(newPath, oldPath);
						}
						// One orig path being mapped to multiple dest paths is bad
						else if (newPath != finalPath) {
							return false;
						}
					}
				}
				
				return true;
			}
		}
		
		/// <summary>
		/// Resets every group to its original naming. Groups that overlap are merged, and each
		/// merged set is retried with higher indices until it is valid and clear of names already
		/// taken.
		/// </summary>
		public void MakeValid() {
			List<SuperGroup<T>> supers = new List<SuperGroup<T>>();
			
			foreach (MediaFileGroup<T> group in groups) {
				// Try the original naming first
				group.FileNamer = null;
				
				// At the start, each group belongs to its own super
				SuperGroup<T> super = new SuperGroup<T>();
				super.groups.Add(group);
				supers.Add(super);
			}
			
			// Join up supers whose groups overlap
			bool merged;
			do {
				merged = false;
				for (int i = 0; i < supers.Count - 1; i++)
					for (int j = i + 1; j < supers.Count; j++)
						if (supers[i].Overlaps(supers[j])) {
							supers[i].groups.AddRange(supers[j].groups);
							supers.RemoveAt(j);
							merged = true;
							// RemoveAt shifts later entries, so the scan restarts. Merging repeats
							// until a full pass merges nothing, which also catches overlaps
							// reached through another group.
							break;
						}
			} while (merged);
			
			HashSet<string> destSet = new HashSet<string>();
			
			foreach (SuperGroup<T> super in supers) {
				// At most 10000 indices are tried. If none fits, the last one is kept and the
				// final IsValid check throws.
				int max_index = super.Index + 10000;
				
				// Try until we run out of potential indices
				while (super.Index < max_index) {
					super.FixNamers();
					
					// Pick this one if it has no internal overlap and doesn't overlap with the dest so far
					if (super.IsValid)
						if (!super.HasDestOverlap(destSet))
							break;
						
					// No dice, so skip ahead to the next index
					super.Index += 1;
				}
				
				// And move this super's dests into the running total
				foreach (MediaFileGroup<T> group in super.groups)
					destSet.UnionWith(group.Paths.Values);
			}
			
			if (!this.IsValid)
				throw new ApplicationException("Failed to make a valid set of filenames");
		}
	}
}
