using System;
using System.Collections.Generic;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.ExternalVideoDevice;
using System.IO;
using Sony.RaldaVo.Kernel;
using log4net;

namespace Sony.RaldaVo.DeviceExp
{
    class ImportWorker : WorkerBase, IImportStatus
    {
        /// <summary>
        /// The shared buffer is allocated once in CommonFileCopy and reused for every file this
        /// worker copies.
        /// </summary>
        const int TRANSFER_BUFFER_SIZE = 128 * 1024; //128k buffer for all file transfers
        /// <summary>
        /// Progress and the cancel check run once per 1 MB written, so at 128 KB per read that is
        /// one check every 8 full reads.
        /// </summary>
        const long BYTES_PER_PROGRESS_UPDATE = 1024 * 1024; //report progress every 1MB copied

        #region instance vars

        /// <summary>
        /// Clips to be imported.
        /// </summary>
        private List<DeviceClip> m_clipList;
        /// <summary>
        /// Application controller.
        /// </summary>
        private Controller m_controller = null;
        /// <summary>
        /// Log object.
        /// </summary>
        private ILog m_log = null;

        //import progress member fields
        private long m_bytesToTransfer;
        private long m_bytesTransfered;
        private long m_bytesTransferredSinceLastProgress;
        /// <summary>
        /// The last failure of a clip's import, reported as the worker's exception.
        /// </summary>
        private Exception m_importException;

        /// <summary>
        /// Buffer for reading and writing file bytes.
        /// </summary>
        byte[] m_buffer = null;

        #endregion

        #region construction
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="clipList">Clips to be imported.</param>
        /// <param name="c">Application controller.</param>
        /// <param name="log">Log object.</param>
        public ImportWorker(List<DeviceClip> clipList, Controller c, ILog log)
        {
            m_clipList = clipList;
            m_controller = c;
            m_log = log;
        }
        #endregion

        /// <summary>
        /// The clips this worker imports.
        /// </summary>
        public List<DeviceClip> Clips
        {
            get { return m_clipList; }
        }

        #region private methods

        /// <summary>
        /// Progress goes out in kilobytes so that byte counts fit the int fields; a 3 GB total
        /// becomes 3145728. Returns true when cancel has been requested.
        /// </summary>
        private bool UpdateProgress()
        {
            DispatchProgressEvent(new WorkerProgressEventArgs(0, (int)(m_bytesToTransfer / 1024), (int)(m_bytesTransfered / 1024)));
            return IsCancelRequested();
        }
        #endregion

        #region overrides

        /// <summary>
        /// Totals every byte first so that progress has a fixed denominator, then imports the clips
        /// in list order. It stops before the next clip once cancel is seen.
        /// </summary>
        protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
        {
            //calc bytes to transfer
            m_bytesToTransfer = 0;
            foreach (DeviceClip clip in m_clipList)
            {
                if (clip.FileSize > 0)
                    m_bytesToTransfer += clip.FileSize; //clip.FileSize saved from last scan of section.  Faster to check.
                else //file size unknown, so find out how much we do have
                {
                    // With no saved size the file is measured on the device. An unreadable main
                    // file throws here and ends the whole job, unlike aux files.
                    FileInfo fileInfo = new FileInfo(clip.FilePath);
                    m_bytesToTransfer += fileInfo.Length;
                }
                //also include sizes of associated files
                foreach (AuxFileAssociation afa in clip.AuxFiles)
                {
                    // A missing or unreadable aux file only leaves its size out of the total. It
                    // is still opened and copied later in ImportFile.
                    try
                    {
                        FileInfo auxFileInfo = new FileInfo(afa.FilePathOnDevice);
                        m_bytesToTransfer += auxFileInfo.Length;
                    }
                    catch { } //ignore file size if we are not able to read the device file
                }
            }
            // The counters are reset after sizing so that a reused worker begins again at zero.
            m_bytesTransfered = 0;
            m_bytesTransferredSinceLastProgress = 0;

            //import the files
            foreach (DeviceClip clip in m_clipList)
            {
                // Sends progress and checks for cancel between clips. A canceled run still
                // completes normally, with WasCanceled set.
                if (UpdateProgress())
                    break; //canceled
                ImportFile(clip, clip.LocalFilePath);
            }
            WorkerCompleteEventArgs completeEventArgs = new WorkerCompleteEventArgs(m_importException);
            completeEventArgs.WasCanceled = IsCancelRequested();
            return completeEventArgs;
        }

        #endregion

        #region private import file copy methods

