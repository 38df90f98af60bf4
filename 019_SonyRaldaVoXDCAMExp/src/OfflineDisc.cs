/*
 * Stores what is known about one disc (its ID, user-visible disc ID, last-modified UTC time and
 * its clips keyed by UMID), so its clips can be found while the disc itself is absent. The record
 * writes and reads itself as a fixed XML element sequence and leaves each clip's element to
 * OfflineClip. IsEquivalent compares two records field by field and clip by clip, leaving out the
 * timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.XDCAMExp
{
    [Serializable]
    public class OfflineDisc : IXmlSerializable
    {
        string m_id;
        string m_userDiscID = string.Empty;
        Dictionary<UMID, OfflineClip> m_clips;
        /// <summary>
        /// Starts at creation time and is replaced by the stored value in ReadXml; the database's
        /// merge uses it to keep the newer copy of a disc.
        /// </summary>
        DateTime m_lastModifiedUtc;

        /// <summary>
        /// The ID stays null until it is assigned or read from XML.
        /// </summary>
        public OfflineDisc()
        {
            m_clips = new Dictionary<UMID, OfflineClip>();
            m_lastModifiedUtc = DateTime.UtcNow;
        }

        public OfflineDisc(string ID)
        {
            m_id = ID;
            m_clips = new Dictionary<UMID, OfflineClip>();
            m_lastModifiedUtc = DateTime.UtcNow;
        }

        public string ID
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        public string UserDiscID
        {
            get
            {
                return m_userDiscID;
            }
            set
            {
                m_userDiscID = value;
            }
        }

        public DateTime LastModifiedUtc
        {
            get
            {
                return m_lastModifiedUtc;
            }
        }

        /// <summary>
        /// Returns the live dictionary. Clips added here later are not indexed by the database,
        /// which only indexes a disc's clips when the disc is added.
        /// </summary>
        public Dictionary<UMID, OfflineClip> Clips
        {
            get
            {
                return m_clips;
            }
        }

        /// <summary>
        /// Scans every key rather than using dictionary lookup, because only the material type and
        /// number are compared. Any other UMID fields may differ, and the first match of the
        /// requested type in enumeration order is returned, or null if there is none.
        /// </summary>
        public OfflineClip FindClipByUMIDAndType(UMID umid, OfflineClip.ClipType clipType)
        {
            foreach (UMID key in m_clips.Keys)
            {
                // the UMID unique identifier is comprised of of the MaterialType and MaterialNumber so
                // we will just compare these two fields.
                if (umid.UMIDMaterialType == key.UMIDMaterialType && ArrayHelper.AreValuesEqual(umid.MaterialNumber, key.MaterialNumber))
                {
                    OfflineClip clip = m_clips[key];
                    if (clip.Type == clipType)
                    {
                        return clip;
                    }
                }
            }
            return null;
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException("GetSchema has been obsoleted in .NET 2.0. Use XmlSchemaProvider instead.");
        }
        /// <summary>
        /// Elements are read in a fixed order (disc_id, userdisc_id, last_modified_utc,
        /// offline_clips), so a file with the elements in another order makes the reader throw.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ReadStartElement("offline_disc");
            m_id = reader.ReadElementString("disc_id");
            m_userDiscID = reader.ReadElementString("userdisc_id");

            reader.ReadStartElement("last_modified_utc");
            m_lastModifiedUtc = reader.ReadContentAsDateTime();
            reader.ReadEndElement();

            // An empty <offline_clips/> has no end tag, because ReadStartElement consumes it
            // whole; that is why the loop and the closing ReadEndElement are skipped in that case.
            bool clipsEmpty = reader.MoveToContent() == XmlNodeType.Element && reader.IsEmptyElement;
            reader.ReadStartElement("offline_clips");
            while (!clipsEmpty && reader.NodeType != XmlNodeType.EndElement)
            {
                OfflineClip clip = new OfflineClip();
                clip.ReadXml(reader);
                // A repeated clip UMID in the XML makes Add throw, which aborts the load.
                m_clips.Add(clip.UMID, clip);
            }
            if (!clipsEmpty)
                reader.ReadEndElement();

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes the same element order ReadXml expects, including this record's own offline_disc
        /// wrapper.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("offline_disc");
            writer.WriteElementString("disc_id", m_id);
            writer.WriteElementString("userdisc_id", m_userDiscID);
            writer.WriteStartElement("last_modified_utc");
            writer.WriteValue(m_lastModifiedUtc);
            writer.WriteEndElement();

            writer.WriteStartElement("offline_clips");
            foreach (OfflineClip clip in m_clips.Values)
            {
                clip.WriteXml(writer);
            }
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// LastModifiedUtc is ignored, and clips are matched by full UMID key equality rather than
        /// by material fields; a null otherDisc throws.
        /// </summary>
        public bool IsEquivalent(OfflineDisc otherDisc)
        {
            if (this.ID != otherDisc.ID)
                return false;

            if (this.UserDiscID != otherDisc.UserDiscID)
                return false;

            if (this.Clips.Count != otherDisc.Clips.Count)
                return false;

            foreach (UMID umid in m_clips.Keys)
            {
                OfflineClip thisClip = m_clips[umid];

                OfflineClip otherClip = null;
                otherDisc.m_clips.TryGetValue(umid, out otherClip);
                if (otherClip == null)
                    return false;

                if (!thisClip.IsEquivalent(otherClip))
                    return false;
            }

            return true;
        }
    }
}
