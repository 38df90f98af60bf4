/*
 * Turns a format-change message into a list of per-stream format descriptions. Each
 * CaptureStreamFormatInfo copies the format type GUID and format code, plus the width and height
 * when the format is video. Its Is* properties classify the stream by comparing that GUID to
 * interface IDs.
 */
using System;
using System.Collections.Generic;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class CaptureStreamFormatInfo
    {
        /// <summary>
        /// Type IDs matched against FormatType by IsDV, IsDVAudio and IsHDV.
        /// </summary>
        private static readonly System.Guid IID_IDVInfo = new System.Guid("22168D51-0E39-4850-BF10-CDA19AD53EC4");
        private static readonly System.Guid IID_IDVAudioInfo = new System.Guid("D5455FAF-DA37-434e-80B3-FFBAFD7DA31C");
        private static readonly System.Guid IID_IMPEG2TransportStreamInfo = new System.Guid("D9DC58E6-9D2A-4d27-8780-82EE48202C64");

        public CaptureStreamFormatInfo(IFormatInfo formatInfo)
        {
            formatInfo.GetFormatType(out FormatType);
            FormatCode = formatInfo.FormatCode();

            // Formats that are not IVideoInfo report a width and height of 0.
            IVideoInfo iVideoInfo = formatInfo as IVideoInfo;
            if (iVideoInfo != null)
            {
                VideoWidth = iVideoInfo.Width();
                VideoHeight = iVideoInfo.Height();
            }
            else
            {
                VideoWidth = 0;
                VideoHeight = 0;
            }
        }

        public bool IsVideo
        {
            get
            {
                return FormatType == (typeof(IVideoInfo).GUID);
            }
        }

        public bool IsAudio
        {
            get
            {
                return FormatType == (typeof(IAudioInfo).GUID);
            }
        }

        public bool IsDV
        {
            get
            {
                return FormatType == IID_IDVInfo;
            }
        }

        public bool IsDVAudio
        {
            get
            {
                return FormatType == IID_IDVAudioInfo;
            }
        }

        public bool IsHDV
        {
            get
            {
                return FormatType == IID_IMPEG2TransportStreamInfo;
            }
        }

        /// <summary>
        /// Filled by GetFormatType in the constructor; every Is* property reads it.
        /// </summary>
        public readonly System.Guid FormatType;
        public readonly uint FormatCode;
        public readonly int VideoWidth;
        public readonly int VideoHeight;
    }

    public class CaptureFormatChangedEventArgs : EventArgs
    {
        public CaptureFormatChangedEventArgs(IMessage msg)
        {
            StreamFormats = new List<CaptureStreamFormatInfo>();
            
            Object o = null;
            // Entries "FormatInfo" 0, 1, 2 and onward are read until FindObject returns nonzero. A
            // message with none yields an empty list, and an entry that is not an IFormatInfo
            // makes the cast throw.
            for (int i = 0; (msg.FindObject("FormatInfo", i, out o) == 0); ++i)
            {
                StreamFormats.Add(new CaptureStreamFormatInfo((IFormatInfo)o));
            }
        }

        public readonly List<CaptureStreamFormatInfo> StreamFormats;
    }
}
