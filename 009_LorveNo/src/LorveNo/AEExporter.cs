/*
 * Builds an XML project document from an editing project, one track event at a time. Objects are
 * created as elements carrying class IDs and linked to each other through ObjectRef or ObjectURef
 * children, with shared pieces appended to root. ExportSequenceItem creates a clip track element
 * the first time an event appears on a timeline track and reuses it after that. For each event it
 * then writes a track item whose times are frame counts scaled by videoFrameRate, its effects and
 * a transition item. CreateSequence has to run before any items are exported, because items need
 * eltGroups and the track-group wiring it sets up. When the last member of an event group is
 * exported, a persistent group is written and the group list is rebuilt in start order.
 */
using Sony.Vegas;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ProjectInterchange.Resources.Fcp7Export;

namespace LorveNo
{

    /// Responsabilty: Create a XmlDocument from any project

    /// <summary>This class exports any Vegas Project in a format that is accepted by Adobe After Effects.</summary>
    public partial class AEExporter : IExporter
    {
        /// <summary>
        /// Class identifiers for the exported object kinds; each is passed with its element name to
        /// AddEltWithObjectID, AddEltWithObjectGuid or CreateEltWithObjectID.
        /// </summary>
        private const String PrmMarkersID = "bee50706-b524-416c-9f03-b596ce5f6866";
        private const String PrmSubClipID = "e0c58dc9-dbdd-4166-aef7-5db7e3f22e84";
        private const String PrmAudioComponentChainID = "3cb131d1-d3c0-47ae-a19a-bdf75ea11674";
        private const String PrmAudioFaderID = "1a38c583-ed5c-11d5-abc4-c1cbf61ec590";
        private const String PrmAudioMeterID = "72ea4700-f615-11d5-abc4-c186585e63e0";
        private const String PrmAudioParam1ID = "a714635e-a628-4b27-9d59-77eba47dbc1a";
        private const String PrmAudioParam2ID = "32657501-3aa4-445f-a49b-d09ecb9fa1ae";
        private const String PrmStereoToStereoPanProcessorID = "7bf86a01-efbe-11d5-abc4-c1ce2b1e9090";
        private const String PrmMonoToStereoPanProcessorID = "33a94283-ee2c-11d5-abc4-c1cd7f9e3c10";
        private const String PrmStereoTo51PanProcessorID = "52454000-efca-11d5-abc4-c1cf8f1e2ca0";
        private const String PrmAudioMixTrackID = "4b1d8400-e89e-11d5-abc4-a1a13b1e80a0";
        private const String PrmAudioTrackInletID = "be3af080-e8c6-11d5-abc4-a1c6d5dee670";
        private const String PrmDefaultPanProcessorID = "33a94282-ee2c-11d5-abc4-c1cd7f9e3c10";
        private const String PrmSequenceID = "6a15d903-8739-11d5-af2d-9b7855ad8974";
        private const String PrmDVDMarkersID = "efb6b9f5-5b1c-4eaa-83ef-d6f93b0cac79";
        private const String PrmPersistentGroup = "6700f4ad-0996-4378-a60c-df97367023a6";
        private const String PrmVideoFilterComponentID = "d10da199-beea-4dd1-b941-ed3a78766d50";


        /// <summary>
        /// ExportMediaTransitionItem picks one of these two by media type; any media type other
        /// than "Video" gets the audio one.
        /// </summary>
        private const String PrmVideoTransitionTrackItemID = "3eeaed31-f78e-4144-b8e8-077656517181";
        private const String PrmAudioTransitionTrackItemID = "23f687b6-9c5a-42f4-bea1-e7b3e28e7082";

        /// <summary>
        /// AddTrackGroupRefToSeq writes one of these two into the "First" child of a track group
        /// reference.
        /// </summary>
        private const String PrmVideoMediaTypeID = "228cda18-3625-4d2d-951e-348879e4ed93";
        private const String PrmAudioMediaTypeID = "80b8e3d5-6dca-4195-aefb-cb5f407ab009";

        /// <summary>
        /// Fixed start keyframes for faders: the first is the master mix track volume and the
        /// second is the fader's second parameter.
        /// </summary>
        private const String FaderStartKeyframe1 = "-91445760000000000,1,0,0,0,0,0,0";
        private const String FaderStartKeyframe2 = "-91445760000000000,false,0,0,0,0,0,0";

        /// <summary>
        /// A keyframe is "time,value" followed by KeyFrameEnd, and keyframes are joined by the
        /// trailing semicolon; static parameters prefix KeyFrameStart instead of a computed time.
        /// </summary>
        private const String KeyFrameEnd = ",0,0,0,0,0,0;";
        private const String KeyFrameStart = "-91445760000000000,";
       
        //audio metadata.
        private const long AudioFrameRate = 5292000;

        /// <summary>
        /// Multiplier from frame counts to exported time units; every track item start/end and
        /// keyframe time in this class is frameCount * videoFrameRate.
        /// </summary>
        private Int64 videoFrameRate;

        /// <summary>
        /// Target for AddChildElem: panners created separately are appended here only after the
        /// element that references them is linked.
        /// </summary>
        XmlElement root;
        XmlElement eltSequence;
        /// <summary>
        /// The inner Markers element of the sequence's Markers object, kept so markers can be added
        /// later.
        /// </summary>
        XmlElement eltSeqMarkers;
        /// <summary>
        /// Audio track group whose ./TrackGroup/Tracks receives each new audio clip track ID in
        /// ExportSequenceItem.
        /// </summary>
        XmlElement eltAudioTrackGroup;
        /// <summary>
        /// ExportSequenceItem appends each new audio track ID as a Source under its ./Sources
        /// element.
        /// </summary>
        XmlElement eltAudioTrackInlet;
        /// <summary>
        /// Set last in CreateSequence; ExportGroup clears it and rewrites it from listGroups every
        /// time a group is added.
        /// </summary>
        XmlElement eltGroups;
        private String sequenceName;
        private String sequenceGuid;
        private Sony.Vegas.Project vegasProj;
        private LogCallback log;

