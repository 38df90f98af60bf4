/*
 * Wraps a COM IStream so it can be used wherever a .NET Stream is expected, forwarding each Stream
 * call to the matching IStream method. Reads, writes, seeks, resizing and flushes go straight
 * through to the wrapped stream. CanRead, CanWrite and Length query its STATSTG on every access
 * rather than caching it. Position is built on Seek, which takes the new position from
 * IStream.Seek's output pointer.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace Sony.RaldaVo.IO
{
    public class IStreamAdapter : Stream
    {
        #region Constants

        /// <summary>
        /// Passed to Stat so that the stream name is not returned and nothing needs freeing.
        /// </summary>
        private const int STATFLAG_NONAME = 1;

        /// <summary>
        /// Read-only access has no bit set, so it is recognised only by the absence of both write
        /// bits.
        /// </summary>
        private const int STGM_READ = 0x00000000;
        private const int STGM_WRITE = 0x00000001;
        private const int STGM_READWRITE = 0x00000002;

        /// <summary>
        /// Members follow SeekOrigin's order and are passed to IStream.Seek as integers.
        /// </summary>
        enum ISTREAM_SEEK
        {
            STREAM_SEEK_SET = 0,
            STREAM_SEEK_CUR,
            STREAM_SEEK_END,
        }
        #endregion

        #region Private Members

        /// <summary>
        /// The wrapped COM stream that the data members call into, so the public constructor needs
        /// a non-null stream.
        /// </summary>
        private IStream m_iStream = null;
        #endregion

        private IStreamAdapter()
        {

        }

        public IStreamAdapter(IStream iStream)
        {
            m_iStream = iStream;
        }

        public override void Flush()
        {
            // Zero requests the default commit behaviour.
            m_iStream.Commit(0);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            ISTREAM_SEEK streamSeekOrigin;
            switch (origin)
            {
                case System.IO.SeekOrigin.Begin:
                    streamSeekOrigin = ISTREAM_SEEK.STREAM_SEEK_SET;
                    break;
                case System.IO.SeekOrigin.Current:
                    streamSeekOrigin = ISTREAM_SEEK.STREAM_SEEK_CUR;
                    break;
                case System.IO.SeekOrigin.End:
                    streamSeekOrigin = ISTREAM_SEEK.STREAM_SEEK_END;
                    break;
                default:
                    // Guards against SeekOrigin values cast from out-of-range integers.
                    throw new InvalidEnumArgumentException("origin", (int)origin, typeof(SeekOrigin));
            }

            long newPosition = 0;
            unsafe
            {
                // IStream.Seek reports the resulting position through a raw pointer to this local.
                long* temp = &newPosition;

                m_iStream.Seek(offset, (int)streamSeekOrigin, new IntPtr(temp));
            }

            return Convert.ToInt64(newPosition);
        }

        public override void SetLength(long value)
        {
            m_iStream.SetSize(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int numBytesRead = 0;
            // With offset 0 the caller's array is filled directly; otherwise a count-sized scratch
            // array is read into and then copied. For example, offset 10 and count 4 fill
            // target[0..3], which is then copied to buffer[10..13].
            byte[] target = (offset == 0) ? buffer : new byte[count];

            unsafe
            {
                int* numBytesReadPtr = &numBytesRead;
                m_iStream.Read(target, count, new IntPtr(numBytesReadPtr));
            }

            if (target != buffer)
            {
                // Copies only the bytes actually read, which can be fewer than count near the end
                // of the stream.
                Array.Copy(target, 0, buffer, offset, numBytesRead);
            }

            return numBytesRead;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int numBytesWritten = 0;
            byte[] source = buffer;
            if (offset != 0)
            {
                source = new byte[count];
                Array.Copy(buffer, offset, source, 0, count);
            }

            unsafe
            {
                int* numBytesWrittenPtr = &numBytesWritten;
                m_iStream.Write(source, count, new IntPtr(numBytesWrittenPtr));
            }

            // A short write is raised as an error because Stream.Write has no return value to
            // report it.
            if (numBytesWritten != count)
            {
                throw new IOException("Stream write failed - expected to write " + count + ", but actually wrote " + numBytesWritten);
            }
        }

        #region Public Properties

        public override bool CanRead
        {
            get 
            {
                STATSTG stat;
                m_iStream.Stat(out stat, STATFLAG_NONAME);

                // Keeps only the access bits: grfMode 0x2 allows read and write, 0x1 only write,
                // and 0 only read.
                int access = stat.grfMode & (STGM_WRITE | STGM_READWRITE);
                return (access == STGM_READ) || (access == STGM_READWRITE);
            }
        }

        public override bool CanSeek
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get 
            {
                STATSTG stat;
                m_iStream.Stat(out stat, STATFLAG_NONAME);

                int access = stat.grfMode & (STGM_WRITE | STGM_READWRITE);
                return (access == STGM_WRITE) || (access == STGM_READWRITE);
            }
        }

        public override long Length
        {
            get 
            {
                STATSTG stat;
                m_iStream.Stat(out stat, STATFLAG_NONAME);

                return stat.cbSize;
            }
        }

        public override long Position
        {
            get
            {
                // A zero-length relative seek leaves the position unchanged and returns it.
                return Seek(0, SeekOrigin.Current);
            }
            set
            {
                Seek(value, SeekOrigin.Begin);
            }
        }

        public Stream BaseStream
        {
            // Returns this adapter itself.
            get { return this; }
        } 
        #endregion
    }
}
