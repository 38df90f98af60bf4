/*
 * Keeps, beside the media renaming inherited from MediaRenamer<Replacement>, the bookkeeping for
 * an archive: projects to save, files needing a custom copy, removed media and metadata files to
 * update. Root and nested projects are registered once each by old path and linked with
 * MarkChildProject, and SortProjectGraph then returns them children-first. Nested project files
 * enter the custom-copy set on registration and leave it only through MarkCustomCopyFileDone.
 * LogResults reports whatever is still left over, and Dispose releases each project's undo and
 * project objects.
 */
using System;
using System.Collections.Generic;
using Sony.Vegas;

namespace Sony.RaldaVo.Archive
{
	public class ProjectMediaRenamer : MediaRenamer<Replacement>, IDisposable
	{
		// Media that we don't want to copy
		private HashSet<string> removedMedia = new HashSet<string>();
		public HashSet<string> RemovedMedia { get { return removedMedia; } }

		// Projects registered for saving, checked after the namers are done working
		private List<SaveProject> projects = new List<SaveProject>();
		
		// Custom project files that we can't just copy directly
		private HashSet<string> customCopyFiles = new HashSet<string>();
		
		// Metadata spreadsheets with media locations in them
		private List<MetadataFile> metadataFilesToFix = new List<MetadataFile>();
		public List<MetadataFile> MetadataFiles { get { return metadataFilesToFix; } }
	
		/// <summary>
		/// Each release sits in its own try, so a failure on one object does not stop the rest.
		/// Nulling the fields makes a second Dispose skip objects already released.
		/// </summary>
		public void Dispose() {
			foreach (SaveProject sp in projects) {
				try {
					if (sp.undo != null) {
						sp.undo.Dispose();
						sp.undo = null;
					}
				}
				catch (Exception) {}
				try {
					if (sp.project != null) {
						sp.project.Dispose();
						sp.project = null;
					}
				}
				catch (Exception) {}
			}
		}
		
		public SaveProject RegisterRootProject(Project rootProject, string oldFileName, string newFileName)
		{
			// Duplicates are found by a linear scan with case-sensitive comparison of old paths,
			// so two spellings of one file both pass.
			foreach (SaveProject sp in projects)
				if (sp.oldPath == oldFileName)
					throw new ApplicationException("Attempt to add the same project twice");
			
			SaveProject ret = new SaveProject {
				oldPath = oldFileName,
				newPath = newFileName,
				origProject = rootProject,
			};
			projects.Add(ret);
			
			return ret;
		}
		
		public SaveProject RegisterNestedProject(NestedProject nested) {
			foreach (SaveProject sp in projects)
				if (sp.oldPath == nested.FilePath)
					throw new ApplicationException("Attempt to add the same nested project twice");
			
			// newPath stays null for nested projects; nothing here assigns their destination.
			SaveProject ret = new SaveProject {
				oldPath = nested.FilePath,
				newPath = null,
				nestedMedia = nested,
			};
			projects.Add(ret);
			// The file stays in this set, and LogResults reports it as a failed copy, until
			// MarkCustomCopyFileDone removes it.
			customCopyFiles.Add(ret.oldPath);
			
			return ret;
		}
		
		public void RegisterMetadataFile(MetadataFile metadataFile) {
			metadataFilesToFix.Add(metadataFile);
		}
		
		public SaveProject FindProjectForPath(string path)
		{
			foreach (SaveProject sp in projects)
				if (sp.oldPath == path)
					return sp;
			return null;
		}
		
		public bool IsCustomCopyFile(string path) { return customCopyFiles.Contains(path); }
		
		public void MarkChildProject(SaveProject parent, SaveProject child) {
			// Children are deduplicated by old path, so marking the same pair twice adds nothing.
			foreach (SaveProject have in parent.children)
				if (have.oldPath == child.oldPath)
					return;
			parent.children.Add(child);
		}
		
		/// <summary>
		/// This is a depth-first post-order walk over all registered projects. For example, root A
		/// with child B yields [B, A], so a parent comes after the projects it contains. Each old
		/// path appears only once.
		/// </summary>
		public SaveProject[] SortProjectGraph() {
			List<SaveProject> ret = new List<SaveProject>();
			HashSet<string> seen = new HashSet<string>();
			
			foreach (SaveProject sp in projects)
				SortProjectGraph_One(ret, seen, sp);
			
			return ret.ToArray();
		}
		
		void SortProjectGraph_One(List<SaveProject> ret, HashSet<string> seen, SaveProject sp) {
			// The path is marked seen before recursing, so a cycle ends the walk instead of
			// looping. Inside a cycle, though, the order is not strictly children-first.
			if (seen.Add(sp.oldPath)) {
				foreach (SaveProject child in sp.children)
					SortProjectGraph_One(ret, seen, child);
				
				ret.Add(sp);
			}
		}
		
		public void LogResults(ArchiveLogger logger) {
			if (removedMedia.Count > 0) {
				logger.AddLogEntry("Removed unused media from the project:");
				
				foreach (string path in removedMedia)
					logger.AddLogEntry("    removed " + path);
			}
			
			if (customCopyFiles.Count > 0)
				logger.AddLogEntry("Unexpectedly failed to copy file: " + string.Join(", ", customCopyFiles));
		
			foreach (SaveProject sp in projects)
				if (!sp.saved)
					logger.AddLogEntry("Unexpectedly failed to save project: " + sp.oldPath);
			
		    // Each group's Replacement carries an applied flag; any group still unset is reported
		    // by its old path.
		    foreach (MediaFileGroup<Replacement> megr in Groups)
		        if (!megr.UserData.applied)
					logger.AddLogEntry("Unexpectedly failed to replace media in project: " + megr.UserData.oldPath);
		}
		
		public void MarkCustomCopyFileDone(string path) {
			customCopyFiles.Remove(path);
		}
	}
	
	public class MetadataFile {
		public string OldMetaPath { get; private set; }
		public string OldMediaPath { get; private set; }

		public MetadataFile(string oldMetaPath, string oldMediaPath) {
			OldMetaPath = oldMetaPath;
			OldMediaPath = oldMediaPath;
		}
	}
}
