using System;
using System.IO;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
 
namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// A ProgManWork class for asyncronously some of the logic of 
	/// Put To Disc command.
	/// </summary>
	public class PutToDiscWorkerPhase1 : ProgManWorkerBase
	{
    private Controller m_controller;
	  // This object is referenced from the new thread, which will have an unknown lifetime
	  private IFileTransferMgr m_transferMgr;
	  // single instance of this callback delegate per transfermgr object (ie. per asyncronous putToDisc
	  // operation)
	  private TransferProgressCallback m_callbackDelegate = null; 
    private string m_nextClipFileName = string.Empty;

    
    /// <summary>
    /// constructor.
    /// </summary>
    public PutToDiscWorkerPhase1(Controller c, XDCAMDevice deviceSettings)
    {
      m_controller = c;
      // The transfer manager is created here on the caller's thread and disposed at the end of
      // DoWork, so each instance supports only one run.
      m_transferMgr = CreateFileTransferMgr(c, deviceSettings);
    }

    public string NextClipFileName
    {
      get { return m_nextClipFileName; }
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


    private void TestDeviceAndDisc()
    {
      // The disc index files go into a per-user temp folder; the finally block deletes it on every
      // path.
      string tempFolder = FileSystemUtils.CreateTempDirectory(Controller.ConfigDirPerUser, 
                                                              "PrintToDisc-{0}");
      try
      {
        // Copy 3 small XML files
        m_transferMgr.GetDiscFile("DISCMETA.XML", Path.Combine(tempFolder, "DISCMETA.XML"), m_callbackDelegate);
        try
        {
          m_transferMgr.GetDiscFile("INDEX.XML", Path.Combine(tempFolder, "INDEX.XML"), m_callbackDelegate);
        }
        catch (FileNotFoundException) // optional file
        {
          // true, INDEX.XML is optional
        }

        try
        {
          m_transferMgr.GetDiscFile("MEDIAPRO.XML", Path.Combine(tempFolder, "MEDIAPRO.XML"), m_callbackDelegate);
        }
        catch (FileNotFoundException) // optional file
        {
          // true, MEDIAPRO.XML is optional
        }

        // Parse the temp disc and find the next high  serial name to create
        DiscParser parser = new DiscParser(m_controller.FileIOHost);
        Disc tempDisc = parser.ParseDisc(tempFolder);
        int tempSerialNum = 0;
        foreach(Clip tempClip in tempDisc.Clips)
        {
          try 
          {
            // Clip names are expected to be a letter followed by 4 digits: "C0012" yields serial
            // 12. Names whose digits do not parse are skipped.
            if (tempClip.Name.Length >= 5)
            {
              string serialString = tempClip.Name.Substring(1,4); 
              int serial;
              bool isNumber = Int32.TryParse(serialString, out serial);
              if (isNumber)
              {
                tempSerialNum = Math.Max(tempSerialNum, serial);
              }
            }
          }
          catch(ArgumentException) {}
        }
        
        // Forumala for the new clip file name
        m_nextClipFileName = String.Format("C{0:D4}.MXF", tempSerialNum + 1);

        // Create a Temp folder on the disc, test that this also works.  We will
        // test that we own the disc, and that the "read-only tab" isn't set.
        {               
          // A GUID name keeps the write probe from clashing with an existing folder. It is deleted
          // right away.
          string testDir = "General/" + Guid.NewGuid().ToString();
          // this does an exception if no write or no device
          try 
          {
            m_transferMgr.CreateDirectory(testDir);
            m_transferMgr.DeleteDirectory(testDir);
          }
          catch (NoConnectException e)
          {
            // A lost connection is passed on as is, so that only other IO failures are reported as
            // a read-only disc.
            throw e;
          }
          catch (IOException)
          {
            throw new ReadOnlyException();
          }
        }
      }
      finally
      {
        Directory.Delete(tempFolder, true);
      }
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
      // Progress here is a plain "querying" message; the byte counts in e are not used for these
      // small files.
      string queryingDisc = ResourceFactory.GetInstance().GetString("deviceQuery");
      WorkerProgressEventArgs eventArgs = new WorkerProgressEventArgs(null, queryingDisc);

      DispatchProgressEvent(eventArgs);
        
      // should we cancel?
      return IsCancelRequested();
    }
    
    protected override WorkerCompleteEventArgs DoWork(object genericArg)
    {
      try 
      {
        // A cancel before start skips the disc check but still returns normally, and the transfer
        // manager is still disposed.
        if (false == IsCancelRequested())
        {
          m_callbackDelegate = 
            new TransferProgressCallback(IFileTransferMgr_TransferProgress);

          TestDeviceAndDisc();
        }

        return new WorkerCompleteEventArgs(null);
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