        /// <summary>Adds a keyframe at the last frame of the trackEvent, with the envelope value interpolated
        /// between the point overlapping the event and the first point after the event.
        /// Nothing is added when the envelope already has a point at the last frame of the event.</summary>
        private void AddTrackEventEndKeyFrame(ref string keyFrames, TrackEvent trackEvent,
            EnvelopePoints points, double multiplier, double sum)
        {
            // Stays empty when there is no point on both sides of the event end, so nothing is
            // appended in that case.
            string strKeyframe = "";

            EnvelopePoint eventLastEP = FindEventLastPointEnv(points, trackEvent.Start, trackEvent.End);
            EnvelopePoint firstEPBeforeEvent = FindFirstPointBeforeEvent(points, trackEvent.Start);
            EnvelopePoint firstEPAfterEvent = FindFirstPointAfterEvent(points, trackEvent.End);

            // The interpolation starts from the last point inside the event, or failing that the
            // last point before the event starts.
            EnvelopePoint fpPointOverlappingEvent = eventLastEP != null ? eventLastEP : (firstEPBeforeEvent != null ? firstEPBeforeEvent : null);

            // The event's last visible frame is End - 1, so a point already there makes an extra
            // end keyframe redundant.
            if (eventLastEP != null && eventLastEP.X.FrameCount == trackEvent.End.FrameCount - 1)
            {
                //don't create an endkeyframe because sony has done that already.
                return;
            }

            if (firstEPAfterEvent != null && fpPointOverlappingEvent != null)
            {
                // Both endpoints use the same multiplier*Y + sum scaling as the caller's other
                // keyframes, so the interpolated value matches them.
                double epEndVal = multiplier * firstEPAfterEvent.Y + sum;
                double epStartVal = multiplier * fpPointOverlappingEvent.Y + sum;

                //linear interpolate
                double clipLineValue = (trackEvent.End.FrameCount - fpPointOverlappingEvent.X.FrameCount) / (double)(firstEPAfterEvent.X.FrameCount - fpPointOverlappingEvent.X.FrameCount) *
                    (epEndVal - epStartVal);

                // For example, a start point at frame 40 scaled to 50, an after point at frame 140
                // scaled to 100 and an event end at frame 90 give 50 + (50/100)*50 = 75.
                double lineValAtEventEnd = epStartVal + clipLineValue;

                //calculate End of keyframe
                Int64 ePoint = (trackEvent.ActiveTake.Offset.FrameCount + trackEvent.Length.FrameCount - 1) * videoFrameRate;

                // The time is the source-relative last frame (take offset + length - 1), matching
                // the offset basis used for the event's other keyframes.
                strKeyframe = ePoint + "," + ToString(lineValAtEventEnd) + KeyFrameEnd;
            }

            keyFrames += strKeyframe;
        }

        /// <summary>Exports the video compositelevel. If a keyframes has an X smaller or lying on the startpoint of the event then 
        /// the value belonging to that keyframe is inserted at the first displayed frame of the clip. If a keyframe has an X bigger then the startpoint 
        /// then a keyframe is inserted with an X of the frame of the event minus the startOffset.</summary>
        private void ExportVideoCompositeLevel(TrackEvent trackEvent, XmlElement parent)
        {
            // Creates an opacity filter component, registers it in the item's
            // ComponentChain/Components and writes a keyframe string into it.
            XmlElement eltTrackItemComponent = null;
            string TrackItemComponentID = null;
            string keyFrames = "";

            ExportVideoFilterComponent(ref eltTrackItemComponent, ref TrackItemComponentID,
                "AE.ADBE Opacity", PrmVideoFilterComponentID);
            AddItem((XmlElement)parent.SelectSingleNode("./ComponentChain/Components"), "Component",
                TrackItemComponentID, false);

            // Base level in percent: track composite level times the fade-in gain, so 0.8 with a
            // gain of 1 gives 80; envelope values are multiplied by this.
            double mediaLevel = ((VideoTrack)trackEvent.Track).CompositeLevel * trackEvent.FadeIn.Gain * 100;
            // The opacity envelope is read from the track, not the event, so only its points
            // within the event's span are used.
            Envelope volEnv = trackEvent.Track.Envelopes.FindByType(EnvelopeType.Opacity);
            if (volEnv != null)
            {       
                // Keyframe order is start keyframe, inner points, then end keyframe, which keeps
                // the times ascending.
                AddTrackEventStartKeyFrame(ref keyFrames, trackEvent, volEnv.Points, mediaLevel, 0);
                foreach (EnvelopePoint point in volEnv.Points)
                {
                    double value = mediaLevel * point.Y;
                    // Only points in [Start, End) are kept; points outside are covered by the
                    // start and end keyframes.
                    if (point.X < trackEvent.Start || point.X >= trackEvent.End)
                        continue;
                    // Converts timeline time to source time: a point at frame 130 in an event
                    // starting at 100 with a take offset of 20 gives 50 * videoFrameRate.
                    Int64 vpoint = (point.X.FrameCount - trackEvent.Start.FrameCount + trackEvent.ActiveTake.Offset.FrameCount) * videoFrameRate;
                    string strKeyframe = vpoint.ToString() + "," + ToString(value) + KeyFrameEnd;
                    keyFrames += strKeyframe;
                }
                AddTrackEventEndKeyFrame(ref keyFrames, trackEvent, volEnv.Points, mediaLevel, 0);
            }
            else
            {
                // Without an envelope a single keyframe at time 0 holds the constant level.
                keyFrames = "0," + this.ToString(mediaLevel) + KeyFrameEnd;
            }

            // The joined keyframe string goes to the opacity component created above.
            AddKeyFrame(eltTrackItemComponent, keyFrames, "", "2");

        }

