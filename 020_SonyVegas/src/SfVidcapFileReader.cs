/*
 * Reads a capture log file through IVidcapFileCOM and turns every clip of every tape into a Clip
 * bound to the given CaptureController. GetClipsFromFile opens the file, loops over the tapes and
 * hands each tape's clip count to ReadClipData, which fills one shared list. The COM object is
 * closed in a finally block. Relative clip paths are resolved against the default capture
 * directory, and In and Out are set only when the timecode format maps to an SMPTE type other than
 * None.
 */
using System.Collections;
using Sony.Capture;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using System.Runtime.InteropServices;
using System.IO;

namespace Sony.Vegas
{
    public class SfVidcapFileReader
    {
        private CaptureController m_myCaptureController;
        // the default directory for captured files
        private string m_strDefaultDir;

        /// <summary>
        /// The controller is handed to each new Clip and also builds its In and Out timecodes.
        /// </summary>
        public SfVidcapFileReader(CaptureController controller,
            string strDefaultCaptureDir)
        {
            m_myCaptureController = controller;
            m_strDefaultDir = strDefaultCaptureDir;
        }

        /// <summary>
        /// Returns an empty list when no COM object is created or the file has no tapes; exceptions
        /// from the COM calls propagate after Close runs.
        /// </summary>
        public IList GetClipsFromFile(string vidcapFilePath)
        {
            ArrayList vidcapClips = new ArrayList();
            IVidcapFileCOM vidcapFile = null;

            try
            {
                Vegas.COM.CreateVidcapFileCOM(out vidcapFile);

                if (vidcapFile != null)
                {
                    vidcapFile.Open(vidcapFilePath);

                    int tapeCount;
                    vidcapFile.GetTapeCount(out tapeCount);

                    for (int tapeIndex = 0; tapeIndex < tapeCount; ++tapeIndex)
                    {
                        string tapeName;
                        vidcapFile.GetTapeName(tapeIndex, out tapeName);

                        int clipCount;
                        vidcapFile.GetClipCount(tapeIndex, out clipCount);

                        ReadClipData(clipCount,
                            tapeName,
                            tapeIndex,
                            vidcapClips,
                            vidcapFile);
                    }
                }
            }
            finally
            {
                // Close runs whenever the object was created, even if Open or a later read threw.
                if (vidcapFile != null)
                {
                    vidcapFile.Close();
                }
            }

            return vidcapClips;
        }

        /// <summary>
        /// Appends to the caller's list, so clips keep file order: every clip of tape 0, then every
        /// clip of tape 1, and so on.
        /// </summary>
        private void ReadClipData(int nClipCount,
            string strTapeName,
            int tapeIndex,
            ArrayList vidcapClips,
            IVidcapFileCOM vidcapFile)
        {
            for (int clipIndex = 0; clipIndex < nClipCount; ++clipIndex)
            {
                Clip newClip = new Clip(m_myCaptureController);
                newClip.TapeName = strTapeName;

                string strFileName;
                vidcapFile.GetClipFilePath(tapeIndex, clipIndex, out strFileName);

                // For example, a bare "clip01.avi" is placed under the default directory, while a
                // rooted path is kept as given.
                if (!Path.IsPathRooted(strFileName))
                {
                    strFileName = Path.Combine(m_strDefaultDir, strFileName);
                }

                newClip.FilePath = strFileName;

                int tcFormat;
                // Queried again for each clip even though the call takes no index.
                vidcapFile.GetClipTimecodeFormat(out tcFormat);

                SMPTEType type = GetSmpteTypeFromInt(tcFormat);

                // With None, no frame numbers are read and In and Out are not assigned.
                if (type != SMPTEType.None)
                {
                    long lStartFrame;
                    vidcapFile.GetClipStartFrame(tapeIndex, clipIndex, out lStartFrame);
                    // The frame count goes through Timecode only to get nanoseconds, which
                    // CreateTimecode combines with the SMPTE type.
                    Timecode timeIn = Timecode.FromFrames(lStartFrame);
                    newClip.In = m_myCaptureController.CreateTimecode(type, timeIn.Nanos);

                    long lEndFrame;
                    vidcapFile.GetClipEndFrame(tapeIndex, clipIndex, out lEndFrame);
                    Timecode timeOut = Timecode.FromFrames(lEndFrame);
                    newClip.Out = m_myCaptureController.CreateTimecode(type, timeOut.Nanos);
                }

                vidcapClips.Add(newClip);
            }
        }

        /// <summary>
        /// Maps format codes 1 to 6 onto fixed SMPTE types, so 6 gives VideoNonDrop; 0 and any
        /// other value, such as 7 or -1, give None, which skips timecodes for the clip.
        /// </summary>
        private SMPTEType GetSmpteTypeFromInt(int tcFormat)
        {
            int nValue = tcFormat;
            switch (nValue)
            {
                case 0:
                    return SMPTEType.None;
                case 1:
                    return SMPTEType.Film16;
                case 2:
                    return SMPTEType.Film24;
                case 3:
                    return SMPTEType.Video24;
                case 4:
                    return SMPTEType.Video25;
                case 5:
                    return SMPTEType.VideoDrop;
                case 6:
                    return SMPTEType.VideoNonDrop;
                default:
                    return SMPTEType.None;
            }
        }
    }
}
