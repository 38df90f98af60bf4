/*
 * Moves files between local paths and a remote disc by driving an injected FTP COM object whose
 * requests complete asynchronously. Each public operation turns the relative disc path into a
 * rooted, forward-slash path, starts one request on the COM object, then blocks in one of three
 * polling loops that call GetRequestResult and WaitForRequestStatusChange until the result is no
 * longer pending. The loops turn the final result code into NoConnectException or IOException, and
 * the transfer loop also reports throttled progress and lets the caller cancel. GetRequestResult
 * takes no request identifier, so each start call must be followed by its own polling loop before
 * the next request begins.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using log4net;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
    public class FtpFileTransferMgr : IFileTransferMgr, IDisposable
    {
        /// <summary>
        /// Takes over the COM reference: Dispose releases it fully and then nulls it, so the caller
        /// should not keep using the same object afterwards.
        /// </summary>
        public FtpFileTransferMgr(IFtpXDCAM ftpComObject)
        {
            m_log = log4net.LogManager.GetLogger(this.GetType());
            m_ftpComObject = ftpComObject;
            // Maps "discPath/fileName" strings to file sizes; it is filled each time a directory
            // is enumerated.
            m_fileSizeMap = new Hashtable();
        }

        /// <summary>
        /// Polls the pending enumeration to its end, then copies the COM-allocated block of
        /// FtpFileInfo structs into a managed array and records each file's size. It frees the
        /// block only on success, and it throws NoConnectException or IOException on failure.
        /// </summary>
        private FtpFileInfo[] CommonAsyncFileInfoLoop(string discPath)
        {
            int fileCount = 0;
            IntPtr pFileInfo = IntPtr.Zero;
            // Seeding hr with the pending code makes the loop ask for the result at least once.
            int hr = E_XDCAM_OPERATION_PENDING;
            while (hr == E_XDCAM_OPERATION_PENDING)
            {
                try
                {
                    m_ftpComObject.GetRequestResult(out hr, out fileCount, out pFileInfo);
                    if (hr == E_XDCAM_OPERATION_PENDING)
                    {
                        try
                        {
                            // Blocks for up to 2000 ms; a time-out exception is swallowed so the
                            // loop simply polls again, while any other error code replaces hr and
                            // ends the loop.
                            m_ftpComObject.WaitForRequestStatusChange(2000);
                        }
                        catch (COMException x)
                        {
                            if (x.ErrorCode != E_XDCAM_TIME_OUT)
                                hr = x.ErrorCode;
                        }
                    }
                }
                catch (COMException x)
                {
                    // A failing GetRequestResult ends polling with that exception's code as the
                    // result.
                    hr = x.ErrorCode;
                }
            }

            // COM result codes of zero or above mean success, so positive status codes are
            // accepted as well as zero.
            if (hr >= 0)
            {
                FtpFileInfo[] fileInfoArray = new FtpFileInfo[fileCount];
                for (int i = 0; i < fileCount; i++)
                {
                    // The structs lie back to back, so entry i sits at base + i * S, where S is
                    // the marshalled struct size; with i = 2 that is base + 2S. The arithmetic is
                    // done in Int64 so 64-bit addresses are not truncated.
                    IntPtr currentPos = new IntPtr(pFileInfo.ToInt64() + i * Marshal.SizeOf(typeof(FtpFileInfo)));
                    fileInfoArray[i] = (FtpFileInfo)Marshal.PtrToStructure(currentPos, typeof(FtpFileInfo));

                    // The key joins the rooted directory and the bare name; "/Clip" and "a.bin"
                    // give "/Clip/a.bin". An existing entry with the same key is overwritten.
                    string hashKey = discPath + "/" + NullTerminatedCharArrayToString(fileInfoArray[i].fileName);
                    m_fileSizeMap[hashKey] = fileInfoArray[i].fileSizeInBytes;
                }

                // The block is released with FreeCoTaskMem, which matches memory the COM object
                // allocated with the task allocator; after this the marshalled structs may no
                // longer be read.
                Marshal.FreeCoTaskMem(pFileInfo);
                pFileInfo = IntPtr.Zero;

                return fileInfoArray;
            }
            else if (hr == E_XDCAM_NOT_CONNECTED)
            {
                throw new NoConnectException();
            }
            else
            {
                throw new IOException("Error getting file info by ftp hr = " + hr);
            }
        }

        /// <summary>
        /// Stops at the first '\0' or at the array end if there is none; {'a','b','\0','x'} gives
        /// "ab", and an empty array gives "".
        /// </summary>
        private string NullTerminatedCharArrayToString(char[] chars)
        {
            int nullIndex = 0;
            for (; nullIndex < chars.Length; nullIndex++)
            {
                if (chars[nullIndex] == 0)
                    break;
            }

            return new string(chars, 0, nullIndex);
        }

        /// <returns>array of file names which are without leading directory names</returns>

        public string[] EnumDirectoryFiles(string relativeDiscPath, string searchPattern)
        {
            try
            {
                // "Clip\\Sub" becomes "/Clip/Sub"; every disc operation applies the same rooting.
                string discPath = "/" + SwapPathSeparators(relativeDiscPath);
                // Only starts the enumeration; the names arrive through the polling loop that
                // follows.
                m_ftpComObject.EnumDirectoryFiles(discPath, searchPattern);
                FtpFileInfo[] fileInfoArray = CommonAsyncFileInfoLoop(discPath);
                string[] fileNameArray = new string[fileInfoArray.Length];
                for (int i = 0; i < fileInfoArray.Length; i++)
                {
                    fileNameArray[i] = NullTerminatedCharArrayToString(fileInfoArray[i].fileName);
                }
                return fileNameArray;
            }
            catch (COMException x)
            {
                // Only COM failures thrown directly here are wrapped; the polling loop already
                // turns its own failures into NoConnectException or IOException, and those pass
                // through unchanged.
                throw new System.IO.IOException("Unexpected COMException from ftp EnumDirectoryFiles", x);
            }
        }
        public long GetFileSizeInBytes(string relativeDiscPath)
        {
            return 0L;
        }

        /// <summary>
        /// Waits for a running get or put to finish, calling back with progress at most once per
        /// 250 ms while it is pending and once more on success. A failure code is turned into a
        /// localized IOException that names localFullPath, or into NoConnectException.
        /// </summary>
        private void CommonAsyncTransferStatusLoop(string localFullPath, TransferProgressCallback callback)
        {
            // The same args object is reused, so BytesTransferred still holds the previously
            // reported count when the next delta is computed.
            TransferProgressEventArgs eventArgs = new TransferProgressEventArgs();
            SimpleTimer timer = new SimpleTimer(); // just using to rate limit callbacks

            int hr = E_XDCAM_OPERATION_PENDING;
            while (hr == E_XDCAM_OPERATION_PENDING)
            {
                try
                {
                    m_ftpComObject.GetRequestResult(out hr);
                    if (hr == E_XDCAM_OPERATION_PENDING)
                    {
                        // The timer only starts over after a callback. Each wait can last up to
                        // 2000 ms, so callbacks are at least 250 ms apart but can be much further
                        // apart.
                        if (callback != null && timer.GetElapsedMilliseconds() > 250) // throttle the callbacks
                        {
                            long numBytesTransferred;
                            long totalBytes;
                            m_ftpComObject.GetTransferStatus(out numBytesTransferred, out totalBytes);
                            eventArgs.LocalFilePath = localFullPath;
                            eventArgs.TotalBytes = totalBytes;
                            // For example, a previous count of 1000 and a new count of 4000 give a
                            // delta of 3000.
                            eventArgs.BytesTransferredSinceLastProgress = numBytesTransferred - eventArgs.BytesTransferred;
                            eventArgs.BytesTransferred = numBytesTransferred;
                            bool cancelSignal = callback(this, eventArgs);
                            if (cancelSignal)
                            {
                                // Cancelling only asks the COM object to stop; polling continues
                                // until it reports a final result, and that result decides whether
                                // this method returns or throws.
                                m_ftpComObject.CancelRequest();
                            }
                            timer.Reset();
                        }

                        try
                        {
                            m_ftpComObject.WaitForRequestStatusChange(2000);
                        }
                        catch (COMException x)
                        {
                            // Time-outs just mean the request is still running; any other code is
                            // logged in hex and ends the loop.
                            if (x.ErrorCode != E_XDCAM_TIME_OUT)
                            {
                                hr = x.ErrorCode;
                                string message = string.Format("Async file transfer failed with hr = {0:x}", hr);
                                m_log.Error(message);
                            }
                        }
                    }
                }
                catch (COMException x)
                {
                    hr = x.ErrorCode;
                    string message = string.Format("Async file transfer failed with hr = {0:x}", hr);
                    m_log.Error(message);
                }
            }

            // GetTransferStatus is called even when there is no callback. A reported total of 0 is
            // replaced by the transferred count, so the last report never shows a zero total for a
            // finished transfer.
            if (hr >= 0)
            {
                // final callback
                long numBytesTransferred;
                long totalBytes;
                m_ftpComObject.GetTransferStatus(out numBytesTransferred, out totalBytes);
                if (callback != null)
                {
                    if (totalBytes == 0)
                        totalBytes = numBytesTransferred;
                    eventArgs.LocalFilePath = localFullPath;
                    eventArgs.TotalBytes = totalBytes;
                    eventArgs.BytesTransferredSinceLastProgress = numBytesTransferred - eventArgs.BytesTransferred;
                    eventArgs.BytesTransferred = numBytesTransferred;
                    callback(this, eventArgs);
                }
            }
            else
            {
                ResourceFactory rf = ResourceFactory.GetInstance();

                // Each known file error code selects its own resource message; any other negative
                // code falls back to errorUnexpectedArg.
                if (hr == E_XDCAM_NOT_CONNECTED)
                {
                    throw new NoConnectException();
                }
                else if (hr == E_XDCAM_FOPENFAILED)
                {
                    throw new IOException(rf.GetString("errorFileOpenArg", localFullPath));
                }
                else if (hr == E_XDCAM_FCREATEFAILED)
                {
                    throw new IOException(rf.GetString("errorCreateFileArg", localFullPath));
                }
                else if (hr == E_XDCAM_FREADFAILED)
                {
                    throw new IOException(rf.GetString("errorFileReadArg", localFullPath));
                }
                else if (hr == E_XDCAM_FWRITEFAILED)
                {
                    throw new IOException(rf.GetString("errorFileWriteArg", localFullPath));
                }
                else
                {
                    throw new IOException(rf.GetString("errorUnexpectedArg", localFullPath));
                }
            }
        }

        /// <summary>
        /// Creates the local folder before the download starts, so the COM object can create the
        /// file there; the call then blocks until the transfer finishes or throws.
        /// </summary>
        public void GetDiscFile(string relativeDiscPath, string localFullPath, TransferProgressCallback callback)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            string localDirectory = Path.GetDirectoryName(localFullPath);
            FileSystemUtils.CreateDirectoryIfNeeded(localDirectory);
            m_ftpComObject.GetFile(localFullPath, discPath);
            CommonAsyncTransferStatusLoop(localFullPath, callback);
        }

        /// <summary>
        /// A start of 0 with a count of 0 downloads the whole file; any other pair asks for that
        /// frame range. The ref values are passed on but not changed here, and the method either
        /// returns Success or throws.
        /// </summary>
        public PartialFileTransferResult GetPartialDiscFile(string relativeDiscPath, string localFullPath, ref long ixStartFrame, ref long cFrames, TransferProgressCallback callback)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            string localDirectory = Path.GetDirectoryName(localFullPath);
            FileSystemUtils.CreateDirectoryIfNeeded(localDirectory);
            PartialFileTransferResult result;
            try
            {
                if (ixStartFrame == 0L && cFrames == 0L)
                {
                    m_ftpComObject.GetFile(localFullPath, discPath);
                }
                else
                {
                    m_ftpComObject.GetPartialFile(localFullPath, discPath, ixStartFrame, cFrames);
                }
                CommonAsyncTransferStatusLoop(localFullPath, callback);
                // A transfer that reports success but leaves no local file is reported as a read
                // error.
                if (!File.Exists(localFullPath))
                {
                    ResourceFactory rf = ResourceFactory.GetInstance();
                    throw new IOException(rf.GetString("errorFileReadArg", localFullPath));
                }
                result = PartialFileTransferResult.Success;
            }
            catch (COMException x)
            {
                // COM failures from starting the request, or from status calls outside the loop's
                // handlers, are wrapped with this exception as the inner cause.
                throw new IOException(ResourceFactory.UT("Unexpected COMException from ftp GetPartialDiscFile"), x);
            }

            return result;
        }

        private string SwapPathSeparators(string path)
        {
            // Only backslashes are converted; forward slashes and doubled separators are left as
            // they are.
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// Uploads the local file; localFullPath also goes to the polling loop so it can appear in
        /// any error message.
        /// </summary>
        public void PutFileToDisc(string relativeDiscPath, string localFullPath, TransferProgressCallback callback)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            m_ftpComObject.PutFile(localFullPath, discPath);
            CommonAsyncTransferStatusLoop(localFullPath, callback);
        }

        /// <summary>
        /// Same polling as the enumeration loop, but with no payload: it returns normally on any
        /// non-negative result.
        /// </summary>
        private void CommonCommandStatusLoop()
        {
            int hr = E_XDCAM_OPERATION_PENDING;
            while (hr == E_XDCAM_OPERATION_PENDING)
            {
                try
                {
                    m_ftpComObject.GetRequestResult(out hr);
                    if (hr == E_XDCAM_OPERATION_PENDING)
                    {
                        try
                        {
                            m_ftpComObject.WaitForRequestStatusChange(2000);
                        }
                        catch (COMException x)
                        {
                            if (x.ErrorCode != E_XDCAM_TIME_OUT)
                                hr = x.ErrorCode;
                        }
                    }
                }
                catch (COMException x)
                {
                    hr = x.ErrorCode;
                }
            }

            if (hr < 0)
            {
                if (hr == E_XDCAM_NOT_CONNECTED)
                {
                    throw new NoConnectException();
                }
                else
                {
                    throw new System.IO.IOException(ResourceFactory.UT("Error with ftp command hr = ") + hr);
                }
            }
        }

        /// <summary>
        /// Each command below starts a single request and then blocks in CommonCommandStatusLoop
        /// until it succeeds or throws.
        /// </summary>
        public void DeleteDiscFile(string relativeDiscPath)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            m_ftpComObject.DeleteFile(discPath);
            CommonCommandStatusLoop();
        }

        public void CreateDirectory(string relativeDiscPath)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            m_ftpComObject.CreateDirectory(discPath);
            CommonCommandStatusLoop();
        }

        public void DeleteDirectory(string relativeDiscPath)
        {
            string discPath = "/" + SwapPathSeparators(relativeDiscPath);
            m_ftpComObject.RemoveDirectory(discPath);
            CommonCommandStatusLoop();
        }

        /// <summary>
        /// ReleaseComObject returns the remaining count, so the loop keeps releasing until it
        /// reaches zero; an object that is not a COM object is not released. Later calls on this
        /// instance throw NullReferenceException.
        /// </summary>
        public void Dispose()
        {
            while (Marshal.IsComObject(m_ftpComObject) && Marshal.ReleaseComObject(m_ftpComObject) > 0) ;
            m_ftpComObject = null;
        }

        /// <summary>
        /// The result codes compared by the loops; unchecked lets these values, which are above
        /// int.MaxValue, be stored as negative ints the way COM returns them.
        /// </summary>
        private const int E_XDCAM_OPERATION_PENDING = unchecked((int)0x8004E0AC);
        private const int E_XDCAM_TIME_OUT = unchecked((int)0x8004E02C);
        private const int E_XDCAM_NOT_CONNECTED = unchecked((int)0x8004E0EC);
        private const int E_XDCAM_FCREATEFAILED = unchecked((int)0x8004E006);
        private const int E_XDCAM_FOPENFAILED = unchecked((int)0x8004E007);
        private const int E_XDCAM_FREADFAILED = unchecked((int)0x8004E008);
        private const int E_XDCAM_FWRITEFAILED = unchecked((int)0x8004E009);

        private IFtpXDCAM m_ftpComObject;
        private IDictionary m_fileSizeMap;
        private ILog m_log;
    }
}
