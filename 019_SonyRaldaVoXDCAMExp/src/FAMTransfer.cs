using System;
using System.Runtime.InteropServices;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Summary description for FAM.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity] // Security Optimization
	public class FAMTransfer
	{
		// dwCreateOption (bit field)
		const uint PARTIAL_PB = 0x00C1; // for frame grap (frame images copy) : 0xC1   : PARTIAL_PB, 0x20 : RANDOM_PB
		const UInt64 PD_INVALID_FILE_HANDLE = UInt64.MaxValue;
		private const Int32 TRANSFER_BUFFER_SIZE = (512 * 1024);

		#region DLLIMPORT
		/// <summary>
		/// Opens a handle of a file of ProDisc.
		/// If the number of file opening of ProDisc over the limit,
		/// it is generated the error (ERROR_TOOMANY_OPEN_FILES).
		/// </summary>
		[DllImport("ProDiscAPI.dll")]
		static extern UInt64 PdOpenFile(
			[MarshalAs(UnmanagedType.LPStr)] String filePath,
			uint fileOpenMode,
			uint startFrame,
			uint frameCount);

		/// <summary>
		/// Closes a handle of a file of ProDisc.
		/// </summary>
		[DllImport("ProDiscAPI.dll")]
		static extern bool PdCloseFile(UInt64 pdFileHandle);
		/// <summary>
		/// Reads from a opened file of ProDisc.
		/// File must be opened by PdOpenFile, and must be handle value.
		/// Each time call this function, it is read size that is minimum
		/// between remaining file size and cbBuffer value.
		/// </summary>
		[DllImport("ProDiscAPI.dll")]
		static extern bool PdReadFile(UInt64 pdFileHandle, IntPtr pBuffer, uint cbBuffer, out uint cbRead);
		#endregion

        /// <summary>
        /// Copies the frame range [ixStartFrame, ixStartFrame + cFrames) of a disc file through the
        /// ProDisc API into destFullPath, reporting progress every 1 MB and stopping when the
        /// callback returns true.
        /// </summary>
        public static void FileCopyLoop(    string                  sourceFullPath, 
                                            string                  destFullPath, 
                                            Int64                   ixStartFrame, 
                                            Int64                   cFrames,
                                            IFileTransferMgr        mgr,
                                            TransferProgressCallback callback, 
                                            TransferProgressEventArgs args, 
                                            out bool                wasCanceled)
        {
            // Each read lands in unmanaged memory and is copied into this managed buffer before
            // writing, because the native call fills an IntPtr.
            byte[] buffer = new byte[TRANSFER_BUFFER_SIZE];
            
            IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(TRANSFER_BUFFER_SIZE);
            
            try
            {
			    string destinationPath = Path.GetDirectoryName(destFullPath);

			    FileSystemUtils.CreateDirectoryIfNeeded(destinationPath);

                wasCanceled = false;

			    // Convert.ToUInt32 throws OverflowException for negative frame values or values
			    // above UInt32.MaxValue, before any handle is opened.
			    UInt64 fileHandle = PdOpenFile(sourceFullPath, PARTIAL_PB, Convert.ToUInt32(ixStartFrame), Convert.ToUInt32(cFrames));

			    // UInt64.MaxValue is the API's failure value, not zero.
			    if (fileHandle != PD_INVALID_FILE_HANDLE)
			    {
				    try
				    {
					    using (FileStream fsDst = new FileStream(destFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
					    {
						    int bytesRead = 0;
						
						    do
						    {
							    bool bRead  = false;
							    uint uiread = 0;

							    // A read of zero bytes with success marks the end of the range and
							    // ends the loop.
							    bRead = PdReadFile(fileHandle, unmanagedPointer, TRANSFER_BUFFER_SIZE, out uiread);
							
							    bytesRead = Convert.ToInt32(uiread);

							    if (!bRead)
							    {
								    throw new System.IO.IOException("FAM read error");
							    }

						
							    if (bytesRead > 0)
							    {
                                    Marshal.Copy(unmanagedPointer, buffer, 0, bytesRead);

								    fsDst.Write(buffer, 0, bytesRead);

								    args.BytesTransferredSinceLastProgress	+= bytesRead;
								    args.BytesTransferred                   += bytesRead;

								    // The callback runs once at least two buffers, 1 MB, have
								    // accumulated; its return value is the cancel flag.
								    if (callback != null && args.BytesTransferredSinceLastProgress >= (TRANSFER_BUFFER_SIZE*2))
								    {
									    wasCanceled = callback(mgr, args);
									    args.BytesTransferredSinceLastProgress = 0;
								    }
							    }

						    } while (!wasCanceled && bytesRead > 0);
					    }

				        // Final callback
				        if (callback != null)
				        {
					        // The final callback reports the total reached, and its result also
					        // counts, so a cancel at this point still deletes the output.
					        wasCanceled = callback(mgr, args) || wasCanceled;
				        }
				    }
				    finally
				    {
					    // The handle is closed even when a read fails, since ProDisc limits how
					    // many files may be open at once.
					    PdCloseFile(fileHandle);
					    fileHandle = PD_INVALID_FILE_HANDLE;
				    }
                }
			    else
			    {
				    throw new IOException("Cannot open " + sourceFullPath + " using FAM SDK.");
			    }
			}
			finally 
			{
				Marshal.FreeCoTaskMem(unmanagedPointer);
				unmanagedPointer = IntPtr.Zero;
			}
		}

		/// <summary>
		/// The ref frame arguments are passed on but never changed here.
		/// </summary>
		public static void GetPartialDiscFile(string discFullPath, string localFullPath, ref Int64 ixStartFrame, ref Int64 cFrames, IFileTransferMgr mgr, TransferProgressCallback callback)
		{
			bool completeTransfer = false;

			TransferProgressEventArgs args = new TransferProgressEventArgs();

            bool wasCanceled = false;

            try
            {
				args.LocalFilePath = localFullPath;

                // Goes through and actually just transfers the partial file.  The core routine is
                // called by the disc-specific sub-classes of IFileTransferMgr
                FAMTransfer.FileCopyLoop(discFullPath, localFullPath, ixStartFrame, cFrames, mgr, callback, args, out wasCanceled);

                completeTransfer = true;
            }
            finally
            {
                // The partial output is removed on any exception or cancel; errors from the delete
                // are ignored so the original exception still propagates.
                if (!completeTransfer || wasCanceled)
                {
                    try
                    {
                        File.Delete(localFullPath);
                    }
                    catch { }
                }
            }
        }
    }
}
