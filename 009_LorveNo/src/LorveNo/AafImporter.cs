/*
 * Imports an AAF file into a Vegas project. ImportClips runs first: it adds each clip's media to
 * the media pool and records it in mediaReferences under the clip id. ImportSequence then walks
 * each AAF track's events in order with a running start timecode, and it reads that table. Named
 * events become Vegas events with takes, transitions become fades or overlaps, and effects become
 * track volume, pan or fade settings and envelope points. The sequence rate stored in seqEditRate
 * by ImportSequence is the target for every later frame conversion. Pro Tools files then have
 * their audio fades cleared, and markers are added last.
 */
using AafParserWrapper;
using Sony.Vegas;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using ProjectInterchange.Resources.AafImport;

using Track = AafParserWrapper.Track;
using Effect = AafParserWrapper.Effect;
using Transition = AafParserWrapper.Transition;

namespace LorveNo
{
	public class AafImporter : IImporter
	{
		/// <summary>
		/// Steps run in a fixed order because each depends on state left by the one before. The
		/// AafFile is disposed in the finally block whether the import succeeds or throws.
		/// </summary>
		public void Import(String fileName, Vegas vegas, Project project, 
			LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
		{
			myProject = project;
			this.log = log;

			AafFile aafFile = null;

			try
			{
				aafFile = new AafFile(fileName);
				if (null == aafFile)
					throw new Exception(AafImportRes.ErrorAafParser);

				ImportClips(aafFile);
				ImportSequence(aafFile);

				if (aafFile.IsPTFile())
					RemoveQuickfadeAudioEdits();

				ImportMarkers(aafFile);
			}
			catch (Exception ex)
			{
				// An exception whose message is "cancelled" ends the import quietly, leaving
				// whatever was already added to the project. Any other exception is rethrown after
				// disposal.
				if (ex.Message == "cancelled")
				{
					return;
				}
				else
				{
					throw;
				}
			}
			finally
			{
				if (null != aafFile)
					aafFile.Dispose();
			}
		}

		/// <summary>
		/// Every event on every audio track in the project gets zero-length fades, including fades
		/// that ImportSequence built from transitions.
		/// </summary>
		private void RemoveQuickfadeAudioEdits()
		{
			foreach (Sony.Vegas.Track t in myProject.Tracks)
			{
				if (t.IsAudio())
				{
					foreach (Sony.Vegas.TrackEvent ev in t.Events)
					{
						ev.FadeIn.Length = ProjectTimecode.FromNanos(myProject, 0);
						ev.FadeOut.Length = ProjectTimecode.FromNanos(myProject, 0);
					}
				}
			}
		}

		/// <summary>
		/// Linear search that returns the first clip with a matching id, or null when none matches.
		/// </summary>
		private Clip FindClip(List<Clip> clips, String id)
		{
			Clip foundClip = null;

			foreach (Clip clip in clips)
			{
				if (clip.Id == id)
				{
					foundClip = clip;
					break;
				}
			}

			return foundClip;
		}

		private void ImportClips(AafFile aafFile)
		{
			foreach (Clip clip in aafFile.GetClips())
			{
				if (null != clip.Path)
				{
					Uri uri = null;
					// The extended-length prefix is stripped, so a path starting with
					// "\\?\C:\media\a.wav" becomes "C:\media\a.wav". A file URI is then turned
					// into its local path.
					String path = clip.Path.Replace(@"\\?\", "");
					if (Uri.TryCreate(path, UriKind.Absolute, out uri))
						path = uri.LocalPath;

                    // A null result skips the clip, so it has no mediaReferences entry. Hashtable
                    // then yields null for its id and no take is added later.
                    path = VegasCommon.GetImportMediaPath(path, mediaLocations);
                    if (path != null)
                    {
                        Media media = myProject.MediaPool.AddMedia(path);

                        //add to hash map
                        mediaReferences[clip.Id] = media;
                    }
				}
			}
		}

		private void ImportSequence(AafFile aafFile)
		{
			// With no tracks, the frame rate, ruler and seqEditRate stay untouched.
			if (0 == aafFile.GetTracks().Count)
				return;

			//get sequence data
			TimeCodeInfo tCode = aafFile.GetTimeCode();

			// Uses the timecode rate if it is positive, else the first track's edit rate, then
			// normalises it through GetEditRate. For example, 30 becomes 29.97.
			seqEditRate = GetEditRate(0 < tCode.FrameRate ? tCode.FrameRate : aafFile.GetTracks()[0].editRate);

			myProject.Video.FrameRate = seqEditRate;

			myProject.Ruler.StartTime = ProjectTimecode.FromFrames(myProject, (long)tCode.StartTc);

			//set timecode format
			myProject.Ruler.Format = (RulerFormat.DropFrameTimecode == myProject.Ruler.Format && !tCode.Drop) ? RulerFormat.NonDropFrameTimecode : myProject.Ruler.Format;

			//create start and length timecodes
			Timecode tcStart = ProjectTimecode.FromNanos(myProject, 0);
			Timecode tcLength = ProjectTimecode.FromNanos(myProject, 0);

			//create Vegas tracks
			foreach (Track t in aafFile.GetTracks())
			{
				// Every track's timeline starts again at frame zero.
				tcStart.FrameCount = 0; //reset start
				TrackType trtype = GetTrackType(aafFile.GetClips(), t);

				if (TrackType.TRACK_UNKNOWN != trtype)
				{
					bool isVideo = (TrackType.TRACK_VIDEO == trtype);

					Sony.Vegas.Track vegTrack = AddTrack(isVideo); //Vegas track

					// deltaSkip holds a transition's length, pending until the next named event
					// consumes it as an overlap.
					long deltaSkip = 0;

					//Events iteration:
					for(int i = 0; i < t.NumEvents(); i++)
					{
						Event ev = t[i];

						tcLength.FrameCount = GetFrameNum(ev.Duration, t.editRate, seqEditRate);

						// Any zero-length event is skipped, whatever its kind, without moving the
						// start.
						if (0 == tcLength.FrameCount) //skip empty events
							continue;

						if (ev is NamedEvend) //create Vegas event and add take
						{
							if (!ValidateEvent(aafFile.GetClips(), ev))
							{
								// Rejected clips still advance the start, so later events keep
								// their timeline positions.
								tcStart.FrameCount += tcLength.FrameCount;
								continue;
							}

							Timecode fadeIn = ProjectTimecode.FromNanos(myProject, 0);
							Timecode fadeOut = ProjectTimecode.FromNanos(myProject, 0);

							// A pending transition pulls the event back into the previous one and
							// fades it in over the overlap. If the previous event ends at frame
							// 100 and the transition lasts 10, the event starts at 90 with a
							// 10-frame fade-in.
							fadeIn.FrameCount = deltaSkip;
							tcStart.FrameCount -= deltaSkip;
							deltaSkip = 0;

							Sony.Vegas.TrackEvent vegEvent = AddEvent(vegTrack, tcStart, tcLength, fadeIn, fadeOut, isVideo);

							//find vegas media by reference...
							Media media = (Media)mediaReferences[((NamedEvend)ev).Id];

							if (null != media)
							{
								//add take
								MediaStream stream = GetMediaStream(media, isVideo);
								vegEvent.AddTake(stream, true);

								//set base offset of take
								vegEvent.ActiveTake.Offset = ProjectTimecode.FromFrames(myProject, GetFrameNum(((NamedEvend)ev).InPoint, t.editRate, seqEditRate));

								if (!isVideo) //set pan in case of 5.1 or 1 channel audio tracks
								{
									Clip clip = FindClip(aafFile.GetClips(), ((NamedEvend)ev).Id);

									Convert.ToByte(clip.HasVideo);
									// PhysicalNumber counts from 1, so 1 selects channel index 0.
									int physicalNum = ((NamedEvend)ev).PhysicalNumber - 1;

									// Multichannel media (more than two channels) passes the
									// zero-based channel and 1 to SetAudioChannels. Media with one
									// or two channels uses stereo remapping instead.
									if (((AudioStream)stream).Channels > 2)
									{
										vegEvent.ActiveTake.SetAudioChannels(physicalNum, 1);
									}
									else
									{
										((AudioEvent)vegEvent).Channels = ChannelRemapping.Stereo;
									}
								}
							}
						}
						else if (ev is Effect)
						{
							if (vegTrack.IsAudio())
							{
								ImportAudioEffects(vegTrack, t, i, aafFile.GetClips());
							}
							else if (vegTrack.IsVideo())
							{
								ImportVideoEffects(vegTrack, t, i);
							}
						}
						else if (ev is Transition)
						{
							log.Invoke(String.Format(AafImportRes.LogTransitionConvertToCrossFade, vegTrack.Index, tcStart));

							long duration = GetFrameNum(ev.Duration, t.editRate, seqEditRate);

							// When filler follows, the transition fades out the last event on the
							// track, and the start moves back by its length before the filler
							// advances it.
							if (i + 1 < t.NumEvents() && t[i + 1] is Filler) //Its an edit
							{
								Timecode fadeOut = ProjectTimecode.FromNanos(myProject, 0);
								fadeOut.FrameCount = duration;

								Sony.Vegas.TrackEvent leftEvent = vegTrack.Events[vegTrack.Events.Count - 1];
								leftEvent.FadeOut.Length = fadeOut;

								tcStart.FrameCount -= duration;
							}
							else 
							{
								deltaSkip = duration; //custom crossfade (add to previous fades)
							}
						}

						// Transitions and effects overlap neighbouring material, so only clips and
						// fillers move the start.
						if (!(ev is Transition) && !(ev is Effect)) //update start
						{
							tcStart.FrameCount += tcLength.FrameCount;
						}
					}
				}
			}
		}

		private void ImportVideoEffects(Sony.Vegas.Track vegTrack, Track t, int eventIdx)
		{
			Event ev = t[eventIdx];
			// Composite effects become fade envelope points, with parameters scaled by 0.01, so 50
			// becomes 0.5.
			if (((Effect)ev).Type == EffectType.EFFECT_COMPOSITE)
			{
				AddKeyFrames(EnvelopeType.Fade, vegTrack, t, eventIdx, 0.01, 0);
			}
		}

		private void ImportAudioEffects(Sony.Vegas.Track vegTrack, Track t, int eventIdx, List<Clip> clips)
		{
			Event ev = t[eventIdx];
			
			// Counts only named events that pass ValidateEvent, so it can be compared with the
			// events already placed on the Vegas track.
			int trackEventsCnt = GetTrackClipsCnt(t, clips);

			if (EffectType.EFFECT_GAIN == ((Effect)ev).Type)
			{
				if (0 == ((Effect)ev).KeyFrames.Count && 0 != ((Effect)ev).Parameters.Count)
				{
					float volume = (float)((Effect)ev).Parameters[0];

					NamedEvend prevPerspEv = FindPreviousClipEvent(t, eventIdx, clips);

					// A constant gain sets the whole track's volume only when every valid clip is
					// already placed and the track length equals the effect duration. Otherwise,
					// if the preceding valid clip has the same duration and the volume is at most
					// 1, it becomes the last event's fade-in gain.
					if (trackEventsCnt == vegTrack.Events.Count && vegTrack.Length.FrameCount == ev.Duration)
					{
						((AudioTrack)vegTrack).Volume = volume;
					}
					else if (null != prevPerspEv && prevPerspEv.Duration == ev.Duration && volume <= 1)
					{
						//this is a volume change on the middle of the clip, add a cross fade...
						Sony.Vegas.TrackEvent lastEvent = vegTrack.Events[vegTrack.Events.Count - 1];
						lastEvent.FadeIn.Gain = volume;
					}
				}

				// AddKeyFrames does nothing unless the effect has key frames.
				AddKeyFrames(EnvelopeType.Volume, vegTrack, t, eventIdx, 1, 0);
			}
			else if (EffectType.EFFECT_PAN == ((Effect)ev).Type)
			{
				//in Pro Tools the pan value is [0,1], in Vegas [-1,1]
				if (0 == ((Effect)ev).KeyFrames.Count && 0 != ((Effect)ev).Parameters.Count)
				{
					// Maps a constant pan from [0,1] to [-1,1], so 0.75 becomes 0.5, and only once
					// every valid clip on the track is placed.
					if (trackEventsCnt == vegTrack.Events.Count)
						((AudioTrack)vegTrack).PanX = (float)((Effect)ev).Parameters[0] * 2 - 1;
				}

				//we must invert the Panpot key frame value to match with Vegas
				AddKeyFrames(EnvelopeType.Pan, vegTrack, t, eventIdx, 2, -1);
			}
			else //Unsupported effects are not imported,
			{
				// The effect is only logged, and nothing is added to the project.
				log(AafImportRes.LogImportEffectUnknown);
			}
		}

		private void ImportMarkers(AafFile aafFile)
		{
			List<AafParserWrapper.Marker> markers = aafFile.GetMarkers();
			for(int i = 0; i < markers.Count; i++)
			{
				AafParserWrapper.Marker m = markers[i];

				// Marker positions are used as project frames directly, without GetFrameNum
				// conversion.
				Sony.Vegas.Marker mark = new Sony.Vegas.Marker(ProjectTimecode.FromFrames(myProject, m.Position), m.Message);
				myProject.Markers.Add(mark);
			}
		}

		/// <summary>
		/// The first named event whose clip exists and contains that track number decides the type.
		/// With no such event the result is unknown, so ImportSequence creates no Vegas track and
		/// skips all its events.
		/// </summary>
		private TrackType GetTrackType(List<Clip> clips, Track t)
		{
			//find the first track event
			for (int i = 0; i < t.NumEvents(); i++)
			{
				Event ev = t[i];
				if (ev is NamedEvend)
				{
					Clip clip = FindClip(clips, ((NamedEvend)ev).Id);
					if (null != clip)
					{
						if (TrackExist(clip, ((NamedEvend)ev).TrackNumber))
						{
							return clip.IsTrackVideo(((NamedEvend)ev).TrackNumber) ? TrackType.TRACK_VIDEO : TrackType.TRACK_AUDIO;
						}
					}
				}
			}

			return TrackType.TRACK_UNKNOWN;
		}

		/// <summary>
		/// Equals on the boxed int matches only keys stored as Int32 with the same value.
		/// </summary>
		private bool TrackExist(Clip clip, int key)
		{
			bool found = false;

			foreach (DictionaryEntry de in clip.GetTrackTypes())
			{
				if (de.Key.Equals(key))
				{
					found = true;
					break;
				}
			}

			return found;
		}

		/// <summary>
		/// Casts without checking, so callers must pass a NamedEvend.
		/// </summary>
		private bool ValidateEvent(List<Clip> clips, Event e)
		{
			Clip clip = FindClip(clips, ((NamedEvend)e).Id);
			if (null != clip)
			{
				if (TrackExist(clip, ((NamedEvend)e).TrackNumber))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Only the nearest earlier named event is examined. If it fails validation, the result is
		/// null rather than a search further back.
		/// </summary>
		private NamedEvend FindPreviousClipEvent(Track t, int eventIdx, List<Clip> clips)
		{
			for (int i = eventIdx - 1; i >= 0; i--)
			{
				if (t[i] is NamedEvend)
				{
					return ValidateEvent(clips, t[i]) ? (NamedEvend)t[i] : null;
				}
			}

			return null;
		}

		private int GetTrackClipsCnt(Track t, List<Clip> clips)
		{
			int cnt = 0;

			for (int i = 0; i < t.NumEvents(); i++)
			{
				if (t[i] is NamedEvend && ValidateEvent(clips, t[i]))
					cnt++;
			}

			return cnt;
		}

		/// <summary>
		/// Walks back from the effect to index 0, adding clip and filler durations and subtracting
		/// transition durations, then removes the effect's own duration. For a 100-unit clip
		/// followed by a 100-unit effect, the result is 0. The value is in track edit-rate units.
		/// </summary>
		private long GetEffectStartTime(Track t, int eventIdx)
		{
			long eventBegin = 0;  //op's begin (event start)
			long time = 0; //op's begin - event begin

			for (int i = eventIdx; i >= 0; i--)
			{
				if (t[i] is NamedEvend || t[i] is Filler)
				{
					eventBegin += t[i].Duration;
				}
				else if (t[i] is Transition)
				{
					eventBegin -= t[i].Duration;
				}
			}

			time = eventBegin - t[eventIdx].Duration;

			return time;
		}

		/// <summary>
		/// Points are placed at each key frame's converted time plus the effect's start offset,
		/// with value parameter × mult + sum, negated for pan. A pan parameter of 0.75 gives 0.5
		/// and then -0.5. An existing point at the same time gets its value overwritten.
		/// </summary>
		private void AddKeyFrames(EnvelopeType envType, Sony.Vegas.Track vegTrack, Track t, int eventIdx, double mult, double sum)
		{
			Event ev = t[eventIdx];
			if (0 < ((Effect)ev).KeyFrames.Count && 0 < ((Effect)ev).Parameters.Count)
			{
				// Key frames and parameters pair by index, so unequal counts throw. The message
				// names "Volume" for volume envelopes and "Pan" for any other type.
				if (((Effect)ev).KeyFrames.Count != ((Effect)ev).Parameters.Count)
					throw new Exception(String.Format(AafImportRes.ErrorInvalidEffectKeyFrames, EnvelopeType.Volume.Equals(envType) ? "Volume" : "Pan"));

				//get corresponding track envelope
				Sony.Vegas.Envelope trackEnv = VegasCommon.GetTrackEnvelope(vegTrack, envType);

				//add key frames
				long opFrameDelta = GetFrameNum(GetEffectStartTime(t, eventIdx), t.editRate, seqEditRate);

				for (int i = 0; i < ((Effect)ev).Parameters.Count; i++)
				{
					Timecode tc = ProjectTimecode.FromFrames(myProject, GetFrameNum(((Effect)ev).KeyFrames[i], t.editRate, seqEditRate) + opFrameDelta);
					double val = ((Effect)ev).Parameters[i] * mult + sum;
					if (EnvelopeType.Pan == envType)
						val = -val;

					//create envelope point
					Sony.Vegas.EnvelopePoint point = trackEnv.Points.GetPointAtX(tc);
					if (null == point)
					{
						point = new Sony.Vegas.EnvelopePoint(tc, val, CurveType.Linear);
						trackEnv.Points.Add(point);
					}
					else
					{
						point.Y = val;
					}
				}
			}
		}

		/// <summary>
		/// Takes the first stream of the needed kind. If the media has none, an offline stream
		/// still gives the event a take.
		/// </summary>
		private Sony.Vegas.MediaStream GetMediaStream(Media media, bool isVideo)
		{
			MediaStream stream = (isVideo ? media.GetVideoStreamByIndex(0) : media.GetAudioStreamByIndex(0));

			if (null == stream) //stream not found (offline)
				stream = media.CreateOfflineStream(isVideo ? MediaType.Video : MediaType.Audio);

			return stream;
		}

		private double GetEditRate(double tcFrameRate)
		{
			double rate = 0;

			// The rate is truncated before matching, so 29.97 becomes 30 and maps to 29.97. Any
			// value whose integer part is not listed throws.
			switch ((int)tcFrameRate)
			{
				case 24:
					rate = 23.98; break;
				case 25:
					rate = 25; break;
				case 30:
					rate = 29.97; break;
				case 50:
					rate = 50; break;
				case 60:
					rate = 59.94; break;
				default:
					throw new Exception(string.Format(AafImportRes.ErrorUnkownEditRate, tcFrameRate));
			}

			return rate;
		}

		/// <summary>
		/// Returns time unchanged when frameRate is 0 or both rates round to the same integer.
		/// Otherwise it rescales and rounds any fraction up: 96000 at an edit rate of 48000 into
		/// 29.97 gives 59.94, then 60.
		/// </summary>
		private long GetFrameNum(long time, double editRate, double frameRate)
		{
			long frame = time;

			//convert by sequence's frame rate
			if (0 != frameRate && Math.Round(editRate) != Math.Round(frameRate))
			{
				double r = ((double)time * frameRate) / editRate;

				frame = (long)r + (0 != (r % 1.0f) ? 1 : 0);
			}

			return frame;
		}

		/// <summary>
		/// The new track is appended after all existing tracks.
		/// </summary>
		private Sony.Vegas.Track AddTrack(bool isVideo)
		{
			int idx = myProject.Tracks.Count;

			Sony.Vegas.Track track = isVideo ? new VideoTrack(myProject, idx, "") : (Sony.Vegas.Track)new AudioTrack(myProject, idx, "");
			myProject.Tracks.Add(track);

			return track;
		}

		private Sony.Vegas.TrackEvent AddEvent(Sony.Vegas.Track track, Timecode tcStart, Timecode tcLength, Timecode fadeIn, Timecode fadeOut, bool isVideo)
		{
			// The event is added to the track before its fade lengths are set.
			Sony.Vegas.TrackEvent ev = isVideo ? (Sony.Vegas.TrackEvent)new VideoEvent(myProject, tcStart, tcLength, null) : new AudioEvent(myProject, tcStart, tcLength, null);
			track.Events.Add(ev);

			ev.FadeIn.Length = fadeIn;
			ev.FadeOut.Length = fadeOut;

			return ev;
		}

		/// <summary>
		/// Search locations passed to GetImportMediaPath when resolving clip paths.
		/// </summary>
		private List<String> mediaLocations = new List<String>();

		/// <summary>
		/// Maps clip id to the Media added for it by ImportClips.
		/// </summary>
		private Hashtable mediaReferences = new Hashtable();

		private Sony.Vegas.Project myProject;

		/// <summary>
		/// Stays -1 until ImportSequence sets it from the timecode or first track rate.
		/// </summary>
		private Double seqEditRate = -1;

		private LogCallback log;
	}
}
