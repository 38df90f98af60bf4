using System;

namespace Sony.Vegas
{
    // Enumerations shared by the object model and the editor (the host side reads and writes their
    // numeric values through the I...COM interfaces).

    public enum MediaType { Unknown = 0, Video = 1, Audio = 2, None = Unknown }

    public enum EnvelopeType {
        Unknown = 0,
        // track and bus envelopes
        Volume, Pan, Mute, TrackMute, Composite, FadeToColor, MotionBlur, MotionBlurLength,
        VideoSupersampling, VideoLevel, Opacity,
        // event envelopes
        Velocity, PlaybackRate, PlayRate = PlaybackRate, Event, Fade, TransitionProgress,
        // bus and effect sends: a range each, the first and last named
        BusA = 0x100, BusZ = BusA + 25, Bus1 = 0x200, Bus32 = Bus1 + 31, SubMix1 = 0x300,
        FX1 = 0x400,
        AutomationEnvelopeStart = 0x1000, AutomationEnvelopeEnd = 0x1FFF
    }

    public enum RulerFormat {
        Unknown = 0, Samples, Time, Seconds, TimeAndFrames, AbsoluteFrames, MeasuresAndBeats, FeetAndFrames16mm,
        FeetAndFrames35mm, Smpte, SmpteFilmSync, SmpteFilmSyncIVTC, SmpteNonDrop, SmpteDrop, SmpteEBU, Smpte30,
        Smpte24, Smpte25, Smpte30Drop, SmpteDF, SmpteHHMMSSFF, Timecode, TimecodeWithFrames,
        NonDropFrameTimecode, DropFrameTimecode
    }

    public enum RenderStatus {
        Unknown = 0, NotStarted, Pending, Rendering, Stitching, Complete, Canceled, Failed,
        UncaughtErrorCanceled, UnknownException, InvalidArgument, NoFramesRendered, OK = Complete
    }

    public enum RenderTemplateStatus { INVALID = -1, VALID = 0 }

    public enum TrackMotionType { Invalid = -1, Motion = 0, Shadow, Glow, ParentMotion, ParentShadow, ParentGlow }

    public enum MarkerType {
        Unknown = 0, Marker, Region, CDMarker, CDRegion, CommandMarker, MediaMarker, MediaRegion,
        MediaCommandMarker, Command = CommandMarker
    }

    public enum Stereo3DOutputMode {
        Off = 0, None = Off, LeftOnly, RightOnly, SideBySideHalf, SideBySideFull, TopBottomHalf, TopBottomFull,
        LineAlternate, Checkerboard, AnaglyphicRedCyan, AnaglyphicAmberBlue, AnaglyphicGreenMagenta,
        LeftAndRight, Difference, Blend
    }

    public enum Stereo3DInputMode { Off = 0, SideBySideHalf, SideBySideFull, TopBottomHalf, TopBottomFull, LineAlternate, Pair }

    /// <summary>The host events a managed subscriber can hook (the id the host fires them by).</summary>
    public enum VegasEventID {
        AppInitialized = 0, AppActivated, AppDeactivate, AppWindowChanged, AppSkinChanged,
        ProjectOpening, ProjectOpened, ProjectClosed, ProjectSaving, ProjectSaved,
        TrackCountChanged, TrackStateChanged, TrackEventCountChanged, TrackEventStateChanged, TrackEventTimeChanged,
        MarkersChanged, MediaPoolChanged, RulerFormatChanged, MissingMedia,
        PlaybackStarted, PlaybackStopped, RenderStarted, RenderProgress, RenderFinished, StatusLogVideoPlayback
    }

    public enum CurveType { Invalid = -1, Linear = 0, Fast, Slow, Smooth, Sharp, None }

    /// <summary>
    /// Command categories. System and Scripts are the lowest and highest valid values (CustomCommand
    /// checks the range); Unknown lies below it.
    /// </summary>
    public enum CommandCategory { Unknown = -1, System = 0, File, Edit, View, Tools, Web, Script, Scripts }

    public enum VMKeyframeType { Position = 0, Linear, Hold, Smooth, Fast, Slow, Sharp }
    public enum VideoKeyframeType { Hold = 0, Linear, Fast, Slow, Smooth, Sharp, Manual, Split }

    public enum ProjectPathID { Render = 0, Capture = 1 }
    public enum SpecialPrefsPathID { YouTubeUserPrefs = 0 }
    public enum SettingsPathID { Capture = 0 }

    [Flags]
    public enum NormalizeFlags { None = 0, Norm = 1, Gain = 2 }

