/*
 * Declares the IUnknown-based COM interface for reading a capture log file: open it, walk tapes
 * and their clips by zero-based index, read each clip's file path and frame range, then close it.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.Vegas
{
    [ComImport,
	Guid("B675902A-790B-4b41-8192-DD5889DB7F36"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVidcapFileCOM
    {
        void Open([In] string vidcapFilePath);
        void Close();

        void GetTapeCount(out int tapeCount);
        void GetTapeName([In] int tapeIndex, out string tapeName);

        void GetClipCount([In] int tapeIndex, out int clipCount);
        void GetClipName([In] int tapeIndex, [In] int clipIndex, out string clipName);
        void GetClipFilePath([In] int tapeIndex, [In] int clipIndex, out string fileName);
        /// <summary>
        /// Takes no tape or clip index, so it yields one format per opened file.
        /// </summary>
        void GetClipTimecodeFormat(out int smpteType);
        void GetClipStartFrame([In] int tapeIndex, [In] int clipIndex, out long startFrame);
        void GetClipEndFrame([In] int tapeIndex, [In] int clipIndex, out long endFrame);
    }
}
