/*
 * Presents a list of files as one forward-only read stream, opening them in list order and moving
 * to the next when the current one runs out. Only reading is supported: seek, write, flush and
 * set-length throw, and Length is the summed size of all files.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// Stream that concatenates multiple streams to make it appear contiguous.
    /// </summary>
    public class MultiFileStream : Stream
    {
        List<string> m_fileList; //the files to join as one
        FileStream m_currentStream; //current stream for read loop
        /// <summary>
        /// Holds the index of the next file to open, not the open one; after the constructor it is
        /// 1.
        /// </summary>
        int m_currentIndex; //index in the file list for current stream
        long m_position; //position across all of the streams

        public MultiFileStream(List<string> fileList)
        {
            m_fileList = fileList;
            // m_currentIndex is not yet assigned here, so its default of 0 opens the first file;
            // an empty list throws at this index.
            m_currentStream = new FileStream(m_fileList[m_currentIndex], FileMode.Open, FileAccess.Read, FileShare.Read);
            m_currentIndex = 1; //the next file
            m_position = 0;
        }

        #region Stream overrides
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get
            {
                long totalSize = 0;
                // Sizes come from the file system on each call, so files of 2 MB and 3 MB report 5
                // MB without being opened.
                foreach(string fileName in m_fileList)
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    totalSize += fileInfo.Length;
                }
                return totalSize;
            }
        }

        public override long Position
        {
            get
            {
                return m_position;
            }
            set
            {
                throw new Exception("The method or operation is not implemented.");
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int bytesRead = m_currentStream.Read(buffer, offset, count);
            m_position += bytesRead;
            // A zero-byte read moves to the next file and reads again in the same call, so the
            // caller sees no gap between files; after the last file the zero is returned as end of
            // stream.
            if (bytesRead == 0 && m_currentIndex < m_fileList.Count)
            {
                //close and go to the next partition
                m_currentStream.Close();
                m_currentStream = new FileStream(m_fileList[m_currentIndex], FileMode.Open, FileAccess.Read, FileShare.Read);
                m_currentIndex++;
                bytesRead = m_currentStream.Read(buffer, offset, count);
                m_position += bytesRead;
            }
            return bytesRead;
        }

        public override void Flush()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void SetLength(long value)
        {
             throw new Exception("The method or operation is not implemented.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
             throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}
