/*
 * Copies whole sections of an XDCAM disc into a local folder that keeps the disc's Clip, Edit and
 * Sub layout: disc metadata, clip metadata, edit lists, proxies and clips, chosen by
 * TransferFlags. DoWork first calls EstimateProgressMax, which both sums the expected bytes and
 * fills the file-name arrays that the Copy methods iterate, so it must run first. The copies then
 * run in a fixed order with metadata before media, and each stops when cancel is requested. Every
 * transfer reports through one callback that turns bytes into a 0 to 100 percentage and flags each
 * local file as it completes.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.Windows.Forms;
	using System.Resources;
	using System.ComponentModel;
	using System.Runtime.InteropServices;
	
	using System.IO;
	
	using Sony.Vegas;

	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Kernel.Threading;
	

public class DiscTransferWorker : ProgManWorkerBase
{
	/// <summary>
	/// DirectAccess selects a local-path manager; otherwise an FTP object is created from the
	/// location's address and credentials.
	/// </summary>
	public DiscTransferWorker(
		Controller c,
		DiscLocation discLocation, String localPath, TransferFlags flags
		)
	{
		m_discLocation = discLocation;
		m_localPath = localPath;
		m_flags = flags;

		if (m_discLocation.DirectAccess)
		{
			m_transferMgr = new DirectTransferMgr(m_discLocation.DirectPath);
		}
		else
		{
			IFtpXDCAM ftp;
			c.GeneralHost.CreateXDCAMFtpObject(
				m_discLocation.FtpAddress,
				m_discLocation.FtpUsername,
				m_discLocation.FtpPassword, 
				out ftp
				);
			m_transferMgr = new FtpFileTransferMgr(ftp);
		}
	}
	
	
	/// <summary>
	/// Values combine as bits. UseExistingFilesWhenPossible only affects ClipProxies and Clips.
	/// </summary>
	[FlagsAttribute]
	public enum TransferFlags
	{
		None = 0,
		DiscMeta = 1,
		ClipMeta = 2,
		Clips = 4,
		ClipProxies = 8,
		EditLists = 16,
		UseExistingFilesWhenPossible = 32
	}
	
	protected override WorkerCompleteEventArgs DoWork(Object genericArg)
	{
		try
		{
			// Format read once per run and filled by the callback with the current file name and
			// the byte-count text.
			m_transferProgressFormat = ResourceFactory.GetInstance().GetString(
				"discTransferProgressWithArgs"
				);
		
			if (! IsCancelRequested())
			{
				m_callbackDelegate = new TransferProgressCallback(IFileTransferMgr_TransferProgress);
				m_progress = new DiscTransferWorkerProgressEventArgs();

				EstimateProgressMax();
								
				if (! IsCancelRequested() && (m_flags & TransferFlags.DiscMeta) != 0)
				{
					CopyDiscMeta();
				}
				
				if (! IsCancelRequested() && (m_flags & TransferFlags.ClipMeta) != 0)
				{
					CopyClipMeta();
				}
				
				if (! IsCancelRequested() && (m_flags & TransferFlags.EditLists) != 0)
				{
					CopyEditLists();
				}

				if (! IsCancelRequested() && (m_flags & TransferFlags.ClipProxies) != 0)
				{
					CopyClipProxies();
				}
				
				if (! IsCancelRequested() && (m_flags & TransferFlags.Clips) != 0)
				{
					CopyClips();
				}
			}
			
			// Carries only the cancel state. Exceptions from transfers propagate out of DoWork
			// after finally has disposed the manager.
			WorkerCompleteEventArgs complete = new WorkerCompleteEventArgs((Exception)null);
			complete.WasCanceled = IsCancelRequested();
			return complete;
		}
		finally
		{
			m_transferMgr.Dispose();
			m_transferMgr = null;
		}
	}
	
	/// <summary>
	/// A missing DISCMETA.XML throws here. For the three optional files, IOException is ignored.
	/// When UseExistingFilesWhenPossible is set, files already present locally are left out of the
	/// total, just as the Copy methods skip them. The total therefore counts only the bytes that
	/// are expected to move.
	/// </summary>
	private void EstimateProgressMax()
	{
		long estimatedTotalBytes = 0;
		
		if (! IsCancelRequested() && (m_flags & TransferFlags.DiscMeta) != 0)
		{
			estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes("DISCMETA.XML");

			//
			// These guys may not exist
			//
			try
			{
				estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes("INDEX.XML");
			}
			catch (IOException)
			{
			}
			
			try
			{
				estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes("MEDIAPRO.XML");
			}
			catch (IOException)
			{
			}
			
			try
			{
				estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes("ALIAS.XML");
			}
			catch (IOException)
			{
			}
		}
			
		if (! IsCancelRequested() && (m_flags & TransferFlags.ClipMeta) != 0)
		{
			// Clip metadata and clips share the Clip folder and are told apart by pattern:
			// "*M01.XML" against "*.MXF".
			m_clipMetaFileNames = 
				m_transferMgr.EnumDirectoryFiles("Clip", "*M01.XML")
				;
				
			for (int i = 0; ! IsCancelRequested() && i < m_clipMetaFileNames.Length; i ++)
			{
				String sourceClipMetaPath = Path.Combine("Clip", m_clipMetaFileNames[i]);
					
				estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes(sourceClipMetaPath);
			}
		}
		
		if (! IsCancelRequested() && (m_flags & TransferFlags.EditLists) != 0)
		{
			m_editListFileNames =
				m_transferMgr.EnumDirectoryFiles("Edit", "*.*")
				;
				
			for (int i = 0; ! IsCancelRequested() && i < m_editListFileNames.Length; i ++)
			{
				String sourceClipMetaPath = Path.Combine("Edit", m_editListFileNames[i]);
					
				estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes(sourceClipMetaPath);
			}
		}
		
		if (! IsCancelRequested() && (m_flags & TransferFlags.ClipProxies) != 0)
		{
			String localSubDir = Path.Combine(m_localPath, "Sub");
			
			m_clipProxyFileNames = 
				m_transferMgr.EnumDirectoryFiles("Sub", "*.MXF")
				;
				
			for (int i = 0; ! IsCancelRequested() && i < m_clipProxyFileNames.Length; i ++)
			{
				String sourceClipProxyPath =
					Path.Combine("Sub", m_clipProxyFileNames[i]);
					
				String localClipProxyPath =
					Path.Combine(localSubDir, m_clipProxyFileNames[i]);
					
				if ((m_flags & TransferFlags.UseExistingFilesWhenPossible) == 0 ||
					! File.Exists(localClipProxyPath))
				{
					estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes(sourceClipProxyPath);
				}
			}
		}
		
		if (! IsCancelRequested() && (m_flags & TransferFlags.Clips) != 0)
		{
			String localClipDir = Path.Combine(m_localPath, "Clip");
			
			m_clipFileNames = 
				m_transferMgr.EnumDirectoryFiles("Clip", "*.MXF");
				
			for (int i = 0; ! IsCancelRequested() && i < m_clipFileNames.Length; i ++)
			{
				String sourceClipPath =
					Path.Combine("Clip", m_clipFileNames[i]);
					
				String localClipPath =
					Path.Combine(localClipDir, m_clipFileNames[i]);

				if ((m_flags & TransferFlags.UseExistingFilesWhenPossible) == 0 ||
					! File.Exists(localClipPath))
				{
					estimatedTotalBytes += m_transferMgr.GetFileSizeInBytes(sourceClipPath);
				}
			}
		}

		m_progressTotalBytes = estimatedTotalBytes;
		// Max is fixed at 100 because Value holds a percentage, not bytes.
		m_progress.Max = 100;
	}
	
	/// <summary>
	/// DISCMETA.XML is required, so its failure propagates. Each optional file ignores IOException,
	/// matching the estimate.
	/// </summary>
	private void CopyDiscMeta()
	{
		String localPath = Path.Combine(m_localPath, "DISCMETA.XML");
		m_transferMgr.GetDiscFile(
			"DISCMETA.XML", 
			localPath, 
			m_callbackDelegate
			);

		//
		// These guys may not exist
		//
		try
		{
			localPath = Path.Combine(m_localPath, "INDEX.XML");
			m_transferMgr.GetDiscFile(
				"INDEX.XML",
				localPath,
				m_callbackDelegate
				);
		}
		catch (IOException)
		{
		}
		
		try
		{
			localPath = Path.Combine(m_localPath, "MEDIAPRO.XML");
			m_transferMgr.GetDiscFile(
				"MEDIAPRO.XML",
				localPath,
				m_callbackDelegate
				);
		}
		catch (IOException)
		{
		}
		
		try
		{
			localPath = Path.Combine(m_localPath, "ALIAS.XML");
			m_transferMgr.GetDiscFile(
				"ALIAS.XML",
				localPath,
				m_callbackDelegate
				);
		}
		catch (IOException)
		{
		}
	}
	
	private void CopyClipMeta()
	{
		// The local folder is created first, then each name collected by EstimateProgressMax is
		// fetched.
		String localClipMetaDir = Path.Combine(m_localPath, "Clip");
		FileSystemUtils.CreateDirectoryIfNeeded(localClipMetaDir);
		
		for (int i = 0; ! IsCancelRequested() && i < m_clipMetaFileNames.Length; i ++)
		{
			String sourceClipMetaPath = Path.Combine("Clip", m_clipMetaFileNames[i]);
			String localClipMetaPath = Path.Combine(localClipMetaDir, m_clipMetaFileNames[i]);
				
			m_transferMgr.GetDiscFile(
				sourceClipMetaPath, 
				localClipMetaPath,
				m_callbackDelegate
				);
		}
	}
	
	private void CopyEditLists()
	{
		String localEditDir = Path.Combine(m_localPath, "Edit");
		FileSystemUtils.CreateDirectoryIfNeeded(localEditDir);
		
		for (int i = 0; ! IsCancelRequested() && i < m_editListFileNames.Length; i ++)
		{
			String sourceEditListPath = Path.Combine("Edit", m_editListFileNames[i]);
			String localEditListPath = Path.Combine(localEditDir, m_editListFileNames[i]);
				
			m_transferMgr.GetDiscFile(
				sourceEditListPath,
				localEditListPath,
				m_callbackDelegate
				);
		}
	}
	
	private void CopyClipProxies()
	{
		String localSubDir = Path.Combine(m_localPath, "Sub");
		FileSystemUtils.CreateDirectoryIfNeeded(localSubDir);
		
		for (int i = 0; ! IsCancelRequested() && i < m_clipProxyFileNames.Length; i ++)
		{
			String sourceClipProxyPath = Path.Combine("Sub", m_clipProxyFileNames[i]);
			String localClipProxyPath =
				Path.Combine(localSubDir, m_clipProxyFileNames[i]);
				
			// No transfer happens here. A synthetic event with a null manager and UsedExistingFile
			// tells the callback that this file is complete, so the consumer still learns its
			// local path.
			if ((m_flags & TransferFlags.UseExistingFilesWhenPossible) != 0 && 
				File.Exists(localClipProxyPath))
			{
				TransferProgressEventArgs progress = new TransferProgressEventArgs();
				progress.UsedExistingFile = true;
				progress.LocalFilePath = localClipProxyPath;
				m_callbackDelegate(null, progress);
			}
			else
			{
				m_transferMgr.GetDiscFile(
					sourceClipProxyPath, 
					localClipProxyPath,
					m_callbackDelegate
					);
			}
		}
	}
	
	private void CopyClips()
	{
		String localClipDir = Path.Combine(m_localPath, "Clip");
		FileSystemUtils.CreateDirectoryIfNeeded(localClipDir);
		
		for (int i = 0; ! IsCancelRequested() && i < m_clipFileNames.Length; i ++)
		{
			String sourceClipPath = Path.Combine("Clip", m_clipFileNames[i]);
			String localClipPath =
				Path.Combine(localClipDir, m_clipFileNames[i]);

			if ((m_flags & TransferFlags.UseExistingFilesWhenPossible) != 0 && 
				File.Exists(localClipPath))
			{
				TransferProgressEventArgs progress = new TransferProgressEventArgs();
				progress.UsedExistingFile = true;
				progress.LocalFilePath = localClipPath;
				m_callbackDelegate(null, progress);
			}
			else
			{
				m_transferMgr.GetDiscFile(
					sourceClipPath,
					localClipPath,
					m_callbackDelegate
					);
			}
		}
	}

	/// <summary>
	/// Bytes accumulate across all files of the run. For example, 250 of an estimated 1000 bytes
	/// gives Value 25. With a zero estimate, Value is -1. m_lastLocalFileName keeps the name shown
	/// in Description until that file completes.
	/// </summary>
	private bool IFileTransferMgr_TransferProgress(IFileTransferMgr mgr, TransferProgressEventArgs e)
	{
		if (m_lastLocalFileName == null)
		{
			m_lastLocalFileName = Path.GetFileName(e.LocalFilePath);
		}
		
		m_progressBytes += e.BytesTransferredSinceLastProgress;

		if (m_progressTotalBytes != 0)
		{
			// Multiplying before dividing keeps integer division from truncating small fractions
			// to zero.
			m_progress.Value = Convert.ToInt32((m_progressBytes * 100) / m_progressTotalBytes);
		}
		else
		{
			m_progress.Value = -1;
		}
				
		DiscTransferWorkerProgressEventArgs drivingProgress =
			new DiscTransferWorkerProgressEventArgs(m_progress);
		drivingProgress.Description = String.Format(m_transferProgressFormat, 
			m_lastLocalFileName, 
			Sony.RaldaVo.Tools.TextFormat.GetByteSizeText(m_progressBytes)
			);
		
		//
		// When an existing staging file was used (instead of transfer) there will not
		// be any actual bytes transferred.  In this case, specifically indicate
		// the local file which should be included in the transfer.
		//
		// We'll also check to see if the file has just finished downloading.  In this
		// case, we'll want to trigger the driving of this file at this there is
		// an opportunity to start doing work on it now (otherwise we will wait on
		// the remaining files which is just wasting time).
		//
		// In either case, indicate which local file name closed the progress sequence
		// on this transfer.
		//
		if (e.UsedExistingFile || 
			(e.TotalBytes != 0 && e.TotalBytes == e.BytesTransferred))
		{
			drivingProgress.LocalFilePath = e.LocalFilePath;
			m_lastLocalFileName = null;
		}
		
		DispatchProgressEvent(drivingProgress);
		
		// The cancel state is returned to the transfer manager on every report.
		return IsCancelRequested();
	}
	
	DiscLocation m_discLocation;
	
	String m_localPath;
	TransferFlags m_flags;
	DiscTransferWorkerProgressEventArgs m_progress;
	/// <summary>
	/// Running byte count for the whole run, not for each file.
	/// </summary>
	long m_progressBytes;
	long m_progressTotalBytes;
	IFileTransferMgr m_transferMgr;
	/// <summary>
	/// These arrays are null until EstimateProgressMax fills them.
	/// </summary>
	String[] m_clipMetaFileNames;
	String[] m_clipProxyFileNames;
	String[] m_clipFileNames;
	String[] m_editListFileNames;
	TransferProgressCallback m_callbackDelegate;
	String m_transferProgressFormat;
	
	String m_lastLocalFileName;
}
}
