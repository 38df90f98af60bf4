/*
 * Wraps a Project's settings as typed .NET properties. Every getter and setter goes straight to
 * the object returned by myProject.GetCOM(), so nothing is cached and each access sees the current
 * project state. Classes that read several values with a single COM call (mixer info, ruler info)
 * rewrite the whole set when one value changes: they read all values first and pass the untouched
 * ones back unchanged. Validation happens before the COM call, so a rejected value leaves the
 * project unchanged. SummaryProperties also converts between four-character codes, their packed
 * integer form and readable label names.
 */
using System;
using SysMan;

namespace Sony.Vegas {
	/// <summary>
	/// Shared shape for project and preview video settings, so callers can read width, height,
	/// rate, field order and aspect the same way for both.
	/// </summary>
	public abstract class VideoProperties {
		/// <summary>
		/// Tells the shared COM render-quality calls which settings set (Project or Preview) to
		/// read or write; fixed by each subclass constructor.
		/// </summary>
		protected readonly VideoPropertiesType myType;
		protected readonly Project myProject;

		public abstract int Width { get; set; }
		public abstract int Height { get; set; }
		public abstract double FrameRate { get; set; }
		public abstract VideoFieldOrder FieldOrder { get; set; }
		public abstract double PixelAspectRatio { get; set; }

		internal VideoProperties(Project project, VideoPropertiesType type) {
			myProject = project;
			myType = type;
		}
	}

	/// <summary>
	/// Editable project video settings. Each property forwards one value to or from the project's
	/// COM object.
	/// </summary>
	public class ProjectVideoProperties : VideoProperties {
		internal ProjectVideoProperties(Project project)
			: base(project, VideoPropertiesType.Project) {
		}

		public override int Width {
			get {
				return myProject.GetCOM().ProjectVideoWidth;
			}
			set {
				myProject.GetCOM().ProjectVideoWidth = value;
			}
		}
		public override int Height {
			get {
				return myProject.GetCOM().ProjectVideoHeight;
			}
			set {
				myProject.GetCOM().ProjectVideoHeight = value;
			}
		}
		public override double FrameRate {
			get {
				return myProject.GetCOM().ProjectVideoFrameRate;
			}
			set {
				myProject.GetCOM().ProjectVideoFrameRate = value;
			}
		}
		public override VideoFieldOrder FieldOrder {
			get {
				return myProject.GetCOM().ProjectVideoInterlace;
			}
			set {
				myProject.GetCOM().ProjectVideoInterlace = value;
			}
		}
		public override double PixelAspectRatio {
			get {
				return myProject.GetCOM().ProjectVideoPixelAspect;
			}
			set {
				myProject.GetCOM().ProjectVideoPixelAspect = value;
			}
		}

		public VideoOutputRotation OutputRotation {
			get {
				return myProject.GetCOM().ProjectVideoRotation;
			}
			set {
				myProject.GetCOM().ProjectVideoRotation = value;
			}
		}
		/// <summary>
		/// Uses the same COM pair as PreviewVideoProperties.RenderQuality but passes myType
		/// (Project), so the two quality values are stored separately.
		/// </summary>
		public VideoRenderQuality RenderQuality {
			get {
				Int32 q = 0;
				myProject.GetCOM().GetVideoRenderQuality(myType, out q);
				return (VideoRenderQuality) q;
			}
			set {
				if (Appgrade.AllowProjectRotation)
					myProject.GetCOM().SetVideoRenderQuality(myType, (Int32) value);
			}
		}
		public MotionBlurType MotionBlurType {
			get {
				Int32 type = -1;
				myProject.GetCOM().GetMotionBlurType(out type);
				return (MotionBlurType) type;
			}
			set {
				myProject.GetCOM().SetMotionBlurType((Int32) value);
			}
		}
		public VideoDeinterlaceMethod DeinterlaceMethod {
			get {
				Int32 method = 0;
				myProject.GetCOM().GetVideoDeinterlaceMethod(out method);
				return (VideoDeinterlaceMethod) method;
			}
			set {
				myProject.GetCOM().SetVideoDeinterlaceMethod((Int32) value);
			}
		}
		/// <summary>
		/// Returns whatever path the COM call writes to its out argument; it starts as null.
		/// </summary>
		public string PrerenderedFilesFolder {
			get {
				String path = null;
				myProject.GetCOM().GetPreviewPath(out path);
				return path;
			}
			set {
				// Null is rejected here, before the directory string check runs.
				if (value == null)
					throw new System.ArgumentNullException();
				Vegas.ValidateDirectoryString(value);
				myProject.GetCOM().SetPreviewPath(value);
			}
		}
		/// <summary>
		/// The setter clamps out-of-range enum values instead of rejecting them. For example,
		/// (PixelFormat)-3 becomes Int8Bit and (PixelFormat)5 becomes Float32Bit. Only raw values 0
		/// and 1 pass through unchanged.
		/// </summary>
		public PixelFormat PixelFormat {
			get {
				return myProject.GetCOM().ProjectVideoPixelFormat;
			}
			set {
				if (0 > (Int32) value)
					value = PixelFormat.Int8Bit;
				if (1 < (Int32) value)
					value = PixelFormat.Float32Bit;
				myProject.GetCOM().ProjectVideoPixelFormat = value;
			}
		}

