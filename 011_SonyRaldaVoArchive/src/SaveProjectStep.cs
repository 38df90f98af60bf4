/*
 * Saves the working copy of a project to its archive path and disposes that copy, even when the
 * save fails. If no new path is set, it is looked up in the namer by the old path.
 */
using System;
using System.IO;

namespace Sony.RaldaVo.Archive
{
	public class SaveProjectStep :
		SinglethreadStep
	{
		private readonly SaveProject m_project;

		public SaveProjectStep(SaveProject sp, string newPath) {
			m_project = sp;
			m_text = string.Format(LocalizedStrings.Label_Progress_Saving, Path.GetFileName(newPath));
			DoWork += new Worker(SaveProjectStep_DoWork);
		}

		private void SaveProjectStep_DoWork() {
			try {
				// Set before the attempt, so it stays true even if saving throws.
				m_project.saved = true;
				String oldPath = m_project.oldPath;
				String newPath = m_project.newPath;
				// Without newPath the target comes from Namer.Paths keyed by oldPath; with both
				// null there is nothing to look up.
				if (newPath == null) {
					if (oldPath == null) {
						throw new ApplicationException("Failed to save project, unexpectedly");
					}
					lock (Steps.Namer) {
						newPath = Steps.Namer.Paths[oldPath];
						Steps.Namer.MarkCustomCopyFileDone(oldPath);
					}
				}
				// Ends the undo block that AnalyzeProject opened on this copy before saving.
				if (m_project.undo != null) {
					m_project.undo.Dispose();
					m_project.undo = null;
				}
				if (! m_project.project.SaveProject(newPath)) {
					throw new ApplicationException("Failed to save project " + oldPath + " to " + newPath);
				}
				Steps.Logger.AddLogEntry("Saved project " + oldPath);
				Steps.Logger.AddLogEntry("\tto " + newPath);
			} finally {
				if (m_project.project != null) {
					m_project.project.Dispose();
					m_project.project = null;
				}
			}
		}
	}
}
