using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    ///  Informatino needed to recapture media.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), ComVisible(true), Guid("F29F1289-147B-419f-9665-07BAEEE1FF6D")]
    public struct CaptureMediaInfo
    {
        /// <summary>
        /// Max Path
        /// </summary>
        public const int MAX_PATH = 260;

        /// <summary>
        /// Max Tapename
        /// </summary>
        public const int MAX_TAPENAME = 260;

        /// <summary>
        /// Max UMID
        /// </summary>
        public const int MAX_UMID = 64;

        /// <summary>
        /// Filename copied from the original media
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_PATH)]
        public char[] fileName;

        /// <summary>
        /// Tapename copied from the original media
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_TAPENAME)]
        public char[] tapeName;

        /// <summary>
        /// Start of recapture in nanos.
        /// </summary>
        public long ntStart;

        /// <summary>
        /// Length of recapture in nanos.
        /// </summary>
        public long ntLength;

        /// <summary>
        /// The unique id of the original media.
        /// </summary>
        public Guid mediaIdentity;

        /// <summary>
        /// Capture method (tape, file)
        /// </summary>
        public CaptureMediaMethod captureMethod;

        /// <summary>
        /// Array filled with UMID from the original media
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_UMID)]
        public byte[] umid;
    }
}