        /// <summary>
        /// Creates the AudioComponentChain object and gives it the shared frame rate and channel
        /// layout.
        /// </summary>
        private void ExportAudioComponentChainForTrackItem(ref XmlElement eltACompChain, ref string aCompChainID)
        {

            AddEltWithObjectID(ref eltACompChain, "AudioComponentChain", ref aCompChainID, PrmAudioComponentChainID);

            AddAudioChannelLayout(eltACompChain);
        }

        /// <summary>
        /// The chain lists the fader first and the meter second, in the order the AddItem calls
        /// run.
        /// </summary>
        private void ExportAudioComponentChain(ref string aCompChainID, string volume)
        {

            XmlElement eltACompChain = null;
            ExportAudioComponentChainForTrackItem(ref eltACompChain, ref aCompChainID);

            XmlElement eltComponentChain = AddChild(eltACompChain, "ComponentChain");
            XmlElement eltComponents = AddChild(eltComponentChain, "Components");

            string audioFaderID = null;
            string audioMeterID = null;

            //Add components
            ExportAudioFader(ref audioFaderID, volume);
            AddItem(eltComponents, "Component", audioFaderID, false);
            ExportAudioMeter(ref audioMeterID);
            AddItem(eltComponents, "Component", audioMeterID, false);
        }

        /// <summary>
        /// Linear search by exact path match; it throws when no entry exists, so clip infos must be
        /// registered for every media path before items are exported.
        /// </summary>
        private ClipInfo FindClipInfo(String filePath)
        {
            ClipInfo clipInfo = null;
            foreach (ClipInfo cInfo in listClipInfo)
            {
                if (cInfo.filePath == filePath)
                {
                    clipInfo = cInfo;
                    break;
                }
            }
            if (clipInfo == null)
            {
                throw new Exception("ClipInfo not found");
            }

            return clipInfo;
        }

        /// <summary>Export Subclip (f.e. an ActiveTake, or rendered event)</summary>
        private void ExportSubClip(ref XmlElement eltSubClip, ref string subClipID, TrackEvent trackEvent, string mediaType, int streamNum)
        {
            // Looks up the clip info by the active take's media path, then creates a clip and a
            // SubClip that references both.
            string filePath = trackEvent.ActiveTake.MediaPath;
            var stream = trackEvent.ActiveTake.MediaStream; // (Sony.Vegas.VideoStream, Sony.Vegas.AudioStream)

            // find the XML representation of the media
            ClipInfo clipInfo = FindClipInfo(filePath);
            // add 'Clip' element (which is not a real XML clip element, but a Clip entry in the exported XML file format)

            XmlElement eltClip = null;
            string clipID = null;
            // The clip element is built for the given media type and stream number before
            // PlayBackwards is added to it.
            ExportClipForSource(ref eltClip, ref clipID, mediaType, streamNum, trackEvent);
            // Counts as reversed only when the take's media is a subclip flagged IsReversed; plain
            // media is always written as "false".
            bool playBackwards = ((trackEvent.ActiveTake.Media.IsSubclip() && ((Sony.Vegas.Subclip)trackEvent.ActiveTake.Media).IsReversed));

            XmlHelper.ChildString(eltClip, "PlayBackwards", playBackwards ? "true" : "false");

            // add 'Subclip' element to the root element
            AddEltWithObjectID(ref eltSubClip, "SubClip", ref subClipID, PrmSubClipID);

            // The master clip is linked with ObjectURef and the per-event clip with ObjectRef.
            AddChildWithAttribute(eltSubClip, "MasterClip", "ObjectURef", clipInfo.masterClipID);
            AddChildWithAttribute(eltSubClip, "Clip", "ObjectRef", clipID);

            // The subclip is named after the file name only, without its directory.
            XmlHelper.ChildString(eltSubClip, "Name", Path.GetFileName(filePath));
        }

        /// <summary>
        /// Every audio parameter created here carries Version 9, whichever class ID it uses.
        /// </summary>
        private void CreateAudioComponentParam(ref XmlElement eltACompParam, ref string aCompParamID, string classID)
        {
            AddEltWithObjectID(ref eltACompParam, "AudioComponentParam", ref aCompParamID, classID);
            eltACompParam.SetAttribute("Version", "9");
        }

        /// <summary>
        /// Same as CreateAudioComponentParam, plus a single StartKeyframe child holding the given
        /// keyframe string.
        /// </summary>
        private void ExportAudioComponentParam(ref XmlElement eltACompParam, ref string aCompParamID, string classID, string startKeyframe)
        {
            CreateAudioComponentParam(ref eltACompParam, ref aCompParamID, classID);

            XmlHelper.ChildString(eltACompParam, "StartKeyframe", startKeyframe);
        }

        private void AddAudioChannelLayout(XmlElement parent)
        {
            XmlHelper.ChildString(parent, "FrameRate", AudioFrameRate.ToString());
            // This fixed two-label channel layout is written on every chain, inlet and audio
            // component, whether the master is stereo or not.
            XmlHelper.ChildString(parent, "AudioChannelLayout", "{\"SerializerWrappedObject\": [{\"channellabel\": 100}, {\"channellabel\": 101}]}");
        }

        private void AddAudioComponent(XmlElement parent)
        {
            // Builds AudioComponent/Component/Params, the path that later SelectSingleNode calls
            // use to register parameters.
            XmlElement eltAudioComponent = AddChild(parent, "AudioComponent");
            XmlElement eltComponent = AddChild(eltAudioComponent, "Component");
            AddChild(eltComponent, "Params");
            AddAudioChannelLayout(eltAudioComponent);
        }