        /// <summary>
        /// Import function that does byte level copy to a file system destination.
        /// </summary>
        /// <param name="source">Source stream.</param>
        /// <param name="destFullPath">Destination path.</param>
        /// <param name="wasCanceled">Set when the import was canceled.</param>
        private void CommonFileCopy(Stream source, string destFullPath, out bool wasCanceled)
        {
            // The buffer is created lazily here and then shared across all calls on this worker.
            if (m_buffer == null)
                m_buffer = new byte[TRANSFER_BUFFER_SIZE];
            string destinationDirectory = Path.GetDirectoryName(destFullPath);
            FileSystemUtils.CreateDirectoryIfNeeded(destinationDirectory);

		    wasCanceled = false;
            // FileMode.Create truncates any existing file at the destination. FileShare.Read lets
            // other readers open it while it is being written.
            using (FileStream dest = new FileStream(destFullPath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                int count;
                do
                {
                    count = source.Read(m_buffer, 0, m_buffer.Length);
                    if (count > 0)
                    {
                        dest.Write(m_buffer, 0, count);
                        m_bytesTransferredSinceLastProgress += count;
                        m_bytesTransfered += count;
                        // The counter lives on the worker, not per file, so small files add up
                        // toward the next 1 MB report.
                        if (m_bytesTransferredSinceLastProgress >= BYTES_PER_PROGRESS_UPDATE)
                        {
                            //loop back to top to check for cancel
                            m_bytesTransferredSinceLastProgress = 0;
                            wasCanceled = UpdateProgress();
                        }
                    }
                } while (!wasCanceled && count > 0);
                //dest flushed and closed here by Dispose
            }
            // A final report covers the bytes left since the last 1 MB step. It overwrites
            // wasCanceled, so a cancel that arrives after the last read is still reported.
            wasCanceled = UpdateProgress();
        }

        /// <summary>
        /// Only the first file's extension is checked, in lowercase, and exttype must be given in
        /// lowercase. Lists of fewer than two files are never merged.
        /// </summary>
        private bool CanMergeFiles(List<string> filenames, string exttype)
        {
            //test to see if list is corrent
            if (filenames.Count < 2)
                return false;

            string extension = Path.GetExtension(filenames[0]).ToLower();
            if (extension == exttype)
                return true;

            return false;
        }
        /// <summary>
        /// Test to see if the passed file list can be merged at the byte level
        /// </summary>
        /// <param name="filenames"></param>
        /// <returns></returns>
        private bool CanMergeFiles(List<string> filenames)
        {
            return CanMergeFiles(filenames, ".mts");
        }
        
        private bool CanMergeM2TFiles(List<string> filenames)
        {
            return CanMergeFiles(filenames, ".m2t");
        }

        private bool CanMergeAVIFiles(List<string> filenames)
        {
            return CanMergeFiles(filenames, ".avi");
        }

        /// <summary>
        /// The name goes into a fixed 260-char array and any longer path is cut at 260. Group and
        /// PCR fields start at zero.
        /// </summary>
        private void SetImportFileInfo(ref ImportFileInfo fileInfo, string path) {
            fileInfo.fileName = new char[260];
            path.CopyTo(0, fileInfo.fileName, 0, Math.Min(path.Length, 260));
            fileInfo.iGroup = 0;
            fileInfo.pcrFirst = 0;
            fileInfo.pcrLast = 0;
        }
        /// <summary>
        /// Builds one entry per device file, in the same order as VideoFilesOnDevice.
        /// </summary>
        private ImportFileInfo[] BuildImportFileList(DeviceClip clip)
        {
            ImportFileInfo[] importFileInfo = new ImportFileInfo[clip.VideoFilesOnDevice.Count];
            for (int i = 0; i < clip.VideoFilesOnDevice.Count; i++)
            {
                SetImportFileInfo(ref importFileInfo[i], clip.VideoFilesOnDevice[i]);
            }
            return importFileInfo;
        }
        private ImportFileInfo[] BuildSingleImportFileList(DeviceClip clip)
        {
            ImportFileInfo[] importFileInfo = new ImportFileInfo[1];
            SetImportFileInfo(ref importFileInfo[0], clip.FilePath);
            return importFileInfo;
        }

        /// <summary>
        /// Import functions handle transfering data associated with a clip into the project.
        /// </summary>
        /// <param name="clip">Clip to import.</param>
        /// <param name="localFullPath">Local destination path.</param>
        public void ImportFile(DeviceClip clip, string localFullPath)
        {
            //multiple video files in one clip indicates file splitting,
            //so try to undo that when transfering in
            bool isCompleted = false;
            bool wasCanceled = false;
            try
            {
                Stream copySource = null;
                string fileExt = Path.GetExtension(clip.FilePath).ToLower();
                // m2t always goes through the host importer, even when the clip is a single file.
                if (fileExt == ".m2t")
                {
                    //the m2t files on some cameras are broken off on odd boundaries, so the host imports them
                    ImportFileInfo[] importFileInfo = null;
                    if (clip.VideoFilesOnDevice.Count > 1)
                    {
                        importFileInfo = BuildImportFileList(clip);
                    }
                    else
                    {
                        importFileInfo = BuildSingleImportFileList(clip);
                    }

                    m_controller.FileIOHost.ImportM2TFiles(importFileInfo.Length, importFileInfo, localFullPath, this);
                }
                else if (clip.VideoFilesOnDevice.Count > 1)
                {
                    // .mts parts are joined byte for byte into one output file.
                    if(CanMergeFiles(clip.VideoFilesOnDevice))
                    {
                        //save all the merged contents to a new clip
                        copySource = new MultiFileStream(clip.VideoFilesOnDevice);
                        CommonFileCopy(copySource, localFullPath, out wasCanceled);
                    }
                    else if(CanMergeAVIFiles(clip.VideoFilesOnDevice))
                    {
                        ImportFileInfo[] importFileInfo = BuildImportFileList(clip);
                        m_controller.FileIOHost.ImportMergeAVIFiles(importFileInfo.Length, importFileInfo, localFullPath, this);
                    }
                    else
                    {
                        //we can't merge, so partition is on sectors.
                        //save the original partition sections to separate local sections, naming them with sequence numbers
                        int sequenceNumberInName = 1;
                        // Numbered parts keep the target's folder and extension, e.g.
                        // C:\a\clip.mts gives C:\a\clip-1.mts, clip-2.mts.
                        string fileName = Path.Combine(Path.GetDirectoryName(localFullPath), Path.GetFileNameWithoutExtension(localFullPath));
                        string extension = Path.GetExtension(localFullPath);

                        foreach (string filenameOnDevice in clip.VideoFilesOnDevice)
                        {
                            // CommonFileCopy does not close this stream, so it is disposed
                            // here.
                            using (copySource = new FileStream(filenameOnDevice, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                string filenameToSave = string.Format("{0}-{1}{2}", fileName, sequenceNumberInName++, extension);
                                CommonFileCopy(copySource, filenameToSave, out wasCanceled);
                            }
                            if (wasCanceled)
                                break;
                        }
                    }
                }
                else
                {
                    //a single file on cameras are always whole
                    using (copySource = new FileStream(clip.FilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        CommonFileCopy(copySource, localFullPath, out wasCanceled);
                    }
                }

                //also save any Associated Files (length fields handled by CommonFileCopy)
                foreach (AuxFileAssociation afa in clip.AuxFiles)
                {
                    // Aux files are copied even when the video copy was canceled. The loop only
                    // checks wasCanceled after each aux copy.
                    using (Stream copySourceAssoc = new FileStream(afa.FilePathOnDevice, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        CommonFileCopy(copySourceAssoc, afa.ImportedFilePath, out wasCanceled);
                    }
                    if (wasCanceled)
                        break;
                }
                // Reached only when nothing above threw. A cancel still leads to deletion in
                // finally.
                isCompleted = true;
            }
            catch (Exception exc)
            {
                m_log.Error("Import requested media failed", exc);
                m_importException = exc;
            }
            finally
            {
                // Removes the partial output after a failure or cancel. Numbered part files are
                // not deleted, since only localFullPath is removed.
                if (!isCompleted || wasCanceled)
                {
                    try
                    {
                        File.Delete(localFullPath);

                        //any associated files shoule be removed as well
                        foreach (var afa in clip.AuxFiles)
                        {
                            File.Delete(afa.ImportedFilePath);
                        }
                    }
                    catch { } //best effort to delete if user canceled import
                }
            }
        }
        #endregion

        #region IImportStatus Members

        /// <summary>
        /// Lets the host importer poll for cancel, reported as 1 or 0.
        /// </summary>
        void IImportStatus.GetCancel(out int canceled)
        {
            canceled = IsCancelRequested() ? 1 : 0;
        }

        /// <summary>
        /// Host progress is sent to the same event in kilobytes, as UpdateProgress does.
        /// </summary>
        void IImportStatus.SetProgress(long progress, long total)
        {
            DispatchProgressEvent(new WorkerProgressEventArgs(
                0, (int)(total / 1024), (int)(progress / 1024)));
        }

        #endregion
    }
}
