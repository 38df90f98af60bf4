/*
 * Writes a timeline event's fade-in and fade-out as transitions in the XML export, plus small XML
 * and project-tree helpers used elsewhere in the exporter. ExportTransitionItem creates each
 * transition element through ExportMediaTransitionItem and links its reference id from the clip's
 * ClipTrackItem and from the track's TransitionItems list. A fade-in that follows a dissolve is
 * also attached as the tail of the previous clip. A fade-out that leads into a dissolve is
 * skipped, so a shared transition is written only once. AddChildBefore creates elements from the
 * shared doc, so doc must be the document holding the parents it is given.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using System.Resources;

using ProjectInterchange.Resources.Fcp7Export;

using Sony.Vegas;

namespace LorveNo
{
    public partial class AEExporter : IExporter
    {
        /// <summary>
        /// AddChildBefore creates new elements from this document; it must be the same document
        /// that owns the parent element passed in, or the insert throws.
        /// </summary>
        XmlDocument doc;
        /// <summary>
        /// Fallback parent returned by FindParentElem when a path is null or unknown, so such
        /// references land under this element.
        /// </summary>
        XmlElement eltRootProjectItem;

        /// <summary>
        /// Exports the transitions of the event at trackEventIdx, where trackItem is that event's
        /// exported clip element and track is its track element. Times are frame counts scaled by
        /// videoFrameRate. When a fade exists, mediaType must be "Video" or "Audio", or an
        /// exception is thrown.
        /// </summary>
        void ExportTransitionItem(int trackEventIdx, TrackEvents trackEvents,
                                  Effect transition,
                                  XmlElement track, XmlElement trackItem, string mediaType)
        {
            XmlElement eltTransitionTrackItem = null;
            string refIdTransitionTrackItem = null;
            // Stays "0" for a fade-in; only the fade-out branch computes a real duration.
            string dur = "0";
            string matchName = "";
            long start = 0;
            long end = 0;
            int trackIndex = 0;

            TrackEvent trackEvent = trackEvents[trackEventIdx];

            // FadeIn
            bool hasDissolve = TrackHasDissolve(trackEventIdx - 1, trackEvents);
            // Fade-in branch; hasDissolve tells whether TrackHasDissolve reports a dissolve for
            // the previous event, which makes this fade-in a transition shared with that clip.
            if (trackEvent.FadeIn.Length.FrameCount > 0)
            {
                // Example: an event starting at frame 100 with a 12-frame fade-in gives start =
                // 100 * videoFrameRate and end = 112 * videoFrameRate.
                start = trackEvent.Start.FrameCount * videoFrameRate;
                end = (trackEvent.Start.FrameCount + trackEvent.FadeIn.Length.FrameCount) * videoFrameRate;

                // The track index locates the previous event's exported item for the dissolve
                // lookups. If that lookup finds nothing, the method returns at once, so the
                // fade-out is not exported either.
                int mediaTrackIndex = trackEvent.Track.Index;

                // Special case for successive crossfades: the previous dissolve is was exported by the previous loop
                if (hasDissolve && FindTrackItem(trackEventIdx - 1, mediaTrackIndex) == null)
                    return;

                if (mediaType == "Video")
                {
                    matchName = "ADBE Cross Dissolve";
                    trackIndex = videoTrackIdx;

                    // With a dissolve, the video transition is written as a cross dissolve, so any
                    // transition effect on the event is logged as ignored rather than exported.
                    if (hasDissolve && transition != null)
                        log(string.Format(Fcp7ExportRes.IgnoreLogEventTransitionEffect,
                                          transition.Description,
                                          trackEvent.Start,
                                          trackEvent.Track.DisplayIndex)
                           );
                }
                else if (mediaType == "Audio")
                {
                    matchName = "Constant Power";
                    trackIndex = audioTrackIdx;
                }
                else
                    throw new Exception("Unkown transition type");

                // Marks a transition shared with the previous clip; a plain fade-in passes
                // "false".
                string overlap = hasDissolve ? "true" : "false";
                // Passed by ref so the new element and its reference id come back here; the
                // following steps link that id from the clips and the track.
                ExportMediaTransitionItem(ref eltTransitionTrackItem, ref refIdTransitionTrackItem,
                                          start.ToString(), end.ToString(), dur, "true", overlap,
                                          mediaType);

                // A dissolve is one transition spanning two clips, so the previous clip's
                // ClipTrackItem also receives it as its TailTransition.
                if (hasDissolve)
                {
                    TrackItemInfo info = FindTrackItem(trackEventIdx - 1, mediaTrackIndex);
                    if (info.eltTrackItem != null)
                        AddChildWithAttribute(info.eltTrackItem.SelectSingleNode("ClipTrackItem") as XmlElement,
                                              "TailTransition", "ObjectRef", refIdTransitionTrackItem
                                             );
                }

                AddChildWithAttribute(trackItem.SelectSingleNode("ClipTrackItem") as XmlElement,
                                      "HeadTransition", "ObjectRef", refIdTransitionTrackItem
                                     );
                // Selects the transition kind: cross dissolve for video, constant power for audio.
                XmlHelper.ChildString(eltTransitionTrackItem.SelectSingleNode("TransitionTrackItem") as XmlElement,
                                      "MatchName", matchName
                                     );
                AddItem(track.SelectSingleNode("./ClipTrack/TransitionItems/TrackItems") as XmlElement,
                        "TrackItem", refIdTransitionTrackItem, false
                       );
                // Records on the TransitionItems element which track index it belongs to:
                // videoTrackIdx or audioTrackIdx, depending on the media type.
                XmlHelper.ChildString(track.SelectSingleNode("./ClipTrack/TransitionItems") as XmlElement,
                                      "Index", trackIndex.ToString()
                                     );
            }

            // FadeOut
            hasDissolve = TrackHasDissolve(trackEventIdx, trackEvents);
            // Skipped when this event dissolves into the next one, because that transition is
            // written as the next event's fade-in.
            if (trackEvent.FadeOut.Length.FrameCount > 0 && !hasDissolve)
            {
                // Example: an event ending at frame 200 with a 20-frame fade-out gives start = 180
                // * videoFrameRate, end = 200 * videoFrameRate and dur = 20 * videoFrameRate.
                start = (trackEvent.End.FrameCount - trackEvent.FadeOut.Length.FrameCount) * videoFrameRate;
                end = trackEvent.End.FrameCount * videoFrameRate;
                dur = (end - start).ToString();

                trackIndex = mediaType == "Video" ? videoTrackIdx : audioTrackIdx;
                if (mediaType == "Video")
                    matchName = "ADBE Cross Dissolve";
                else if (mediaType == "Audio")
                    matchName = "Constant Power";
                else
                    throw new Exception("Unkown transition type");

                // The element and id come back by ref and replace any left from the fade-in, so
                // the links below point at the fade-out transition.
                ExportMediaTransitionItem(ref eltTransitionTrackItem, ref refIdTransitionTrackItem,
                                          start.ToString(), end.ToString(), dur, "false", "true",
                                          mediaType);

                // A fade-out is always attached as the clip's tail transition.
                AddChildWithAttribute(trackItem.SelectSingleNode("ClipTrackItem") as XmlElement,
                                      "TailTransition", "ObjectRef", refIdTransitionTrackItem
                                     );
                XmlHelper.ChildString(eltTransitionTrackItem.SelectSingleNode("TransitionTrackItem") as XmlElement,
                                      "MatchName", matchName
                                     );
                AddItem(track.SelectSingleNode("./ClipTrack/TransitionItems/TrackItems") as XmlElement,
                        "TrackItem", refIdTransitionTrackItem, false
                       );
                AddItem(track.SelectSingleNode("./ClipTrack/TransitionItems") as XmlElement,
                        "Index", trackIndex.ToString(), false
                       );
            }
        }

        #region XMLHelper
        void AddChildElem(XmlElement parent, XmlElement child)
        {
            parent.AppendChild(child);
        }

        /// <summary>
        /// Creates an empty child through XmlHelper.ChildString with a null value;
        /// AddChildWithAttribute builds on it.
        /// </summary>
        XmlElement AddChild(XmlElement parent, string childName)
        {
            return XmlHelper.ChildString(parent, childName, null);
        }

        /// <summary>
        /// Add a child new element before an existing one
        /// </summary>
        /// <param name="parent">Parent element.</param>
        /// <param name="newChildName">Name of new child.</param>
        /// <param name="refChildName">Name of existing child used as reference to insert the new one.</param>
        /// <returns>The added child.</returns>
        XmlElement AddChildBefore(XmlElement parent, string newChildName, string refChildName)
        {
            XmlElement eltNewChild = doc.CreateElement(newChildName);
            // GetElementsByTagName searches all descendants and the first match is taken, so only
            // a match that is a direct child of parent works as the reference; with no match the
            // list yields null and InsertBefore appends the new child at the end.
            XmlElement eltRefChild = (XmlElement)parent.GetElementsByTagName(refChildName)[0];
            parent.InsertBefore(eltNewChild, eltRefChild);
            return eltNewChild;
        }

        XmlElement AddChildWithAttribute(XmlElement parent, string childName, string childAttr, string childAttrValue)
        {
            XmlElement eltNewChild = AddChild(parent, childName);
            eltNewChild.SetAttribute(childAttr, childAttrValue);
            return eltNewChild;
        }
        #endregion



        /// <summary>
        /// Removing and then appending puts elt last among root's children; elt must already be a
        /// direct child of root, or RemoveChild throws.
        /// </summary>
        void MoveEltAtTheEnd(XmlElement elt)
        {
            // Move the element at the end of the root element
            root.RemoveChild(elt);
            root.AppendChild(elt);
        }

        XmlElement FindParentElem(string parentPath)
        {
            XmlElement elem = eltRootProjectItem;

            // A null path, or one missing from dictProjectItems, falls back to eltRootProjectItem
            // rather than failing.
            if (parentPath != null && dictProjectItems.ContainsKey(parentPath))
                elem = dictProjectItems[parentPath];

            return elem;
        }

        void AddRefToParent(string parentPath, string childGuid)
        {
            XmlElement elem = FindParentElem(parentPath);
            // The parent's ./ProjectItemContainer/Items element receives an Item entry holding
            // childGuid.
            AddItem(elem.SelectSingleNode("./ProjectItemContainer/Items") as XmlElement, "Item", childGuid, true);
        }

        /// <summary>
        /// Signature for pan/crop export routines, which receive the exported clip element and the
        /// video event it came from.
        /// </summary>
        delegate void PanCropExportDelegate(XmlElement eltClipItem, VideoEvent trackEvent);
    }
}
