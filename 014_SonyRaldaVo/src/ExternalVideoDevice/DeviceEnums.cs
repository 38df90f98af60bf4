using System;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    /// <summary>
    /// Transport state of a deck. (DeckMode)(-1) is used by callers for "not known yet".
    /// </summary>
    public enum DeckMode
    {
        Invalid     = 0,
        Stop        = 1,
        Play        = 2,
        Pause       = 3,
        FastForward = 4,
        Rewind      = 5,
        Record      = 6,
        RecordPause = 7,
        Shuttle     = 8,
        Jog         = 9,
        Seek        = 10,
        Eject       = 11,
        NoTape      = 12,
    }

    /// <summary>
    /// Mode a device is loaded in. DeviceModeFlags has the bit 1 &lt;&lt; mode for each mode.
    /// </summary>
    public enum DeviceMode
    {
        Preview = 0,
        Print   = 1,
        Capture = 2,
    }

    /// <summary>
    /// Also the flags that group a device's Settings entries: 1 preview, 2 print, 4 capture.
    /// </summary>
    [Flags]
    public enum DeviceModeFlags
    {
        None    = 0x0,
        Preview = 0x1,
        Print   = 0x2,
        Capture = 0x4,
        All     = 0x7,
    }

    /// <summary>
    /// Deck abilities; callers ask with the mask 0xFF.
    /// </summary>
    [Flags]
    public enum DeckCapabilities
    {
        None        = 0x00,
        DeckControl = 0x01,
        Timecode    = 0x02,
        Seek        = 0x04,
        StepForward = 0x08,
        StepReverse = 0x10,
        Jog         = 0x20,
        Shuttle     = 0x40,
        Record      = 0x80,
    }

    /// <summary>
    /// Play speeds an AV/C deck supports in one direction.
    /// </summary>
    [Flags]
    public enum AVCPlayCaps
    {
        None    = 0x0,
        Slow    = 0x1,
        Normal  = 0x2,
        Fast    = 0x4,
        Fastest = 0x8,
    }

    /// <summary>
    /// Stereo/multiview presentations of a preview device. Mono is no bit, so it is always allowed.
    /// </summary>
    [Flags]
    public enum MultiviewModes
    {
        Mono         = 0x0,
        CheckerBoard = 0x1,
        LineByLine   = 0x2,
        QuadBuffer   = 0x4,
    }

    /// <summary>
    /// Tracks an auto edit prints; audio track i (0-based) is bit i + 8.
    /// </summary>
    [Flags]
    public enum AutoEditPresetFlags
    {
        VideoTrack       = 0x00000001,
        UseAllAvailable  = 0x00000010,
        UseSomeAvailable = 0x00000020,
        DATrack1         = 0x00000100,
        DATrack2         = 0x00000200,
        DATrack3         = 0x00000400,
        DATrack4         = 0x00000800,
        DATrack5         = 0x00001000,
        DATrack6         = 0x00002000,
        DATrack7         = 0x00004000,
        DATrack8         = 0x00008000,
        DATrack9         = 0x00010000,
        DATrack10        = 0x00020000,
        DATrack11        = 0x00040000,
        DATrack12        = 0x00080000,
    }

    public enum PrintMode
    {
        Manual    = 0,
        ManualPre = 1,
        Crash     = 2,
        CrashPre  = 3,
        Auto      = 4,
        AutoPre   = 5,
    }

    [Flags]
    public enum PrintModeFlags
    {
        None     = 0x0,
        Manual   = 0x1,
        Crash    = 0x2,
        AutoEdit = 0x4,
        Preview  = 0x8,
        All      = 0xF,
    }

    /// <summary>
    /// Signed shuttle speed: negative is reverse, 0 is still; callers clamp to -5..5.
    /// </summary>
    public enum ShuttleRate
    {
        Reverse5 = -5,
        Reverse4 = -4,
        Reverse3 = -3,
        Reverse2 = -2,
        Reverse1 = -1,
        Still    = 0,
        Forward1 = 1,
        Forward2 = 2,
        Forward3 = 3,
        Forward4 = 4,
        Forward5 = 5,
    }

    [Flags]
    public enum StopCaptureFlags
    {
        None          = 0x0,
        CancelCapture = 0x1,
    }

    /// <summary>
    /// What() of the messages a capture controller posts to IVideoCaptureNotify.
    /// </summary>
    public enum CaptureMessageType : uint
    {
        CaptureFormatChanged = 1,
        PreviewFormatChanged = 2,
        FileBeginning        = 3,
        FileEnded            = 4,
        ClipBeginning        = 5,
        ClipEnded            = 6,
        FrameDropped         = 7,
        CaptureFailed        = 8,
        CaptureStatus        = 9,
        TimecodeChanged      = 10,
    }

    /// <summary>
    /// What() of the messages a device category posts to IVideoDeviceNotify.
    /// </summary>
    public enum DeviceMessageType
    {
        DeviceAvailable      = 1,
        DeviceUnavailable    = 2,
        SubDeviceListChanged = 3,
        DeckModeChanged      = 4,
    }

    /// <summary>
    /// Encoding of the clips a capture writes.
    /// </summary>
    public enum ClipEncoding
    {
        Default      = 0,
        DV           = 1,
        HDV          = 2,
        MPEG2        = 3,
        Uncompressed = 4,
    }

    [Flags]
    public enum DeviceCapabilities
    {
        None         = 0x00,
        VideoCapture = 0x01,
        VideoPreview = 0x02,
        VideoPrint   = 0x04,
        DeckControl  = 0x08,
        Multiview    = 0x10,
    }

    [Flags]
    public enum PreviewCapabilities
    {
        None               = 0x0,
        CanDisplayToDevice = 0x1,
    }

    [Flags]
    public enum OutputFrameFlags
    {
        None          = 0x0,
        Discontinuity = 0x1,
        Repeat        = 0x2,
    }

    public delegate void DeviceInfoEventHandler(object sender, DeviceInfoEventArgs e);
    public delegate void DeckModeEventHandler(object sender, DeckModeEventArgs e);
    public delegate void VideoInfoEventHandler(object sender, VideoInfoEventArgs e);
    public delegate void TimecodeChangedEventHandler(object sender, TimecodeChangedEventArgs e);
    public delegate void FrameCountEventHandler(object sender, FrameCountEventArgs e);
    public delegate void CaptureFileEventHandler(object sender, CaptureFileEventArgs e);
    public delegate void CaptureClipEventHandler(object sender, CaptureClipEventArgs e);
    public delegate void CaptureErrorEventHandler(object sender, CaptureErrorEventArgs e);
    public delegate void CaptureFormatChangedEventHandler(object sender, CaptureFormatChangedEventArgs e);
}
