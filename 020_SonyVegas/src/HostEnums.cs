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
        VideoSupersampling, VideoLevel = Composite, Opacity = Composite,
        // event envelopes (Event and Fade: other names of the track volume and composite level envelopes)
        Velocity = 12, PlaybackRate, PlayRate = PlaybackRate, Event = Volume, Fade = Composite, TransitionProgress = 16,
        // bus and effect sends: a range each, the first and last named
        BusA = 0x100, BusZ = BusA + 25, Bus1 = 0x200, Bus32 = Bus1 + 31, SubMix1 = 0x300,
        FX1 = 0x400,
        AutomationEnvelopeStart = 0x1000, AutomationEnvelopeEnd = 0x1FFF
    }

    public enum RulerFormat {
        Unknown = 0, Samples, Time, Smpte, SmpteFilmSync, SmpteFilmSyncIVTC, SmpteNonDrop, SmpteDrop, SmpteEBU, Smpte30,
        Smpte24, Smpte25, Smpte30Drop, SmpteDF, SmpteHHMMSSFF, Timecode, TimecodeWithFrames,
        NonDropFrameTimecode, DropFrameTimecode
    }

    public enum RenderStatus {
        Unknown = 0, NotStarted, Pending, Rendering, Stitching, Complete, Canceled, Failed,
        UncaughtErrorCanceled, UnknownException, InvalidArgument, NoFramesRendered, OK = Pending
    }

    public enum RenderTemplateStatus { INVALID = -1 }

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

    public enum Stereo3DInputMode { Off = 0 }

    /// <summary>The host events a managed subscriber can hook (the id the host fires them by).</summary>
    public enum VegasEventID {
        AppInitialized = 0, AppActivated, AppDeactivate, AppWindowChanged, AppSkinChanged,
        ProjectOpening, ProjectOpened, ProjectClosed, ProjectSaving, ProjectSaved,
        TrackCountChanged, TrackStateChanged, TrackEventCountChanged, TrackEventStateChanged, TrackEventTimeChanged,
        MarkersChanged, MediaPoolChanged, RulerFormatChanged, MissingMedia,
        PlaybackStarted, PlaybackStopped, RenderStarted, RenderProgress, RenderFinished, StatusLogVideoPlayback
    }

    public enum CurveType { Invalid = -1, Linear = 0, Fast, Slow, Smooth, Sharp }

    /// <summary>
    /// Command categories. System and Scripts are the lowest and highest valid values (CustomCommand
    /// checks the range); Unknown lies below it.
    /// </summary>
    public enum CommandCategory { Unknown = -1, System = 0, File, Edit, View, Tools, Web, Script, Scripts }

    public enum VMKeyframeType { Position = 0 }
    public enum VideoKeyframeType { Linear = 1 }

    public enum ProjectPathID { Render = 0, Capture = 1 }
    public enum SpecialPrefsPathID { YouTubeUserPrefs = 0 }
    public enum SettingsPathID { Capture = 0 }

    [Flags]
    public enum NormalizeFlags { None = 0, Norm = 1, Gain = 2 }

    public enum CompositeMode { }

    public enum AppSkinColorID {
        ButtonFace = 0, ButtonText, ButtonShadow, ButtonHighlight, ControlDark, ControlDarkDark, ControlLight,
        ControlLightLight, GrayText, Highlight, HighlightText, MenuBackground, MenuText, WindowBackground, WindowText
    }

    public enum ChannelRemapping { None = 0, Stereo = None, Left, Right, LeftRight, RightLeft, MuteLeft, MuteRight }

    public enum ProjectSaveType { VegasMediaNetworkTemp = 1, VegasMediaNetworkTempAudio, VegasMediaNetworkTempVideo }

    [Flags]
    public enum ArchiveProjectFlags { None = 0, SuppressMediaPathIndependenceWarning = 1 }

    public enum AudioBusMode { Stereo = 0, Surround }
    public enum BusType { Unknown = -1, All = 0, SubBus, FXBus, VideoBus }
    public enum DockWindowStyle : uint { Docked = 0, Floating = 1 }
    public enum ImageFileFormat { Unknown = 0 }
    public enum MediaBinNodeType { Unknown = 0, Bin, MediaRef }
    public enum MetaPathType { Invalid = -1, Subclip = 0, Generator, Sequence }
    public enum OFXParameterType { Unknown = 0, Boolean, Choice, Custom, Double, Double2D, Double3D, Integer, Integer2D, Integer3D, RGB, RGBA, String }
    public enum OFXInterpolationType { Unknown = 0, Manual = 2, Split = 3 }
    public enum OFXControlPointType { }
    public enum OFXEffectType { }
    public enum OwnerType { EventFadeIn = 0, EventFadeOut }
    public enum PanType { Mono = 0 }
    public enum PixelFormat { Int8Bit = 0, Float32Bit }
    public enum PlugInType { Root = 0, AudioAll, VideoFilter, VideoTransition, VideoGenerator, Video2to1 }
    public enum ShowDialogOption { Default = 0, Always, Never }
    public enum VertexID { TopLeft = 0, TopRight, BottomLeft, BottomRight, Center }
    public enum VideoAlphaType { None = 1, Straight = 2 }
    public enum VideoDeinterlaceMethod { None = 0 }
    public enum VideoFieldOrder { Unknown = 0, ProgressiveScan, UpperFieldFirst, LowerFieldFirst, Progressive = ProgressiveScan }
    public enum VideoOutputRotation { None = 0 }
    public enum VideoPreviewSize { Auto = 0, Full }
    public enum MotionBlurType { }
    public enum AudioResampleQuality { }
    public enum LowPassFilterQuality { }
    public enum BeatValue { }
    [Flags]
    public enum AudioChannelFlags { }
    public enum AutomationControlAutomationState { }
    public enum AutomationReadWriteState { }
    public enum AutomationWritingMode { }
    public enum UMIDType { BASIC = 0 }
    [Flags]
    public enum ScriptExitFlags { ExitApplication = 1, ResumePlayback = 2, UnloadScriptDomain = 4 }
    public enum MediaFileType { AuxiliaryData = 2 }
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
    public enum StreamType : uint { Audio = 0x01, Video = 0x02 }
}
