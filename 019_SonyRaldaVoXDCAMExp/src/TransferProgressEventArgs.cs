/*
 * Mutable counters for one transfer. The copy loops add each chunk's size to both byte counters
 * and hand the same instance to every progress callback, so callbacks see running totals.
 * TotalBytes is set before a whole-file copy starts.
 */
using System;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Summary description for TransferProgress.
	/// </summary>
	public class TransferProgressEventArgs : EventArgs
	{
		string	m_localFilePath;
		bool	m_usedExistingFile;
		Int64	m_bytesTransferredSinceLastProgress;
		Int64	m_bytesTransferred;
		Int64	m_totalBytes;
		
		public string LocalFilePath 
		{
			get { return m_localFilePath; }
			set { m_localFilePath = value; }
		}
		public bool UsedExistingFile 
		{
			get { return m_usedExistingFile; }
			set { m_usedExistingFile = value; }
		}
		/// <summary>
		/// Set back to zero after each interval callback, so it holds only the bytes copied since
		/// the last report.
		/// </summary>
		public Int64 BytesTransferredSinceLastProgress 
		{
			get { return m_bytesTransferredSinceLastProgress; }
			set { m_bytesTransferredSinceLastProgress = value; }
		}
		public Int64 BytesTransferred 
		{
			get { return m_bytesTransferred; }
			set { m_bytesTransferred = value; }
		}
		public Int64 TotalBytes 
		{
			get { return m_totalBytes; }
			set { m_totalBytes = value; }
		}
		public override string ToString()
		{
			return String.Format("LocalFilePath: {0} Bytes Transferred: {1} Since Last: {2} TotalBytes: {3}", 
							LocalFilePath, 
							BytesTransferred, 
							BytesTransferredSinceLastProgress, 
							TotalBytes);
		}
	}
}
