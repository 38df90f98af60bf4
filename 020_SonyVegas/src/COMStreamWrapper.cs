using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Sony.Vegas
{
    /// <summary>
    /// Hands a managed Stream to the host as a COM IStream (the host reads or writes custom data
    /// through it). It stays in the caller's domain: a script's stream reaches the host by reference.
    /// </summary>
    internal class COMStreamWrapper : MarshalByRefObject, IStream
    {
        private readonly Stream myStream;

        public COMStreamWrapper(Stream stream)
        {
            if (null == stream)
                throw new ArgumentNullException();
            myStream = stream;
        }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int read = myStream.Read(pv, 0, cb);
            if (IntPtr.Zero != pcbRead)
                Marshal.WriteInt32(pcbRead, read);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            myStream.Write(pv, 0, cb);
            if (IntPtr.Zero != pcbWritten)
                Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = myStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (IntPtr.Zero != plibNewPosition)
                Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize)
        {
            myStream.SetLength(libNewSize);
        }

        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
        {
            byte[] buffer = new byte[4096];
            long total = 0;
            while (total < cb)
            {
                int read = myStream.Read(buffer, 0, (int)Math.Min(buffer.Length, cb - total));
                if (0 == read)
                    break;
                pstm.Write(buffer, read, IntPtr.Zero);
                total += read;
            }
            if (IntPtr.Zero != pcbRead)
                Marshal.WriteInt64(pcbRead, total);
            if (IntPtr.Zero != pcbWritten)
                Marshal.WriteInt64(pcbWritten, total);
        }

        public void Commit(int grfCommitFlags)
        {
            myStream.Flush();
        }

        public void Revert()
        {
            throw new NotSupportedException();
        }

        public void LockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void UnlockRegion(long libOffset, long cb, int dwLockType)
        {
            throw new NotSupportedException();
        }

        public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new System.Runtime.InteropServices.ComTypes.STATSTG();
            pstatstg.type = 2; // STGTY_STREAM
            pstatstg.cbSize = myStream.Length;
            pstatstg.grfMode = (myStream.CanWrite ? (myStream.CanRead ? 2 : 1) : 0);
        }

        public void Clone(out IStream ppstm)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>The media cannot be paired into a stereoscopic 3D subclip.</summary>
    public class IneligableMediaException : ApplicationException
    {
        public IneligableMediaException() { }
    }

    /// <summary>The project's settings do not allow the operation (for example a stereoscopic 3D subclip).</summary>
    public class ImproperProjectSettingException : ApplicationException
    {
        public ImproperProjectSettingException() { }
    }
}
