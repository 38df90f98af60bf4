using System;
using System.IO;
using System.Threading;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
 
namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// A ProgManWork class for asyncronously some of the logic of 
	/// Put To Disc command.
	/// </summary>
	public class PutToDiscWorkerPhase3 : ProgManWorkerBase
	{
    private Controller m_controller;
	  // This object is referenced from the new thread, which will have an unknown lifetime
	  private IFileTransferMgr m_transferMgr;
    // single instance of this callback delegate per transfermgr object (ie. per asyncronous putToDisc
    // operation)
    private TransferProgressCallback m_callbackDelegate = null; 
    // consumed during transfer process
    private string m_relativeDiscPath;
    private string m_localFilePath;

    // time bulk update events
    private long m_bytesTransferredSinceLastUpdate = 0;
    private SimpleTimer m_updateTimer = new SimpleTimer();

    /// <summary>
    /// constructor.
    /// </summary>
    public PutToDiscWorkerPhase3(Controller c, XDCAMDevice deviceSettings, 
      string localFilePath, string relativeDiscPath)
    {
      m_controller = c;
      m_localFilePath = localFilePath;
      m_relativeDiscPath = relativeDiscPath;
      m_transferMgr = CreateFileTransferMgr(c, deviceSettings);
    }
    
    private IFileTransferMgr CreateFileTransferMgr(Controller c, XDCAMDevice deviceSettings)
    {
      if (deviceSettings.Mode == XDCAMDevice.AccessMode.FileAccessMode)
      {
        return new DirectTransferMgr(deviceSettings.Path);
      }
      else if (deviceSettings.Mode == XDCAMDevice.AccessMode.FTP)
      {
        IFtpXDCAM xdcamFtpObj;
        c.GeneralHost.CreateXDCAMFtpObject(
          deviceSettings.IpAddress,
          deviceSettings.FtpUsername,
          deviceSettings.FtpPassword,
          out xdcamFtpObj);
        return new FtpFileTransferMgr(xdcamFtpObj);
      }
      // else
      throw new ApplicationException(ResourceFactory.UT("Unknown xdcam device."));
    }

    /// <summary>
    /// Handler for our TransferProgress events, this method is
    /// the one that fires the ProgManWorkerBase status events.
    /// This method also supplies the means for canceling the operation.
    /// 
    /// The different workers will perform their own logic for
    /// deciding when to dispatch status events.
    /// </summary>
    /// <param name="mgr">file transfer object that sent the transfer progress
    /// notification.</param>
    /// <param name="e">transferprogresseventargs</param>
    /// <returns>true if the transfer should be canceled, false if it should continue</returns>
    private bool IFileTransferMgr_TransferProgress(IFileTransferMgr mgr, TransferProgressEventArgs e)
    {
      m_bytesTransferredSinceLastUpdate += e.BytesTransferredSinceLastProgress;
      int elapsed = m_updateTimer.GetElapsedMilliseconds();
      // Progress events go out at most about three times a second. Bytes are summed between events
      // so that the rate covers the whole interval: 1,000,000 bytes over 500 ms is reported as a
      // rate per second.
      if (elapsed > 333)
      {
        // compute data transfer rate
        string dataRate = TextFormat.GetByteRatePerSecond(m_bytesTransferredSinceLastUpdate, elapsed);
        WorkerProgressEventArgs eventArgs = new WorkerProgressEventArgs(0, 100, 0, null, e.LocalFilePath);      
        // A total of zero would divide by zero, so the value -1 marks progress as indeterminate.
        if (e.TotalBytes != 0)
        {
          // The multiply comes before the divide, in long arithmetic, so the percent is not
          // truncated to 0; 50 of 200 bytes gives 25.
          eventArgs.Value = Convert.ToInt32(e.BytesTransferred * 100 / e.TotalBytes);
        }
        else
        {
          // indeterminate
          eventArgs.Value = -1;
        }
        eventArgs.Description = ResourceFactory.GetInstance().GetString("discTransferProgressWithDataRateArgs",
          Path.GetFileName(e.LocalFilePath),
          TextFormat.GetByteSizeText(e.BytesTransferred),
          dataRate);
        DispatchProgressEvent(eventArgs);      
        m_bytesTransferredSinceLastUpdate = 0;
        m_updateTimer.Reset();
      }
        
      // should we cancel?
      return IsCancelRequested();

    }
    
    protected override WorkerCompleteEventArgs DoWork(object genericArg)
    {
      try
      {
        WorkerCompleteEventArgs retVal = new WorkerCompleteEventArgs(null);
        if (true != IsCancelRequested())
        { 
          m_callbackDelegate = 
            new TransferProgressCallback(IFileTransferMgr_TransferProgress);
          m_transferMgr.PutFileToDisc(m_relativeDiscPath, m_localFilePath, 
            m_callbackDelegate);
							
          // Now verify the transfer on the remote device
          if (false == IsCancelRequested())
          {
            // "Clip/C0013.MXF" splits into dir "Clip" and file "C0013.MXF". A path without a
            // slash is looked up in the root "/".
            string dirname = "/";
            string filename = m_relativeDiscPath;
            int ixlastslash = m_relativeDiscPath.LastIndexOf('/');
            if (-1 != ixlastslash)
            {
              dirname = m_relativeDiscPath.Substring(0, ixlastslash);
              filename = m_relativeDiscPath.Substring(ixlastslash+1);
            }

            // Wait for the clip file to appear in the target device directory
            const int MAX_TRIES = 10;
            int ix = 0;
            // The device may list the file late, so the listing is polled up to 11 times with 3 s
            // between tries (about 30 s) before the transfer counts as rejected.
            while(true)
            {
              if (IsCancelRequested())
                break;

              WorkerProgressEventArgs eventArgs = new WorkerProgressEventArgs(0, 0, -1, null, m_localFilePath);
              eventArgs.Description = ResourceFactory.GetInstance().GetString("verifyClipTransfer");
              DispatchProgressEvent(eventArgs);

              string[] entries = m_transferMgr.EnumDirectoryFiles(dirname, filename);
              // Exactly one match is required, compared case-insensitively.
              if ((entries.Length == 1) && (0 == String.Compare(entries[0], filename, true)))
              {
                break;
              }
              else
              {
                if (ix < MAX_TRIES)
                {
                  Thread.Sleep(TimeSpan.FromSeconds(3));
                }
                else
                {
                  throw new IOException("Transfer of " + m_relativeDiscPath + " was rejected by device.");
                }
              }
              ++ix;
            }
          }

        }

        // properly report completion if the work has been canceled
        retVal.WasCanceled = IsCancelRequested();
        return retVal;
      }
      finally
      {
        // now this worker is done with the FtpTransfer Mgr
        if ( m_transferMgr != null )
        {
          m_transferMgr.Dispose();
          m_transferMgr = null;
        }
      }
    }


  }
}
