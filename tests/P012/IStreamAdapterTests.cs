using System;
using System.Runtime.InteropServices.ComTypes;
using Sony.RaldaVo.IO;
using Xunit;

namespace Tests.P012
{
    public class IStreamAdapterTests
    {
        const int STGM_WRITE = 0x1;
        const int STGM_READWRITE = 0x2;
        const int STGM_SHARE_DENY_WRITE = 0x20;

        /// <summary>A COM stream that only answers Stat, with the given mode.</summary>
        class ModeStream : IStream
        {
            readonly int myMode;
            public ModeStream(int mode) { myMode = mode; }
            public void Stat(out STATSTG pstatstg, int grfStatFlag) { pstatstg = new STATSTG(); pstatstg.grfMode = myMode; }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
            public void Commit(int grfCommitFlags) { }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { }
            public void Read(byte[] pv, int cb, IntPtr pcbRead) { throw new NotSupportedException(); }
            public void Revert() { }
            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition) { throw new NotSupportedException(); }
            public void SetSize(long libNewSize) { }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { }
            public void Write(byte[] pv, int cb, IntPtr pcbWritten) { throw new NotSupportedException(); }
        }

        [Fact]
        public void AccessIsReadWithAShareModeInTheStreamMode()
        {
            IStreamAdapter read = new IStreamAdapter(new ModeStream(STGM_SHARE_DENY_WRITE));
            Assert.True(read.CanRead);
            Assert.False(read.CanWrite);

            IStreamAdapter write = new IStreamAdapter(new ModeStream(STGM_WRITE | STGM_SHARE_DENY_WRITE));
            Assert.False(write.CanRead);
            Assert.True(write.CanWrite);

            IStreamAdapter both = new IStreamAdapter(new ModeStream(STGM_READWRITE | STGM_SHARE_DENY_WRITE));
            Assert.True(both.CanRead);
            Assert.True(both.CanWrite);
        }
    }
}
