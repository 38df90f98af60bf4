// Stand-in for the editor's OFX host: the COM IStream the editor hands a filter for its saved
// state, here over a managed MemoryStream (only Read, Write, Seek and Stat are called).
using System;
using System.IO;
using System.Runtime.InteropServices;
using STATSTG = System.Runtime.InteropServices.STATSTG;

namespace OfxHostExample
{
#pragma warning disable 618
    public class HostStream : UCOMIStream
    {
        private readonly MemoryStream stream;

        public HostStream() : this(new MemoryStream()) { }

        public HostStream(MemoryStream stream)
        {
            this.stream = stream;
        }

        public MemoryStream Inner { get { return stream; } }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int n = stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void SetSize(long libNewSize) { stream.SetLength(libNewSize); }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG();
            pstatstg.type = 2; // STGTY_STREAM
            pstatstg.cbSize = stream.Length;
        }

        public void CopyTo(UCOMIStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void Commit(int grfCommitFlags) { }
        public void Revert() { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void Clone(out UCOMIStream ppstm) { throw new NotSupportedException(); }
    }
#pragma warning restore 618
}