		/// <summary>
		/// Accepts every mode that IsValidProjectStereo3DMode allows; anything else, including
		/// LeftAndRight, throws before the project is touched.
		/// </summary>
		public Stereo3DOutputMode Stereo3DMode {
			get {
				Stereo3DOutputMode mode = Stereo3DOutputMode.Off;
				myProject.GetCOM().GetProject3DMode(out mode);
				return mode;
			}
			set {
				if (!IsValidProjectStereo3DMode(value))
					throw new System.ArgumentOutOfRangeException();
				myProject.GetCOM().SetProject3DMode(value);
			}
		}
		/// <summary>
		/// The swap, crosstalk and crosstalk-in-render accessors all take a layout mode and share
		/// one rule: the mode must pass IsValidProjectStereo3DParamMode. Off, LeftOnly, RightOnly,
		/// Blend, Difference and LeftAndRight throw ArgumentOutOfRangeException.
		/// </summary>
		public bool GetStereo3DSwap(Stereo3DOutputMode mode) {
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			bool swap = false;
			myProject.GetCOM().GetProject3DSwap(mode, out swap);
			return swap;
		}
		public void SetStereo3DSwap(Stereo3DOutputMode mode, bool value) {
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			myProject.GetCOM().SetProject3DSwap(mode, value);
		}
		public float GetStereo3DCrosstalkCancelation(Stereo3DOutputMode mode) {
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			float amount = 0f;
			myProject.GetCOM().GetProject3DCrosstalk(mode, out amount);
			return amount;
		}
		/// <summary>
		/// The amount must lie in 0.0 to 1.0 inclusive. It is checked before the mode, so 1.5 with
		/// any mode throws, and 0.0 or 1.0 is accepted if the mode is valid.
		/// </summary>
		public void SetStereo3DCrosstalkCancelation(Stereo3DOutputMode mode, float value) {
			if (value < 0.0)
				throw new System.ArgumentOutOfRangeException();
			if (value > 1.0)
				throw new System.ArgumentOutOfRangeException();
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			myProject.GetCOM().SetProject3DCrosstalk(mode, value);
		}
		public bool GetIncludeCrosstalkCancelationInRenders(Stereo3DOutputMode mode) {
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			bool include = false;
			myProject.GetCOM().GetProject3DCrosstalkRender(mode, out include);
			return include;
		}
		public void SetIncludeCrosstalkCancelationInRenders(Stereo3DOutputMode mode, bool value) {
			if (!IsValidProjectStereo3DParamMode(mode))
				throw new System.ArgumentOutOfRangeException();
			myProject.GetCOM().SetProject3DCrosstalkRender(mode, value);
		}

		/// <summary>
		/// Whitelist for the project's active 3D mode. The default label shares the false branch
		/// with LeftAndRight, so any undefined enum value is rejected as well.
		/// </summary>
		private static bool IsValidProjectStereo3DMode(Stereo3DOutputMode mode) {
			switch (mode) {
				case Stereo3DOutputMode.Off:
				case Stereo3DOutputMode.SideBySideHalf:
				case Stereo3DOutputMode.SideBySideFull:
				case Stereo3DOutputMode.TopBottomHalf:
				case Stereo3DOutputMode.TopBottomFull:
				case Stereo3DOutputMode.AnaglyphicRedCyan:
				case Stereo3DOutputMode.AnaglyphicAmberBlue:
				case Stereo3DOutputMode.AnaglyphicGreenMagenta:
				case Stereo3DOutputMode.LineAlternate:
				case Stereo3DOutputMode.Checkerboard:
				case Stereo3DOutputMode.LeftOnly:
				case Stereo3DOutputMode.RightOnly:
				case Stereo3DOutputMode.Blend:
				case Stereo3DOutputMode.Difference:
					return true;
				default:
				case Stereo3DOutputMode.LeftAndRight:
					return false;
			}
		}
		/// <summary>
		/// Narrower whitelist for the per-mode parameters: only the side-by-side, top/bottom,
		/// anaglyph, line-alternate and checkerboard layouts qualify. Undefined values fall into
		/// the false branch through default.
		/// </summary>
		private static bool IsValidProjectStereo3DParamMode(Stereo3DOutputMode mode) {
			switch (mode) {
				case Stereo3DOutputMode.SideBySideHalf:
				case Stereo3DOutputMode.SideBySideFull:
				case Stereo3DOutputMode.TopBottomHalf:
				case Stereo3DOutputMode.TopBottomFull:
				case Stereo3DOutputMode.AnaglyphicRedCyan:
				case Stereo3DOutputMode.AnaglyphicAmberBlue:
				case Stereo3DOutputMode.AnaglyphicGreenMagenta:
				case Stereo3DOutputMode.LineAlternate:
				case Stereo3DOutputMode.Checkerboard:
					return true;
				default:
				case Stereo3DOutputMode.Off:
				case Stereo3DOutputMode.LeftAndRight:
				case Stereo3DOutputMode.LeftOnly:
				case Stereo3DOutputMode.RightOnly:
				case Stereo3DOutputMode.Blend:
				case Stereo3DOutputMode.Difference:
					return false;
			}
		}

		/// <summary>
		/// Returns the flag the COM call reports, which is true when matching the file changed any
		/// setting.
		/// </summary>
		public bool MatchProjectSettingsWithFile(string filePath) {
			bool changes = false;
			myProject.GetCOM().MatchVideoSettings(filePath, out changes);
			return changes;
		}
		/// <summary>
		/// Passes the media's MediaID to the COM call rather than the Media object itself.
		/// </summary>
		public bool MatchProjectSettingsWithMedia(Media media) {
			bool changes = false;
			myProject.GetCOM().MatchVideoSettingsToMedia(media.MediaID, out changes);
			return changes;
		}
	}