        private void ExportAudioFader(ref string audioFaderID, string volume)
        {
            XmlElement eltAudioFader = null;
            // A fader has two parameters: the volume keyframe with an UpperBound of "2." and a
            // second one fixed to FaderStartKeyframe2.
            AddEltWithObjectID(ref eltAudioFader, "AudioFader", ref audioFaderID, PrmAudioFaderID);
            AddAudioComponent(eltAudioFader);

            XmlElement eltACompParam = null;
            string aCompParamID = null;

            //add Params
            ExportAudioComponentParam(ref eltACompParam, ref aCompParamID, PrmAudioParam1ID, volume);
            XmlHelper.ChildString(eltACompParam, "UpperBound", "2.");
            // Each parameter is a separate object and only its ID is listed under the fader's
            // Params.
            AddItem((XmlElement)eltAudioFader.SelectSingleNode("./AudioComponent/Component/Params"), "Param", aCompParamID, false);

            ExportAudioComponentParam(ref eltACompParam, ref aCompParamID, PrmAudioParam2ID, FaderStartKeyframe2);
            AddItem((XmlElement)eltAudioFader.SelectSingleNode("./AudioComponent/Component/Params"), "Param", aCompParamID, false);
        }

        private void AddPanProcessor(XmlElement parent)
        {
            // Wraps the audio component in a PanProcessor child, which gives the Params path used
            // by the pan helpers.
            XmlElement eltPanProcessor = AddChild(parent, "PanProcessor");
            AddAudioComponent(eltPanProcessor);
        }

        private void CreateAudioPan(XmlElement parent, TrackEvent trackEvent)
        {
            XmlElement eltPanProcessor = null;
            string panProcessorID = null;

            // Exactly two channels selects the stereo-to-stereo processor; a mono event, or any
            // other channel count, gets the mono-to-stereo one.
            int channelCount = VegasCommon.GetAudioEventChannelCount((AudioEvent)trackEvent);
            // Mono event or event with 2 channels (max)
            CreateEltWithObjectID(ref eltPanProcessor, channelCount == 2 ? "StereoToStereoPanProcessor" : "MonoToStereoPanProcessor",
                ref panProcessorID, channelCount == 2 ? PrmStereoToStereoPanProcessorID : PrmMonoToStereoPanProcessorID);

            AddPanProcessor(eltPanProcessor);
            XmlElement eltParam = null;
            string panParamID = null;
            string pan = GetAudioPan((AudioEvent)trackEvent);
            CreateAudioComponentParam(ref eltParam, ref panParamID, PrmAudioParam1ID);

            // Unlike the other pan helpers, the pan value goes into a Keyframes child instead of
            // StartKeyframe.
            XmlHelper.ChildString(eltParam, "Keyframes", pan);

            XmlHelper.ChildString(eltParam, "ParameterControlType", "2");
            XmlHelper.ChildString(eltParam, "Name", "Pan");
            XmlHelper.ChildString(eltParam, "IsInverted", "true");
            AddItem((XmlElement)eltPanProcessor.SelectSingleNode("./PanProcessor/AudioComponent/Component/Params"), "Param", panParamID, false);
            // The parent only gets a Panner reference; the processor element is appended to root
            // afterwards.
            AddChildWithAttribute(parent, "Panner", "ObjectRef", panProcessorID);

            AddChildElem(root, eltPanProcessor);
        }

        /// <summary>
        /// panParams must hold at least four keyframe strings, taken in the order Left-Right,
        /// Front-Rear, Center, LFE.
        /// </summary>
        private void SetPan51Params(ref XmlElement eltPan, string[] panParams)
        {

            String[] panNames = { "Left-Right", "Front-Rear", "Center", "LFE" };

            for (int i = 0; i < 4; i++)
            {
                XmlElement eltParam = null;
                string panParamID = null;
                CreateAudioComponentParam(ref eltParam, ref panParamID, PrmAudioParam1ID);
                // Each of the four channels gets its own parameter object, listed in the panner's
                // Params in this order.
                XmlHelper.ChildString(eltParam, "StartKeyframe", panParams[i]);
                XmlHelper.ChildString(eltParam, "ParameterControlType", "2");
                XmlHelper.ChildString(eltParam, "Name", panNames[i]);
                XmlHelper.ChildString(eltParam, "IsInverted", "true");
                AddItem((XmlElement)eltPan.SelectSingleNode("./PanProcessor/AudioComponent/Component/Params"), "Param", panParamID, false);
            }
        }

        private void CreatePan51(ref XmlElement eltPan, ref string panID, string[] paramsKeyframes)
        {

            // The 5.1 panner is created separately and only linked by ID, so the caller has to
            // append it to the document.
            CreateEltWithObjectID(ref eltPan, "StereoTo51PanProcessor", ref panID, PrmStereoTo51PanProcessorID);

            AddPanProcessor(eltPan);
            SetPan51Params(ref eltPan, paramsKeyframes);

        }

        private void CreateStereoPan(ref XmlElement eltStereoPan, ref string stereoPanID, string pan)
        {

            // A stereo track panner with one parameter whose StartKeyframe is the given pan
            // string.
            CreateEltWithObjectID(ref eltStereoPan, "StereoToStereoPanProcessor", ref stereoPanID, PrmStereoToStereoPanProcessorID);
            AddPanProcessor(eltStereoPan);

            XmlElement eltParam = null;
            string panParamID = null;
            ExportAudioComponentParam(ref eltParam, ref panParamID, PrmAudioParam1ID, pan);
            AddItem((XmlElement)eltStereoPan.SelectSingleNode("./PanProcessor/AudioComponent/Component/Params"), "Param", panParamID, false);

        }