    public enum CompositeMode { Custom = 0, SourceAlpha, Add, Subtract, Multiply, Cut, Screen, Overlay, HardLight, Dodge, Burn, Darken, Lighten, Difference, DifferenceSquared }

    public enum AppSkinColorID {
        ButtonFace = 0, ButtonText, ButtonShadow, ButtonHighlight, ControlDark, ControlDarkDark, ControlLight,
        ControlLightLight, GrayText, Highlight, HighlightText, MenuBackground, MenuText, WindowBackground, WindowText
    }

    public enum ChannelRemapping { None = 0, Stereo = None, Left, Right, LeftRight, RightLeft, MuteLeft, MuteRight }

    public enum ProjectSaveType { Normal = 0, VegasMediaNetworkTemp, VegasMediaNetworkTempAudio, VegasMediaNetworkTempVideo }

    [Flags]
    public enum ArchiveProjectFlags { None = 0, SuppressMediaPathIndependenceWarning = 1 }

    public enum AudioBusMode { Stereo = 0, Surround }
    public enum BusType { Unknown = -1, All = 0, SubBus, FXBus, VideoBus }
    public enum DockWindowStyle : uint { Docked = 0, Floating = 1 }
    public enum ImageFileFormat { Unknown = 0, JPEG, PNG }
    public enum MediaBinNodeType { Unknown = 0, Bin, MediaRef }
    public enum MetaPathType { Invalid = -1, Subclip = 0, Generator, Sequence }
    public enum OFXParameterType { Unknown = 0, Boolean, Choice, Custom, Double, Double2D, Double3D, Integer, Integer2D, Integer3D, RGB, RGBA, String }
    public enum OFXInterpolationType { Unknown = 0, Linear, Manual, Split }
    public enum OFXControlPointType { Left = 0, Right }
    public enum OFXEffectType { Unknown = 0, Filter, Generator, Transition }
    public enum OwnerType { EventFadeIn = 0, EventFadeOut }
    public enum PanType { Mono = 0, Stereo }
    public enum PixelFormat { Int8Bit = 0, Float32Bit }
    public enum PlugInType { Root = 0, AudioAll, VideoFilter, VideoTransition, VideoGenerator, Video2to1 }
    public enum ShowDialogOption { Default = 0, Always, Never }
    public enum VertexID { TopLeft = 0, TopRight, BottomLeft, BottomRight, Center }
    public enum VideoAlphaType { Undefined = 0, None, Straight, Premultiplied }
    public enum VideoDeinterlaceMethod { None = 0, BlendFields, InterpolateFields }
    public enum VideoFieldOrder { Unknown = 0, ProgressiveScan, UpperFieldFirst, LowerFieldFirst, Progressive = ProgressiveScan }
    public enum VideoOutputRotation { None = 0, Rotate90, Rotate180, Rotate270 }
    public enum VideoPreviewSize { Auto = 0, Full, Half, Quarter }
    public enum MotionBlurType { Gaussian = 0, Pyramid, Box }
    public enum AudioResampleQuality { Draft = 0, Good, Best }
    public enum LowPassFilterQuality { Draft = 0, Good, Best }
    public enum BeatValue { Whole = 1, Half = 2, Quarter = 4, Eighth = 8 }
    [Flags]
    public enum AudioChannelFlags { None = 0, Mono = 1, Stereo = 2, Multichannel = 4 }
    public enum AutomationControlAutomationState { Off = 0, Read, Touch, Latch }
    public enum AutomationReadWriteState { Off = 0, Read, Write }
    public enum AutomationWritingMode { Off = 0, Touch, Latch }
    public enum UMIDType { BASIC = 0, EXTENDED }
    [Flags]
    public enum ScriptExitFlags { None = 0, ExitApplication = 1, ResumePlayback = 2, UnloadScriptDomain = 4 }
    public enum MediaFileType { Unknown = 0, Media, AuxiliaryData }
}

namespace Sony.Vegas
{
    /// <summary>The script engines a script text can be run with (the codes of <see cref="EngineType"/>).</summary>
    public enum ScriptEngineType { Unknown = 0, VBScript = 1, JScript = 2, CSharp = 3, Precompiled = 4 }
}

namespace Sony.Vegas
{
    /// <summary>The streams a render writes (the codes of Renderer's SFFIO_STREAM_TYPE_* masks).</summary>
    [Flags]
    public enum StreamType : uint { None = 0, Audio = 0x01, Video = 0x02 }
}
