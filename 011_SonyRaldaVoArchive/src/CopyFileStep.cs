/*
 * Copies one file on a ProgressWorker, reporting bytes transferred as progress and logging the
 * result. The source size read in the constructor sets ProgressMax. A failed copy is logged, and
 * it aborts all steps only when IsFailureTolerable has been set to false.
 */
using System;
using System.IO;

namespace Sony.RaldaVo.Archive
{
	public class CopyFileStep :
		MultithreadStep
	{
		private readonly string m_oldPath;
		private readonly string m_newPath;
		private long m_oldFilesize;

		public CopyFileStep(string oldPath, string newPath) {
			m_oldPath = oldPath;
			m_newPath = newPath;
			IsFailureTolerable = true;
			m_worker.ProgressText = string.Format(LocalizedStrings.Label_Progress_Copying, Path.GetFileName(m_oldPath));
			// If the source is missing or unreadable, ProgressMax is left unset and the failure
			// surfaces when the copy runs.
			try {
				m_oldFilesize = new FileInfo(m_oldPath).Length;
				m_worker.ProgressMax = m_oldFilesize;
			} catch (Exception) {
				// Media no longer exists or no read access.
			}
			m_worker.DoWork += new Sony.Vegas.ProgressEventHandler(CopyFileStep_DoWork);
		}

		public bool IsFailureTolerable { get; set; }
		
		private void CopyFileStep_DoWork(object worker, Sony.Vegas.ProgressEventArgs args) {
			try {
				if (Steps.IsCancelled()) { return; }
				FileRoutines.CopyFile(new FileInfo(m_oldPath), new FileInfo(m_newPath), CopyFileOptions.All, this.CopyFileExCallback);
				Steps.Logger.AddLogEntry("Copied " + m_oldPath);
				Steps.Logger.AddLogEntry("\tto " + m_newPath);
				// Forces the bar to full after success, whatever count the last callback reported.
				m_worker.Progress = m_worker.ProgressMax;
			} catch (Exception) {
				Steps.Logger.AddLogEntry("Failed to copy " + m_oldPath + " to " + m_newPath);
				if (! IsFailureTolerable) { Steps.Abort(); }
			}
		}

		private CopyFileCallbackAction CopyFileExCallback(
		  FileInfo source, 
		  FileInfo destination, 
		  object state, 
		  long totalFileSize, 
		  long totalBytesTransferred) {
			m_worker.Progress = totalBytesTransferred;
			// Checked on each callback, so cancelling can stop a long copy midway.
			if (Steps.IsCancelled()) { return CopyFileCallbackAction.Cancel; }
			return CopyFileCallbackAction.Continue;
		}
	}
}