        private void CreateDefaultPan(ref XmlElement eltDefaultPan, ref string defaultPanID)
        {

            // Both channel types are "1" for a stereo master and "2" otherwise.
            CreateEltWithObjectID(ref eltDefaultPan, "DefaultPanProcessor", ref defaultPanID, PrmDefaultPanProcessorID);

            AddPanProcessor(eltDefaultPan);
            XmlHelper.ChildString(eltDefaultPan, "DefaultPannerOutputChannelType", isMasterStereo ? "1" : "2");
            XmlHelper.ChildString(eltDefaultPan, "DefaultPannerInputChannelType", isMasterStereo ? "1" : "2");
        }

        private void ExportAudioMeter(ref string audioMeterID)
        {
            XmlElement eltAudioMeter = null;
            AddEltWithObjectID(ref eltAudioMeter, "AudioMeter", ref audioMeterID, PrmAudioMeterID);
            // The meter shows 2 channels for a stereo master and 6 otherwise.
            XmlHelper.ChildString(eltAudioMeter, "NumChannels", isMasterStereo ? "2" : "6");

            AddAudioComponent(eltAudioMeter);
        }

        //Create panner, pan, audiometer and volumeFader
        private void ExportAudioMixTrack(ref XmlElement eltAudioMixTrack, ref string audioMixTrackID)
        {
            //Create AudioMixTrack
            AddEltWithObjectID(ref eltAudioMixTrack, "AudioMixTrack", ref audioMixTrackID, PrmAudioMixTrackID);
            // The master mix track always has Track ID "1", a default panner and
            // FaderStartKeyframe1 as its volume.
            XmlElement eltTrack = AddChild(eltAudioMixTrack, "Track");
            XmlHelper.ChildString(eltTrack, "ID", "1");

            XmlElement eltDefaultPan = null;
            string defaultPanID = null;

            // The default pan is created first so its ID can be passed to AddAudioTrack; its
            // element is appended to root afterwards.
            CreateDefaultPan(ref eltDefaultPan, ref defaultPanID);
            AddAudioTrack(eltAudioMixTrack, defaultPanID, FaderStartKeyframe1, isMasterStereo ? "1" : "2");
            AddChildElem(root, eltDefaultPan);
        }

        private void ExportAudioTrackInlet(ref XmlElement eltAudioTrackInlet, ref string audioTrackInletID)
        {
            // Sources starts empty and is filled with each audio track ID as ExportSequenceItem
            // creates audio tracks.
            AddEltWithObjectID(ref eltAudioTrackInlet, "AudioTrackInlet", ref audioTrackInletID, PrmAudioTrackInletID);
            AddAudioChannelLayout(eltAudioTrackInlet);
            AddChild(eltAudioTrackInlet, "Sources");
        }

        private void AddVideoInfoToSequence()
        {
            XmlElement eltTrackGroup = null;
            string trackGroupID = null;

            // Frame width and height come from the project's video properties and are passed on to
            // the video track group.
            string width = ((VideoProperties)vegasProj.Video).Width.ToString();
            string height = ((VideoProperties)vegasProj.Video).Height.ToString();
            string mediaType = "Video";

            AddClipToSequence(ref eltTrackGroup, mediaType, 0, 0);
            ExportVideoTrackGroup(ref trackGroupID, width, height);
            // Registers the video group in the sequence's TrackGroups at index 0.
            AddTrackGroupRefToSeq(trackGroupID, mediaType);
        }

        private void AddAudioInfoToSequence()
        {
            XmlElement eltTrackGroup = null;
            string trackGroupID = null;
            string mediaType = "Audio";

            AddClipToSequence(ref eltTrackGroup, mediaType, 0, 0);
            // eltAudioTrackGroup is passed by ref so the field keeps the group element that
            // ExportSequenceItem later adds audio tracks to.
            ExportAudioTrackGroup(ref eltAudioTrackGroup, ref trackGroupID);
            AddTrackGroupRefToSeq(trackGroupID, mediaType);
        }

        private void CreateSequence(TrackEvents trackEvents, int trackIdx)
        {

            //Add 'Sequence' element to the root element
            AddEltWithObjectGuid(ref eltSequence, "Sequence", ref sequenceGuid, PrmSequenceID);

            XmlElement eltDVDMarkers = null;
            string dvdMarkersID = null;
            // An empty DVDMarkers object holding one Node is created and linked from the
            // sequence's DVDMarkerOwner.
            AddEltWithObjectID(ref eltDVDMarkers, "DVDMarkers", ref dvdMarkersID, PrmDVDMarkersID);
            AddChild(eltDVDMarkers, "Node");
            XmlElement eltDVDMarkerOwner = AddChild(eltSequence, "DVDMarkerOwner");
            AddChildWithAttribute(eltDVDMarkerOwner, "DVDMarkers", "ObjectRef", dvdMarkersID);

            string markersID = null;

            XmlElement eltMarkers = null;
            AddEltWithObjectID(ref eltMarkers, "Markers", ref markersID, PrmMarkersID);

            // The inner Markers element is kept in eltSeqMarkers while the outer object is linked
            // from MarkerOwner.
            eltSeqMarkers = AddChild(eltMarkers, "Markers");
            XmlElement eltMarkerOwner = AddChild(eltSequence, "MarkerOwner");
            AddChildWithAttribute(eltMarkerOwner, "Markers", "ObjectRef", markersID);

            XmlHelper.ChildString(eltSequence, "Name", sequenceName);

            //root for Video/Audio group
            AddChild(eltSequence, "TrackGroups");

            // TrackGroups must exist before these calls because AddTrackGroupRefToSeq selects
            // ./TrackGroups; video is added before audio.
            AddVideoInfoToSequence();
            AddAudioInfoToSequence();

            XmlElement eltPersistentGroupContainer = AddChild(eltSequence, "PersistentGroupContainer");
            // Persistent groups are attached later by ExportGroup through this element.
            eltGroups = AddChild(eltPersistentGroupContainer, "Groups");

        }