	/// <summary>
	/// Read-only view of the preview video format. The five inherited setters throw
	/// NotSupportedException, and only RenderQuality and the preview size can be changed.
	/// </summary>
	public class PreviewVideoProperties : VideoProperties {
		internal PreviewVideoProperties(Project project)
			: base(project, VideoPropertiesType.Preview) {
		}
		public override int Width {
			get {
				return myProject.GetCOM().PreviewVideoWidth;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public override int Height {
			get {
				return myProject.GetCOM().PreviewVideoHeight;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public override double FrameRate {
			get {
				return myProject.GetCOM().PreviewVideoFrameRate;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public override VideoFieldOrder FieldOrder {
			get {
				return myProject.GetCOM().PreviewVideoInterlace;
			}
			set {
				throw new System.NotSupportedException();
			}
		}
		public override double PixelAspectRatio {
			get {
				return myProject.GetCOM().PreviewVideoPixelAspect;
			}
			set {
				throw new System.NotSupportedException();
			}
		}

		/// <summary>
		/// Same COM calls as the project's RenderQuality, but with myType set to Preview, so it
		/// changes only the preview quality. Unlike the project version, this setter has no
		/// condition.
		/// </summary>
		public VideoRenderQuality RenderQuality {
			get {
				Int32 q = 0;
				myProject.GetCOM().GetVideoRenderQuality(myType, out q);
				return (VideoRenderQuality) q;
			}
			set {
				myProject.GetCOM().SetVideoRenderQuality(myType, (Int32) value);
			}
		}
		/// <summary>
		/// True only when PreviewSize is exactly Full. Setting false always stores Auto, so any
		/// other previously chosen size is replaced. After FullSize = false, PreviewSize reads
		/// Auto.
		/// </summary>
		public bool FullSize {
			get {
				return PreviewSize == VideoPreviewSize.Full;
			}
			set {
				if (value)
					PreviewSize = VideoPreviewSize.Full;
				else
					PreviewSize = VideoPreviewSize.Auto;
			}
		}
		public VideoPreviewSize PreviewSize {
			get {
				VideoPreviewSize size;
				myProject.GetCOM().GetVideoPreviewSize(out size);
				return size;
			}
			set {
				myProject.GetCOM().SetVideoPreviewSize(value);
			}
		}
	}

	/// <summary>
	/// Base audio settings whose two virtual properties throw NotSupportedException for both get
	/// and set unless a subclass overrides them.
	/// </summary>
	public class AudioProperties {
		protected readonly Project myProject;

		internal AudioProperties(Project project) {
			myProject = project;
		}

		public virtual UInt32 SampleRate {
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}
		public virtual UInt32 BitDepth {
			get { throw new System.NotSupportedException(); }
			set { throw new System.NotSupportedException(); }
		}
	}

	/// <summary>
	/// Audio settings backed by the project's mixer and related COM calls.
	/// </summary>
	public class ProjectAudioProperties : AudioProperties {
		internal ProjectAudioProperties(Project project) : base(project) {
		}

		/// <summary>
		/// GetMixerInfo returns sample rate and bit depth together. Each getter discards the value
		/// it does not need.
		/// </summary>
		public override UInt32 SampleRate {
			get {
				UInt32 sampleRate = 0, bitDepth = 0;
				myProject.GetCOM().GetMixerInfo(out sampleRate, out bitDepth);
				return sampleRate;
			}
			// SetMixerInfo needs both values, so the current bit depth is read first and written
			// back unchanged with the new rate. The BitDepth setter does the reverse.
			set {
				UInt32 sampleRate = 0, bitDepth = 0;
				myProject.GetCOM().GetMixerInfo(out sampleRate, out bitDepth);
				myProject.GetCOM().SetMixerInfo(value, bitDepth);
			}
		}
		public override UInt32 BitDepth {
			get {
				UInt32 sampleRate = 0, bitDepth = 0;
				myProject.GetCOM().GetMixerInfo(out sampleRate, out bitDepth);
				return bitDepth;
			}
			set {
				UInt32 sampleRate = 0, bitDepth = 0;
				myProject.GetCOM().GetMixerInfo(out sampleRate, out bitDepth);
				myProject.GetCOM().SetMixerInfo(sampleRate, value);
			}
		}
		public AudioBusMode MasterBusMode {
			get {
				Int32 a = 0;
				myProject.GetCOM().GetMasterBusMode(out a);
				return (AudioBusMode) a;
			}
			set {
				myProject.GetCOM().SetMasterBusMode((Int32) value);
			}
		}
		public AudioResampleQuality ResampleQuality {
			get {
				UInt32 q = 0;
				myProject.GetCOM().GetAudioResampleQuality(out q);
				return (AudioResampleQuality) q;
			}
			set {
				myProject.GetCOM().SetAudioResampleQuality((UInt32) value);
			}
		}
		/// <summary>
		/// Inclusive bounds for the LFE low-pass cutoff setter below.
		/// </summary>
		internal const uint LFELOWPASS_MIN_FREQ = 20;
		internal const uint LFELOWPASS_MAX_FREQ = 240;
		public bool LFELowpassFilterEnabled {
			get {
				bool e = false;
				myProject.GetCOM().GetLFELowpassEnable(out e);
				return e;
			}
			set {
				myProject.GetCOM().SetLFELowpassEnable(value);
			}
		}
		public UInt32 LFELowpassFilterCutoffFrequency {
			get {
				UInt32 f = 0;
				myProject.GetCOM().GetLFELowpassCutoff(out f);
				return f;
			}
			set {
				// Inclusive range check: 20 and 240 are accepted, 19 or 241 throw and leave the
				// project unchanged.
				if ((LFELOWPASS_MIN_FREQ > value) || (LFELOWPASS_MAX_FREQ < value))
					throw new System.ArgumentOutOfRangeException();
				myProject.GetCOM().SetLFELowpassCutoff(value);
			}
		}
		public LowPassFilterQuality LFELowpassFilterQuality {
			get {
				UInt32 q = 0;
				myProject.GetCOM().GetLFELowpassQuality(out q);
				return (LowPassFilterQuality) q;
			}
			set {
				myProject.GetCOM().SetLFELowpassQuality((UInt32) value);
			}
		}
		/// <summary>
		/// Unlike PrerenderedFilesFolder, this setter has no explicit null check before the
		/// directory validation.
		/// </summary>
		public string RecordedFilesFolder {
			get {
				String path = null;
				myProject.GetCOM().GetRecordedFilesFolder(out path);
				return path;
			}
			set {
				Vegas.ValidateDirectoryString(value);
				myProject.GetCOM().SetRecordedFilesFolder(value);
			}
		}

		/// <summary>
		/// Walks the media's audio streams in order and pulls the project's bit depth, sample rate
		/// and bus mode toward them. It returns true if any of the three was changed. Media without
		/// audio returns false without touching the project.
		/// </summary>
		public bool MatchProjectSettingsWithMedia(Media media) {
			bool changes = false;
			if (media.HasAudio()) {
				AudioStream firstAudioStream = null;
				AudioStream sampleStream;
				AudioBusMode recommendedBusMode;
				foreach (MediaStream ms in media.Streams) {
					// Video and other stream types are skipped, so only audio streams affect the
					// result.
					if (ms.MediaType != MediaType.Audio) continue;
					sampleStream = ms as AudioStream;
					// The first audio stream becomes the reference that every later audio stream
					// must agree with.
					if (null == firstAudioStream) 
						firstAudioStream = sampleStream;

					// Bit depth is compared before sample rate, so a stream that differs in both
					// reports the bit-depth message. Settings already applied for earlier streams
					// stay in place when this throws.
					if (sampleStream.BitDepth != firstAudioStream.BitDepth) {
						throw new System.ApplicationException(
							"media has audio streams with differing bit depth");
					}
					// Each comparison reads the current project value through the property, so a
					// second identical stream changes nothing.
					if (sampleStream.BitDepth != this.BitDepth) {
						this.BitDepth = sampleStream.BitDepth;
						changes = true;
					}
					if (sampleStream.SampleRate != firstAudioStream.SampleRate) {
						throw new System.ApplicationException(
							"media has audio streams with differing sample rate");
					}
					if (sampleStream.SampleRate != this.SampleRate) {
						this.SampleRate = sampleStream.SampleRate;
						changes = true;
					}
					// Only a six-channel stream picks Surround; any other channel count recommends
					// the current bus mode, so this loop never switches the bus away from
					// Surround. Example: a 48000 Hz, 24-bit, six-channel stream on a 44100 Hz,
					// 16-bit stereo project sets all three values and returns true.
					recommendedBusMode = ((6 == sampleStream.Channels) ? AudioBusMode.Surround : MasterBusMode);
					if (recommendedBusMode != MasterBusMode) {
						MasterBusMode = recommendedBusMode;
						changes = true;
					}
				}
			}
			return changes;
		}
	}

	/// <summary>
	/// Ruler settings stored as one five-value record in the project. Every getter fetches the
	/// whole record and returns one field. Every setter fetches it and writes it back with only its
	/// own field replaced, so the other four are preserved.
	/// </summary>
	public class RulerProperties {
		private readonly Project myProject;
		internal RulerProperties(Project project) {
			myProject = project;
		}
		public RulerFormat Format {
			get {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				return format;
			}
			set {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				myProject.GetCOM().SetRulerInfo(value, offset, beatsPerMinute, beatsPerMeasure, beatValue);
			}
		}
		/// <summary>
		/// The stored offset has the opposite sign to the start time. The getter negates it, and
		/// the setter writes -value.Nanos. For example, a stored offset of -5000 reads back as a
		/// start time whose Nanos is 5000.
		/// </summary>
		public Timecode StartTime {
			get {
				RulerFormat		format = RulerFormat.Unknown;
				Int64			HnsTime	= 0;
				Double			beatsPerMinute		= 0;
				UInt32			beatsPerMeasure	= 0;
				UInt32			beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out HnsTime, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				return ProjectTimecode.FromNanos(this.myProject, -HnsTime);
			}
			set {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				// The current format and tempo values just read are passed back unchanged; only
				// the offset is replaced.
				myProject.GetCOM().SetRulerInfo(format, -value.Nanos, beatsPerMinute, beatsPerMeasure, beatValue);
			}
		}
		public double BeatsPerMinute {
			get {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				return beatsPerMinute;
			}
			set {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				myProject.GetCOM().SetRulerInfo(format, offset, value, beatsPerMeasure, beatValue);
			}
		}
		public uint BeatsPerMeasure {
			get {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				return beatsPerMeasure;
			}
			set {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				myProject.GetCOM().SetRulerInfo(format, offset, beatsPerMinute, value, beatValue);
			}
		}
		/// <summary>
		/// Stored as an unsigned integer in the record and cast to and from the BeatValue enum on
		/// each access.
		/// </summary>
		public BeatValue BeatValue {
			get {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				return (BeatValue) beatValue;
			}
			set {
				RulerFormat	format = RulerFormat.Unknown;
				Int64		offset		= 0;
				Double		beatsPerMinute		= 0;
				UInt32		beatsPerMeasure	= 0;
				UInt32		beatValue	= 0;
				myProject.GetCOM().GetRulerInfo(out format, out offset, out beatsPerMinute, out beatsPerMeasure, out beatValue);
				myProject.GetCOM().SetRulerInfo(format, offset, beatsPerMinute, beatsPerMeasure, (UInt32) value);
			}
		}
	}

	/// <summary>
	/// Reads and writes project summary text items, each keyed by a four-character code. Items can
	/// be reached by FourCC value, by readable label name or by a raw four-character string.
	/// </summary>
	public class SummaryProperties {
		/// <summary>
		/// Default and comment length limits used by the named property setters. The generic
		/// SetItem applies its own larger limit on top of these.
		/// </summary>
		private const int SFSUMMARY_MAX_CHARS = 260;
		private const int SFSUMMARY_MAX_COMMENT_CHARS = 1024;

		/// <summary>
		/// Each code packs four characters into a uint, first character in the lowest byte. For
		/// example, INAM is 'I' + ('N'&lt;&lt;8) + ('A'&lt;&lt;16) + ('M'&lt;&lt;24). MakeFourCC
		/// builds the same packing, and FourCCToString unpacks it.
		/// </summary>
		public enum FourCC : uint {
			IARL = 'I'+('A'<<8)+('R'<<16)+('L'<<24),
			IART = 'I'+('A'<<8)+('R'<<16)+('T'<<24),
			ICMS = 'I'+('C'<<8)+('M'<<16)+('S'<<24),
			ICMT = 'I'+('C'<<8)+('M'<<16)+('T'<<24),
			ICOP = 'I'+('C'<<8)+('O'<<16)+('P'<<24),
			ICRD = 'I'+('C'<<8)+('R'<<16)+('D'<<24),
			ICRP = 'I'+('C'<<8)+('R'<<16)+('P'<<24),
			IDIM = 'I'+('D'<<8)+('I'<<16)+('M'<<24),
			IDIT = 'I'+('D'<<8)+('I'<<16)+('T'<<24),
			IDPI = 'I'+('D'<<8)+('P'<<16)+('I'<<24),
			IENG = 'I'+('E'<<8)+('N'<<16)+('G'<<24),
			IGNR = 'I'+('G'<<8)+('N'<<16)+('R'<<24),
			IKEY = 'I'+('K'<<8)+('E'<<16)+('Y'<<24),
			ILGT = 'I'+('L'<<8)+('G'<<16)+('T'<<24),
			IMED = 'I'+('M'<<8)+('E'<<16)+('D'<<24),
			INAM = 'I'+('N'<<8)+('A'<<16)+('M'<<24),
			IPLT = 'I'+('P'<<8)+('L'<<16)+('T'<<24),
			IPRD = 'I'+('P'<<8)+('R'<<16)+('D'<<24),
			ISBJ = 'I'+('S'<<8)+('B'<<16)+('J'<<24),
			ISFT = 'I'+('S'<<8)+('F'<<16)+('T'<<24),
			ISHP = 'I'+('S'<<8)+('H'<<16)+('P'<<24),
			ISMP = 'I'+('S'<<8)+('M'<<16)+('P'<<24),
			ISRC = 'I'+('S'<<8)+('R'<<16)+('C'<<24),
			ISRF = 'I'+('S'<<8)+('R'<<16)+('F'<<24),
			ITCH = 'I'+('T'<<8)+('C'<<16)+('H'<<24),
			TLEN = 'T'+('L'<<8)+('E'<<16)+('N'<<24),
			TRCK = 'T'+('R'<<8)+('C'<<16)+('K'<<24),
			TURL = 'T'+('U'<<8)+('R'<<16)+('L'<<24),
			DISP = 'D'+('I'<<8)+('S'<<16)+('P'<<24),
			TVER = 'T'+('V'<<8)+('E'<<16)+('R'<<24),
			LOCA = 'L'+('O'<<8)+('C'<<16)+('A'<<24),
			TORG = 'T'+('O'<<8)+('R'<<16)+('G'<<24),
			TAPE = 'T'+('A'<<8)+('P'<<16)+('E'<<24),
			TCOD = 'T'+('C'<<8)+('O'<<16)+('D'<<24),
			TCDO = 'T'+('C'<<8)+('D'<<16)+('O'<<24),
			VMAJ = 'V'+('M'<<8)+('A'<<16)+('J'<<24),
			VMIN = 'V'+('M'<<8)+('I'<<16)+('N'<<24),
			CMNT = 'C'+('M'<<8)+('N'<<16)+('T'<<24),
			RATE = 'R'+('A'<<8)+('T'<<16)+('E'<<24),
			STAT = 'S'+('T'<<8)+('A'<<16)+('T'<<24),
			DTIM = 'D'+('T'<<8)+('I'<<16)+('M'<<24),
			MTIX = 'M'+('T'<<8)+('I'<<16)+('X'<<24),
			MRAT = 'M'+('R'<<8)+('A'<<16)+('T'<<24),
			TPOS = 'T'+('P'<<8)+('O'<<16)+('S'<<24),
			TCOM = 'T'+('C'<<8)+('O'<<16)+('M'<<24),
			TDIR = 'T'+('D'<<8)+('I'<<16)+('R'<<24),
			TPER = 'T'+('P'<<8)+('E'<<16)+('R'<<24),
			TRSN = 'T'+('R'<<8)+('S'<<16)+('N'<<24),
			TRSO = 'T'+('R'<<8)+('S'<<16)+('O'<<24),
			TVCS = 'T'+('V'<<8)+('C'<<16)+('S'<<24),
			TVNM = 'T'+('V'<<8)+('N'<<16)+('M'<<24),
			TVCH = 'T'+('V'<<8)+('C'<<16)+('H'<<24),
			TVNA = 'T'+('V'<<8)+('N'<<16)+('A'<<24),
			TOBD = 'T'+('O'<<8)+('B'<<16)+('D'<<24),
			TTOR = 'T'+('T'<<8)+('O'<<16)+('R'<<24),
			PVDR = 'P'+('V'<<8)+('D'<<16)+('R'<<24),
			PVCR = 'P'+('V'<<8)+('C'<<16)+('R'<<24),
			PVRT = 'P'+('V'<<8)+('R'<<16)+('T'<<24),
			PVST = 'P'+('V'<<8)+('S'<<16)+('T'<<24),
			VCHP = 'V'+('C'<<8)+('H'<<16)+('P'<<24),
			VREA = 'V'+('R'<<8)+('E'<<16)+('A'<<24),
			IDVD = 'I'+('D'<<8)+('V'<<16)+('D'<<24),
			ISFV = 'I'+('S'<<8)+('F'<<16)+('V'<<24),

			APIC = 'A'+('P'<<8)+('I'<<16)+('C'<<24),
			COMM = 'C'+('O'<<8)+('M'<<16)+('M'<<24),
			MCDI = 'M'+('C'<<8)+('D'<<16)+('I'<<24),
			PCNT = 'P'+('C'<<8)+('N'<<16)+('T'<<24),
			POPM = 'P'+('O'<<8)+('P'<<16)+('M'<<24),
			SYLT = 'S'+('Y'<<8)+('L'<<16)+('T'<<24),
			TALB = 'T'+('A'<<8)+('L'<<16)+('B'<<24),
			TBPM = 'T'+('B'<<8)+('P'<<16)+('M'<<24),
			TCON = 'T'+('C'<<8)+('O'<<16)+('N'<<24),
			TCOP = 'T'+('C'<<8)+('O'<<16)+('P'<<24),
			TDEN = 'T'+('D'<<8)+('E'<<16)+('N'<<24),
			TDLY = 'T'+('D'<<8)+('L'<<16)+('Y'<<24),
			TDOR = 'T'+('D'<<8)+('O'<<16)+('R'<<24),
			TDRC = 'T'+('D'<<8)+('R'<<16)+('C'<<24),
			TDRL = 'T'+('D'<<8)+('R'<<16)+('L'<<24),
			TDTG = 'T'+('D'<<8)+('T'<<16)+('G'<<24),
			TENC = 'T'+('E'<<8)+('N'<<16)+('C'<<24),
			TEXT = 'T'+('E'<<8)+('X'<<16)+('T'<<24),
			TFLT = 'T'+('F'<<8)+('L'<<16)+('T'<<24),
			TIPL = 'T'+('I'<<8)+('P'<<16)+('L'<<24),
			TIT1 = 'T'+('I'<<8)+('T'<<16)+('1'<<24),
			TIT2 = 'T'+('I'<<8)+('T'<<16)+('2'<<24),
			TIT3 = 'T'+('I'<<8)+('T'<<16)+('3'<<24),
			TKEY = 'T'+('K'<<8)+('E'<<16)+('Y'<<24),
			TLAN = 'T'+('L'<<8)+('A'<<16)+('N'<<24),
			TMCL = 'T'+('M'<<8)+('C'<<16)+('L'<<24),
			TMED = 'T'+('M'<<8)+('E'<<16)+('D'<<24),
			TMOO = 'T'+('M'<<8)+('O'<<16)+('O'<<24),
			TOAL = 'T'+('O'<<8)+('A'<<16)+('L'<<24),
			TOFN = 'T'+('O'<<8)+('F'<<16)+('N'<<24),
			TOLY = 'T'+('O'<<8)+('L'<<16)+('Y'<<24),
			TOPE = 'T'+('O'<<8)+('P'<<16)+('E'<<24),
			TOWN = 'T'+('O'<<8)+('W'<<16)+('N'<<24),
			TPE1 = 'T'+('P'<<8)+('E'<<16)+('1'<<24),
			TPE2 = 'T'+('P'<<8)+('E'<<16)+('2'<<24),
			TPE3 = 'T'+('P'<<8)+('E'<<16)+('3'<<24),
			TPE4 = 'T'+('P'<<8)+('E'<<16)+('4'<<24),
			TPRO = 'T'+('P'<<8)+('R'<<16)+('O'<<24),
			TPUB = 'T'+('P'<<8)+('U'<<16)+('B'<<24),
			TSOA = 'T'+('S'<<8)+('O'<<16)+('A'<<24),
			TSOP = 'T'+('S'<<8)+('O'<<16)+('P'<<24),
			TSOT = 'T'+('S'<<8)+('O'<<16)+('T'<<24),
			TSRC = 'T'+('S'<<8)+('R'<<16)+('C'<<24),
			TSSE = 'T'+('S'<<8)+('S'<<16)+('E'<<24),
			TSST = 'T'+('S'<<8)+('S'<<16)+('T'<<24),
			TXXX = 'T'+('X'<<8)+('X'<<16)+('X'<<24),
			UFID = 'U'+('F'<<8)+('I'<<16)+('D'<<24),
			USER = 'U'+('S'<<8)+('E'<<16)+('R'<<24),
			USLT = 'U'+('S'<<8)+('L'<<16)+('T'<<24),
			WCOM = 'W'+('C'<<8)+('O'<<16)+('M'<<24),
			WCOP = 'W'+('C'<<8)+('O'<<16)+('P'<<24),
			WOAF = 'W'+('O'<<8)+('A'<<16)+('F'<<24),
			WOAR = 'W'+('O'<<8)+('A'<<16)+('R'<<24),
			WOAS = 'W'+('O'<<8)+('A'<<16)+('S'<<24),
			WORS = 'W'+('O'<<8)+('R'<<16)+('S'<<24),
			WPAY = 'W'+('P'<<8)+('A'<<16)+('Y'<<24),
			WPUB = 'W'+('P'<<8)+('U'<<16)+('B'<<24),
			WXXX = 'W'+('X'<<8)+('X'<<16)+('X'<<24),

			/// <summary>
			/// Only three characters are packed, so the top byte is zero and FourCCToString yields
			/// "The" followed by a NUL character.
			/// </summary>
			The = 'T'+('h'<<8)+('e'<<16)
		};

		/// <summary>
		/// Readable names for codes, used by FindFourCC and GetItem/SetItem. Some labels share a
		/// code: AlbumCoverURL and AudioSourceURL both map to WOAS.
		/// </summary>
		public enum FourCCLabel : uint {
			Title = (uint) FourCC.INAM,
			Artist = (uint) FourCC.IART,
			Album = (uint) FourCC.ISRC,
			TrackNumber = (uint) FourCC.TRCK,
			AlbumArtist = (uint) FourCC.TPE1,
			Orchestra = (uint) FourCC.TPE2,
			Conductor = (uint) FourCC.TPE3,
			InterpretedBy = (uint) FourCC.TPE4,
			Description = (uint) FourCC.ISBJ,
			Comments = (uint) FourCC.ICMT,
			Text = (uint) FourCC.TXXX,
			Owner = (uint) FourCC.TOWN,
			Genre = (uint) FourCC.IGNR,
			Language = (uint) FourCC.TLAN,
			Period = (uint) FourCC.TPER,
			Year = (uint) FourCC.ICRD,
			Mood = (uint) FourCC.TMOO,
			Keywords = (uint) FourCC.IKEY,
			Copyright = (uint) FourCC.ICOP,
			SharedUserRating = (uint) FourCC.MRAT,
			Rating = (uint) FourCC.RATE,
			ParentalRating = (uint) FourCC.VCHP,
			ParentalRatingReason = (uint) FourCC.VREA,
			Picture = (uint) FourCC.APIC,
			MCDI = (uint) FourCC.MCDI,
			DVDID = (uint) FourCC.IDVD,
			UniqueFileIdentifier = (uint) FourCC.UFID,
			/// <summary>
			/// The label named ISRC maps to the TSRC code, not to FourCC.ISRC. Looking up the
			/// string "ISRC" by name therefore returns TSRC, and the FourCC.ISRC code is reachable
			/// here only through the Album label.
			/// </summary>
			ISRC = (uint) FourCC.TSRC,
			Composer = (uint) FourCC.TCOM,
			Writer = (uint) FourCC.TEXT,
			Lyrics = (uint) FourCC.USLT,
			Lyrics_Synchronised = (uint) FourCC.SYLT,
			Engineer = (uint) FourCC.IENG,
			Producer = (uint) FourCC.TPRO,
			Director = (uint) FourCC.TDIR,
			MediaCredits = (uint) FourCC.TMCL,
			Publisher = (uint) FourCC.TPUB,
			ContentGroupDescription = (uint) FourCC.TIT1,
			SubTitle = (uint) FourCC.TIT2,
			SubTitleDescription = (uint) FourCC.TIT3,
			PartOfSet = (uint) FourCC.TPOS,
			SetSubtitle = (uint) FourCC.TSST,
			AlbumTitle = (uint) FourCC.TALB,
			OriginalLyricist = (uint) FourCC.TOLY,
			OriginalArtist = (uint) FourCC.TOPE,
			OriginalAlbumTitle = (uint) FourCC.TOAL,
			OriginalReleaseYear = (uint) FourCC.TDOR,
			OriginalReleaseTime = (uint) FourCC.TTOR,
			OriginalFilename = (uint) FourCC.TOFN,
			CopyrightURL = (uint) FourCC.WCOP,
			PromotionURL = (uint) FourCC.TURL,
			AlbumCoverURL = (uint) FourCC.WOAS,
			CommercialURL = (uint) FourCC.WCOM,
			RadioStationURL = (uint) FourCC.WORS,
			PaymentURL = (uint) FourCC.WPAY,
			PublishersURL = (uint) FourCC.WPUB,
			AuthorURL = (uint) FourCC.WOAR,
			UserWebURL = (uint) FourCC.WXXX,
			AudioFileURL = (uint) FourCC.WOAF,
			AudioSourceURL = (uint) FourCC.WOAS,
			BeatsPerMinute = (uint) FourCC.TBPM,
			InitialKey = (uint) FourCC.TKEY,
			PlaylistDelay = (uint) FourCC.TDLY,
			ModifiedBy = (uint) FourCC.ITCH,
			ToolName = (uint) FourCC.ISFT,
			ToolVersion = (uint) FourCC.ISFV,
			EncodedBy = (uint) FourCC.TENC,
			EncodingSettings = (uint) FourCC.TSSE,
			EncodingTime = (uint) FourCC.TDEN,
			RadioStationName = (uint) FourCC.TRSN,
			RadioStationOwner = (uint) FourCC.TRSO,
			MediaStationCallSign = (uint) FourCC.TVCS,
			MediaStationName = (uint) FourCC.TVNM,
			MediaNetworkAffiliation = (uint) FourCC.TVNA,
			MediaOriginalChannel = (uint) FourCC.TVCH,
			MediaOriginalBroadcastDateTime = (uint) FourCC.TOBD,
			Provider = (uint) FourCC.PVDR,
			ProviderRating = (uint) FourCC.PVRT,
			ProviderStyle = (uint) FourCC.PVST,
			ProviderCopyright = (uint) FourCC.PVCR,
			TitleSortOrder = (uint) FourCC.TSOT,
			ArtistSortOrder = (uint) FourCC.TSOP,
			AlbumSortOrder = (uint) FourCC.TSOA,
			ArchivalLocation = (uint) FourCC.IARL,
			Commissioned = (uint) FourCC.ICMS,
			Cropped = (uint) FourCC.ICRP,
			Dimensions = (uint) FourCC.IDIM,
			DigitizationTime = (uint) FourCC.IDIT,
			DotsPerInch = (uint) FourCC.IDPI,
			Lightness = (uint) FourCC.ILGT,
			Medium = (uint) FourCC.IMED,
			PaletteSetting = (uint) FourCC.IPLT,
			Product = (uint) FourCC.IPRD,
			Sharpness = (uint) FourCC.ISHP,
			SMPTETimeCode = (uint) FourCC.ISMP,
			SourceForm = (uint) FourCC.ISRF,
			TextLength = (uint) FourCC.TLEN,
			SoundSchemeTitle = (uint) FourCC.DISP,
			TrackVersion = (uint) FourCC.TVER,
			Location = (uint) FourCC.LOCA,
			Origin = (uint) FourCC.TORG,
			VidcapTapeName = (uint) FourCC.TAPE,
			VidcapStartTimecode = (uint) FourCC.TCOD,
			VidcapEndTimecode = (uint) FourCC.TCDO,
			VidcapMajorVersion = (uint) FourCC.VMAJ,
			VidcapMinorVersion = (uint) FourCC.VMIN,
			VidcapComment = (uint) FourCC.CMNT,
			VidcapStats = (uint) FourCC.STAT,
			VidcapRecordedDateTime = (uint) FourCC.DTIM,
			MMThumbIndex = (uint) FourCC.MTIX,
			Mp3TermsOfUse = (uint) FourCC.USER,
			Mp3Comments = (uint) FourCC.COMM,
			Mp3PlayCounter = (uint) FourCC.PCNT,
			Mp3Popularimeter = (uint) FourCC.POPM,
			Mp3ContentType = (uint) FourCC.TCON,
			Mp3Copyright = (uint) FourCC.TCOP,
			Mp3RecordingTime = (uint) FourCC.TDRC,
			Mp3ReleaseTime = (uint) FourCC.TDRL,
			Mp3TaggingTime = (uint) FourCC.TDTG,
			Mp3FileType = (uint) FourCC.TFLT,
			Mp3InvolvedPeople = (uint) FourCC.TIPL,
			Mp3MediaType = (uint) FourCC.TMED,
			TitleThe = (uint) FourCC.The
		}

		private readonly Project myProject;
		internal SummaryProperties(Project project) {
			myProject = project;
		}

		#region --- utility methods -----------------------------------------
		/// <summary>
		/// Applies the default limit used by most named property setters.
		/// </summary>
		internal void ValidateStringLength(string value) {
			ValidateStringLength(value, SFSUMMARY_MAX_CHARS);
		}
		internal void ValidateStringLength(string value, int max) {
			// A null value throws NullReferenceException here, before any COM call.
			if (value.Length > max) {
				throw new System.ArgumentException(Vegas.LRZ("errStringTooLong"));
			}
		}

		/// <summary>
		/// Packs the characters by addition and shifting in the same layout as the FourCC
		/// constants. MakeFourCC('I','N','A','M') equals FourCC.INAM.
		/// </summary>
		public static FourCC MakeFourCC(char ch0, char ch1, char ch2, char ch3) {
			return (FourCC) ((uint)ch0 + ((uint)ch1 << 8) + ((uint)ch2 << 16) + ((uint)ch3 << 24));
		}
		/// <summary>
		/// Uses only the first four characters; a string longer than four has the rest ignored, and
		/// a shorter one throws IndexOutOfRangeException.
		/// </summary>
		public static FourCC MakeFourCC(string strFCC) {
			return SummaryProperties.MakeFourCC(strFCC[0], strFCC[1], strFCC[2], strFCC[3]);
		}
		public static string FourCCToString(FourCC fcc) {
			uint u = (uint)fcc;
			// Takes each byte from lowest to highest, so the result reads in the same order the
			// characters were packed.
			string s = new string(new char[] {
				(char) (u & 0x000000FF),
				(char) ((u & 0x0000FF00) >> 8),
				(char) ((u & 0x00FF0000) >> 16),
				(char) ((u & 0xFF000000) >> 24)
			});
			return s;
		}
		public static string GetFourCCLabel(FourCC fcc) {
			return System.Enum.GetName(typeof(FourCCLabel), fcc);
		}
		/// <summary>
		/// Looks up a FourCCLabel name and reuses its numeric value as a FourCC. It returns 0 when
		/// parsing throws any ArgumentException, which includes ArgumentNullException for a null
		/// label. Enum.Parse also accepts numeric strings, so "1234" returns the value 1234.
		/// </summary>
		public static FourCC FindFourCC(string label, bool ignoreCase) {
			FourCC fcc = 0;
			try {
				fcc = (FourCC) System.Enum.Parse(typeof(FourCCLabel), label, ignoreCase);
			} catch (System.ArgumentException) {
				fcc = 0;
			}
			return fcc;
		}
		public static FourCC FindFourCC(string strLabel) {
			return FindFourCC(strLabel, false);
		}

		#endregion

		#region --- get/set item methods ------------------------------------
		public string GetItem(FourCC fcc) {
			string s = null;
			myProject.GetCOM().GetSummaryItem((uint)fcc, out s);
			return s;
		}
		public string GetItem(string labelOrFcc) {
			// Label names are tried first, case-insensitively. A four-letter string that is also a
			// label, such as "Year" or "Mood", resolves to that label's code instead of being
			// packed as raw characters. A four-digit string such as "1234" parses as a number and
			// is never packed.
			FourCC fcc = SummaryProperties.FindFourCC(labelOrFcc, true);
			if (0 == (uint)fcc) {
				// When no label matches, only a four-character string is accepted as a raw code,
				// for example "TBPM". Any other length throws ArgumentException.
				if (4 == labelOrFcc.Length)
					fcc = SummaryProperties.MakeFourCC(labelOrFcc);
				else throw new System.ArgumentException(Vegas.LRZ("errLabelNotValid"));
			}
			return GetItem(fcc);
		}
		public void SetItem(FourCC fcc, string value) {
			// Every item is capped at 16384 characters, even when the caller has already checked a
			// smaller limit.
			ValidateStringLength(value, 16384);
			myProject.GetCOM().SetSummaryItem((uint)fcc, value);
		}
		/// <summary>
		/// Resolves labelOrFcc exactly as GetItem(string) does, then returns the code it used so
		/// the caller can see which code a label resolved to.
		/// </summary>
		public FourCC SetItem(string labelOrFcc, string value) {
			FourCC fcc = SummaryProperties.FindFourCC(labelOrFcc, true);
			if (0 == (uint)fcc) {
				if (4 == labelOrFcc.Length)
					fcc = SummaryProperties.MakeFourCC(labelOrFcc);
				else throw new System.ArgumentException(Vegas.LRZ("errLabelNotValid"));
			}
			SetItem(fcc, value);
			return fcc;
		}
		#endregion

		/// <summary>
		/// Each named property checks its own limit first (260 characters, or 1024 for Comments),
		/// then SetItem applies the 16384 cap.
		/// </summary>
		public string Title {
			get			{ return GetItem(FourCC.INAM); }
			set			{ ValidateStringLength(value); SetItem(FourCC.INAM, value); }
		}
		public string Artist {
			get			{ return GetItem(FourCC.IART); }
			set			{ ValidateStringLength(value); SetItem(FourCC.IART, value); }
		}
		public string Engineer {
			get			{ return GetItem(FourCC.IENG); }
			set			{ ValidateStringLength(value); SetItem(FourCC.IENG, value); }
		}
		public string Copyright {
			get			{ return GetItem(FourCC.ICOP); }
			set			{ ValidateStringLength(value); SetItem(FourCC.ICOP, value); }
		}
		public string Comments {
			get			{ return GetItem(FourCC.ICMT); }
			set			{ ValidateStringLength(value, SFSUMMARY_MAX_COMMENT_CHARS); SetItem(FourCC.ICMT, value); }
		}
	}
}
