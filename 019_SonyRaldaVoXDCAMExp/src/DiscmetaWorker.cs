/*
 * Runs as a background worker that uploads a local DISCMETA.XML to a device after confirming that
 * the device holds the expected disc and can be written to. The constructor picks a direct or FTP
 * transfer manager from the device access mode. DoWork then downloads and parses the disc's
 * metadata in a temporary folder, tests whether the disc can be written, compares the parsed ID
 * with the expected one, and only then puts the file. The transfer manager is disposed and cleared
 * when DoWork ends, so each instance does its work once.
 */
using System;
using System.IO;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
    public class DiscmetaWorker : ProgManWorkerBase
    {
        public DiscmetaWorker(Controller c, XDCAMDevice deviceSettings, string discID, string localDiscmetaPath) {
            m_controller = c;
            m_discID = discID;
            m_localDiscMetaPath = localDiscmetaPath;
            m_transferMgr = CreateFileTransferMgr(c, deviceSettings);
        }

        private IFileTransferMgr CreateFileTransferMgr (Controller c, XDCAMDevice deviceSettings) {
            if (deviceSettings.Mode == XDCAMDevice.AccessMode.FileAccessMode) {
                return new DirectTransferMgr(deviceSettings.Path);
            } 
            if (deviceSettings.Mode == XDCAMDevice.AccessMode.FTP) {
                IFtpXDCAM ftp;
                c.GeneralHost.CreateXDCAMFtpObject(deviceSettings.IpAddress, deviceSettings.FtpUsername, deviceSettings.FtpPassword, out ftp);
                return new FtpFileTransferMgr(ftp);
            }
            // Any access mode other than the two handled above makes construction throw.
            throw new ApplicationException(ResourceFactory.UT("Unknown xdcam device."));
        }

        private Disc TestDeviceAndDisc () {
            string tempDir = FileSystemUtils.CreateTempDirectory(Controller.ConfigDirPerUser, @"DiscMetaSave-{0}");
            try {
                // DISCMETA.XML is required: any failure here, including a missing file, propagates
                // out of DoWork.
                m_transferMgr.GetDiscFile ("DISCMETA.XML", tempDir + @"/DISCMETA.XML", m_callbackDelegate);
                try {
                    m_transferMgr.GetDiscFile ("INDEX.XML", tempDir + @"/INDEX.XML", m_callbackDelegate);
                } catch (FileNotFoundException) {} // INDEX.XML optional.

                // MEDIAPRO.XML (mpro14.xml for SxS) is also optional.  We read it in some cases (r_mpro14 for SxS)
                // to look up the title and description fields, which do not appear in the downloaded meta-data file.
                // It is not uploaded because in the XDCAM side, it is often quite old, so we loose data we need to
                // update in the XDCAMEX folder if we overwrite it.
                try {
                    m_transferMgr.GetDiscFile("MEDIAPRO.XML", tempDir + @"/MEDIAPRO.XML", m_callbackDelegate);
                } catch (FileNotFoundException) {}
                DiscParser dp = new DiscParser(m_controller.FileIOHost);
                Disc d = dp.ParseDisc (tempDir);
                // A fresh GUID name keeps the write test from clashing with an existing folder.
                string testDir = @"General/" + Guid.NewGuid().ToString();
                try {
                    m_transferMgr.CreateDirectory (testDir);
                    m_transferMgr.DeleteDirectory (testDir);
                } catch (NoConnectException ex) {
                    // Caught before IOException so a lost connection propagates as itself rather
                    // than being reported as a read-only disc.
                    throw ex;
                } catch (IOException) {
                    throw new ReadOnlyException();
                }
                return d;
            } finally {
                // The temporary folder and its downloads are removed whether parsing and the write
                // test succeed or throw.
                Directory.Delete (tempDir, true);
            }
        }

        private bool IFileTransferMgr_TransferProgress(IFileTransferMgr mgr, TransferProgressEventArgs e) {
            // Reports the worker's cancel state to the transfer manager on each progress event.
            return IsCancelRequested();
        }

        protected override WorkerCompleteEventArgs DoWork(object genericArg) {
            try {
                // A cancel before the work starts returns a completion with no exception and
                // uploads nothing.
                if (!IsCancelRequested()) {
                    m_callbackDelegate = new TransferProgressCallback(IFileTransferMgr_TransferProgress);
                    Disc d = TestDeviceAndDisc ();
                    // A null parse result and a mismatched ID are both treated as the wrong disc.
                    if (d!=null && d.ID==m_discID) {
                        m_transferMgr.PutFileToDisc ("DISCMETA.XML", m_localDiscMetaPath, m_callbackDelegate);
                    } else {
                        throw new UnexpectedXDCAMDisc();
                    }
                }
                return new WorkerCompleteEventArgs((Exception)null);
            } finally {
                if (m_transferMgr!=null) { m_transferMgr.Dispose(); m_transferMgr=null; }
            }
        }

        private Controller m_controller;
        private IFileTransferMgr m_transferMgr;
        private TransferProgressCallback m_callbackDelegate;
        private string m_discID;
        private string m_localDiscMetaPath;
    }
    public class UnexpectedXDCAMDisc : System.ApplicationException {
        public UnexpectedXDCAMDisc() {}
    }
}