        private void AddTrackGroupRefToSeq(string trackID, string mediaType)
        {
            // Any media type other than "Video" gets index 1 and the audio media type ID.
            XmlElement eltPersistentGroupContainer = (XmlElement)eltSequence.SelectSingleNode("./TrackGroups");
            XmlElement eltTrackGroupRef = AddChildWithAttribute(eltPersistentGroupContainer, "TrackGroup", "Index",
                (mediaType == "Video" ? "0" : "1"));
            AddChildWithAttribute(eltTrackGroupRef, "Second", "ObjectRef", trackID);
            XmlHelper.ChildString(eltTrackGroupRef, "First", mediaType == "Video" ? PrmVideoMediaTypeID : PrmAudioMediaTypeID);
        }

        private void ExportPAR(XmlElement parent)
        {
            //get the PARs and set them
            double par = ((VideoProperties)vegasProj.Video).PixelAspectRatio;
            String sPar = "";

            // Only five exact ratios are matched; for example 10/11 writes "10,11", and any other
            // value writes an empty PixelAspectRatio.
            if ((double)59 / 54 == par)
            {
                sPar = "59,54";
            }
            else if ((double)118 / 81 == par)
            {
                sPar = "118,81";
            }
            else if ((double)10 / 11 == par)
            {
                sPar = "10,11";
            }
            else if ((double)40 / 33 == par)
            {
                sPar = "40,33";
            }
            else if ((double)4 / 3 == par)
            {
                sPar = "4,3";
            }
            XmlHelper.ChildString(parent, "PixelAspectRatio", sPar);
        }

        private void ExportFieldOrder(XmlElement parent)
        {
            // Upper field first maps to "1", lower field first to "2", and any other order keeps
            // "0".
            string fieldType = "0"; //none is standard
            //get the field type
            switch (((VideoProperties)vegasProj.Video).FieldOrder)
            {
                case VideoFieldOrder.UpperFieldFirst:
                    fieldType = "1";
                    break;
                case VideoFieldOrder.LowerFieldFirst:
                    fieldType = "2";
                    break;
            }
            XmlHelper.ChildString(parent, "FieldType", fieldType);
        }

        // sort order: start time major, track index minor
        private void sortListItems(List<TrackItemInfo> listItems)
        {
            // In-place exchange sort, O(n²); for example (start 50, track 2), (50, 1), (10, 3)
            // ends as (10, 3), (50, 1), (50, 2).
            for (int i = 0; i < listItems.Count; i++)
            {
                for (int j = i + 1; j < listItems.Count; j++)
                {
                    if ((listItems[j].start < listItems[i].start) ||
                        (listItems[j].start == listItems[i].start && listItems[j].trackIdx < listItems[i].trackIdx))
                    {
                        TrackItemInfo item = listItems[i];
                        listItems[i] = listItems[j];
                        listItems[j] = item;
                    }
                }
            }
        }

        // sort order: start time major, track index minor
        private void InsertNewGroup(TrackItemInfo newItem, string groupID)
        {
            // Appends the group, then moves it in front of the first group whose first item sorts
            // after it, so an ordered list stays ordered.
            GroupInfo newGroup = new GroupInfo(groupID, newItem);
            listGroups.Add(newGroup);

            for (int i = 0; i < listGroups.Count - 1; i++)
            {
                TrackItemInfo item = listGroups[i].firstItem;
                if ((newItem.start < item.start) ||
                    (newItem.start == item.start && newItem.trackIdx < item.trackIdx))
                {
                    // Example: first items at 10 and 60 plus a new group at 30 give [10, 60, 30],
                    // then [10, 30, 60, 30] after the insert, then [10, 30, 60] once the tail copy
                    // is removed.
                    listGroups.Insert(i, newGroup);
                    listGroups.RemoveAt(listGroups.Count - 1);
                    return;
                }
            }
        }

        private void ExportGroup(TrackEvent trackEvent)
        {
            XmlElement eltPersistentGroup = null;
            string persistentGroupID = null;
            // One PersistentGroup object per event group, holding references to every member's
            // track item.
            AddEltWithObjectID(ref eltPersistentGroup, "PersistentGroup", ref persistentGroupID, PrmPersistentGroup);

            XmlElement eltTrackItemGroup = AddChild(eltPersistentGroup, "TrackItemGroup");
            XmlElement eltTrackItems = AddChild(eltTrackItemGroup, "TrackItems");

            List<TrackItemInfo> listTracks = new List<TrackItemInfo>();

            foreach (TrackEvent grpEvent in trackEvent.Group)
            {
                // The caller checks AllTrackItemsAvailable first, so every member has a track item
                // here.
                TrackItemInfo grpTrackItem = FindTrackItem(grpEvent.Index, grpEvent.Track.Index);
                listTracks.Add(grpTrackItem);
            }
            // After sorting, listTracks[0] is the group's earliest item, which decides where the
            // group sits in listGroups.
            sortListItems(listTracks);

            foreach (TrackItemInfo trackItemInfo in listTracks)
            {
                AddItem(eltTrackItems, "TrackItem", trackItemInfo.trackItemID, false);
                // Each member's ClipTrackItem is marked with GroupRefCount "1".
                XmlHelper.ChildString((XmlElement)trackItemInfo.eltTrackItem.SelectSingleNode("./ClipTrackItem"), "GroupRefCount", "1");
            }

            InsertNewGroup(listTracks[0], persistentGroupID);
            // Groups is cleared and rewritten from listGroups, so the XML order follows the sorted
            // list.
            eltGroups.RemoveAll();
            foreach (GroupInfo groupInfo in listGroups)
            {
                AddItem(eltGroups, "Group", groupInfo.groupID, false);
            }
        }

