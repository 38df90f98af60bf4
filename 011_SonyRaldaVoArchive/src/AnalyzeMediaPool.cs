using System;
using System.Collections.Generic;
using System.IO;

using System.Text.RegularExpressions;

using Sony.Vegas;

namespace Sony.RaldaVo.Archive
{
	/// <summary>
	/// Walks one project's media pool, picks the files to archive for each media and registers them
	/// with the shared namer as groups; nested projects get their own analysis step.
	/// </summary>
	public class AnalyzeMediaPool :
		SinglethreadStep
	{
		private SaveProject m_project;
		private IFileNamer m_mediaFileNamer;
		private IFileNamer m_imseqFileNamer;

		public AnalyzeMediaPool(SaveProject sp, IFileNamer mediaFileNamer, IFileNamer imseqFileNamer) {
			m_mediaFileNamer = mediaFileNamer;
			m_imseqFileNamer = imseqFileNamer;
			m_project = sp;
			m_text = string.Format(LocalizedStrings.Label_Progress_Analyzing, Path.GetFileName(sp.oldPath));
			DoWork += AnalyzeMediaPool_DoWork;
		}

		private void AnalyzeMediaPool_DoWork() {
			MediaPool mediaPool = m_project.project.MediaPool;
			// All archived files go under the folder of the chosen archive project file.
			String outDir = Path.GetDirectoryName(Steps.Choices.ProjectFile);
			foreach (Media m in mediaPool) {
				// Assumption: offline media are ignorable.
				if (m.IsOffline()) {
					Steps.Logger.AddLogEntry("Ignored offline media " + m.FilePath);
					continue;
				}

				string mediaPath = m.FilePath;
				Replacement offlineFile = null;
				IFileNamer namer = m_mediaFileNamer;
				// Image sequences use their own namer; without IncludeMedia, offlineFile stays
				// null and nothing is archived for them.
				if (m.IsImageSequence()) {
					// Assumption: generated files are ignorable.
					if (Steps.Choices.IncludeMedia) {
						ImageSequence i = (ImageSequence) m;
						String[] expanded = i.ImageFilePaths;
						// It has only 1 file path at the media pool stage.
						offlineFile = new Replacement(m_project.project, expanded[0], m); 
						namer = m_imseqFileNamer;
					}
				} else if (m.IsGenerated() || m.IsSubclip()) {
					continue;
				} else {
					NestedProject nestedProj = m as NestedProject;
					if (nestedProj == null) {
						if (Steps.Choices.IncludeMedia) {
							offlineFile = new Replacement(m_project.project, mediaPath, m);
						}
					} else {
						// Spawn a threaded Project step to analyze this nested mediaPool.
						// Also, compute pathname of archived nested file.
						if (Steps.Choices.IncludeNested) {
							SaveProject nestedProject = null;
							// Lookup and registration share one lock, so a nested project used
							// twice is registered and analyzed only once.
							lock (Steps.Namer) {
								nestedProject = Steps.Namer.FindProjectForPath(mediaPath);
								if (nestedProject == null) {
									nestedProject = Steps.Namer.RegisterNestedProject(nestedProj);
									Steps.Queue(new AnalyzeProject(nestedProject));
								}
								// Don't assume that the parent project is the same.
								Steps.Namer.MarkChildProject(m_project, nestedProject);
							}
							offlineFile = new Replacement(m_project.project, mediaPath, m, nestedProject);
						}
					}
				}
				// Compute pathnames of archived files.
				if (offlineFile != null) {
					MediaFileCollection mediaFiles = m.MediaFiles;
					// Postpone adding the MediaFileGroup until we check for the existence of its files.
					List<MediaFile> olist = new List<MediaFile>();
					foreach (MediaFile mf in mediaFiles) {
						// Missing proxies are simply left out.
						if (Steps.Choices.IncludeProxy || ! mf.IsProxy) {
							// Yikes! There exists a test project where missing() returns false
							// for a subset of missing files and true for the rest. Thus, we
							// have to handle a false value here, too.
							if (!File.Exists(mf.FilePath)) {
								// There can be Media.MediaFiles that do not exist, e.g. proxy.
								if (mf.IsProxy) {
									continue;
								} else {
									Steps.Logger.AddLogEntry("Unexpected missing file, skipping copy: " + mf.FilePath);
									// A missing non-proxy file drops the whole group, so none of
									// this media's files are copied.
									olist.Clear();
									break;
								}
							}
							olist.Add(mf);

							if (mf.Type == MediaFileType.AuxiliaryData) {
								lock (Steps.Namer) {
									Steps.Namer.RegisterMetadataFile(new MetadataFile(mf.FilePath, mediaPath));
								}
							}
						}
					}
					// The group is added only after every file has been checked, so a dropped
					// media leaves no empty group behind.
					if (olist.Count > 0) {
						lock (Steps.Namer) {
							MediaFileGroup<Replacement> mfg = Steps.Namer.AddGroup(offlineFile, namer);
							foreach (MediaFile mf in olist) {
								AddToGroup(mfg, outDir, mf);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Splits the file name into a base and an extension for the namer. For example, a pattern
		/// ending in "{2}.sfk" with the file "clip.wav.sfk" gives the base "clip" and the extension
		/// ".wav.sfk".
		/// </summary>
		private void AddToGroup(MediaFileGroup<Replacement> group,
				String outDir, MediaFile mf) {
			var path = mf.FilePath;
			var name = mf.PathPattern;
			// Some VEG files have path names that end in more than one
			// {2}, so the extension part after the pattern is handled separately.
			Match match = Regex.Match(name, @"\{2\}(\.[^\/{}]+)$");
			if (match.Success) {
				var filename = Path.GetFileName(path);
				string extPart = match.Groups[1].Value;
				if (filename.EndsWith(extPart)) {
					filename = filename.Substring(0, filename.Length - extPart.Length);
					string ext = Path.GetExtension(filename);
					filename = filename.Substring(0, filename.Length - ext.Length);
					group.Add(path, outDir, filename, ext + extPart);
				}
				else
				{
					Steps.Logger.AddLogEntry("Unexpected media file that does not match its own pattern: " + mf.PathPattern + " vs. " + filename);
					// On a mismatch, the whole file name is the base and there is no separate
					// extension.
					group.Add(path, outDir, filename);
				}
			} else {
				group.Add(path, outDir, Path.GetFileName(path));
			}
		}
	}
}
