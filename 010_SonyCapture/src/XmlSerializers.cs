/*
 * Converts Clip objects, and ArrayLists of them, to and from XML elements. XmlClipSerializer
 * writes each non-empty Clip field as a named child element. Reading them back, it rebuilds
 * timecodes through the CaptureController using the format from TimecodeFormat.
 * XmlClipListSerializer wraps each clip in its own "Clip" element and hands the per-clip work to
 * the base class, so both directions share one field layout.
 */
using System;
using System.Collections;
using System.Xml;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.RaldaVo;

namespace Sony.Capture
{
    /// <summary>
    /// One clip maps to one element whose children are Name, Tape, Comment, Rating, TimecodeFormat,
    /// In, Out and Length; every child is optional on read except Name.
    /// </summary>
    public class XmlClipSerializer : IObjectSerializer
    {
        /// <summary>
        /// Timecodes are built through this controller rather than copied, so that they carry a
        /// parser for their SMPTE format.
        /// </summary>
        private CaptureController myController;

        public XmlClipSerializer(CaptureController controller)
        {
            myController = controller;
        }

        public virtual void ToXml(XmlDocument doc, XmlElement elt, object value)
        {
            Clip o = (Clip)value;

            // Values that are null or empty produce no element at all, so a clip without an In
            // timecode (empty InString) writes no In child.
            AppendChildElt(doc, elt, "Name", o.FilePath);
            AppendChildElt(doc, elt, "Tape", o.TapeName);
            AppendChildElt(doc, elt, "Comment", o.Comment);
            AppendChildElt(doc, elt, "Rating", o.Rating);
            // Written even when the type is Unknown, as the string "Unknown", which reads back as
            // SMPTEType.Unknown through the default case.
            AppendChildElt(doc, elt, "TimecodeFormat", SMPTETypeToString(o.TimecodeType));
            AppendChildElt(doc, elt, "In", o.InString);
            AppendChildElt(doc, elt, "Out", o.OutString);
            // Length is written but only read back when Out is missing.
            AppendChildElt(doc, elt, "Length", o.LengthString);
        }

        public virtual object FromXml(XmlElement elt)
        {
            // A valid clip object must have at least a name.
            XmlElement childClip;
            Clip o = new Clip(myController);

            // Default SMPTE type if there is no TimecodeFormat child element
            SMPTEType format = SMPTEType.Unknown;

            // Without Name the clip is rejected and null is returned; a list read still adds that
            // null as an entry.
            childClip = elt["Name"];
            if (childClip == null)
                return null;
            o.FilePath = childClip.InnerText;

            childClip = elt["Tape"];
            if (childClip != null)
                o.TapeName = childClip.InnerText;

            childClip = elt["Comment"];
            if (childClip != null)
                o.Comment = childClip.InnerText;

            childClip = elt["Rating"];
            if (childClip != null)
                o.Rating = childClip.InnerText;

            // The format must be read before In and Out because both are parsed with it; with no
            // TimecodeFormat element it stays Unknown.
            childClip = elt["TimecodeFormat"];
            if (childClip != null)
                format = SMPTETypeFromString(childClip.InnerText);

            childClip = elt["In"];
            // The Clip.In setter discards a timecode whose Type() is Unknown, leaving In null.
            if (childClip != null)
                o.In = myController.CreateTimecode(format, childClip.InnerText);

            childClip = elt["Out"];
            if (childClip != null)
            {
                o.Out = myController.CreateTimecode(format, childClip.InnerText);
            }
            else
            {
                // If there is no out timecode, maybe there is a length
                // timecode, from which an out timecode can easily
                // be derived.
                childClip = elt["Length"];
                // Out is derived from Length only when no Out element exists; an Out element
                // always wins.
                if (childClip != null)
                {
                    IEditSMPTETimecode len =
                        myController.CreateEditTimecode(format, childClip.InnerText);

                    // Set the In timecode to zero if not announced
                    if (o.In == null)
                        o.In = myController.CreateTimecode(format, 0L);

                    // In was defaulted to zero just above, so this call always receives a non-null
                    // timecode; the combined value is then copied into a plain timecode for Out.
                    len.AddTimecode(o.In);

                    // Cast len the parent interface type
                    o.Out = myController.CreateTimecode(len as ISMPTETimecode);
                }
            }

            return o;
        }

        private XmlElement AppendChildElt(XmlDocument doc, XmlElement elt,
            string childName, string val)
        {
            // Returning null here lets callers append optional fields without checking them first.
            if (string.IsNullOrEmpty(val))
                return null;

            XmlElement child = doc.CreateElement(childName);
            child.InnerText = val;
            elt.AppendChild(child);
            return child;
        }

        public static string SMPTETypeToString(SMPTEType format)
        {
            switch (format)
            {
                case SMPTEType.Drop:
                    return "SmpteDrop";
                case SMPTEType.EBU:
                    return "SmpteEBU";
                case SMPTEType.NonDrop:
                    return "SmpteNonDrop";
                case SMPTEType.Smpte30:
                    return "Smpte30";
                case SMPTEType.FilmSync:
                    return "SmpteFilmSync";
                case SMPTEType.FilmSyncIVTC:
                    return "SmpteFilmSyncIVTC";
                case SMPTEType.Unknown:
                default:
                    return "Unknown";
            }
        }

        public static SMPTEType SMPTETypeFromString(string sz)
        {
            // Lowercasing makes matching case-insensitive. Both the names SMPTETypeToString writes
            // and shorter aliases like "drop" or "nondrop29" are accepted; anything else maps to
            // Unknown.
            sz = sz.ToLower();
            switch (sz)
            {
                case "smptedrop":
                case "drop":
                    return SMPTEType.Drop;
                case "smptenondrop":
                case "nondrop29":
                case "nondrop":
                    return SMPTEType.NonDrop;
                case "smpte30":
                    return SMPTEType.Smpte30;
                case "smpteebu":
                case "ebu":
                    return SMPTEType.EBU;
                case "smptefilmsync":
                case "filmsync":
                    return SMPTEType.FilmSync;
                case "smptefilmsyncivtc":
                case "filmsync_ivtc":
                    return SMPTEType.FilmSyncIVTC;
                default:
                    return SMPTEType.Unknown;
            }
        }
    }

    /// <summary>
    /// Reads and writes a whole clip list, one "Clip" child per entry, in list order.
    /// </summary>
    public class XmlClipListSerializer : XmlClipSerializer
    {
        public XmlClipListSerializer(CaptureController controller)
            : base(controller)
        {
        }

        public override object FromXml(XmlElement elt)
        {
            ArrayList clips = new ArrayList();

            // SelectNodes("Clip") matches only direct children named Clip, so nested or
            // differently named elements are ignored.
            foreach (XmlElement childClip in elt.SelectNodes("Clip"))
            {
                clips.Add(base.FromXml(childClip));
            }

            return clips;
        }

        public override void ToXml(XmlDocument doc, XmlElement elt, object value)
        {
            ArrayList clips = (ArrayList)value;

            foreach (Clip clip in clips)
            {
                // A fresh element per clip keeps each clip's fields separate, matching what
                // FromXml expects for each child.
                XmlElement child = doc.CreateElement("Clip");
                base.ToXml(doc, child, clip);
                elt.AppendChild(child);
            }
        }
    }
}
