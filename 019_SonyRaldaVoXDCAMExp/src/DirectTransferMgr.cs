/*
 * Copies files between a local directory tree and a disc root folder, and lists, sizes, creates
 * and deletes entries there, joining every relative path onto the root given to the constructor.
 * GetDiscFile and PutFileToDisc both run CommonFileCopy, in opposite directions. Progress goes
 * through one TransferProgressEventArgs per transfer, and the destination is deleted when the copy
 * throws or the callback cancels. Transfers with a frame range go to FAMTransfer instead, with
 * this object passed as the manager seen by callbacks. The single copy buffer is created on first
 * use and kept for the instance's life.
 */
using System;
using System.IO;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// The DirectTransferMgr class allows transfer from a local store.
	/// </summary>
	public class DirectTransferMgr : IFileTransferMgr, IDisposable
	{
		/// <summary>
		/// Each read asks for 131072 bytes, and a progress report fires once at least twice that
		/// (262144 bytes) has been copied since the last report.
		/// </summary>
		private const Int32 TRANSFER_BUFFER_SIZE = 131072; // 128 K

		string	m_discRootPath;
		/// <summary>
		/// Created by CommonFileCopy on its first run and reused by later copies on the same
		/// instance.
		/// </summary>
		byte[]	m_buffer;

        public DirectTransferMgr(string discRootPath)
		{
			m_discRootPath = discRootPath;
		}
		/// <summary>
		/// Return directory files from the given relativeDiscPath as the root.
		/// </summary>
		public string[] EnumDirectoryFiles(string relativeDiscPath, string searchPattern)
		{
			// Path.Combine returns relativeDiscPath unchanged when it is rooted, so an absolute
			// path is used as-is here and in the other methods.
			string fullPath = Path.Combine(m_discRootPath, relativeDiscPath);

			string[] files = Directory.GetFiles(fullPath, searchPattern);

			// Strips the directory part so callers get bare file names from this non-recursive
			// search.
			for (int i = 0; i < files.Length; ++i)
			{
				files[i] = System.IO.Path.GetFileName(files[i]);
			}

			return files;
		}
		/// <summary>
		/// Return the file size
		/// </summary>
		public Int64 GetFileSizeInBytes(string relativeDiscPath)
		{
			string fullPath		= Path.Combine(m_discRootPath, relativeDiscPath);
			FileInfo fileInfo	= new FileInfo(fullPath);
			
			return fileInfo.Length;
		}
        /// <summary>
        /// The callback returning true means cancel: the loop stops after the current chunk, but
        /// the final callback still runs, and its result is ORed so an earlier cancel is kept. An
        /// empty source gives an empty destination and only the final callback, with
        /// BytesTransferred 0.
        /// </summary>
        private void CommonFileCopy(string sourceFullPath, string destFullPath, TransferProgressCallback callback, TransferProgressEventArgs args, out bool wasCanceled)
        {
			if (m_buffer == null)
				m_buffer = new byte[TRANSFER_BUFFER_SIZE];

			string destinationPath = Path.GetDirectoryName(destFullPath);

			FileSystemUtils.CreateDirectoryIfNeeded(destinationPath);

            wasCanceled = false;
			
			using (FileStream fsSrc = new FileStream(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				using (FileStream fsDst = new FileStream(destFullPath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					int bytesRead = 0;

					do
					{
						
						bytesRead = fsSrc.Read(m_buffer, 0, m_buffer.Length);

						if (bytesRead > 0)
						{
							// we want to read m_buffer.Length chunks but they may 
							// push us over the end of the file so we wrote
							// the number bytes read and not m_buffer.Length
							fsDst.Write(m_buffer, 0, bytesRead);
						
							args.BytesTransferredSinceLastProgress	+= bytesRead;
							args.BytesTransferred					+= bytesRead;

							// Example: a 300000-byte file reads 131072, 131072, then 37856 bytes;
							// the second read brings the counter to 262144 and fires the callback,
							// and the final callback reports 300000.
							if (callback != null && args.BytesTransferredSinceLastProgress >= (TRANSFER_BUFFER_SIZE*2))
							{
								wasCanceled = callback(this, args);
								args.BytesTransferredSinceLastProgress = 0;
							}
						}

					} while (!wasCanceled && bytesRead > 0);
				}

				// Final callback
				if (callback != null)
				{
					wasCanceled = callback(this, args) || wasCanceled;
				}
			}
		}

		/// <summary>
		/// GetDiscFile
		/// </summary>
		public void GetDiscFile(string relativeDiscPath, string localFullPath, TransferProgressCallback callback)
		{
			bool completeTransfer = false;

			TransferProgressEventArgs args = new TransferProgressEventArgs();

            bool wasCanceled = false;

            try
            {
			    string sourceFullPath = Path.Combine(m_discRootPath, relativeDiscPath);

			    FileInfo info = new FileInfo(sourceFullPath);

			    args.TotalBytes			= info.Length;
			    args.LocalFilePath		= localFullPath;
				
				CommonFileCopy(sourceFullPath, localFullPath, callback, args, out wasCanceled);
			
                completeTransfer = true;
            }
			finally
			{
				// Also runs when an exception is propagating, including one from FileInfo.Length
				// on a missing source before any copying. A failed delete is swallowed so the
				// original exception still reaches the caller.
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

        /// <summary>
        /// GetPartialDiscFile
        /// </summary>
        public PartialFileTransferResult GetPartialDiscFile(string relativeDiscPath, string localFullPath, ref Int64 ixStartFrame, ref Int64 cFrames, TransferProgressCallback callback)
        {
            // Zero start and zero count mean the whole file, copied without frame handling; both
            // paths return Success and report failure only by exception.
            if (ixStartFrame == 0 && cFrames == 0)
            {
                GetDiscFile(relativeDiscPath, localFullPath, callback);
                return PartialFileTransferResult.Success;
            }
            
            string discFullPath = Path.Combine(m_discRootPath, relativeDiscPath);

            FAMTransfer.GetPartialDiscFile(discFullPath, localFullPath, ref ixStartFrame, ref cFrames, this, callback); 
            
            return PartialFileTransferResult.Success;
        }
		public void PutFileToDisc(string relativeDiscPath, string localFullPath, TransferProgressCallback callback)
		{
			bool completeTransfer = false;

			TransferProgressEventArgs args = new TransferProgressEventArgs();

			bool wasCanceled = false;

			string destFullPath = Path.Combine(m_discRootPath, relativeDiscPath);

			try
			{
				
				FileInfo info = new FileInfo(localFullPath);
				
				args.TotalBytes			= info.Length;
				args.LocalFilePath		= localFullPath;

				CommonFileCopy(localFullPath, destFullPath, callback, args, out wasCanceled);

				completeTransfer = true;
			}
			finally
			{
				if (!completeTransfer || wasCanceled)
				{
					try 
					{
						File.Delete(destFullPath);
					}
					catch { }
				}
			}
		}
		public void DeleteDiscFile(string relativeDiscPath)
		{
			string path = Path.Combine(m_discRootPath, relativeDiscPath);
			File.Delete(path);
		}
		public void CreateDirectory(string relativeDiscPath)
		{
			string path = Path.Combine(m_discRootPath, relativeDiscPath);
			FileSystemUtils.CreateDirectoryIfNeeded(path);
		}

		/// <summary>
		/// Delete a directory on disc.  Make sure to have an empty directory.
		/// </summary>
		public void DeleteDirectory(string relativeDiscPath)
		{
			string path = Path.Combine(m_discRootPath, relativeDiscPath);
			// Directory.Delete without the recursive flag throws IOException if the directory
			// still has entries.
			Directory.Delete(path);
		}

		/// <summary>
		/// Implement IDisposable interface
		/// </summary>
		public void Dispose()
		{
		}
	}
}
