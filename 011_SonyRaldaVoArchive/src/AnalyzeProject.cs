/*
 * Prepares one project for archiving: it registers a root project with the shared namer, or takes
 * an already registered nested project, then queues the steps that work on that project and opens
 * a working copy of it. A root project is cloned from the open project, while a nested one is read
 * from its media, and each copy gets an undo block. The queued AnalyzeMediaPool reads sp.project,
 * which only OpenProject sets.
 */
using System.IO;

using Sony.Vegas;

namespace Sony.RaldaVo.Archive
{
	public class AnalyzeProject :
		SinglethreadStep
	{
		private Project m_rootProject;
		private string m_rootOldFile;
		private string m_rootNewFile;
		private SaveProject m_nestedProject;
		/// <summary>
		/// These defaults can be replaced through the setters below; they are only passed on to the
		/// AnalyzeMediaPool step queued in DoWork.
		/// </summary>
		private IFileNamer m_mediaFileNamer = DefaultFileNamers.Media;
		private IFileNamer m_imseqFileNamer = DefaultFileNamers.ImageSequence;
		
		/// <summary>
		/// Both public constructors chain here, so each instance has exactly one DoWork handler.
		/// </summary>
		private AnalyzeProject() {
			DoWork += AnalyzeProject_DoWork;
		}

		public AnalyzeProject(Project rootProject, string newFile) : this() {
			m_rootProject = rootProject;
			m_rootOldFile = rootProject.FilePath;
			m_rootNewFile = newFile;
			m_text = string.Format(LocalizedStrings.Label_Progress_Analyzing, Path.GetFileName(m_rootOldFile));
		}

		/// <summary>
		/// m_rootProject stays null here, which makes DoWork use this already registered project
		/// instead of registering a root.
		/// </summary>
		public AnalyzeProject(SaveProject nestedProject) : this() {
			m_nestedProject = nestedProject;
			m_text = string.Format(LocalizedStrings.Label_Progress_Analyzing, Path.GetFileName(m_nestedProject.oldPath));
		}

		public IFileNamer MediaFileNamer {
			set { m_mediaFileNamer = value; }
		}

		public IFileNamer ImageSequenceFileNamer {
			set { m_imseqFileNamer = value; }
		}

		private void AnalyzeProject_DoWork() {
			SaveProject sp;
			// Steps.Namer is shared by concurrent steps, so registration happens under its lock.
			lock (Steps.Namer) {
				if (m_rootProject != null) {
					sp = Steps.Namer.RegisterRootProject(m_rootProject, m_rootOldFile, m_rootNewFile);
				} else {
					sp = m_nestedProject;
				}
			}
			if (Steps.IsCancelled()) { return; }
			// The clean-up steps are queued ahead of AnalyzeMediaPool.
			if (Steps.Choices.ExcludeUnusedMedia) {
				Steps.Queue(new RemoveTakes(sp));
				Steps.Queue(new PurgePool(sp));
			}
			Steps.Queue(new AnalyzeMediaPool(sp, m_mediaFileNamer, m_imseqFileNamer));
			if (Steps.IsCancelled()) { return; }
			OpenProject(sp);
		}


		private void OpenProject(SaveProject saveProj) {
			var callback = new ProgmanCallback(this);
			// A root project has origProject set; a nested one is read from its nestedMedia.
			if (saveProj.origProject != null) {
				saveProj.project = saveProj.origProject.CloneProject(null, callback);
			} else {
				saveProj.project = saveProj.nestedMedia.ReadProject(callback);
			}
			saveProj.undo = new UndoBlock(saveProj.project, "Archiving Vegas project");
		}

		/// <summary>
		/// Passes progress percentages on to UpdatePercent, which raises a status update only while
		/// the step is running.
		/// </summary>
		private class ProgmanCallback :
			IProgressCallback
		{
			private readonly AnalyzeProject step;

			internal ProgmanCallback(AnalyzeProject step) {
				this.step = step;
			}
			public void UpdatePercentComplete(int percentComplete) {
				this.step.UpdatePercent(percentComplete);
			}
		}
	}
}
