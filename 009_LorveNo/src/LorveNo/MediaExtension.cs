using System;
using System.Linq;
using System.Text;
using Sony.Vegas;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Archive;
using MediaComposerExtensions;

namespace LorveNo
{
    public static class MediaExtension
    {
        private static readonly Guid SourceUMIDCustomDataID = new Guid("1D83C637-1C86-4914-905F-296D089EB598");

        /// <summary>
        /// Gets source umid from media if the umid exsists
        /// </summary>
        /// <param name="media">The media to get the umid</param>
        /// <returns>null if the custom data not exsists and umid in case it exsists</returns>
        public static UMID GetSourceUMID(this Media media)
        {
            // The UMID is read from custom data stored under a fixed key on the media.
            byte[] rawUmid = media.CustomData.GetBytes(SourceUMIDCustomDataID);
            UMID umidResult = null;
            if (rawUmid != null)
            {
                // Bytes that cannot form a UMID are treated the same as absent data and yield
                // null.
                try
                {
                    umidResult = new UMID(rawUmid);
                }
                catch (Exception)
                {
                    // In case the umid is not valid
                    umidResult = null;
                }
            }

            return umidResult;
        }

        /// <summary>
        /// Calculates framecount in media frame rate
        /// </summary>
        /// <param name="timecode">The timecode to convert</param>
        /// <returns> The frames in media frame rate </returns>
        public static long GetFrameCountByMediaRate(this Media media, Timecode timecode)
        {
            //if the media has no video, there is no way to get frame rate
            if (!media.HasVideo())
                return timecode.FrameCount;
            //get the first video stream, we know the media has video.
            VideoStream videoStream = media.GetVideoStreamByIndex(0);
            double frameRate = videoStream.GetFrameRate();
            double projectFrameRate = timecode.FrameRate;
            // Rates are compared after rounding to three decimals, so near-equal rates are treated
            // as equal.
            if (double.Parse(frameRate.ToString("0.000")).Equals(double.Parse(projectFrameRate.ToString("0.000"))))
            {
                return timecode.FrameCount;
            }
            else
            {
                // Milliseconds converted to seconds.
                var msec = timecode.ToMilliseconds() / 1000.0;
                var exactFrame = msec * frameRate;
                // Rounds up any fractional frame, e.g. 2.1 seconds at 25 fps gives 52.5, returned
                // as 53.
                return (long)(exactFrame + ((exactFrame % 1) > 0 ? 1 : 0));
            }
        }
    }
}
