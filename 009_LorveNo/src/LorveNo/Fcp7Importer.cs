/*
 * Builds a Vegas project from an XML interchange document. Clips and bins become media-pool
 * entries, and the first sequence in each children list becomes project video settings, tracks,
 * events, groups, markers and regions. Import loads the document and walks it through
 * ReadChildren, which fills the media pool, records media by file id in mediaReferences and hands
 * any sequence to ImportSequence. ImportSequence sets the video format, then builds tracks whose
 * clip items become events; each event gets fades from neighbouring transition items, audio or
 * opacity filters, a take on its media and pan/crop keyframes of the mode chosen by
 * GetPanCropImportType. Link ids collected per clip item become event groups only after every
 * track exists, using the id table filled as events were made. Transition effect names can also be
 * mapped to plug-ins, with one handler per plug-in for its parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using Sony.Vegas;
using ProjectInterchange.Resources.Fcp7Import;
using System.Windows.Forms;

namespace LorveNo
{
    public partial class Fcp7Importer : IImporter
    {
        /// <summary>
        /// Host application object; used here only to look up transition plug-ins by name.
        /// </summary>
        private Vegas myVegas;
        /// <summary>
        /// Project that receives everything. Import sets it before any other method runs, and all
        /// of them read it.
        /// </summary>
        private Project myProject;
        /// <summary>
        /// Callback for user-facing messages about content that is skipped or only partly imported.
        /// </summary>
        private LogCallback log;

        /// <summary>
        /// Maps a file element's id attribute to the Media created for it, so clip items that refer
        /// to the same id share one Media. ReadChildren fills it, and ImportClipItem adds entries
        /// on a miss.
        /// </summary>
        private Hashtable mediaReferences = new Hashtable();
        /// <summary>
        /// Shared list handed to every VegasCommon.GetImportMediaPath call in this class.
        /// </summary>
        private List<string> mediaLocations = new List<string>();

        /// <summary>
        /// Holds one entry per distinct set of linkclipref ids seen on clip items;
        /// ImportTrackEventGroups turns each entry into a TrackEventGroup.
        /// </summary>
        private List<List<string>> clipItemGroups = new List<List<string>>();
        /// <summary>
        /// Maps a clip item's id attribute to the TrackEvent made from it. It is read when groups
        /// are built, so it must be complete before ImportTrackEventGroups runs.
        /// </summary>
        private Hashtable clipItemIdTable = new Hashtable();
 
        /// <summary>
        /// Stores the host, project and log for the other methods, loads the file and starts the
        /// recursive walk at the document's children list.
        /// </summary>
        public void Import(String fileName, Vegas vegas,  Project project, LogCallback log, System.Action createUndoBlock, System.Action disposeUndoBlock)
        {
            myVegas = vegas;
            myProject = project;
            this.log = log;

            XmlDocument inXmlDoc = new XmlDocument();
            inXmlDoc.Load(fileName);

            // Uses project/children under the root element when present; otherwise the root itself
            // is treated as the children list.
            XmlElement eltRoot = (XmlElement)inXmlDoc.DocumentElement.SelectSingleNode("project/children");
            if (eltRoot == null)
            {
                eltRoot = inXmlDoc.DocumentElement;
            }

            try
            {
                ReadChildren(eltRoot, null);
            }
            catch (Exception Ex)
            {
                // An exception whose message is exactly "cancelled" ends the import quietly,
                // keeping whatever was already added. Any other exception is rethrown by the bare
                // throw with its stack intact.
                if (Ex.Message == "cancelled")
                {
                    return;
                }

                throw;
            }
        }

        private String GetPathurlForClip(XmlElement eltClipFile)
        {
            String strPath = @"//pathurl[parent::file/@id=""" + eltClipFile.Attributes["id"].InnerText + @"""]";
            XmlElement eltRes = (XmlElement)eltClipFile.SelectSingleNode(strPath);
            if (eltRes == null)
            {
                throw new Exception(Fcp7ImportRes.ErrorNoPathurl);
            }

            return eltRes.InnerText;
        }

        /// <summary>
        /// Processes one children list in a fixed order: loose clips first, then bins (recursing
        /// into each bin's children with the new bin as parent), then at most one sequence. A null
        /// parent means the top level, where media goes straight into the media pool and bins go
        /// into the root bin.
        /// </summary>
        private void ReadChildren(XmlElement eltChildren, MediaBin parent)
        {
            foreach (XmlElement eltClip in eltChildren.SelectNodes("clip"))
            {
                // Only the file of the first video clip item inside the clip is used to locate its
                // media.
                XmlElement eltFile = (XmlElement)eltClip.SelectSingleNode("media/video/track/clipitem/file");
                XmlElement eltPath = eltFile == null ? null : eltFile["pathurl"];

                string strPath = null;

                // The path is chosen in this order: a pathurl inside the file, the pathurl of
                // another file element with the same id elsewhere in the document, the clip's
                // name, or an empty string.
                if (eltPath != null)
                {
                    strPath = eltPath.InnerText;
                }
                else if (eltFile != null && eltFile.Attributes["id"] != null)
                {
                    strPath = GetPathurlForClip(eltFile);
                }
                else if (eltClip["name"] != null)
                {
                    // HACK: This Should not happen.
                    strPath = eltClip["name"].InnerText;
                }
                else
                {
                    strPath = "";
                }

                Media media = null;
                // Every candidate path, including the empty one, goes through GetImportMediaPath
                // before any media is created from it.
                strPath = VegasCommon.GetImportMediaPath(strPath, mediaLocations);

                // Top-level clips are added through MediaPool.AddMedia. Clips inside a bin are
                // created with Media.CreateInstance and then placed in that bin.
                if (parent == null)
                {
                    media = myProject.MediaPool.AddMedia(strPath);
                }
                else
                {
                    media = Media.CreateInstance(myProject, strPath);
                    parent.Add(media);
                }

                // Recording the Media under its file id lets ImportClipItem reuse it instead of
                // adding the file again. A later clip with the same id replaces the earlier entry.
                if (eltFile != null && eltFile.Attributes["id"] != null)
                {
                    String fileId = eltFile.Attributes["id"].InnerText;
                    mediaReferences[fileId] = media;
                }                
            }

            foreach (XmlElement eltBin in eltChildren.SelectNodes("bin"))
            {
                // Each bin needs a name element. The new bin is attached before recursing, so
                // nested bins and media land inside it.
                string strName = eltBin["name"].InnerText;

                MediaBin bin = new MediaBin(myProject, strName);

                if (parent == null)
                {
                    myProject.MediaPool.RootMediaBin.Add(bin);
                }
                else
                {
                    parent.Add(bin);
                }

                // The recursion expects a children element inside every bin.
                ReadChildren((XmlElement)eltBin.SelectSingleNode("children"), bin);
            }

            // Read sequence.
            XmlElement eltSeq = (XmlElement)eltChildren.SelectSingleNode("sequence");
            // SelectSingleNode takes only the first sequence of this list; sequences inside bins
            // are reached through the recursion above.
            if (eltSeq != null)
            {
                ImportSequence(eltSeq);
            }
        }

        /// <summary>
        /// Turns an audio-level effect's keyframes into volume envelope points. Each keyframe's
        /// when is a frame offset from the event start; the sum divided by the project frame rate
        /// gives seconds, which become a project timecode. For example, start 100 and when 20 at 25
        /// fps give 120 / 25 = 4.8 s, which is frame 120. Each value is divided by the same
        /// constant ImportTracks uses for track volume, then doubled.
        /// </summary>
        private void ImportVolumeAutomation(AudioEvent trackEvent, XmlElement eltEffect)
        {
            // Obtains the track's volume envelope through VegasCommon before the keyframe list is
            // built.
            VegasCommon.GetTrackEnvelope(trackEvent.Track, EnvelopeType.Volume);

            List<Keyframe> keyframesToBeImported = new List<Keyframe>();

            // The effect must contain a parameter element; a parameter without keyframes produces
            // an empty list.
            foreach (XmlElement eltKeyframe in eltEffect["parameter"].SelectNodes("keyframe"))
            {
                double seconds = (double)(trackEvent.Start.FrameCount + double.Parse(eltKeyframe["when"].InnerText, CultureInfo.InvariantCulture)) / myProject.Video.FrameRate;
                Timecode position = ProjectTimecode.FromSeconds(myProject, seconds);
                double value = double.Parse(eltKeyframe["value"].InnerText, CultureInfo.InvariantCulture) / (3.98109) * 2;

                keyframesToBeImported.Add(new Keyframe(position.FrameCount, value));
            }

            // The finished list goes, together with the event, to EnvelopeImporter for the volume
            // envelope type.
            EnvelopeImporter.ClipToTrackBasedImport(EnvelopeType.Volume, trackEvent, keyframesToBeImported);
        }

        /// <summary>
        /// Uses the same timing conversion as ImportVolumeAutomation, but for opacity keyframes.
        /// Values are percentages, so 75 becomes 0.75, and they are handed over as fade-type
        /// envelope points.
        /// </summary>
        private void ImportCompositeLevelAutomation(VideoEvent trackEvent, XmlElement eltEffect)
        {
            List<Keyframe> keyframesToBeImported = new List<Keyframe>();

            foreach (XmlElement eltKeyframe in eltEffect["parameter"].SelectNodes("keyframe"))
            {
                double seconds = (double)(trackEvent.Start.FrameCount + double.Parse(eltKeyframe["when"].InnerText, CultureInfo.InvariantCulture)) / myProject.Video.FrameRate;
                Timecode position = ProjectTimecode.FromSeconds(myProject, seconds);
                double value = double.Parse(eltKeyframe["value"].InnerText, CultureInfo.InvariantCulture) / 100;

                keyframesToBeImported.Add(new Keyframe(position.FrameCount, value));
            }  
            
            EnvelopeImporter.ClipToTrackBasedImport(EnvelopeType.Fade, trackEvent, keyframesToBeImported);
        }

        /// <summary>
        /// For video events only an Opacity effect is imported; any other filter name is passed
        /// over without a log entry. Its static percentage becomes both fade gains (80 gives 0.8),
        /// and its keyframes go through ImportCompositeLevelAutomation.
        /// </summary>
        private void ImportVideoEventEffect(VideoEvent trackEvent, XmlElement eltClipItem)
        {
            foreach (XmlElement eltFilter in eltClipItem.SelectNodes("filter/effect"))
            {
                string strName = eltFilter["name"].InnerText;

                switch (strName)
                {
                    case "Opacity":
                        double value = double.Parse(eltFilter["parameter"]["value"].InnerText, CultureInfo.InvariantCulture);
                        trackEvent.FadeIn.Gain = trackEvent.FadeOut.Gain = (float)(value / 100.0);

                        ImportCompositeLevelAutomation(trackEvent, eltFilter);
                        break;
                }
            }
        }

        /// <summary>
        /// Applies recognised audio filters in document order. Names not listed fall to default and
        /// are ignored without logging.
        /// </summary>
        private void ImportAudioEvent(AudioEvent trackEvent, XmlElement eltClipItem)
        {
            foreach (XmlElement eltFilter in eltClipItem.SelectNodes("filter/effect"))
            {
                string strName = eltFilter["name"].InnerText;

                switch (strName)
                {
                    // The static level is divided by the same constant as the track volume and set
                    // on both fade gains before any keyframes are added.
                    case "Audio Levels":
                        double dValue = double.Parse(eltFilter["parameter"]["value"].InnerText, CultureInfo.InvariantCulture);
                        trackEvent.FadeIn.Gain = trackEvent.FadeOut.Gain = (float)(dValue / (3.98109));

                        ImportVolumeAutomation(trackEvent, eltFilter);
                        break;

                    // Converts decibels to a linear factor with 10^(dB/20): 6 dB gives about
                    // 1.995, 0 dB gives 1 and -6 dB gives about 0.501.
                    case "Gain":
                        double dB = Math.Pow(10, double.Parse(eltFilter["parameter"]["value"].InnerText, CultureInfo.InvariantCulture) / 20.0);
                        trackEvent.NormalizeGain = dB;
                        break;

                    // Pan is not carried over; only a message with the event's start and track
                    // index is logged.
                    case "Audio Pan":
                        log.Invoke(string.Format(Fcp7ImportRes.LogPanIgnored, trackEvent.Start, trackEvent.Track.DisplayIndex));
                        break;

                    default:
                        break;
                }
            }            
        }

        /// <summary>
        /// Returns results by setting FrameCount on the four Timecode objects passed in, so the
        /// caller must pass distinct, already-created instances. A start or end of -1 means that
        /// edge lies inside a transition, and the adjacent transitionitem supplies both the edge
        /// and the fade length. For example, a previous transition 90–110 with start -1 gives start
        /// 90 and fade-in 20; a following transition 190–210 with end -1 gives length 210 - 90 =
        /// 120 and fade-out 20.
        /// </summary>
        private void GetClipItemStartAndLen(XmlElement eltClipItem, Timecode tcStart, Timecode tcLength, Timecode tcFadeInLen, Timecode tcFadeOutLen)
        {
            long start = long.Parse(eltClipItem["start"].InnerText);
            if (start == -1)
            {
                // The neighbouring node must be an element named transitionitem; any other name
                // throws with a resource message.
                XmlElement eltPrev = (XmlElement)eltClipItem.PreviousSibling;
                if (eltPrev.Name != "transitionitem")
                {
                    throw new Exception(Fcp7ImportRes.ErrorNoTransitionItemBefore);
                }

                tcStart.FrameCount = long.Parse(eltPrev["start"].InnerText);
                tcFadeInLen.FrameCount = long.Parse(eltPrev["end"].InnerText) - long.Parse(eltPrev["start"].InnerText);
            }
            else
            {
                // With an explicit start, the fade-in holder keeps the zero it was created with.
                tcStart.FrameCount = start;
            }

            long end = long.Parse(eltClipItem["end"].InnerText);
            if (end == -1)
            {
                XmlElement eltNext = (XmlElement)eltClipItem.NextSibling;
                if (eltNext.Name != "transitionitem")
                {
                    throw new Exception(Fcp7ImportRes.ErrorNoTransitionItemAfter);
                }

                // Length is measured from the already resolved start, so the start branch above
                // must run first.
                tcLength.FrameCount = long.Parse(eltNext["end"].InnerText) - tcStart.FrameCount;
                tcFadeOutLen.FrameCount = long.Parse(eltNext["end"].InnerText) - long.Parse(eltNext["start"].InnerText);
            }
            else
            {
                tcLength.FrameCount = end - tcStart.FrameCount;
            }
    
        }

        /// <summary>
        /// Converts a centre given as offsets around 0 into the plug-in's 0–1 coordinates.
        /// Horizontal is shifted by 0.5; vertical is negated and then shifted, which reverses its
        /// direction. For example, horiz 0.2 gives 0.7, vert 0.2 gives 0.3, and horiz 0.8 gives
        /// 1.3, which is clamped to 1.
        /// </summary>
        private void ImportCenterParameter(OFXDouble2DParameter param, XmlElement eltParam)
        {
            OFXDouble2D value = new OFXDouble2D();
            value.X = double.Parse(eltParam["value"]["horiz"].InnerText, CultureInfo.InvariantCulture);
            value.X += 0.5;

            // Out-of-range results snap to the nearer end of 0..1 rather than wrapping.
            if (value.X < 0 || value.X > 1)
            {
                value.X = value.X > 1 ? 1 : 0;
            }

            value.Y = -double.Parse(eltParam["value"]["vert"].InnerText, CultureInfo.InvariantCulture);
            value.Y += 0.5;

            if (value.Y < 0 || value.Y > 1)
            {
                value.Y = value.Y > 1 ? 1 : 0;
            }

            param.Value = value;
        }

        /// <summary>
        /// Scales 0–255 channel values to the 0–1 range of the plug-in colour: red 255 becomes 1.0
        /// and alpha 128 about 0.502. All four fields are assigned before the struct is stored in
        /// the parameter.
        /// </summary>
        private void ImportColorParameter(OFXRGBParameter param, XmlElement eltParam)
        {
            OFXColor value;
            value.A = double.Parse(eltParam["value"]["alpha"].InnerText, CultureInfo.InvariantCulture) / 255.0;
            value.R = double.Parse(eltParam["value"]["red"].InnerText, CultureInfo.InvariantCulture) / 255.0;
            value.G = double.Parse(eltParam["value"]["green"].InnerText, CultureInfo.InvariantCulture) / 255.0;
            value.B = double.Parse(eltParam["value"]["blue"].InnerText, CultureInfo.InvariantCulture) / 255.0;

            param.Value = value;
        }

        /// <summary>
        /// Signature of the per-parameter handlers that ImportTransitionEffect selects for each
        /// transition plug-in; each handler gets the plug-in's OFX effect and one parameter
        /// element.
        /// </summary>
        private delegate void paramDelegate(OFXEffect effect, XmlElement eltParam);

        /// <summary>
        /// Handles the Center, Border and Color parameters. Border is a percentage, so 5 becomes
        /// 0.05; other names are ignored.
        /// </summary>
        private void SonyZoomParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Center":
                    ImportCenterParameter((OFXDouble2DParameter)effect["Center"], eltParam);
                    break;

                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 100.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;
            }
        }

        private void SonyStarWipeParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            // The star wipe has the zoom's parameters: center, border size and border colour.
            SonyZoomParamDelegate(effect, eltParam);
        }

        /// <summary>
        /// Same as the zoom handler but without a centre, so a Center parameter is ignored.
        /// </summary>
        private void SonySqueezeParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 100.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;
            }
        }

        /// <summary>
        /// Maps the push angle onto the Direction choice list and transfers border size and colour.
        /// </summary>
        private void SonyPushParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Angle":
                    // The exporter writes the four push directions as angles 0, 180, 270 and 90.
                    int index = Array.IndexOf(new int[] { 0, 180, 270, 90 }, (int)double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture));
                    OFXChoiceParameter dirParam = (OFXChoiceParameter)effect["Direction"];
                    // The angle is truncated to an int before lookup, so 90.6 matches 90. An angle
                    // not in the table leaves Direction at its preset value. For example, 270
                    // gives index 2, the third choice.
                    if (index >= 0)
                    {
                        dirParam.Value = dirParam.Choices[index];
                    }
                    break;

                // Border is divided by 10 here, not 100, so 5 becomes 0.5.
                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 10.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;
            }
        }

        /// <summary>
        /// Same mapping as the zoom handler, applied to the split plug-in's Center, BorderSize and
        /// BorderColor.
        /// </summary>
        private void SonySplitParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Center":
                    ImportCenterParameter((OFXDouble2DParameter)effect["Center"], eltParam);
                    break;

                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 100.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;
            }
        }

        /// <summary>
        /// Brings Direction into -90..270 in steps of 360, then adds 90 to land in 0..360 for
        /// PeelAngle. For example, -120 becomes 240 and then 330; 400 becomes 40 and then 130.
        /// </summary>
        private void SonyPagePeelParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Direction":
                    double dValue = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture);

                    while (dValue < -90 || dValue > 270)
                    {
                        int dir = 360;
                        if (dValue > 270)
                        {
                            dir = -dir;
                        }

                        dValue += dir;
                    }

                    ((OFXDoubleParameter)effect["PeelAngle"]).Value = dValue + 90;
                    break;

                // Radius is divided by 160, so 80 becomes 0.5.
                case "Radius":
                    ((OFXDoubleParameter)effect["FoldRadius"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 160.0;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Adds 90 to the angle and subtracts 360 while the result exceeds 360: 300 becomes 390 and
        /// then 30, and 45 becomes 135. Only values above 360 are reduced, so a sum below 0 stays
        /// as it is.
        /// </summary>
        private void SonySlideParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Angle":
                    double dValue = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture);
                    dValue += 90;
                    while (dValue > 360)
                    {
                        dValue -= 360;
                    }

                    ((OFXDoubleParameter)effect["Angle"]).Value = dValue;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the direction is transferred. Start Wipe, Center and Border have no counterpart
        /// here, so a non-default value is logged instead.
        /// </summary>
        private void SonyClockWipeParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Wipe Direction":
                    OFXChoiceParameter dirParam = (OFXChoiceParameter)effect["Direction"];
                    // Wipe Direction is 1-based: value 1 selects the first choice, 2 the second.
                    dirParam.Value = dirParam.Choices[int.Parse(eltParam["value"].InnerText) - 1];
                    break;

                case "Start Wipe":
                    if (double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) > 0)
                    {
                        log.Invoke(Fcp7ImportRes.LogClockWipeNoStarWipe);
                    }

                    break;

                case "Center":
                    if (double.Parse(eltParam["value"]["horiz"].InnerText, CultureInfo.InvariantCulture) != 0 ||
                        double.Parse(eltParam["value"]["vert"].InnerText, CultureInfo.InvariantCulture) != 0)
                    {
                        log.Invoke(Fcp7ImportRes.LogClockWipeNoCenter);
                    }

                    break;

                case "Border":
                    if (double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) != 0)
                    {
                        log.Invoke(Fcp7ImportRes.LogClockWipeNoBorder);
                    }

                    break;

                default:
                    break;
            }
        }

        private void SonyBarnDoorParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Split":
                    // Split values 1–4 index this table after subtracting 1. Value 1 selects
                    // Orientation choice 1, while 2, 3 and 4 all select choice 0.
                    int[] directions = new int[4] { 1, 0, 0, 0 };
                    OFXChoiceParameter dirParam = (OFXChoiceParameter)effect["Orientation"];
                    dirParam.Value = dirParam.Choices[directions[int.Parse(eltParam["value"].InnerText) - 1]];
                    break;

                // A non-zero centre cannot be represented and is only logged.
                case "Center":
                    if (double.Parse(eltParam["value"]["horiz"].InnerText, CultureInfo.InvariantCulture) != 0 ||
                        double.Parse(eltParam["value"]["vert"].InnerText, CultureInfo.InvariantCulture) != 0)
                    {
                        log.Invoke(Fcp7ImportRes.LogBarnDoorNoCenter);
                    }

                    break;

                // Border is divided by 10, as for the push handler.
                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 10.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the swap angle to a Direction choice and transfers border size and colour.
        /// </summary>
        private void SonySwapParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Angle":
                    int dir = 0;

                    // The angle is matched as exact text: 0, 180, 270 and 90 give choices 0–3. Any
                    // other text, including 90.0, throws.
                    switch (eltParam["value"].InnerText)
                    {
                        case "0":
                            dir = 0;
                            break;

                        case "180":
                            dir = 1;
                            break;

                        case "270":
                            dir = 2;
                            break;

                        case "90":
                            dir = 3;
                            break;
                        
                        default:
                            throw new Exception(Fcp7ImportRes.ErroSwapInvalidAngle);
                    }                   

                    ((OFXChoiceParameter)effect["Direction"]).Value = ((OFXChoiceParameter)effect["Direction"]).Choices[dir];
                    break;

                case "Border":
                    ((OFXDoubleParameter)effect["BorderSize"]).Value = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) / 10.0;
                    break;

                case "Color":
                    ImportColorParameter((OFXRGBParameter)effect["BorderColor"], eltParam);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Searches the parameter elements of eltParam's parent effect for the first one whose name
        /// equals siblingName, and returns null when none does. This lets a handler read a related
        /// parameter regardless of document order.
        /// </summary>
        private XmlElement getSiblingParameter(XmlElement eltParam, string siblingName)
        {
            XmlElement parentEffect = (XmlElement)eltParam.ParentNode;
            XmlElement sibling = null;

            foreach (XmlElement eltParameter in parentEffect.SelectNodes("parameter"))
            {
                if (eltParameter["name"].InnerText == siblingName)
                {
                    sibling = eltParameter;
                    break;
                }
            }

            return sibling;
        }
        private void SonyLinearWipeParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Angle":
                    // Subtracts 90, then adds 360 until the angle is non-negative: 45 becomes -45
                    // and then 315; 200 becomes 110.
                    double dAngle = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture) - 90;

                    for (; dAngle < 0; dAngle += 360) ;

                    ((OFXDoubleParameter)effect["Angle"]).Value = dAngle;
                    break;

                // Feather width comes from the Border sibling. It is applied when Feather Edges is
                // true, or when it is false and the border is zero. Returning here ends only this
                // parameter's handler; ImportTransitionEffect goes on with the next parameter.
                case "Feather Edges":
                    bool bFeathered = bool.Parse(eltParam["value"].InnerText);

                    XmlElement eltBorderParam = getSiblingParameter(eltParam, "Border");
                    // Without a Border sibling there is nothing to apply; a message is logged only
                    // if feathering was requested.
                    if (eltBorderParam == null)
                    {
                        if (bFeathered)
                        {
                            log.Invoke(Fcp7ImportRes.LogLinearWipeNoBorderWithFeather);
                        }

                        return;
                    }

                    double dBorderValue = double.Parse(eltBorderParam["value"].InnerText, CultureInfo.InvariantCulture);

                    // An unfeathered non-zero border has no equivalent here; it is logged and
                    // Feather keeps its preset value.
                    if (bFeathered == false && dBorderValue > 0)
                    {
                        log.Invoke(Fcp7ImportRes.LogLinearWipeNoBorder);
                        return;
                    }

                    ((OFXDoubleParameter)effect["Feather"]).Value = dBorderValue / 100.0;

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Zoom and Blur each read the other through getSiblingParameter, so at most one mode
        /// survives. If both are above 0, each case logs and neither is applied. If one is 0 and
        /// the other positive, the zero case returns silently and the positive one sets the mode.
        /// If both are 0, whichever parameter comes later in the document sets the final
        /// EffectType.
        /// </summary>
        private void SonyCrossEffectParamDelegate(OFXEffect effect, XmlElement eltParam)
        {
            switch (eltParam["name"].InnerText)
            {
                case "Zoom":
                    // Zoom percent maps onto MaxZoom with factor 128/100, so 50 gives 64.
                    double dZoom = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture);
                    XmlElement eltBlurParam = getSiblingParameter(eltParam, "Blur");

                    if (eltBlurParam != null &&
                        double.Parse(eltBlurParam["value"].InnerText, CultureInfo.InvariantCulture) > 0)
                    {
                        if (dZoom > 0)
                        {
                            log.Invoke(Fcp7ImportRes.LogCrossEffectNotBoth);
                        }
                        
                        return;
                    }

                    // Zoom
                    ((OFXDoubleParameter)effect["EffectSettingsMaxZoom"]).Value = dZoom / 100 * 128;

                    ((OFXChoiceParameter)effect["EffectType"]).Value = ((OFXChoiceParameter)effect["EffectType"]).Choices[1];

                    ((OFXChoiceParameter)effect["ApplyTo"]).Value = ((OFXChoiceParameter)effect["ApplyTo"]).Choices[2];

                    // Cross Fade Percentage: 0
                    ((OFXDoubleParameter)effect["FadeRange"]).Value = 0;

                    break;

                // The same centre becomes both the source and the destination point.
                case "Center":
                    ImportCenterParameter((OFXDouble2DParameter)effect["EffectSettingsSource"], eltParam);
                    ImportCenterParameter((OFXDouble2DParameter)effect["EffectSettingsDestination"], eltParam);
                    break;

                case "Blur":
                    // Blur is divided by 20, so 10 becomes 0.5.
                    double dBlur = double.Parse(eltParam["value"].InnerText, CultureInfo.InvariantCulture);
                    XmlElement eltZoomParam = getSiblingParameter(eltParam, "Zoom");

                    if (eltZoomParam != null &&
                        double.Parse(eltZoomParam["value"].InnerText, CultureInfo.InvariantCulture) > 0)
                    {
                        if (dBlur > 0)
                        {
                            log.Invoke(Fcp7ImportRes.LogCrossEffectNotBoth);
                        }

                        return;
                    }

                    // Blur
                    ((OFXDoubleParameter)effect["EffectSettingsMaxBlur"]).Value = dBlur / 20;

                    ((OFXChoiceParameter)effect["EffectType"]).Value = ((OFXChoiceParameter)effect["EffectType"]).Choices[3];

                    ((OFXChoiceParameter)effect["ApplyTo"]).Value = ((OFXChoiceParameter)effect["ApplyTo"]).Choices[2];

                    // Cross Fade Percentage: 0
                    ((OFXDoubleParameter)effect["FadeRange"]).Value = 0;

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Replaces a fade's transition with a plug-in chosen from the effect name. It then feeds
        /// each parameter element to that plug-in's handler and finally sets the direction from the
        /// reverse flag. The three plain dissolve names return without touching the fade, as do
        /// unknown names, which are also logged.
        /// </summary>
        private void ImportTransitionEffect(Fade fade, XmlElement eltTransitionItem)
        {
            XmlElement eltEffect = eltTransitionItem["effect"];
            
            PlugInNode plugInNode = null;
            paramDelegate MyParamDelegate = null;

            String directionParameterName = null;
            // direction1Index is used when reverse is false and direction2Index when it is true;
            // -1 means the direction is not set from reverse.
            int direction1Index = -1;
            int direction2Index = -1;

            switch (eltEffect["name"].InnerText)
            {
                case "Zoom":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Zoom");
                    directionParameterName = "Direction";
                    direction1Index = 0;
                    direction2Index = 1;
                    MyParamDelegate = SonyZoomParamDelegate;
                    break;

                case "Cross Iris":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Split");
                    directionParameterName = "Direction";
                    direction1Index = 1;
                    direction2Index = 0;
                    MyParamDelegate = SonySplitParamDelegate;
                    break;

                case "Page Peel":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Page Peel");
                    MyParamDelegate = SonyPagePeelParamDelegate;
                    break;

                case "Slide":
                    // A Slide effect is accepted only when its app-specific effect id is slid.
                    // Otherwise the log names that id, or the effect name when the id element is
                    // missing.
                    XmlElement eltSlideInfo = (XmlElement)eltEffect.SelectSingleNode("appspecificdata/data/qteffectid/whateffect");
                    if (eltSlideInfo == null || eltSlideInfo.InnerText != "slid")
                    {
                        log.Invoke(String.Format(Fcp7ImportRes.LogImportEffectUnknown, eltSlideInfo == null ? eltEffect["name"].InnerText : eltSlideInfo.InnerText));
                        return;
                    }

                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Slide");
                    directionParameterName = "Direction";
                    direction1Index = 0;
                    direction2Index = 1;
                    MyParamDelegate = SonySlideParamDelegate;
                    break;

                case "Diamond Iris":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Star Wipe");
                    directionParameterName = "Direction";
                    direction1Index = 0;
                    direction2Index = 1;
                    MyParamDelegate = SonyStarWipeParamDelegate;
                    break;

                case "Cross Stretch":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Squeeze");
                    MyParamDelegate = SonySqueezeParamDelegate;
                    break;

                case "Clock Wipe":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Clock Wipe");
                    MyParamDelegate = SonyClockWipeParamDelegate;
                    break;

                case "Additive Dissolve":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Dissolve");
                    // The dissolve plug-in has no handler, so only its first preset is applied.
                    MyParamDelegate = null;
                    break;

                case "Split Slide":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Barn Door");
                    directionParameterName = "Direction";
                    direction1Index = 1;
                    direction2Index = 0;
                    MyParamDelegate = SonyBarnDoorParamDelegate;
                    break;

                case "Push Slide":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Push");
                    MyParamDelegate = SonyPushParamDelegate;
                    break;

                case "Swap Slide":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Swap");
                    MyParamDelegate = SonySwapParamDelegate;
                    break;

                case "Edge Wipe":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Linear Wipe");
                    MyParamDelegate = SonyLinearWipeParamDelegate;
                    break;

                case "Cross Zoom":
                    plugInNode = myVegas.PlugIns.GetChildByName("Sony Cross Effect");
                    MyParamDelegate = SonyCrossEffectParamDelegate;
                    break;

                case "Cross Dissolve":
                    return;

                case "Fade In Fade Out Dissolve":
                    return;

                case "Cross Fade ( 0dB)":
                    return;

                default:
                    log.Invoke(String.Format(Fcp7ImportRes.LogImportEffectUnknown, eltEffect["name"].InnerText));
                    return;
            }

            // The first preset is applied before any parameter, so imported values override it
            // instead of being overwritten by it.
            Effect e = new Effect(plugInNode);
            fade.Transition = e;
            fade.Transition.CurrentPreset = fade.Transition.Presets[0];

            foreach (XmlElement eltParam in eltEffect.SelectNodes("parameter"))
            {
                if (MyParamDelegate != null)
                {
                    MyParamDelegate(fade.Transition.OFXEffect, eltParam);
                }
            }

            // Reverse is read only for plug-ins that set all three direction fields, and such
            // effects must have a reverse element. For example, Cross Iris with reverse false
            // selects Direction choice 1.
            if (directionParameterName != null &&
                direction1Index != -1 &&
                direction2Index != -1)
            {
                OFXChoiceParameter param = (OFXChoiceParameter)fade.Transition.OFXEffect[directionParameterName];
                bool reverse = bool.Parse(eltEffect["reverse"].InnerText);
                param.Value = param.Choices[reverse ? direction2Index : direction1Index];
            }
        }

        /// <summary>
        /// Compares two id lists as multisets: order does not matter but repeat counts do. Counts
        /// from group1 are decremented by group2's ids, and any unknown id or non-zero remainder
        /// fails. For example, [a,b,b] and [b,a,b] match, while [a,b,b] against [a,a,b] leaves a at
        /// -1 and b at 1, so they do not.
        /// </summary>
        private bool LinksGroupMatch(List<string> group1, List<string> group2)
        {
            if (group1.Count != group2.Count)
            {
                return false;
            }

            Dictionary<string, int> group1Appearences = new Dictionary<string, int>();
            foreach (string id in group1)
            {
                if (group1Appearences.ContainsKey(id))
                {
                    group1Appearences[id]++;
                }
                else
                {
                    group1Appearences[id] = 1;
                }
            }

            foreach (string id in group2)
            {
                if (group1Appearences.ContainsKey(id))
                {
                    group1Appearences[id]--;
                }
                else
                {
                    return false;
                }
            }

            foreach (string key in group1Appearences.Keys)
            {
                if (group1Appearences[key] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the linkclipref ids of one clip item and stores them unless an equal multiset
        /// is already stored, so linked items listing the same ids in any order yield one group. A
        /// clip item without link elements yields an empty list; empty lists match each other, so
        /// at most one is kept.
        /// </summary>
        private void SaveClipItemsLinks(XmlElement eltClipItem)
        {           
            List<string> linksIds = new List<string>();
  
            foreach (XmlElement eltLink in eltClipItem.SelectNodes("link"))
            {
                linksIds.Add(eltLink["linkclipref"].InnerText);
            }

            foreach (List<string> group in clipItemGroups)
            {
                if (LinksGroupMatch(group, linksIds))
                {
                    return;
                }
            }

            clipItemGroups.Add(linksIds);                
        }

        /// <summary>
        /// Creates one event for a clipitem on the given track and fills it in this order: timing,
        /// fades, filters, mute, speed, media take, audio channel mapping, link record and
        /// pan/crop. Pan/crop comes after the take because its setters read the active take's
        /// stream size.
        /// </summary>
        private void ImportClipItem(Track track, XmlElement eltClipItem)
        {
            bool isVideoEvent = track.IsVideo();

            // Four zero timecodes serve as output holders for GetClipItemStartAndLen.
            Timecode trackEventStart = ProjectTimecode.FromNanos(myProject, 0);
            Timecode trackEventDuration = ProjectTimecode.FromNanos(myProject, 0);            
            Timecode trackFadeInDuration = ProjectTimecode.FromNanos(myProject, 0);
            Timecode trackFadeOutDuration = ProjectTimecode.FromNanos(myProject, 0);

            GetClipItemStartAndLen(eltClipItem, trackEventStart, trackEventDuration, trackFadeInDuration, trackFadeOutDuration);

            TrackEvent tcEvent = isVideoEvent ?
                (TrackEvent)new VideoEvent(myProject, trackEventStart, trackEventDuration, null) :
                (TrackEvent)new AudioEvent(myProject, trackEventStart, trackEventDuration, null);

            // The event joins the track before anything reads tcEvent.Track, which the log
            // messages and the volume envelope code rely on.
            track.Events.Add(tcEvent);

            // Clip items without an id are still imported but cannot be found when groups are
            // built.
            if (eltClipItem.Attributes["id"] != null)
            {
                clipItemIdTable[eltClipItem.Attributes["id"].InnerText] = tcEvent;
            }

            // Only the fade length is taken from the preceding transition. Any effect other than
            // the three dissolve names is reported, because it becomes a plain fade; a
            // transitionitem without effect/name is not reported.
            if (trackFadeInDuration.FrameCount > 0)
            {
                tcEvent.FadeIn.Length = trackFadeInDuration;

                XmlElement eltEffect = (XmlElement)eltClipItem.PreviousSibling.SelectSingleNode("effect/name");
                if (eltEffect != null &&
                    eltEffect.InnerText != "Cross Dissolve" &&
                    eltEffect.InnerText != "Fade In Fade Out Dissolve" &&
                    eltEffect.InnerText != "Cross Fade ( 0dB)"
                   )
                {
                    log.Invoke(string.Format(Fcp7ImportRes.LogTransitionEffectIgnored, tcEvent.Start, tcEvent.Track.DisplayIndex));
                }
            }

            if (trackFadeOutDuration.FrameCount > 0)
            {
                tcEvent.FadeOut.Length = trackFadeOutDuration;

                // Same check for the transitionitem that follows the clip item.
                XmlElement eltEffect = (XmlElement)eltClipItem.NextSibling.SelectSingleNode("effect/name");
                if (eltEffect != null &&
                    eltEffect.InnerText != "Cross Dissolve" &&
                    eltEffect.InnerText != "Fade In Fade Out Dissolve" &&
                    eltEffect.InnerText != "Cross Fade ( 0dB)"
                   )
                {
                    log.Invoke(string.Format(Fcp7ImportRes.LogTransitionEffectIgnored, tcEvent.Start, tcEvent.Track.DisplayIndex));
                }
            }

            if (!isVideoEvent)
            {
                ImportAudioEvent((AudioEvent)tcEvent, eltClipItem);
            }
            else
            {
                ImportVideoEventEffect((VideoEvent)tcEvent, eltClipItem);
            }

            // A missing enabled element leaves the event unmuted; only an explicit false mutes it.
            XmlElement eltEnabled = (XmlElement)eltClipItem.SelectSingleNode("enabled");
            tcEvent.Mute = (eltEnabled != null && !bool.Parse(eltEnabled.InnerText));


            // Speed comes from a timeremap filter's speed value in percent: 50 gives 0.5 and 200
            // gives 2.
            XmlElement speed = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"timeremap\"]/parameter[parameterid = \"speed\"]/value");
            if (speed != null)
            {
                tcEvent.PlaybackRate = double.Parse(speed.InnerText, CultureInfo.InvariantCulture) / 100;
            }

            // Subclip limits are not applied, only reported.
            if (eltClipItem["subclipinfo"] != null)
            {
                log.Invoke(String.Format(Fcp7ImportRes.LogSubclipIgnored, tcEvent.Start, tcEvent.Track.DisplayIndex));
            }

            // The clip item must contain a file element with an id, which is the key into
            // mediaReferences.
            string strRef = eltClipItem["file"].Attributes["id"].InnerText;
            Media media = (Media)mediaReferences[strRef]; // Null means must be online

            // A file not already registered from a clip or bin is located by its id anywhere in
            // the document and added to the media pool. It is then cached so later clip items with
            // the same id reuse it.
            if (media == null)
            {

                string path = VegasCommon.GetImportMediaPath(GetPathurlForClip(eltClipItem["file"]), mediaLocations);

                media = myProject.MediaPool.AddMedia(path);
                mediaReferences[strRef] = media;
            }

            // Only the first stream of the matching type is used.
            MediaStream stream = isVideoEvent ?
                (MediaStream)media.GetVideoStreamByIndex(0) :
                (MediaStream)media.GetAudioStreamByIndex(0);

            // When the media has no stream of that type, an offline stream is created so the event
            // can still receive a take.
            if (stream == null)
            {
                stream = media.CreateOfflineStream(isVideoEvent ? MediaType.Video : MediaType.Audio);
            }

            // For video, the clip item's fielddominance sets the stream's field order; a missing
            // element yields Unknown.
            if (isVideoEvent)
            {
                ((VideoStream)stream).FieldOrder = GetFieldOrder(eltClipItem["fielddominance"]);
            }

            tcEvent.AddTake(stream, true);
            // The in point, in frames, becomes the take offset, so in=48 starts playback 48 frames
            // into the media.
            tcEvent.ActiveTake.Offset = ProjectTimecode.FromFrames(myProject, long.Parse(eltClipItem["in"].InnerText));
            
            // Only affect audio channel mapping if the media stream is from a currently-online media file.
            if (!isVideoEvent && !media.IsOffline())
            {
                // Set any alternate audio track mapping (sourcetrack/trackindex).
                int trackIndex = 0;
                XmlElement eltSourceTrackIndex = (XmlElement)eltClipItem.SelectSingleNode("sourcetrack/trackindex");
                if (eltSourceTrackIndex != null)
                {
                    // trackindex is 1-based; without it, the first source track is used.
                    trackIndex = int.Parse(eltSourceTrackIndex.InnerText) - 1;
                }

                // With more than two channels, one channel is picked by index. Otherwise index 0
                // keeps left-right and any other index swaps to right-left; for example,
                // trackindex 2 on a stereo file gives index 1 and RightLeft.
                if (((AudioStream)stream).Channels > 2)
                {
                    // map stream's alternate channel to take
                    tcEvent.ActiveTake.SetAudioChannels(trackIndex, 1);
                }
                else
                {
                    // Map stereo.
                    // Right channel should be last so mono source kept to left.
                    ((AudioEvent)tcEvent).Channels = trackIndex == 0 ? ChannelRemapping.LeftRight :
                        ChannelRemapping.RightLeft;
                }
            }

            // Links are recorded for every clip item; groups are built only after the whole
            // sequence has been imported.
            SaveClipItemsLinks(eltClipItem);

            // Pan/crop needs the real stream size, so it is applied only to online video. For
            // offline video, a message is logged when the clip item carries transform data that
            // would otherwise have been imported.
            if (isVideoEvent && !media.IsOffline())
            {
                ImportPanCrop((VideoEvent)tcEvent, eltClipItem);
            }
            else if (isVideoEvent && GetPanCropImportType(eltClipItem) != PanCropExport.ExportNotSet)
            {
                log.Invoke(String.Format(Fcp7ImportRes.LogPanCropOfflineIgnored, tcEvent.Start.ToString(), tcEvent.Track.DisplayIndex));
            }          
        }

        /// <summary>
        /// Moves the pan/crop region so its centre sits at half the media size minus the offset
        /// times the region size, keeping its shape. With a previous value, both axes are first
        /// interpolated by the coefficient. For example, 1920-wide media, a 1920-wide region and
        /// horiz 0.25 give x = 960 - 0.25 × 1920 = 480, so every corner shifts by 480 minus the
        /// current centre x. A null value leaves the keyframe unchanged.
        /// </summary>
        private void CenterKeyFrameSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltCenterValue, XmlElement eltPrevCenterValue, float intermediateCoeficient)
        {
            if (eltCenterValue != null)
            {
                float centerPointH = float.Parse(eltCenterValue["horiz"].InnerText, CultureInfo.InvariantCulture);
                float centerPointV = float.Parse(eltCenterValue["vert"].InnerText, CultureInfo.InvariantCulture);

                if (eltPrevCenterValue != null)
                {
                    float newCoordX = float.Parse(eltPrevCenterValue["horiz"].InnerText, CultureInfo.InvariantCulture);
                    float newCoordY = float.Parse(eltPrevCenterValue["vert"].InnerText, CultureInfo.InvariantCulture);

                    // Linear interpolation, prev + (current - prev) × coefficient: coefficient 0.5
                    // between 0 and 0.4 gives 0.2.
                    centerPointH = newCoordX + (centerPointH - newCoordX) * intermediateCoeficient;
                    centerPointV = newCoordY + (centerPointV - newCoordY) * intermediateCoeficient;
                }

                float mediaWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width / 2;
                float mediaHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height / 2;

                float regionWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
                float regionHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

                float newXCoorP = mediaWidth - centerPointH * regionWidth;
                float newYCoorP = mediaHeight - centerPointV * regionHeight;

                // The region centre is taken as the midpoint of the TopLeft–BottomRight diagonal.
                VideoMotionVertex centerPoint = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);
                float diffTestCoorX = newXCoorP - centerPoint.X;
                float diffTestCoorY = newYCoorP - centerPoint.Y;

                keyframe.Bounds = new VideoMotionBounds(keyframe.TopLeft.X + diffTestCoorX, keyframe.TopLeft.Y + diffTestCoorY, keyframe.TopRight.X + diffTestCoorX, keyframe.TopRight.Y + diffTestCoorY, keyframe.BottomRight.X + diffTestCoorX, keyframe.BottomRight.Y + diffTestCoorY, keyframe.BottomLeft.X + diffTestCoorX, keyframe.BottomLeft.Y + diffTestCoorY); 
            }
        }

        /// <summary>
        /// Predicate deciding whether a keyframe's value differs from its parameter's neutral
        /// value.
        /// </summary>
        private delegate bool KeyframeComparisonDelegate(XmlElement eltKeyframe);

        /// <summary>
        /// Returns the smallest when among keyframes that pass comp, or -1 when the parameter is
        /// null, has no keyframes or none passes. For example, keyframes at 40 (non-neutral), 10
        /// (neutral) and 25 (non-neutral) give 25.
        /// </summary>
        private int GetFirstKeyframe(XmlElement elt, KeyframeComparisonDelegate comp)
        {
            int firstFoundKeyframe = -1;

            if (elt != null)
            {
                
                foreach (XmlElement eltKeyframe in elt.SelectNodes("keyframe"))
                {
                    int foundKeyframe = int.Parse(eltKeyframe["when"].InnerText);
                    if (comp(eltKeyframe))
                    {
                        if (firstFoundKeyframe == -1 || foundKeyframe < firstFoundKeyframe)
                        {
                            firstFoundKeyframe = foundKeyframe;
                        }
                    }
                }
            }

            return firstFoundKeyframe;
        }

        /// <summary>
        /// Scale is neutral at 100 percent; a null element counts as neutral.
        /// </summary>
        private bool ScaleKeyframeComparisonDelegate(XmlElement eltKeyframe)
        {
            return eltKeyframe != null && (float.Parse(eltKeyframe["value"].InnerText, CultureInfo.InvariantCulture) != 100);
        }

        /// <summary>
        /// Crop, aspect and rotation are neutral at 0; a null element counts as neutral.
        /// </summary>
        private bool DefaultKeyframeComparisonDelegate(XmlElement eltKeyframe)
        {
            return eltKeyframe != null && (float.Parse(eltKeyframe["value"].InnerText, CultureInfo.InvariantCulture) != 0);
        }

        /// <summary>
        /// Chooses one pan/crop mode for a clip item. A non-neutral static value (no qualifying
        /// keyframe, but the parameter's own value differs) decides at once, checked in the order
        /// scale, aspect, crop left, right, top, bottom, rotation. Otherwise the group whose first
        /// non-neutral keyframe comes earliest wins, with -1 meaning a group has none. If no group
        /// has one, ExportNotSet is returned.
        /// </summary>
        private PanCropExport GetPanCropImportType(XmlElement eltClipItem)
        {
            int scaleFirstKeyframe = -1;
            int cropFirstKeframe = -1; 
            int rotateFirstKeyframe = -1;

            XmlElement eltScale = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"scale\"]");
            XmlElement eltAspect = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"deformation\"]/parameter[parameterid = \"aspect\"]");

            int scaleKeyframes = -1;
            int aspectRatioKeyframes = -1;

            scaleKeyframes = GetFirstKeyframe(eltScale, ScaleKeyframeComparisonDelegate);
            if (scaleKeyframes == -1 && ScaleKeyframeComparisonDelegate(eltScale))
            {
                return PanCropExport.Scale;
            }
            
            aspectRatioKeyframes = GetFirstKeyframe(eltAspect, DefaultKeyframeComparisonDelegate);
            if (aspectRatioKeyframes == -1 && DefaultKeyframeComparisonDelegate(eltAspect))
            {
                return PanCropExport.Scale;
            }

            // Takes the minimum of two positions where -1 means absent: the smaller when both are
            // present, otherwise the present one, or -1. For example, scale 30 and aspect -1 give
            // 30.
            if (scaleKeyframes != -1 && aspectRatioKeyframes != -1)
            {
                scaleFirstKeyframe = (scaleKeyframes < aspectRatioKeyframes) ? scaleKeyframes : aspectRatioKeyframes;
            }
            else
            {
                scaleFirstKeyframe = (scaleKeyframes != -1) ? scaleKeyframes : aspectRatioKeyframes;
            }

            XmlElement eltCropleft = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"left\"]");
            XmlElement eltCropRight = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"right\"]");
            XmlElement eltCropTop = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"top\"]");
            XmlElement eltCropBottom = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"bottom\"]");

            int cropLeftKeyframes = -1;
            int cropRightKeyframes = -1;
            int cropTopKeyframes = -1;
            int cropBottomKeyframes = -1;   

            cropLeftKeyframes = GetFirstKeyframe(eltCropleft, DefaultKeyframeComparisonDelegate);
            if (cropLeftKeyframes == -1 && DefaultKeyframeComparisonDelegate(eltCropleft))
            {
                return PanCropExport.Crop;
            }

            cropRightKeyframes = GetFirstKeyframe(eltCropRight, DefaultKeyframeComparisonDelegate);
            if (cropRightKeyframes == -1 && DefaultKeyframeComparisonDelegate(eltCropRight))
            {
                return PanCropExport.Crop;
            }

            cropTopKeyframes = GetFirstKeyframe(eltCropTop, DefaultKeyframeComparisonDelegate);
            if (cropTopKeyframes == -1 && DefaultKeyframeComparisonDelegate(eltCropTop))
            {
                return PanCropExport.Crop;
            }

            cropBottomKeyframes = GetFirstKeyframe(eltCropBottom, DefaultKeyframeComparisonDelegate);
            if (cropBottomKeyframes == -1 && DefaultKeyframeComparisonDelegate(eltCropBottom))
            {
                return PanCropExport.Crop;
            }

            int cropHorizKeyframe = -1;
            int cropVertKeyframe = -1;

            // The same absent-aware minimum is applied to left/right, then top/bottom, then
            // horizontal/vertical.
            if (cropLeftKeyframes != -1 && cropRightKeyframes != -1)
            {
                cropHorizKeyframe = (cropLeftKeyframes < cropRightKeyframes) ? cropLeftKeyframes : cropRightKeyframes;
            }
            else
            {
                cropHorizKeyframe = (cropLeftKeyframes != -1) ? cropLeftKeyframes : cropRightKeyframes;
            }

            if (cropTopKeyframes != -1 && cropBottomKeyframes != -1)
            {
                cropVertKeyframe = (cropTopKeyframes < cropBottomKeyframes) ? cropTopKeyframes : cropBottomKeyframes;
            }
            else
            {
                cropVertKeyframe = (cropTopKeyframes != -1) ? cropTopKeyframes : cropBottomKeyframes;
            }


            if (cropHorizKeyframe != -1 && cropVertKeyframe != -1)
            {
                cropFirstKeframe = (cropHorizKeyframe < cropVertKeyframe) ? cropHorizKeyframe : cropVertKeyframe;
            }
            else
            {
                cropFirstKeframe = (cropHorizKeyframe != -1) ? cropHorizKeyframe : cropVertKeyframe;
            }

            // rotate
            XmlElement eltRotate = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"rotation\"]");
            rotateFirstKeyframe = GetFirstKeyframe(eltRotate, DefaultKeyframeComparisonDelegate);
            if (rotateFirstKeyframe == -1 && DefaultKeyframeComparisonDelegate(eltRotate))
            {
                return PanCropExport.Rotate;
            }

            // Ties go to Scale over Crop and Crop over Rotate. For example, scale 30, crop 10 and
            // rotate -1 give Crop, while scale 10 and crop 10 give Scale.
            if (scaleFirstKeyframe == -1 && cropFirstKeframe == -1 && rotateFirstKeyframe == -1)
            {
                return PanCropExport.ExportNotSet;                
            }

            else if (scaleFirstKeyframe != -1 && (cropFirstKeframe == -1 || scaleFirstKeyframe <= cropFirstKeframe) && (rotateFirstKeyframe == -1 || scaleFirstKeyframe <= rotateFirstKeyframe))
            {
                return PanCropExport.Scale;
            }
            else if (cropFirstKeframe != -1 && (scaleFirstKeyframe == -1 || cropFirstKeframe < scaleFirstKeyframe ) && (rotateFirstKeyframe == -1 || cropFirstKeframe <= rotateFirstKeyframe))
            {
                return PanCropExport.Crop;
            }
            else if (rotateFirstKeyframe != -1 && (scaleFirstKeyframe == -1 || rotateFirstKeyframe < scaleFirstKeyframe) && (cropFirstKeframe == -1 || rotateFirstKeyframe < cropFirstKeframe))
            {
                return PanCropExport.Rotate;
            }

            return PanCropExport.ExportNotSet;
        }        

        /// <summary>
        /// Resizes the pan/crop region inversely to the scale percentage while keeping its centre.
        /// p = 100 / scale, so 200 percent gives p = 0.5 and a 960×540 region on a 1920×1080
        /// stream, while 50 percent gives 3840×2160. The bounds are first rebuilt at the origin,
        /// stream Width across and Height down. Every corner is then shifted by the old centre
        /// minus the new one.
        /// </summary>
        private void ScaleKeyframe(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltScaleValue, XmlElement eltPrevScaleValue, float intermediateCoeficient)
        {
            float scaleValue = float.Parse(eltScaleValue.InnerText, CultureInfo.InvariantCulture);

            if (eltPrevScaleValue != null)
            {
                float previousScaleValue = float.Parse(eltPrevScaleValue.InnerText, CultureInfo.InvariantCulture);

                scaleValue = previousScaleValue + (scaleValue - previousScaleValue) * intermediateCoeficient;
            }
            
            float p = 1 / (scaleValue / 100);

            float h = (float)((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float w = (float)((VideoStream)trackEvent.ActiveTake.MediaStream).Height;

            VideoMotionVertex oldP = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);
            
            keyframe.Bounds = new VideoMotionBounds(0, 0, h * p, 0, h * p, w * p, 0, w * p);

            VideoMotionVertex newP = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

            float newX = oldP.X - newP.X;
            float newY = oldP.Y - newP.Y;

            keyframe.Bounds = new VideoMotionBounds(keyframe.TopLeft.X + newX, keyframe.TopLeft.Y + newY, keyframe.TopRight.X + newX, keyframe.TopRight.Y + newY, keyframe.BottomRight.X + newX, keyframe.BottomRight.Y + newY, keyframe.BottomLeft.X + newX, keyframe.BottomLeft.Y + newY);

            oldP = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

        }

        /// <summary>
        /// Applies an aspect deformation, in percent, to the region. Positive values widen it by (1
        /// + a/100); negative values make it taller. For example, +50 multiplies width by 1.5, and
        /// -50 gives newHeight = W / 1.5, so height is multiplied by W / newHeight = 1.5. A missing
        /// value counts as 0 and changes the size only through the reset below.
        /// </summary>
        private void AspectRatioKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltAspectRatioValue, XmlElement eltPrevAspectRatioValue, float intermediateCoeficient)
        {
            float aspectRatioValue = eltAspectRatioValue != null ? float.Parse(eltAspectRatioValue.InnerText, CultureInfo.InvariantCulture) : 0;

            float videoWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float videoHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float videoAspectRatio = videoWidth / videoHeight;

            float regionWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);    
            float regionHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

            VideoMotionBounds afterBoundsKeyframes = keyframe.Bounds;

            // With a previous value, the value is interpolated and the region is first brought
            // back to the stream's proportions. The side left untouched by the previous
            // deformation is kept and the other side is recomputed from it.
            if (eltPrevAspectRatioValue != null)
            {
                float previousAspectRatioValue = float.Parse(eltPrevAspectRatioValue.InnerText, CultureInfo.InvariantCulture);

                aspectRatioValue = previousAspectRatioValue + (aspectRatioValue - previousAspectRatioValue) * intermediateCoeficient;
                
                if (previousAspectRatioValue > 0)
                {
                    regionWidth = videoWidth * (regionHeight / videoHeight);
                }
                else if (previousAspectRatioValue < 0)
                {
                    regionHeight = videoHeight * (regionWidth / videoWidth);
                }

                afterBoundsKeyframes.TopRight.X = afterBoundsKeyframes.TopLeft.X + regionWidth;
                afterBoundsKeyframes.BottomRight.X = afterBoundsKeyframes.BottomLeft.X + regionWidth;

                afterBoundsKeyframes.BottomLeft.Y = afterBoundsKeyframes.TopLeft.Y + regionHeight;
                afterBoundsKeyframes.BottomRight.Y = afterBoundsKeyframes.TopRight.Y + regionHeight;

                long previousKeyframeAspectRatioPostion = long.Parse(eltPrevAspectRatioValue.ParentNode["when"].InnerText);
                long keyframeAspectRatioPostion = long.Parse(eltAspectRatioValue.ParentNode["when"].InnerText);

                // When the value changes sign between the two keyframes, a keyframe is placed
                // where the interpolated value crosses zero. This happens only while the processed
                // keyframe lies after the previous XML keyframe and at or before the current one.
                // Its position is prev + distance × |prev| / (|prev| + |cur|): prev -20 at 0 and
                // cur 60 at 100 give 0 + 100 × 0.25 = 25.
                if (aspectRatioValue > 0 && previousAspectRatioValue < 0 ||
                    aspectRatioValue < 0 && previousAspectRatioValue > 0)
                {
                    if (previousKeyframeAspectRatioPostion < keyframe.Position.FrameCount &&
                        keyframeAspectRatioPostion >= keyframe.Position.FrameCount)
                    {
                        long distance = keyframeAspectRatioPostion - previousKeyframeAspectRatioPostion;
                        float coefitient = Math.Abs(previousAspectRatioValue) /
                            (Math.Abs(previousAspectRatioValue) + Math.Abs(aspectRatioValue));

                        long newKeyframePosition = (long)(previousKeyframeAspectRatioPostion + distance * coefitient);

                        VideoMotionKeyframe zeroAspectRatioKeyframe = null;

                        // An existing keyframe at that frame is reused; otherwise a new one is
                        // added.
                        foreach (VideoMotionKeyframe i in trackEvent.VideoMotion.Keyframes)
                        {
                            if (i.Position.FrameCount == newKeyframePosition)
                            {
                                zeroAspectRatioKeyframe = i;
                                break;
                            }
                        }

                        long prevKeyframePos = keyframe.Position.FrameCount;
                        if (zeroAspectRatioKeyframe == null)
                        {
                            Timecode pos = ProjectTimecode.FromFrames(myProject, newKeyframePosition);
                            zeroAspectRatioKeyframe = new VideoMotionKeyframe(myProject, pos);

                            trackEvent.VideoMotion.Keyframes.Add(zeroAspectRatioKeyframe);

                            // After adding, the keyframe being processed is looked up again by its
                            // frame, so later writes go to the entry found in the collection.
                            foreach (VideoMotionKeyframe i in trackEvent.VideoMotion.Keyframes)
                            {
                                if (i.Position.FrameCount == prevKeyframePos)
                                {
                                    keyframe = i;
                                    break;
                                }
                            }
                        }

                        VideoMotionVertex oldP = new VideoMotionVertex((zeroAspectRatioKeyframe.TopLeft.X + zeroAspectRatioKeyframe.BottomRight.X) / 2, (zeroAspectRatioKeyframe.TopLeft.Y + zeroAspectRatioKeyframe.BottomRight.Y) / 2);

                        float regionNewWidth = VegasCommon.GetLineLength(zeroAspectRatioKeyframe.BottomRight, zeroAspectRatioKeyframe.BottomLeft);
                        float regionNewHeight = VegasCommon.GetLineLength(zeroAspectRatioKeyframe.BottomLeft, zeroAspectRatioKeyframe.TopLeft);

                        float currentAspectRatio = regionNewWidth / regionNewHeight;
                        float coeficient = 1;

                        // The zero-crossing keyframe is reset to the stream's proportions, sized
                        // by the region side that limits the fit, and recentred on its old
                        // midpoint.
                        if (currentAspectRatio > videoAspectRatio)
                        {
                            coeficient = regionNewHeight / videoHeight;
                        }
                        else if (currentAspectRatio < videoAspectRatio)
                        {
                            coeficient = regionNewWidth / videoWidth;
                        }

                        zeroAspectRatioKeyframe.Bounds = new VideoMotionBounds(0, 0, videoWidth * coeficient, 0, videoWidth * coeficient, videoHeight * coeficient, 0, videoHeight * coeficient);

                        VideoMotionVertex newP = new VideoMotionVertex((zeroAspectRatioKeyframe.TopLeft.X + zeroAspectRatioKeyframe.BottomRight.X) / 2, (zeroAspectRatioKeyframe.TopLeft.Y + zeroAspectRatioKeyframe.BottomRight.Y) / 2);

                        float newX = oldP.X - newP.X;
                        float newY = oldP.Y - newP.Y;

                        zeroAspectRatioKeyframe.Bounds = new VideoMotionBounds(zeroAspectRatioKeyframe.TopLeft.X + newX, zeroAspectRatioKeyframe.TopLeft.Y + newY, zeroAspectRatioKeyframe.TopRight.X + newX, zeroAspectRatioKeyframe.TopRight.Y + newY, zeroAspectRatioKeyframe.BottomRight.X + newX, zeroAspectRatioKeyframe.BottomRight.Y + newY, zeroAspectRatioKeyframe.BottomLeft.X + newX, zeroAspectRatioKeyframe.BottomLeft.Y + newY);
                    }
                }
            }

            if (aspectRatioValue != 0)
            {
                if (aspectRatioValue > 0)
                {
                    float newWidth = (aspectRatioValue / 100 + 1) * videoWidth;

                    afterBoundsKeyframes.TopRight.X = afterBoundsKeyframes.TopLeft.X + regionWidth * (newWidth / videoWidth);
                    afterBoundsKeyframes.BottomRight.X = afterBoundsKeyframes.BottomLeft.X + regionWidth * (newWidth / videoWidth);
                }
                else
                {
                    float newHeight = videoWidth / (1 - aspectRatioValue / 100);

                    afterBoundsKeyframes.BottomLeft.Y = afterBoundsKeyframes.TopLeft.Y + regionHeight * (videoWidth / newHeight);
                    afterBoundsKeyframes.BottomRight.Y = afterBoundsKeyframes.TopRight.Y + regionHeight * (videoWidth / newHeight);
                }
            }
            // The edited bounds are assigned back to the keyframe in one step after all changes.
            keyframe.Bounds = afterBoundsKeyframes;
             
        }

        /// <summary>
        /// Shifts the region by the anchor offset, scaled by how far the region's size differs from
        /// the stream. The side that limits the fit sets scale = stream side / region side, and
        /// each axis factor becomes 1 - scale, with an aspect correction on the non-limiting side.
        /// For example, a 960×540 region on a 1920×1080 stream has scale 2 and factors -1, so horiz
        /// 0.1 moves every corner right by 0.1 × 960 = 96. A region equal to the stream gives
        /// factors 0 and no shift.
        /// </summary>
        private void AnchorPointKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltAnchorPointValue, XmlElement eltPrevAnchorPointValue, float intermediateCoeficient)
        {
            float anchorPointValueH = float.Parse(eltAnchorPointValue["horiz"].InnerText , CultureInfo.InvariantCulture) / 1;
            float anchorPointValueV = float.Parse(eltAnchorPointValue["vert"].InnerText, CultureInfo.InvariantCulture) / 1;

            if (eltPrevAnchorPointValue != null)
            {
                float prevAnchorPointValueH = float.Parse(eltPrevAnchorPointValue["horiz"].InnerText , CultureInfo.InvariantCulture) / 1;
                float prevAnchorPointValueV = float.Parse(eltPrevAnchorPointValue["vert"].InnerText , CultureInfo.InvariantCulture) / 1;

                // With a previous value, the offset used is (current - previous) × coefficient.
                anchorPointValueH = (anchorPointValueH - prevAnchorPointValueH) * intermediateCoeficient;
                anchorPointValueV = (anchorPointValueV - prevAnchorPointValueV) * intermediateCoeficient;
            }

            float newWidth = 0;
            float newHeight = 0;

            float videoWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float videoHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;
            float videoAspectRatio = videoWidth / videoHeight;

            float regionWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
            float regionHeigth = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

            float regionAspectRatio = regionWidth / regionHeigth;

            float videoBounds = videoWidth;
            float scaleBounds = regionWidth;

            if (regionAspectRatio > videoAspectRatio)
            {
                newWidth += videoAspectRatio / regionAspectRatio;
                videoBounds = videoHeight;
                scaleBounds = regionHeigth;
            }
            else if (regionAspectRatio < videoAspectRatio)
            {
                newHeight += regionAspectRatio / videoAspectRatio;
                videoBounds = videoWidth;
                scaleBounds = regionWidth;
            }

            float scale = videoBounds / scaleBounds;

            newWidth = newWidth > 0 ? (scale * newWidth) : scale;
            newHeight = newHeight > 0 ? (scale * newHeight) : scale;

            newWidth = 1 - newWidth;
            newHeight = 1 - newHeight;

            float xCoor = anchorPointValueH * regionWidth * newWidth;
            float yCoor = anchorPointValueV * regionHeigth * newHeight;

            keyframe.Bounds = new VideoMotionBounds(keyframe.TopLeft.X - xCoor, keyframe.TopLeft.Y - yCoor, keyframe.TopRight.X - xCoor, keyframe.TopRight.Y - yCoor, keyframe.BottomRight.X - xCoor, keyframe.BottomRight.Y - yCoor, keyframe.BottomLeft.X - xCoor, keyframe.BottomLeft.Y - yCoor);
        }

        /// <summary>
        /// Signature shared by all pan/crop setters: the event, one motion keyframe, the value
        /// element to apply, the previous keyframe's value (or null) and the interpolation
        /// fraction.
        /// </summary>
        private delegate void PanCropKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltValue, XmlElement eltPrevValue, float intermediateCoeficient);

        /// <summary>
        /// Applies one transform parameter to every existing motion keyframe of the event. For each
        /// XML keyframe in turn, motion keyframes after the previous XML keyframe and before the
        /// index from VegasCommon.GetKeyframeIndex get an interpolated value. Those at or after the
        /// index get the current value, which later XML keyframes overwrite. Without XML keyframes
        /// the parameter's static value goes to every motion keyframe, and a null parameter does
        /// nothing.
        /// </summary>
        private void ImportPanCropKeyframes(VideoEvent trackEvent, XmlElement elt, PanCropKeyframeSetter setter)
        {
            if (elt == null)
            {
                return;
            }

            bool hasKeyframes = false;

            XmlElement eltPrevKeyFrame = null;
            foreach (XmlElement eltKeyframe in elt.SelectNodes("keyframe"))
            {
                hasKeyframes = true;
                int index = VegasCommon.GetKeyframeIndex(trackEvent, long.Parse(eltKeyframe["when"].InnerText));

                for (int i = 0; i < trackEvent.VideoMotion.Keyframes.Count; i++)
                {
                    VideoMotionKeyframe v = trackEvent.VideoMotion.Keyframes[i];
                    long prevPos = v.Position.FrameCount;

                    if (eltPrevKeyFrame != null && long.Parse(eltPrevKeyFrame["when"].InnerText) < v.Position.FrameCount && i < index)
                    {
                        long prev = long.Parse(eltPrevKeyFrame["when"].InnerText);
                        long current = long.Parse(eltKeyframe["when"].InnerText);

                        // Fraction of the way between the two XML keyframes: previous at 0,
                        // current at 100 and a motion keyframe at 25 give 0.25.
                        float intermediate = (float)(v.Position.FrameCount - prev) / (float)(current - prev);

                        setter(trackEvent, v, eltKeyframe["value"], eltPrevKeyFrame["value"], intermediate);
                    }
                    else if (i >= index)
                    {
                        XmlElement valuePrev = (eltPrevKeyFrame == null) ? null : eltPrevKeyFrame["value"];
                        setter(trackEvent, v, eltKeyframe["value"], valuePrev, (float)1);
                    }

                    // If the keyframe at this index no longer reports the frame it had before the
                    // setter ran, i jumps to the index of a keyframe still at that old frame, so
                    // iteration resumes after it.
                    if (prevPos != v.Position.FrameCount)
                    {
                        for (int k = 0; k < trackEvent.VideoMotion.Keyframes.Count; k++)
                        {
                            VideoMotionKeyframe n = trackEvent.VideoMotion.Keyframes[k];

                            if (n.Position.FrameCount == prevPos)
                            {
                                i = k;
                            }
                        }
                    }
                }

                eltPrevKeyFrame = eltKeyframe;
            }

            if (hasKeyframes == false)
            {
                foreach (VideoMotionKeyframe i in trackEvent.VideoMotion.Keyframes)
                {
                    // The coefficient 0 has no effect here because no previous value is passed.
                    setter(trackEvent, i, elt["value"], null, (float)0);
                }
            }
        }

        /// <summary>
        /// Scale, aspect, centre and anchor are applied in that order, each setter working on the
        /// bounds left by the one before. Aspect reads the scaled region size, centre moves the
        /// region, and anchor offsets the result.
        /// </summary>
        private void ImportPanCropScale(VideoEvent trackEvent, XmlElement eltClipItem)
        {
            XmlElement eltScaleValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"scale\"]");
            XmlElement eltCenterValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"center\"]");
            XmlElement eltAnchorPointValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"centerOffset\"]");

            XmlElement eltAspectRatioValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"deformation\"]/parameter[parameterid = \"aspect\"]");

            // flags for scale to fill and match ratio
            trackEvent.VideoMotion.ScaleToFill = true;
            trackEvent.MaintainAspectRatio = false;
            ImportPanCropKeyframes(trackEvent, eltScaleValue, ScaleKeyframe);
            ImportPanCropKeyframes(trackEvent, eltAspectRatioValue, AspectRatioKeyframeSetter);
            ImportPanCropKeyframes(trackEvent, eltCenterValue, CenterKeyFrameSetter);
            ImportPanCropKeyframes(trackEvent, eltAnchorPointValue, AnchorPointKeyframeSetter);
        }

        /// <summary>
        /// Moves one edge of the region to a percentage of the stream size. The edge comes from the
        /// parameterid of the parameter element, which is the value's grandparent for a keyframe
        /// value and its parent for a static one. For example, on a 1920-wide stream, left 10 puts
        /// both left corners at x = 192 and right 10 puts both right corners at 1728; top and
        /// bottom use the height the same way.
        /// </summary>
        private void CropKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltCropValue, XmlElement eltPrevCropValue, float intermediateCoeficient)
        {
            float mediaWidth = ((VideoStream)trackEvent.ActiveTake.MediaStream).Width;
            float mediaHeight = ((VideoStream)trackEvent.ActiveTake.MediaStream).Height;

            VideoMotionBounds coorKeyframe = keyframe.Bounds;

            XmlElement eltProcessingData = eltCropValue.ParentNode.Name == "keyframe" ? (XmlElement)eltCropValue.ParentNode.ParentNode : (XmlElement)eltCropValue.ParentNode;
            float cropValue = float.Parse(eltCropValue.InnerText, CultureInfo.InvariantCulture);

            if (eltPrevCropValue != null)
            {
                float prevCoeficient = float.Parse(eltPrevCropValue.InnerText, CultureInfo.InvariantCulture) / 1;

                cropValue = prevCoeficient + (cropValue - prevCoeficient) * intermediateCoeficient;
            }

            if (eltProcessingData["parameterid"].InnerText == "left")
            {
                coorKeyframe.TopLeft.X = mediaWidth * (cropValue / 100);
                coorKeyframe.BottomLeft.X = mediaWidth * (cropValue / 100);
            }
            else if (eltProcessingData["parameterid"].InnerText == "right")
            {
                coorKeyframe.TopRight.X = mediaWidth * (1 - (cropValue / 100));
                coorKeyframe.BottomRight.X = mediaWidth * (1 - (cropValue / 100));
            }
            else if (eltProcessingData["parameterid"].InnerText == "top")
            {
                coorKeyframe.TopLeft.Y = mediaHeight * (cropValue / 100);
                coorKeyframe.TopRight.Y = mediaHeight * (cropValue / 100);
            }
            else if (eltProcessingData["parameterid"].InnerText == "bottom")
            {
                coorKeyframe.BottomLeft.Y = mediaHeight * (1 - (cropValue / 100));
                coorKeyframe.BottomRight.Y = mediaHeight * (1 - (cropValue / 100));             
            }

            keyframe.Bounds = coorKeyframe;
        }

        /// <summary>
        /// Each edge is imported separately. Every setter call changes only its own two corners, so
        /// the four passes do not overwrite each other.
        /// </summary>
        private void ImportPanCropCrop(VideoEvent trackEvent, XmlElement eltClipItem)
        {
            XmlElement eltCropleft = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"left\"]");
            XmlElement eltCropRight = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"right\"]");
            XmlElement eltCropTop = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"top\"]");
            XmlElement eltCropBottom = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"crop\"]/parameter[parameterid = \"bottom\"]");

            trackEvent.MaintainAspectRatio = false;
            trackEvent.VideoMotion.ScaleToFill = false;

            ImportPanCropKeyframes(trackEvent, eltCropleft, CropKeyframeSetter);
            ImportPanCropKeyframes(trackEvent, eltCropRight, CropKeyframeSetter);
            ImportPanCropKeyframes(trackEvent, eltCropTop, CropKeyframeSetter);
            ImportPanCropKeyframes(trackEvent, eltCropBottom, CropKeyframeSetter);
        }

        /// <summary>
        /// Places the keyframe's rotation centre at the region midpoint plus the anchor offset
        /// times the region size, interpolating the offset when a previous value is given. For
        /// example, midpoint (960, 540), region 1920×1080, horiz 0.1 and vert 0 give (1152, 540).
        /// </summary>
        private void AnchPointRotateKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltAnchValue, XmlElement eltPrevAnchValue, float intermediateCoeficient)
        {
            float regionWidth = VegasCommon.GetLineLength(keyframe.BottomRight, keyframe.BottomLeft);
            float regionHeight = VegasCommon.GetLineLength(keyframe.BottomLeft, keyframe.TopLeft);

            VideoMotionVertex center = new VideoMotionVertex((keyframe.TopLeft.X + keyframe.BottomRight.X) / 2, (keyframe.TopLeft.Y + keyframe.BottomRight.Y) / 2);

            float anchorPointValueH = float.Parse(eltAnchValue["horiz"].InnerText, CultureInfo.InvariantCulture) / 1;
            float anchorPointValueV = float.Parse(eltAnchValue["vert"].InnerText, CultureInfo.InvariantCulture) / 1;

            if (eltPrevAnchValue != null)
            {
                float previousAnchorPointValueH = float.Parse(eltPrevAnchValue["horiz"].InnerText, CultureInfo.InvariantCulture) / 1;
                float previousAnchorPointValueV = float.Parse(eltPrevAnchValue["vert"].InnerText, CultureInfo.InvariantCulture) / 1;

                anchorPointValueH = previousAnchorPointValueH + (anchorPointValueH - previousAnchorPointValueH) * intermediateCoeficient;
                anchorPointValueV = previousAnchorPointValueV + (anchorPointValueV - previousAnchorPointValueV) * intermediateCoeficient;
            }

            float newX = center.X + anchorPointValueH * regionWidth;
            float newY = center.Y + anchorPointValueV * regionHeight;

            keyframe.Center = new VideoMotionVertex(newX, newY);
        }


        private void RotateKeyframeSetter(VideoEvent trackEvent, VideoMotionKeyframe keyframe, XmlElement eltRotateValue, XmlElement eltPrevRotateValue, float intermediateCoeficient)
        {
            double value = double.Parse(eltRotateValue.InnerText, CultureInfo.InvariantCulture) /1;

            if (eltPrevRotateValue != null)
            {
                double previousValue = double.Parse(eltPrevRotateValue.InnerText, CultureInfo.InvariantCulture)/1;

                value = previousValue + (value - previousValue) * intermediateCoeficient;
            }

            // Converts degrees to radians with the sign reversed: value / 36000 × 200π equals
            // value × π/180, so 90 becomes -π/2.
            double newValue = -(value / 36000) * (2 * Math.PI * 100);

            // RotateBy adds to the keyframe's existing rotation, so only the difference is added.
            keyframe.RotateBy(newValue - keyframe.Rotation);
        }

        /// <summary>
        /// Centre, anchor and rotation are applied in that order; the anchor setter reads the
        /// region midpoint left by the centre step.
        /// </summary>
        private void ImportPanCropRotate(VideoEvent trackEvent, XmlElement eltClipItem)
        {
            XmlElement eltCenterValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"center\"]");
            XmlElement eltRotateValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"rotation\"]");
            XmlElement eltAnchorPointValue = (XmlElement)eltClipItem.SelectSingleNode("filter/effect[effectid = \"basic\"]/parameter[parameterid = \"centerOffset\"]");            
            
            trackEvent.VideoMotion.ScaleToFill = true;
            trackEvent.MaintainAspectRatio = true;           

            ImportPanCropKeyframes(trackEvent, eltCenterValue, CenterKeyFrameSetter);
            ImportPanCropKeyframes(trackEvent, eltAnchorPointValue, AnchPointRotateKeyframeSetter);
            ImportPanCropKeyframes(trackEvent, eltRotateValue, RotateKeyframeSetter);
        }

        /// <summary>
        /// Runs only the importer for the chosen mode, so a clip item that uses several kinds of
        /// transform keeps just that one; ExportNotSet changes nothing.
        /// </summary>
        private void ImportPanCrop(VideoEvent trackEvent, XmlElement eltClipItem)
        {
            PanCropExport importType = GetPanCropImportType(eltClipItem);

            switch (importType)
            {
                case PanCropExport.Scale:
                    ImportPanCropScale(trackEvent, eltClipItem);
                    break;
                case PanCropExport.Crop:
                    ImportPanCropCrop(trackEvent, eltClipItem);
                    break;
                case PanCropExport.Rotate:
                    ImportPanCropRotate(trackEvent, eltClipItem);
                    break;
            }
        }

        /// <summary>
        /// Adds one project track per track element. An element named video yields video tracks;
        /// any other name yields audio tracks.
        /// </summary>
        private void ImportTracks(XmlElement eltTracks)
        {
            bool isVideoTrack = (eltTracks.Name == "video");

            foreach (XmlElement eltTrack in eltTracks.SelectNodes("track"))
            {
                Track track = isVideoTrack ? myProject.AddVideoTrack() : myProject.AddAudioTrack();

                // Audio tracks get a fixed volume, the same constant used as the divisor for audio
                // levels.
                if (!isVideoTrack)
                {
                    ((AudioTrack)track).Volume = (float)3.98109;
                }               

                // Without an enabled element the track stays unmuted; only a first enabled of
                // false mutes it.
                XmlNodeList eltEnabled = eltTrack.SelectNodes("enabled");
                track.Mute = !((0 == eltEnabled.Count) || bool.Parse(eltEnabled[0].InnerText));

                // Clip items are imported in document order; transition items are read only as
                // neighbours of clip items.
                foreach (XmlElement eltClipItem in eltTrack.SelectNodes("clipitem"))
                {
                    ImportClipItem(track, eltClipItem);
                }
            }
        }

        /// <summary>
        /// A marker whose out is -1 becomes a point marker at in; otherwise it becomes a region
        /// starting at in with length out - in. For example, in 100 and out 250 give a 150-frame
        /// region at frame 100. The label is the text of the first descendant element called name.
        /// </summary>
        private void ImportMarkersAndRegions(XmlElement eltSequence)
        {
            foreach (XmlElement eltMarker in eltSequence.SelectNodes("marker"))
            {
                if (-1 != long.Parse(eltMarker["out"].InnerText))
                {
                    Region region = new Region(ProjectTimecode.FromFrames(myProject, long.Parse(eltMarker["in"].InnerText)),
                                               ProjectTimecode.FromFrames(myProject, (long.Parse(eltMarker["out"].InnerText) - long.Parse(eltMarker["in"].InnerText))),
                                               eltMarker.GetElementsByTagName("name")[0].InnerText);
                    myProject.Regions.Add(region);
                }
                else
                {
                    Marker marker = new Marker(ProjectTimecode.FromFrames(myProject, long.Parse(eltMarker["in"].InnerText)), eltMarker.GetElementsByTagName("name")[0].InnerText);
                    myProject.Markers.Add(marker);
                }
            }

        }

        private void ImportPixelAspectRatio(XmlElement eltSequence)
        {
            bool anamorphic = false;
            XmlNode eltAnamorphic = eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/anamorphic");
            if (eltAnamorphic != null)
            {
                anamorphic = bool.Parse(eltAnamorphic.InnerText);
            }

            // The placeholder matches none of the names below, so a missing element leaves the
            // ratio at 1.0.
            String pixelAspectRatioValue = "default...";
            XmlNode eltPixelAspectRatio = eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/pixelaspectratio");
            if (eltPixelAspectRatio != null)
            {
                pixelAspectRatioValue = eltPixelAspectRatio.InnerText;
            }

            // Unknown names keep 1.0. The two 601 names each have separate anamorphic values,
            // while the HD name ignores the anamorphic flag.
            myProject.Video.PixelAspectRatio = 1.0;
            if (pixelAspectRatioValue == "PAL-601" && !anamorphic)
                myProject.Video.PixelAspectRatio = 1.0925925925925926;
            else if (pixelAspectRatioValue == "PAL-601" && anamorphic)
                myProject.Video.PixelAspectRatio = 1.4567901234567902;
            else if (pixelAspectRatioValue == "NTSC-601" && !anamorphic)
                myProject.Video.PixelAspectRatio = 0.9090909090909091;
            else if (pixelAspectRatioValue == "NTSC-601" && anamorphic)
                myProject.Video.PixelAspectRatio = 1.2121212121212122;
            else if (pixelAspectRatioValue == "HD-(1440x1080)")
                myProject.Video.PixelAspectRatio = 1.3333333333333333;
        }

        private void ImportFrameRate(XmlElement eltSequence)
        {
            // Both rate/timebase and rate/ntsc must be present.
            XmlElement eltRate = (XmlElement)eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/rate");

            myProject.Video.FrameRate = double.Parse(eltRate["timebase"].InnerText, CultureInfo.InvariantCulture);

            // When ntsc is true, the nominal timebase is multiplied by the factor: 30 gives about
            // 29.97 and 24 about 23.976.
            if (bool.Parse(eltRate["ntsc"].InnerText))
            {
                myProject.Video.FrameRate *= 0.999000999000999;
            }
        }

        /// <summary>
        /// Maps lower, upper and none to field orders; null or any other text yields Unknown.
        /// </summary>
        private VideoFieldOrder GetFieldOrder(XmlElement eltFieldDominance)
        {
            VideoFieldOrder fieldOrder = VideoFieldOrder.Unknown;
            if (eltFieldDominance != null)
            {
                switch (eltFieldDominance.InnerText)
                {
                    case "lower":
                        fieldOrder = VideoFieldOrder.LowerFieldFirst;
                        break;
                    case "upper":
                        fieldOrder = VideoFieldOrder.UpperFieldFirst;
                        break;
                    case "none":
                        fieldOrder = VideoFieldOrder.ProgressiveScan;
                        break;
                }
            }

            return fieldOrder;
        }

        private void ImportVideoFormat(XmlElement eltSequence)
        {
            // Width and height elements are required and must parse as integers.
            myProject.Video.Width = int.Parse(eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/width").InnerText);
            myProject.Video.Height = int.Parse(eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/height").InnerText);

            ImportPixelAspectRatio(eltSequence);
            ImportFrameRate(eltSequence);

            // Field Order
            myProject.Video.FieldOrder = GetFieldOrder((XmlElement)eltSequence.SelectSingleNode("media/video/format/samplecharacteristics/fielddominance"));
        }

        /// <summary>
        /// Creates one group per stored id list, adding it to the project before filling it with
        /// the events looked up in clipItemIdTable.
        /// </summary>
        private void ImportTrackEventGroups()
        {
            foreach (List<string> group in clipItemGroups)
            {
                TrackEventGroup groupToSave = new TrackEventGroup(myProject);
                myProject.Groups.Add(groupToSave);

                foreach(string id in group)
                {
                    groupToSave.Add((TrackEvent)clipItemIdTable[id]);
                }
            }
        }

        private void ImportSequence(XmlElement eltSequence)
        {
            // The format is set first, so frame counts and the frame-rate division in the
            // automation code use the sequence's rate when tracks are built.
            ImportVideoFormat(eltSequence);

            List<XmlElement> tracksElement = new List<XmlElement>();

            tracksElement.Add((XmlElement)eltSequence.SelectSingleNode("media/video"));
            tracksElement.Add((XmlElement)eltSequence.SelectSingleNode("media/audio"));

            // Video tracks are added before audio tracks; a sequence without one of them simply
            // skips that kind.
            foreach (XmlElement elt in tracksElement)
            {
                if (elt != null)
                {
                    ImportTracks(elt);
                }
            }

            // Groups are built after both kinds of tracks, so every linked clip item already has
            // an event in the id table.
            ImportTrackEventGroups();

            ImportMarkersAndRegions(eltSequence);
        }
    }
}
