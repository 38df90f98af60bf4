/*
 * Runs on a worker thread to fill a list of clip orders from one XDCAM disc, which it reaches
 * either through a local path or over FTP. DoWork first copies the disc's XML metadata into a
 * temporary folder under the capture folder and parses it to learn the disc ID. It then transfers
 * only the orders whose DiscID matches, one clip at a time, and each transfer may cover just a
 * frame range. Byte progress and a per-order result are sent through DispatchProgressEvent. The
 * temporary folder and the transfer manager are released when DoWork ends, so one instance serves
 * a single run.
 */
namespace Sony.RaldaVo.XDCAMExp
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Forms;
	using System.Resources;
	using System.ComponentModel;
	
	using System.IO;
	
	using Sony.Vegas;

	using Sony.RaldaVo.Kernel;
	using Sony.RaldaVo.Kernel.Threading;
	
	
	
	

public class DiscOrderWorker : WorkerBase
{
	/// <summary>
	/// The access mode picks the transfer manager, and any other mode throws before a temporary
	/// folder is made. If the temporary folder can't be created, the user sees a message box but
	/// nothing throws: m_localPath stays null, and DoWork then only reports completion.
	/// </summary>
	public DiscOrderWorker(Controller c, XDCAMDevice xdcamDevice, 
		string captureFolder, List<DiscOrder> orderList
		)
	{
		m_orderList = orderList;
		m_captureFolder = captureFolder;

		if (xdcamDevice.Mode == XDCAMDevice.AccessMode.FileAccessMode)
		{
			m_transferMgr = new DirectTransferMgr(xdcamDevice.Path);
		}
		else if (xdcamDevice.Mode == XDCAMDevice.AccessMode.FTP)
		{
			IFtpXDCAM ftp;
			c.GeneralHost.CreateXDCAMFtpObject(
				xdcamDevice.IpAddress,
				xdcamDevice.FtpUsername,
				xdcamDevice.FtpPassword, 
				out ftp
				);
			m_transferMgr = new FtpFileTransferMgr(ftp);
		}
		else
		{
			throw new ApplicationException(ResourceFactory.UT("Unknown xdcam device."));
		}
		
		ResourceFactory theResources = ResourceFactory.GetInstance();
		
		m_localPath = FileSystemUtils.CreateTempDirectory(
			captureFolder, 
			ResourceFactory.UT("DiscTransferInProgress-{0}")
			);
		if (m_localPath == null)
		{
			MessageBoxCustom.Show(
				c.AppFrameWindow,
				theResources.GetString("discTempDirCreateFailed", captureFolder),
				theResources.GetString("msgBoxTitle"),
				MessageBoxCustomButtons.OK,
				MessageBoxCustomIcon.Error
				);
		}

		m_parser = new DiscParser(c.FileIOHost);
	}

	/// <summary>
	/// When set before the run, each unfinished order's start and count are zeroed before transfer,
	/// and the resulting file is afterwards renamed to match the region the transfer reports back.
	/// </summary>
	public bool ForceFullTransfers
	{
		get
		{
			return m_forceFullTransfers;
		}
		set
		{
			m_forceFullTransfers = value;
		}
	}
	
	/// <summary>
	/// DISCMETA.XML is required, and any failure to fetch it propagates. INDEX.XML and MEDIAPRO.XML
	/// are optional, and only FileNotFoundException is ignored for them. The fetches pass a null
	/// callback, so they report no progress. On a successful parse, captureFolder/discID is created
	/// and becomes the disc's RootPath; a null parse result is returned as is.
	/// </summary>
	private Disc IdentifyDisc()
	{
		m_transferMgr.GetDiscFile(
			"DISCMETA.XML", 
			Path.Combine(m_localPath, "DISCMETA.XML"), 
			null
			);
		
		try
		{
			m_transferMgr.GetDiscFile(
				"INDEX.XML",
				Path.Combine(m_localPath, "INDEX.XML"),
				null
				);
		}
		catch (FileNotFoundException)
		{
		}
		
		try
		{
			m_transferMgr.GetDiscFile(
				"MEDIAPRO.XML",
				Path.Combine(m_localPath, "MEDIAPRO.XML"),
				null
				);
		}
		catch (FileNotFoundException)
		{
		}
		
		Disc d;
		
		d = m_parser.ParseDisc(m_localPath);
		if (d != null)
		{
			
			string discRootPath = Path.Combine(m_captureFolder, d.ID);
			FileSystemUtils.CreateDirectoryIfNeeded(discRootPath);
			
			d.RootPath = discRootPath;
			
			// File.Delete does not throw for a file that is absent, so a skipped optional file is
			// harmless here.
			File.Delete(Path.Combine(m_localPath, "DISCMETA.XML"));
			File.Delete(Path.Combine(m_localPath, "INDEX.XML"));
			File.Delete(Path.Combine(m_localPath, "MEDIAPRO.XML"));
		}

		return d;
	}
	
	protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, Object genericArg)
	{
		try
		{
			if (m_localPath != null && ! IsCancelRequested())
			{
				m_callbackDelegate = new TransferProgressCallback(IFileTransferMgr_TransferProgress);

				// Returns a completion result even when the temporary folder is missing or cancel
				// was requested first, with OrdersFinished at its current count. A disc that fails
				// to parse becomes an exception thrown out of DoWork.
				Disc d = IdentifyDisc();
				
				if (d != null)
				{
					// Orders for other discs are left untouched and unfinished in the shared list.
					List<DiscOrder> ordersForDisc = new List<DiscOrder>();
					foreach (DiscOrder order in m_orderList)
					{
						if (order.DiscID == d.ID)
						{
							ordersForDisc.Add(order);
						}
					}
					
					// Template that every progress event is copied from, so values set on it carry
					// into later events.
					m_progress = new DiscOrderWorkerProgressEventArgs();

					FillDiscOrders(ordersForDisc, d.RootPath);
				}
				else
				{
					throw new ApplicationException(
						ResourceFactory.GetInstance().GetString("discCorrupt")
						);
				}
			}
			
			WorkerCompleteEventArgs complete = new DiscOrderWorkerCompleteEventArgs((Exception)null);
			((DiscOrderWorkerCompleteEventArgs)complete).OrdersFinished = m_ordersFinished;
			complete.WasCanceled = IsCancelRequested();
			return complete;
		}
		finally
		{
			// The temporary folder is removed recursively, and IOException is ignored so a cleanup
			// failure doesn't replace the run's result. The transfer manager is disposed and
			// nulled, which limits the instance to one run.
			if (m_localPath != null)
			{
				try 
				{
					Directory.Delete(m_localPath, true);
				}
				catch (IOException)
				{
				}
				m_localPath = null;
			}
			
			m_transferMgr.Dispose();
			m_transferMgr = null;
		}
	}
		
	/// <summary>
	/// Orders already finished, including those satisfied earlier by an overlapping order, are
	/// skipped. Every iteration still dispatches one event carrying the order and any IOException.
	/// Exceptions of other types leave the loop and DoWork.
	/// </summary>
	private void FillDiscOrders(List<DiscOrder> orders, String targetDiscRootPath)
	{
		for (int i = 0; ! IsCancelRequested() && i < orders.Count; i ++)
		{
			Exception orderException = null;
			DiscOrder order = orders[i];

			if (! order.Finished)
			{
				try
				{
					// Path relative to the disc root: the clip-type folder, "/", then the clip's
					// file name.
					string sourceClipPath = DiscParser.GetDirNameForClipType(order.ClipType) + "/" +
						DiscParser.GetClipFileName(order.SourceClipBaseFileName);
						
					// The destination is computed only once from the requested region, so a
					// retried order reuses the same file name.
					if (order.DestClipFullPath == null)
					{
						order.DestClipFullPath = CreateDestClipFullPath(targetDiscRootPath, order);
					}
					
					if (m_forceFullTransfers)
					{
						order.StartFrameIndex = 0;
						order.FrameCount = 0;
					}
					
					// Start and count are passed by ref, so the transfer manager may change them;
					// SuccessWithRegionAdjustment signals that it did. Any other result leaves the
					// order unfinished without raising.
					PartialFileTransferResult result = m_transferMgr.GetPartialDiscFile(
						sourceClipPath,
						order.DestClipFullPath,
						ref order.StartFrameIndex,
						ref order.FrameCount,
						m_callbackDelegate
						);
					
					if (result == PartialFileTransferResult.Success || 
						result == PartialFileTransferResult.SuccessWithRegionAdjustment)
					{
						order.Finished = true;
						m_ordersFinished ++;
						m_progress.Min = 0;
						m_progress.Value = m_progress.Max;
					
						if (result == PartialFileTransferResult.SuccessWithRegionAdjustment ||
							m_forceFullTransfers)
						{
							// The name is rebuilt from the final region. If it differs, ignoring
							// case, the file is moved and the order points to the new path.
							string destClipFullPath = CreateDestClipFullPath(
								targetDiscRootPath,
								order
								);
								
							if (String.Compare(
								order.DestClipFullPath,
								destClipFullPath,
								true	// ignoreCase
								) != 0)
							{
								string destClipPath = Path.GetDirectoryName(destClipFullPath);
								FileSystemUtils.CreateDirectoryIfNeeded(destClipPath);
							
								File.Move(
									order.DestClipFullPath,
									destClipFullPath
									);
								order.DestClipFullPath = destClipFullPath;
							}
						}

						// A later order for the same clip and type that starts at or after this
						// one is marked finished with this file when this file covers it. Example:
						// order 100+50 ends at 150, comp 120+20 ends at 140, so comp is covered. A
						// zero frame count counts as covering everything: a zero-count order
						// covers any comp, but a zero-count comp is never covered by a ranged
						// order.
						for (int j = i + 1; j < orders.Count; j ++)
						{
							DiscOrder comp = orders[j];
							if (order.SourceClipBaseFileName == comp.SourceClipBaseFileName &&
								order.ClipType == comp.ClipType &&
								order.StartFrameIndex <= comp.StartFrameIndex)
							{
								long orderEndFrame = order.StartFrameIndex + order.FrameCount;
								long compEndFrame = comp.StartFrameIndex + comp.FrameCount;
								
								if (order.FrameCount == 0 || (comp.FrameCount != 0 && orderEndFrame >= compEndFrame))
								{
									comp.DestClipFullPath = order.DestClipFullPath;
									comp.StartFrameIndex = order.StartFrameIndex;
									comp.FrameCount = order.FrameCount;
									comp.Finished = true;
									m_ordersFinished ++;
								}
							}
						}
					}
				}
				catch (IOException e)
				{
					orderException = e;
				}
			}
			
			// A copy of the template, so the Min and Value set on success are included in the
			// event.
			DiscOrderWorkerProgressEventArgs progress = 
				new DiscOrderWorkerProgressEventArgs(m_progress);
			progress.Order = order;
			progress.OrderException = orderException;
			progress.Description = ResourceFactory.GetInstance().GetString(
				"transferProgress", 
				Path.GetFileName(order.DestClipFullPath)
				);
			DispatchProgressEvent(progress);
		}
	}
		
	/// <summary>
	/// The file name is built from the base name plus start and count, so different regions of the
	/// same clip get distinct files.
	/// </summary>
	private string CreateDestClipFullPath(string discRootPath, DiscOrder order)
	{
		string finishedFileName = DiscParser.GetClipFileName(
			order.SourceClipBaseFileName,
			order.StartFrameIndex,
			order.FrameCount
			);
		string finishedFilePath = Path.Combine(
			discRootPath,
			DiscParser.GetDirNameForClipType(order.ClipType) + "/" + finishedFileName
			);
		return finishedFilePath;
	}

	/// <summary>
	/// Forwards each transfer's byte counts and local file name, and returns the cancel state to
	/// the transfer manager.
	/// </summary>
	private bool IFileTransferMgr_TransferProgress(IFileTransferMgr mgr, TransferProgressEventArgs e)
	{
		DiscOrderWorkerProgressEventArgs progress = 
			new DiscOrderWorkerProgressEventArgs(m_progress);
		progress.BytesTransferred = e.BytesTransferred;
		progress.TotalBytes = e.TotalBytes;
		progress.FileName = Path.GetFileName(e.LocalFilePath);

		progress.Description = ResourceFactory.GetInstance().GetString(
			"transferProgress",
			progress.FileName
			);
		DispatchProgressEvent(progress);
		
		return IsCancelRequested();
	}
	
	/// <summary>
	/// The caller's list; orders are changed in place (Finished, DestClipFullPath, region), so
	/// results are visible through it.
	/// </summary>
	List<DiscOrder> m_orderList;

	String m_captureFolder;
	
	String m_localPath;
	DiscOrderWorkerProgressEventArgs m_progress;
	IFileTransferMgr m_transferMgr;
	TransferProgressCallback m_callbackDelegate;
	
	/// <summary>
	/// Counts orders transferred plus orders satisfied by overlap.
	/// </summary>
	int m_ordersFinished;
	bool m_forceFullTransfers;
	
	DiscParser m_parser;
}
}