        private bool AllTrackItemsAvailable(TrackEvent trackEvent)
        {
            // Ungrouped events and groups of a single event never produce a persistent group.
            if (trackEvent.IsGrouped && trackEvent.Group != null && trackEvent.Group.Count > 1)
            {
                foreach (TrackEvent grpEvent in trackEvent.Group)
                {
                    // Track items are added only as events are exported, so this passes only once
                    // every member of the group has been exported.
                    if (FindTrackItem(grpEvent.Index, grpEvent.Track.Index) == null)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        private void ExportTrackMuteEnvelope(TrackEvent trackEvent)
        {
            // Track mute envelopes are not exported; only a log message with the track's display
            // index is written.
            if (trackEvent.Track.Envelopes.FindByType(EnvelopeType.TrackMute) != null)
            {
                log(string.Format(Fcp7ExportRes.IgnoreLogTrackMuteEnvelope, trackEvent.Track.DisplayIndex));
            }
        }


        /// <summary>Export the TrackEvent 
        /// 
        /// DissolveInformation:
        /// When the next event on the track dissolves into this event, the length of that fade in
        /// is subtracted from the end of this track item and a transition item is exported.</summary>
        private void ExportSequenceItem(int trackEventIdx, TrackEvents trackEvents)
        {
            // The event is found by its index in trackEvents, and that index together with the
            // track index identifies its track item.
            TrackEvent trackEvent = trackEvents[trackEventIdx];
            int trackIdx = trackEvent.Track.Index;

            // With a dissolve, the next event's fade-in length is cut from this item's end, and
            // the transition item covers that span.
            Int64 transitionLength = TrackHasDissolve(trackEventIdx, trackEvents) ? trackEvents[trackEventIdx + 1].FadeIn.Length.FrameCount : 0;
            // Start is the timeline position; for example, frame 100 becomes 100 * videoFrameRate.
            Int64 startPoint = trackEvent.Start.FrameCount * videoFrameRate;
            // The event's end frame on the timeline, less the
            // dissolve overlap, scaled. For example, an end at frame 100 with a 10-frame dissolve
            // gives 90 * videoFrameRate.
            Int64 endPoint = (trackEvent.End.FrameCount - transitionLength) * videoFrameRate;

            if (trackEvent.MediaType == MediaType.Video)
            {
                trackEvent.ActiveTake.Media.GetVideoStreamByIndex(trackEvent.ActiveTake.StreamIndex);

                // arrClipTracks is indexed by timeline track index, so only the first event on a
                // track creates the clip track.
                if (arrClipTracks[trackIdx] == null)
                {
                    string videoTrackID = null;

                    videoTrackIdx++;
                    ExportVideoClipTrack(ref arrClipTracks[trackIdx], ref videoTrackID, trackEvent);
                    ExportTrackMuteEnvelope(trackEvent);                 
                }
                // The item is recorded in listTrackItems before the group check, so FindTrackItem
                // can already find the current event.
                TrackItemInfo trackItemInfo = new TrackItemInfo(trackEventIdx, trackIdx, startPoint);
                listTrackItems.Add(trackItemInfo);

                ExportVideoClipTrackItem(ref trackItemInfo, trackEvent, startPoint, endPoint);

                // Pan/crop is exported into the component chain before the opacity component.
                ExportPanCrop(trackItemInfo.eltComponentChain, (VideoEvent)trackEvent);

                ExportVideoCompositeLevel(trackEvent, trackItemInfo.eltComponentChain);

                // The item is listed in its clip track's TrackItems before the transition item is
                // exported.
                AddItem((XmlElement)arrClipTracks[trackIdx].SelectSingleNode("./ClipTrack/ClipItems/TrackItems"), "TrackItem", trackItemInfo.trackItemID, false);
                ExportTransitionItem(trackEventIdx, trackEvents, trackEvent.FadeIn.Transition, arrClipTracks[trackIdx], trackItemInfo.eltTrackItem, "Video");
            }
            else if (trackEvent.MediaType == MediaType.Audio)
            {
                trackEvent.ActiveTake.Media.GetAudioStreamByIndex(trackEvent.ActiveTake.StreamIndex);

                if (arrClipTracks[trackIdx] == null)
                {

                    string audioTrackID = null;
                    string audioTrackPanner = null;
                    XmlElement audioTrackXMLPanner = null;

                    //Create AudioClipTrack
                    audioTrackIdx++;
                    ExportAudioClipTrack(ref arrClipTracks[trackIdx], ref audioTrackID, trackEvent);

                    if (isMasterStereo)
                    {

                        //Create audio pan
                        string pan = KeyFrameStart + ToString(((Sony.Vegas.AudioTrack)trackEvent.Track).PanX / 2f + 0.5) + KeyFrameEnd;

                        CreateStereoPan(ref audioTrackXMLPanner, ref audioTrackPanner, pan);
                    }
                    else
                    {
                        //Create multichannel pan
                        //Scale 1..5 Left and Rear should be positive.
                        Sony.Vegas.AudioTrack track = ((Sony.Vegas.AudioTrack)trackEvent.Track);
                        string[] panParams = new string[4];
                        panParams[0] = KeyFrameStart + ToString(track.PanX / 2f + .5) + KeyFrameEnd;
                        // Front-Rear is inverted: a PanY of 1 gives 0 and -1 gives 1.
                        panParams[1] = KeyFrameStart + ToString(.5 - track.PanY / 2f) + KeyFrameEnd;
                        panParams[2] = KeyFrameStart + ToString(track.PanCenter) + KeyFrameEnd;
                        // LFE always gets the fixed value 0.
                        panParams[3] = KeyFrameStart + "0,0,0,0,0,0,0;";

                        CreatePan51(ref audioTrackXMLPanner, ref audioTrackPanner, panParams);
                    }

                    //Create audio volume
                    string audioVolume = KeyFrameStart + this.ToString(((AudioTrack)trackEvent.Track).Volume) + KeyFrameEnd;

                    //Add track
                    AddAudioTrack(arrClipTracks[trackIdx], audioTrackPanner, audioVolume, "1");
                    // The audio track element that AddAudioTrack created under the clip track
                    // receives the solo flags.
                    XmlElement eltAudioTrack = (XmlElement)arrClipTracks[trackIdx].SelectSingleNode("AudioTrack");
                    SetSoloParams(trackEvent, eltAudioTrack);
                    // The panner is appended to root only after the track references it by ID.
                    AddChildElem(root, audioTrackXMLPanner);
                    // A new audio track is listed both in the audio track group and as a source of
                    // the track inlet.
                    AddItem((XmlElement)eltAudioTrackGroup.SelectSingleNode("./TrackGroup/Tracks"), "Track", audioTrackID, false);
                    AddItem((XmlElement)eltAudioTrackInlet.SelectSingleNode("./Sources"), "Source", audioTrackID, false);

                    ExportTrackMuteEnvelope(trackEvent);

                }
                TrackItemInfo trackItemInfo = new TrackItemInfo(trackEventIdx, trackIdx, startPoint);
                listTrackItems.Add(trackItemInfo);

                //Export ClipTrackItem
                ExportAudioClipTrackItem(ref trackItemInfo, trackEvent, startPoint, endPoint);
                AddItem((XmlElement)arrClipTracks[trackIdx].SelectSingleNode("./ClipTrack/ClipItems/TrackItems"), "TrackItem", trackItemInfo.trackItemID, false);

                // The volume envelope goes into the item's component chain once the item is listed
                // on its track.
                ExportAudioVolumeEnvelope(trackEvent, trackItemInfo.eltComponentChain);

                ExportTransitionItem(trackEventIdx, trackEvents, trackEvent.FadeIn.Transition, arrClipTracks[trackIdx], trackItemInfo.eltTrackItem, "Audio");

            }
            else
            {
                // Events that are neither video nor audio stop the whole export.
                throw new Exception("Unexpected track event encountered!");
            }

            // Checked for both media types, so a group is written when its last member, video or
            // audio, is exported.
            if (AllTrackItemsAvailable(trackEvent))
            {
                ExportGroup(trackEvent);
            }

        }

        private bool ContainSoloTrack()
        {
            // True as soon as any audio track is soloed; video tracks are ignored.
            bool soloTrack = false;
            for (int i = 0; i < vegasProj.Tracks.Count; i++)
            {
                if (vegasProj.Tracks[i].IsAudio() && vegasProj.Tracks[i].Solo)
                {
                    soloTrack = true;
                    break;
                }
            }
            return soloTrack;
        }

        private void SetSoloParams(TrackEvent trackEvent, XmlElement eltAudioTrack)
        {
            // MutedBySolo is "1" only when this track is not soloed and some audio track is.
            XmlHelper.ChildString(eltAudioTrack, "MutedBySolo", !(trackEvent.Track.Solo) && ContainSoloTrack() ? "1" : "0");
            XmlHelper.ChildString(eltAudioTrack, "Solo", trackEvent.Track.Solo ? "1" : "0");
        }

        private void ExportMediaTransitionItem(ref XmlElement eltTransition, ref string transitionID,
            string start, string end, string alignment, string hasIn, string hasOut, string mediaType)
        {

            // The element name is mediaType + "TransitionTrackItem", for example
            // "VideoTransitionTrackItem".
            string transitionType = mediaType == "Video" ? PrmVideoTransitionTrackItemID : PrmAudioTransitionTrackItemID;

            AddEltWithObjectID(ref eltTransition, mediaType + "TransitionTrackItem", ref transitionID, transitionType);
            XmlElement eltTransTrackItem = AddChild(eltTransition, "TransitionTrackItem");
            XmlHelper.ChildString(eltTransTrackItem, "Alignment", alignment);
            XmlElement eltTrackItem = AddChild(eltTransTrackItem, "TrackItem");
            XmlHelper.ChildString(eltTrackItem, "End", end);
            XmlHelper.ChildString(eltTrackItem, "Start", start);
            XmlHelper.ChildString(eltTransTrackItem, "HasIncomingClip", hasIn);
            XmlHelper.ChildString(eltTransTrackItem, "HasOutgoingClip", hasOut);
            // Only audio transitions carry the fixed two-label channel layout.
            if (mediaType == "Audio")
            {
                XmlHelper.ChildString(eltTransition, "AudioChannelLayout", "{\"SerializerWrappedObject\": [{\"channellabel\": 100}, {\"channellabel\": 101}]}");
            }
        }

        /// <summary>
        /// For example, an event ending at frame 100 followed by one starting at 90 with a 10-frame
        /// fade-in is a dissolve; the last event on a track never is, because it has no next event.
        /// </summary>
        private bool TrackHasDissolve(int eventIdx, TrackEvents events)
        {
            // A dissolve needs the next event
            // to overlap this one and to have a fade-in longer than zero frames.
            return eventIdx >= 0 && eventIdx  < events.Count &&
                eventIdx + 1 < events.Count &&
                events[eventIdx].End > events[eventIdx + 1].Start &&
                events[eventIdx + 1].FadeIn.Length.FrameCount > 0;
        }

        /// <summary>
        /// Linear search by event index and track index; it returns null for events not yet
        /// exported.
        /// </summary>
        private TrackItemInfo FindTrackItem(int clipIdx, int trackIdx)
        {
            foreach (TrackItemInfo trackItemInfo in listTrackItems)
            {
                if (trackItemInfo.clipIdx == clipIdx && trackItemInfo.trackIdx == trackIdx)
                {
                    return trackItemInfo;
                }
            }

            return null;
        }
    }
}
