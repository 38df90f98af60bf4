/*
 * Event data copying a video format's code, size, frame rate and pixel aspect ratio, taken either
 * from a message's "VideoInfo" entry or from a video info object given directly.
 */
using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class VideoInfoEventArgs : EventArgs
    {
        public VideoInfoEventArgs(IMessage msg)
            : base()
        {
            Object o = null;
            // A message without "VideoInfo" throws ArgumentException, and an entry that is not
            // IVideoInfo makes the cast below throw.
            if (msg.FindObject("VideoInfo", 0, out o) != 0)
            {
                throw new ArgumentException();
            }
            IVideoInfo vidInfo = (IVideoInfo)o;

            FormatCode = vidInfo.FormatCode();
            Width = vidInfo.Width();
            Height = vidInfo.Height();
            FrameRate = vidInfo.FrameRate();
            PixelAspectRatio = vidInfo.PixelAspectRatio();
        }

        public VideoInfoEventArgs(IVideoInfo videoInfo)
        {
            FormatCode = videoInfo.FormatCode();
            Width = videoInfo.Width();
            Height = videoInfo.Height();
            FrameRate = videoInfo.FrameRate();
            PixelAspectRatio = videoInfo.PixelAspectRatio();
        }

        public readonly uint FormatCode;
        public readonly int Width;
        public readonly int Height;
        public readonly double FrameRate;
        public readonly double PixelAspectRatio;
    }
}
