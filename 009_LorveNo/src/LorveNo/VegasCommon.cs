/*
 * Static helpers that read media and project state through the host editing API and a native
 * helper library. The native calls read a file's per-track audio channel layout, MOV detection and
 * start timecode, and each takes a NUL-terminated char array. GetTrackForChannel uses the native
 * channel layout and falls back to the event's stream index and the audio-event channel helpers
 * when the file gives none. GetPanCropExportType combines HasPositionChange, HasSizeMismatch and
 * the IsPanCrop* tests for each keyframe. GetImportMediaPath may show a dialog and extend the
 * caller's location list, GetTrackEnvelope adds missing envelopes, and GetKeyframeIndex inserts
 * keyframes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sony.Vegas;

namespace LorveNo
{
	public class VegasCommon
	{
		/// <summary>
		/// The native library shared by all three DllImport declarations. The loader must find it
		/// when one of them is first called.
		/// </summary>
		public const string ProjectInterchangeHelper = "ProjectInterchangeHelper.dll";

        /// <summary>
        /// Fills channels with per-track channel counts and returns the track count. Callers treat
        /// -1 as meaning the file has no track layout.
        /// </summary>
        [DllImport(ProjectInterchangeHelper, CharSet = CharSet.Unicode)]
        static extern int GetTrackChannels( char[] path, int[] channels );

        [DllImport(ProjectInterchangeHelper, CharSet = CharSet.Unicode)]
        static extern int IsMovFile( char[] path );

        [DllImport(ProjectInterchangeHelper, CharSet = CharSet.Unicode)]
        public static extern int GetStartTimeCode( char[] path );

        /// <summary>
        /// True when the fractional part rounds up. 29.97 rounds to 30 but floors to 29, so it is
        /// true, and 14.985 is true as well. 25 is false, and so is 12.5, because Math.Round uses
        /// round-half-to-even and gives 12.
        /// </summary>
        public static bool IsNTSC( double rate )
        {
            return Math.Round(rate) != Math.Floor(rate);
        }

        /// <summary>
        /// Uses the same rate test as IsNTSC, so 23.976 and 59.94 also count as drop-frame here.
        /// </summary>
        public static bool IsDropFrame( double rate )
        {
            return IsNTSC(rate);
        }

        /// <summary>
        /// Exact double comparison against two fixed ratios; any other value, even one differing in
        /// the last bit, gives false.
        /// </summary>
        public static bool IsAnamorphic( double PAR )
        {
            return 1.4567901234567902 == PAR || 1.2121212121212122 == PAR;
        }

		/// <summary>
		/// Keeps only the file name: C:\a\b.mov becomes b.mov.
		/// </summary>
		public static string GetExportPath( string filePath )
		{
			return Path.GetFileName(filePath);
		}

		/// <summary>
		/// True only when the next event exists, this event's End is past the next event's Start,
		/// and the next event has a fade-in of at least one frame. The last event always gives
		/// false.
		/// </summary>
		public static bool TrackEventHasTransition( int trackEventIdx, TrackEvents events )
		{
			return ((trackEventIdx >= 0) && (trackEventIdx < events.Count)) && ((trackEventIdx + 1) < events.Count) && (events[trackEventIdx].End > events[trackEventIdx + 1].Start) && (events[trackEventIdx + 1].FadeIn.Length.FrameCount > 0L);
		}

		/// <summary>
		/// A stereo take whose event plays only Left or Right counts as one channel. Any other
		/// channel count is returned unchanged.
		/// </summary>
		public static int GetAudioEventChannelCount( AudioEvent trackEvent )
		{
			int chanCount = trackEvent.ActiveTake.AudioChannelCount;

            if (chanCount == 2 && trackEvent.Channels != EventChannels.Both)
            {
				chanCount = 1;
            }

			return chanCount;
		}

		/// <summary>
		/// For a stereo take set to Right, the index becomes 1 whatever the take's own first
		/// channel is.
		/// </summary>
		public static int GetAudioEventFirstChannelIndex( AudioEvent trackEvent )
		{
			int firstChanIdx = trackEvent.ActiveTake.FirstAudioChannelIndex;

            if (trackEvent.ActiveTake.AudioChannelCount == 2 && trackEvent.Channels == EventChannels.Right)
            {
				firstChanIdx = 1;
            }

			return firstChanIdx;
		}

		public static bool IsMediaGenerated( Media media )
		{
			return media.Generator != null;
		}

		public static bool IsMovFile( string filePath )
		{
            // The appended NUL terminates the string for the native side, and only a result of 1
            // means MOV.
            int res = IsMovFile( (filePath + "\0").ToCharArray() );
			return res == 1;
		}

		public static long GetStartTimecode( Media media )
		{
			return media.TimecodeIn.FrameCount;
		}

		/// <summary>
		/// When the native call returns -1 for an .mxf file, compared case-insensitively, the
		/// counts are built from the stream instead. In that case channels must have room for
		/// audioStream.Channels entries.
		/// </summary>
		public static int GetTrackChannels( AudioStream audioStream, int[] channels )
		{
            int audioChannelCount = GetTrackChannels( (audioStream.Parent.FilePath + "\0").ToCharArray(), channels );

			// For older xdcam Mxf files, the track information is absent
            if (-1 == audioChannelCount && Path.GetExtension(audioStream.Parent.FilePath).ToLower() == ".mxf")
            {
                VideoStream videoStream = audioStream.Parent.GetVideoStreamByIndex( 0 );
				// xdcam imx clips need special treatment
                if (null == videoStream || videoStream.IsOffline || !videoStream.Format.Contains( "IMX" ))
                {
                    audioChannelCount = audioStream.Channels;
					for (int i = 0; i < audioChannelCount; i++)
					{
                        channels[i] = 1;
					}
                }
                else
                {
					audioChannelCount = 1;
                    channels[0] = 8;
                }
            }
            return audioChannelCount;
		}

		/// <summary>
		/// Maps a channel of the event's media to a track index and sets chanIdxInTrack to the
		/// channel's position inside that track. For a subclip, the parent file's layout is read.
		/// </summary>
		public static int GetTrackForChannel( AudioEvent trackEvent, int channelIdx, ref int chanIdxInTrack )
		{
			int audioTrackIndex = -1;

            char[] pathChars = (trackEvent.ActiveTake.MediaPath + "\0").ToCharArray();
            if (trackEvent.ActiveTake.Media.IsSubclip())
            {
				pathChars = (((Subclip)trackEvent.ActiveTake.Media).ParentMedia.FilePath + "\0").ToCharArray();
            }

            // The native call writes into this fixed 20-entry buffer.
            int[] channels = new int[20];
            int trackCount = GetTrackChannels( pathChars, channels );
            // Walks cumulative channel ranges. With channels {2,2,4} and channelIdx 5, track 0
            // covers 0–1, track 1 covers 2–3 and track 2 covers 4–7, so the result is 2 with
            // chanIdxInTrack 1. A trackCount of -1 skips the loop.
            for (int trackIdx = 0, chanStart = 0; trackIdx < trackCount; ++trackIdx)
            {
                if (channelIdx >= chanStart && channelIdx < chanStart + channels[trackIdx])
                {
					audioTrackIndex = trackIdx;
					chanIdxInTrack = channelIdx - chanStart;
					break;
                }
                chanStart += channels[trackIdx];
            }

			// For older xdcam Mxf files, the track information is absent, try to use the embedded audio channel routing
			if (-1 == audioTrackIndex)
			{
                int chanCount = GetAudioEventChannelCount( trackEvent );

				audioTrackIndex = trackEvent.SourceStreamIndex - 1;
				int firstChanIdx;
                if (chanCount == 2)
                {
					firstChanIdx = GetAudioEventFirstChannelIndex( trackEvent );
                    if (firstChanIdx != channelIdx)
                    {
						++audioTrackIndex;
                    }
                }

				chanIdxInTrack = 0;
                VideoStream videoStream = trackEvent.ActiveTake.Media.GetVideoStreamByIndex( 0 );
				// xdcam imx clips need special treatment
                if (null != videoStream && !videoStream.IsOffline && videoStream.Format.Contains( "IMX" ))
                {
					chanIdxInTrack = channelIdx;
                }
			}
			return audioTrackIndex;
		}

		/// <summary>
		/// Appends unpadded local day-month-year_hour-minute-second.log to the output name. Two
		/// calls within the same second produce the same name.
		/// </summary>
		public static string GetLogOutputFile( string projectOutputFile )
		{
			DateTime now = DateTime.Now;
            return
                projectOutputFile +
                "_" +
                now.Day + "-" + now.Month + "-" + now.Year +
                "_" +
                now.Hour + "-" + now.Minute + "-" + now.Second + ".log";
		}

        /// <summary>
        /// Euclidean distance between the two vertices.
        /// </summary>
        public static float GetLineLength( VideoMotionVertex A, VideoMotionVertex B )
        {
            return (float)Math.Sqrt(
                Math.Pow( (A.X - B.X), 2 ) +
                Math.Pow( (A.Y - B.Y), 2 ) );
        }

        /// <summary>
        /// Compares the media size with the keyframe's bottom edge (width) and left edge (height).
        /// The comparison is exact, so any fractional difference counts as a mismatch. Missing or
        /// offline media gives false.
        /// </summary>
        private static bool HasSizeMismatch( VideoEvent trackEvent, VideoMotionKeyframe keyframe )
        {
            VideoStream videoStream = (VideoStream)trackEvent.ActiveTake.MediaStream;
            // media not present, size doesn't matter
            if (null == videoStream || videoStream.IsOffline) return false;

            float mediaWidth = videoStream.Width;
            float mediaHeight = videoStream.Height;

            float keyframeWidth = GetLineLength( keyframe.BottomRight, keyframe.BottomLeft );
            float keyframeHeight = GetLineLength( keyframe.BottomLeft, keyframe.TopLeft );

            return (mediaHeight != keyframeHeight || mediaWidth != keyframeWidth);
        }

        private static bool HasPositionChange( VideoEvent trackEvent, VideoMotionKeyframe keyframe )
        {
            // Calculate the default x/y position
            VideoStream videoStream = (VideoStream)trackEvent.ActiveTake.MediaStream;
            // media not present, position doesn't matter
            if (null == videoStream || videoStream.IsOffline) return false;
            float position_x = videoStream.Width / 2;
            float position_y = videoStream.Height / 2;

            // Calculate the  current position
            VideoMotionVertex position = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2,
                (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

            // Both centres are rounded to two decimals through format and parse, so float noise
            // such as 960.0001 against 960 is not treated as movement.
            position_x = float.Parse( position_x.ToString( "0.00" ) );
            position_y = float.Parse( position_y.ToString( "0.00" ) );
            position.X = float.Parse( position.X.ToString( "0.00" ) );
            position.Y = float.Parse( position.Y.ToString( "0.00" ) );

            return (position_x != position.X || position_y != position.Y);
        }

        // For Scale To Fill
        public static bool IsPanCropScale( VideoEvent trackEvent, VideoMotionKeyframe keyframe )
        {
            // Calculate the  current size
            bool hasSizeMismatch = HasSizeMismatch( trackEvent, keyframe);

            // Scale requires Scale To Fill on, aspect ratio not maintained, and a size mismatch.
            return trackEvent.VideoMotion.ScaleToFill && !trackEvent.MaintainAspectRatio && hasSizeMismatch;
        }
        // For Scale To Fill unchecked
        public static bool IsPanCropCrop( VideoEvent trackEvent, VideoMotionKeyframe keyframe )
        {
            // Calculate the  current size
            bool hasSizeMismatch = HasSizeMismatch( trackEvent, keyframe );

            // Crop requires Scale To Fill off and a size mismatch.
            return !trackEvent.VideoMotion.ScaleToFill && hasSizeMismatch;
        }
        // For Scale To Fill OneStep
        public static bool IsPanCropRotate( VideoEvent trackEvent, VideoMotionKeyframe keyframe )
        {
            // Calculate the  current rotation
            bool hasRotation = keyframe.Rotation != 0d;

            // Rotate requires Scale To Fill on and a nonzero rotation.
            return trackEvent.VideoMotion.ScaleToFill && hasRotation;
        }


		/// <summary>
		/// Classifies the first keyframe that is moved, resized or rotated, and later keyframes are
		/// not examined. If no keyframe qualifies, the result is ExportNotSet. The tests run in the
		/// order Scale, Crop, Rotate, then Mixed. Example: with Scale To Fill on, aspect maintained
		/// and a resized, moved, unrotated keyframe, every test fails and the result is Mixed.
		/// </summary>
		public static PanCropExport GetPanCropExportType( VideoEvent trackEvent )
		{
            PanCropExport exportType = PanCropExport.ExportNotSet;

            foreach (VideoMotionKeyframe keyframe in trackEvent.VideoMotion.Keyframes)
            {
                bool hasPositionChange = HasPositionChange( trackEvent, keyframe );
                bool hasSizeMismatch = HasSizeMismatch( trackEvent, keyframe );
                bool hasRotation = keyframe.Rotation != 0d;

                if (hasPositionChange || hasSizeMismatch || hasRotation)
                {
                    // Scale
                    if (IsPanCropScale( trackEvent, keyframe ) || trackEvent.VideoMotion.ScaleToFill && !trackEvent.MaintainAspectRatio && hasPositionChange && !hasRotation)
                    {
                        exportType = PanCropExport.Scale;
                        break;
                    }
                    else
                        // Crop
                        if (IsPanCropCrop( trackEvent, keyframe ) || !trackEvent.VideoMotion.ScaleToFill && hasPositionChange)
                    {
                        exportType = PanCropExport.Crop;
                        break;
                    }
                    else
                        // Rotate
                        if (IsPanCropRotate( trackEvent, keyframe ) || trackEvent.VideoMotion.ScaleToFill && hasPositionChange && !hasSizeMismatch)
                    {
                        exportType = PanCropExport.Rotate;
                        break;
                    }
                            else
                            // Mixed
                            {
                                exportType = PanCropExport.Mixed;
                                break;
                            }
                }
            }

			return exportType;
		}

		/// <summary>
		/// Tries the unescaped path, then the file name under each location in list order, then
		/// asks the user. A picked file adds its directory to mediaLocations so later lookups find
		/// its siblings, and cancelling throws.
		/// </summary>
		public static string GetImportMediaPath( string pathInImportedFile, List<string> mediaLocations )
		{
			pathInImportedFile = Uri.UnescapeDataString(pathInImportedFile);
			if ( File.Exists(pathInImportedFile) )	//path given in file is valid
			{
				return Path.GetFullPath(pathInImportedFile);
			}

            string fileName = Path.GetFileName( pathInImportedFile );

            foreach (string location in mediaLocations)
            {
                string potentialPath = location + "/" + fileName;
                if (File.Exists( potentialPath ))
                {
					return potentialPath;
                }
            }

            OpenFileDialog dlg = new OpenFileDialog();
            // Drops the dot, so ".mxf" yields the filter "mxf files|*.mxf| All files|*.*".
            string extensionSansDot = Path.GetExtension( pathInImportedFile ).Substring( 1 );
            dlg.Filter = extensionSansDot + " files|*." + extensionSansDot + "| All files|*.*";
            dlg.CheckFileExists = true;
            dlg.AddExtension = true;
			dlg.Title = string.Format(ProjectInterchange.Resources.Fcp7Import.Fcp7ImportRes.MissingMediaDlgTitle, fileName);
            dlg.FileName = fileName; // after Title so it will be selected
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                mediaLocations.Add( Path.GetDirectoryName( dlg.FileName ) );
                return dlg.FileName;
            }

			throw new Exception("cancelled");
		}

		/// <summary>
		/// Finds the envelope of this type or creates one and attaches it to the track, so callers
		/// always get an attached envelope.
		/// </summary>
		public static Envelope GetTrackEnvelope( Track track, EnvelopeType type )
		{
			Envelope env = track.Envelopes.FindByType( type );
			if (null == env)
			{
				env = new Envelope( type );
				track.Envelopes.Add( env );
			}
			return env;
		}

		public static bool IsNestedProject( Media media )
		{
			NestedProject nestedProject = media as NestedProject;
			return null != nestedProject;
		}

		/// <summary>
		/// Any rate other than exactly 1.0 counts as a speed change, as does a PlayRate envelope on
		/// a video event even if it is flat.
		/// </summary>
		public static bool EventHasSpeedChange( TrackEvent trackEvent )
		{
			Envelope envelope = null;
			if (trackEvent.IsVideo())
			{
				envelope = ((VideoEvent)trackEvent).Envelopes.FindByType( EnvelopeType.PlayRate );
			}
			return 1.0 != trackEvent.PlaybackRate || null != envelope;
		}

		public static bool IsEventLooped( TrackEvent trackEvent )
		{
			// Looped means a plain event reads past the media end: offset 100 plus length 50
			// exceeds media of 120 frames, so the result is true.
			if (!EventHasSpeedChange( trackEvent ) &&
				!EventIsReversed( trackEvent ) &&
				(trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount) >
				trackEvent.ActiveTake.Media.Length.FrameCount
			)
			{
				return true;
			}
			return false;
		}

		public static bool EventIsReversed( TrackEvent trackEvent )
		{
			return trackEvent.ActiveTake.Media.IsSubclip() && ((Subclip)trackEvent.ActiveTake.Media).IsReversed;
		}

		public static int GetKeyframeIndex( VideoEvent trackEvent, long whenFrameCount )
		{
			// store values from interpolated frame in newly created keyframe
			int foundOnIdx = -1;
			// Holds the last keyframe before the frame, or 0 when none is earlier.
			int prevKeyframeIdx = 0;
			for (int kfIdx = 0; kfIdx < trackEvent.VideoMotion.Keyframes.Count; ++kfIdx)
			{
				VideoMotionKeyframe kf = trackEvent.VideoMotion.Keyframes[kfIdx];
				if (kf.Position.FrameCount < whenFrameCount)
				{
					prevKeyframeIdx = kfIdx;
				}
				else if (kf.Position.FrameCount == whenFrameCount)
				{
					foundOnIdx = kfIdx;
					break;
				}
			}

			// No keyframe sits on the frame, so one is added. Its index is returned as
			// prevKeyframeIdx + 1.
			if (-1 == foundOnIdx)
			{
				// create a new keyframe, insert it and set its values
				VideoMotionKeyframe prevKeyframe = trackEvent.VideoMotion.Keyframes[prevKeyframeIdx];

				Project proj = trackEvent.Project;
				Timecode tc = ProjectTimecode.FromFrames( proj, whenFrameCount );
				VideoMotionKeyframe nextKeyframe = new VideoMotionKeyframe( proj, tc );

				trackEvent.VideoMotion.Keyframes.Add( nextKeyframe );

				// After the Add, the keyframe read at prevKeyframeIdx + 2 serves as the one after
				// the new keyframe. When none exists, the new keyframe keeps its default values.
				VideoMotionKeyframe nextnextVersionOfPrevKf = 
					(1 + prevKeyframeIdx + 1) < trackEvent.VideoMotion.Keyframes.Count ?
					trackEvent.VideoMotion.Keyframes[1 + prevKeyframeIdx + 1] : null;
				if (null != nextnextVersionOfPrevKf)
				{
					// Fraction of the way from prev to next: prev at 0, next at 100 and the frame
					// at 25 give 0.25.
					float linearInterpolation = (float)(whenFrameCount - prevKeyframe.Position.FrameCount) / (float)(nextnextVersionOfPrevKf.Position.FrameCount - prevKeyframe.Position.FrameCount);

					float boundsWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
					float boundsHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;

					// scales - linear interpolation between scale(t0.pos) -> scale(t2.pos)
					float prevWidth = GetLineLength( prevKeyframe.BottomRight, prevKeyframe.BottomLeft );
					float prevHeight = GetLineLength( prevKeyframe.BottomLeft, prevKeyframe.TopLeft );
					// Scale is interpolated instead of size. With bounds width 1920, prev width
					// 1920 (scale 1), next width 960 (scale 2) and t = 0.5, the scale is 1.5 and
					// the width 1280, not 1440.
					float prevScaleX = boundsWidth / prevWidth;
					float prevScaleY = boundsHeight / prevHeight;

					float nextWidth = GetLineLength( nextnextVersionOfPrevKf.BottomRight, nextnextVersionOfPrevKf.BottomLeft );
					float nextHeight = GetLineLength( nextnextVersionOfPrevKf.BottomLeft, nextnextVersionOfPrevKf.TopLeft );
					float nextScaleX = boundsWidth / nextWidth;
					float nextScaleY = boundsHeight / nextHeight;

					float scaleX = prevScaleX + ((nextScaleX - prevScaleX) * linearInterpolation);
					float scaleY = prevScaleY + ((nextScaleY - prevScaleY) * linearInterpolation);

					float width = boundsWidth / scaleX;
					float height = boundsHeight / scaleY;

					// translation

					// prevCenter -> on nextKeyframe
					VideoMotionVertex prevCenterOnNext = new VideoMotionVertex( (nextKeyframe.TopLeft.X + nextKeyframe.BottomRight.X) / 2,
						(nextKeyframe.TopLeft.Y + nextKeyframe.BottomRight.Y) / 2 );

					nextKeyframe.Bounds = new VideoMotionBounds( 
						0, 0, width, 0, width, height, 0, height
					);
					VideoMotionVertex nextKeyframeMotionCentre =
						new VideoMotionVertex(
							(nextKeyframe.TopLeft.X + nextKeyframe.BottomRight.X) / 2,
							(nextKeyframe.TopLeft.Y + nextKeyframe.BottomRight.Y) / 2
						);
					float diffX = prevCenterOnNext.X - nextKeyframeMotionCentre.X;
					float diffY = prevCenterOnNext.Y - nextKeyframeMotionCentre.Y;

					nextKeyframe.Bounds = new VideoMotionBounds(
						nextKeyframe.TopLeft.X + diffX, nextKeyframe.TopLeft.Y + diffY,
						nextKeyframe.TopRight.X + diffX, nextKeyframe.TopRight.Y + diffY,
						nextKeyframe.BottomRight.X + diffX, nextKeyframe.BottomRight.Y + diffY,
						nextKeyframe.BottomLeft.X + diffX, nextKeyframe.BottomLeft.Y + diffY
					);

					// Center and rotation are interpolated linearly, while smoothness and type are
					// copied from the previous keyframe.
					nextKeyframe.Center = new VideoMotionVertex( prevKeyframe.Center.X + (nextnextVersionOfPrevKf.Center.X - prevKeyframe.Center.X) * linearInterpolation,
						prevKeyframe.Center.Y + (nextnextVersionOfPrevKf.Center.Y - prevKeyframe.Center.Y) * linearInterpolation);
					nextKeyframe.Rotation = prevKeyframe.Rotation + (nextnextVersionOfPrevKf.Rotation - prevKeyframe.Rotation) * linearInterpolation;
					nextKeyframe.Smoothness = prevKeyframe.Smoothness;
					nextKeyframe.Type = prevKeyframe.Type;
				}

				foundOnIdx = prevKeyframeIdx + 1;
			}
			return foundOnIdx;
		}

		public static long GetSamples( Timecode tc )
		{
			// Formats the timecode in the Samples ruler format and parses the text.
			// NumberStyles.Number accepts group separators in it.
			return long.Parse( tc.ToString( RulerFormat.Samples ), System.Globalization.NumberStyles.Number );
		}

		public static bool IsDropFrame( Media media )
		{
			// This overload decides drop-frame from the media's ruler format alone, independently
			// of the rate-based overload.
			return media.RulerFormat == RulerFormat.Smpte;
		}
	};
}
