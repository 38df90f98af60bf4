namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Contains information about a folder including the path,
	/// the image index for the folder icon, and the number of
	/// files with the same extension found in the folder.
	/// </summary>
	public class FolderInfo
	{
		private string m_path;
		private int m_index;
		private int m_totalFileCount;
		private int m_scannedFileCount;
		private int m_newFileCount;
		private int m_updatedFileCount;
		/// <summary>
		/// Every field is read and written under lock(this) except m_path and m_index, which Path
		/// and ImageIndex expose without locking.
		/// </summary>
		private ScanningPhaseEnum m_phase;

		public enum ScanningPhaseEnum
		{
			Idle = 0,
			FindingFiles = 1,
			AddingOrUpdatingFiles = 2,
		}

		/// <summary>
		/// Constructs a new instance of this object.
		/// </summary>
		/// <param name="path">The path of the folder.</param>
		/// <param name="imageIndex">The index into the ImageList for the folder icon.
		/// </param>
		public FolderInfo(string path, int imageIndex)
		{
			m_phase = ScanningPhaseEnum.Idle;
			m_path = path;
			m_index = imageIndex;
			m_totalFileCount = 0;
			m_scannedFileCount = 0;
			m_newFileCount = 0;
			m_updatedFileCount = 0;
		}

		/// <summary>
		/// Gets or sets the scanning phase for the folder
		/// </summary>
		public ScanningPhaseEnum ScanningPhase
		{
			get
			{
				ScanningPhaseEnum retVal;
				// The lock lets the UI thread read the phase while the scan worker changes it.
				lock (this)
				{
					retVal = m_phase;
				}
				return retVal;
			}
			set
			{
				lock (this)
				{
					m_phase = value;
				}
			}
		}

		/// <summary>
		/// This function is called by the ScanFolderWorker right before it starts scanning 
		/// a new folder.
		/// </summary>
		public void ResetForNewScan()
		{
			// All counters and the phase are reset under one lock, so no reader can see totals
			// from the old scan mixed with totals from the new one.
			lock (this)
			{
				m_totalFileCount = 0;
				m_newFileCount = 0;
				m_updatedFileCount = 0;
				m_scannedFileCount = 0;
				m_phase = ScanningPhaseEnum.Idle;
			}
		}

		/// <summary>
		/// This function is called by the ScanFolderWorker when a file has been scanned, so that
		/// progress bar for the folder may be updated appropriately.
		/// </summary>
		/// <param name="newFileDelta">The number of new files to add to the previously calculated one.  This can
		/// be 0, 1, or -1.  -1 indicates a file has been deleted.</param>
		/// <param name="updatedFileDelta">The number of updated files to add to the previously calculated one.  This can
		/// be 0, 1, or -1.  -1 indicates a file has been deleted.</param>
		public void AdjustProgress(int newFileDelta, int updatedFileDelta)
		{
			// The scanned count goes up by one for every call, deleted files included. Example:
			// calls with (1,0), (0,1) and (-1,0) give scanned 3, new 0, updated 1.
			lock (this)
			{
				m_newFileCount += newFileDelta;
				m_updatedFileCount += updatedFileDelta;
				m_scannedFileCount++;	// always increase the scanned file count
			}
		}

		/// <summary>
		/// Gets or sets the total number of files in this folder.
		/// </summary>
		public int TotalFiles
		{
			get
			{
				int retVal;
				lock (this)
				{
					retVal = m_totalFileCount;
				}
				return retVal;
			}
			// Only the total count is settable, because it is known only after the FindingFiles
			// phase. The other counters grow only through AdjustProgress.
			set
			{
				lock (this)
				{
					m_totalFileCount = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of files that have been scanned in this folder.
		/// </summary>
		public int ScannedFiles
		{
			get
			{
				int retVal;
				lock (this)
				{
					retVal = m_scannedFileCount;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets number of files that have been updated in this folder.
		/// </summary>
		public int UpdatedFiles
		{
			get
			{
				int retVal;
				lock (this)
				{
					retVal = m_updatedFileCount;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets number of new files that have been added to this folder.
		/// </summary>
		public int NewFiles
		{
			get
			{
				int retVal;
				lock (this)
				{
					retVal = m_newFileCount;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Gets or sets the path of the folder.
		/// </summary>
		public string Path
		{ 
			get { return m_path; } 
			set { m_path = value;}
		}
			
		/// <summary>
		/// Gets or sets the image index for the folder.
		/// </summary>
		public int ImageIndex
		{
			get { return m_index; }
			set { m_index = value; }
		}
	} // class FolderInfo
} // namespace Sony.RaldaVo.MediaMgr
