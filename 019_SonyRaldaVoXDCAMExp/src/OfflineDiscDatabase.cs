/*
 * Holds the offline disc records, indexed both by disc ID and by each clip UMID, and persists them
 * as one XML file in a given folder. Create loads that file and deletes it if it cannot be read;
 * Save writes it only when a change has set the dirty flag. AddDisc turns a present disc into a
 * record and replaces the stored one only when the two differ. SaveToStream and CreateFromStream
 * move the records for a chosen set of UMIDs through a stream, and Merge keeps whichever copy of
 * each disc was modified later. AddOfflineDisc and RemoveOfflineDisc are the only places either
 * index changes, which keeps the two in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using log4net;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.XDCAMExp
{
    [XmlRoot(Namespace = "www.sony.com/raldavo", ElementName = "offline_discs", DataType = "string", IsNullable = false)]
    public class OfflineDiscDatabase : IXmlSerializable
    {
        private static readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(OfflineDiscDatabase));
        private static readonly string m_xmlFilename = "XDCAMOfflineDiscDatabase.xml";

        /// <summary>
        /// Errors are logged, not thrown, and the dirty flag is cleared whether or not the write
        /// succeeded, so nothing is written again until the next change.
        /// </summary>
        public void Save(string path)
        {
            if (m_dirty)
            {
                // XML
                try
                {
                    string xmlFilePath = Path.Combine(path, m_xmlFilename);
                    XmlSerializer ser = new XmlSerializer(typeof(OfflineDiscDatabase));
                    // FileMode.Create truncates any existing file before the new content is
                    // written.
                    Stream file = new FileStream(xmlFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    ser.Serialize(file, this);
                    file.Close();
                }
                catch (Exception ex)
                {
                    if (m_log.IsErrorEnabled)
                    {
                        m_log.Error("Exception : " + ex.Message);
                        if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        {
                            m_log.Error("Inner Exception : " + ex.InnerException.Message);
                        }
                    }
                }
            }
            m_dirty = false;
        }

        /// <summary>
        /// Returns an empty database when the file is missing or cannot be read; a file that fails
        /// to load is deleted, and a failure to delete it is ignored.
        /// </summary>
        public static OfflineDiscDatabase Create(string path)
        {
            OfflineDiscDatabase offlineDiscDatabase = new OfflineDiscDatabase();

            string xmlFilePath = Path.Combine(path, m_xmlFilename);
            FileInfo xmlFileInfo = new FileInfo(xmlFilePath);

            // xml
            try
            {
                if (xmlFileInfo.Exists)
                {
                    XmlSerializer ser = new XmlSerializer(typeof(OfflineDiscDatabase));
                    using (Stream file = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        offlineDiscDatabase = (OfflineDiscDatabase)ser.Deserialize(file);
                    }
                }
            }
            catch (Exception ex)
            {
                if (m_log.IsErrorEnabled)
                {
                    m_log.Error("Problem xml unserializing offline disc database.", ex);
                    if (ex.InnerException != null)
                    {
                        m_log.Error("Problem xml unserializing offline disc database inner", ex.InnerException);
                    }
                }
                try
                {
                    File.Delete(xmlFilePath);
                }
                catch { }
            }

            // Loading runs through AddOfflineDisc, which marks the database dirty, so the flag is
            // cleared here to keep Save from rewriting a file that was just read.
            offlineDiscDatabase.m_dirty = false;
            return offlineDiscDatabase;
        }

        /// <summary>
        /// Each UMID adds the whole disc that owns it, and each disc is added only once; two UMIDs
        /// from disc A and one from disc B give A and B with all their clips. The disc objects are
        /// shared with this database, not copied.
        /// </summary>
        public void SaveToStream(Stream dataStream, List<UMID> subset)
        {
            OfflineDiscDatabase subsetDatabase = new OfflineDiscDatabase();
            foreach (UMID umid in subset)
            {
                OfflineDisc disc = FindDiscByClipUMID(umid);
                if (disc != null && subsetDatabase.FindDiscByID(disc.ID) == null)
                {
                    subsetDatabase.AddOfflineDisc(disc);
                }
            }

            XmlSerializer ser = new XmlSerializer(typeof(OfflineDiscDatabase));
            ser.Serialize(dataStream, subsetDatabase);
        }

        /// <summary>
        /// Unlike Create, a stream that cannot be read makes the deserializer throw to the caller.
        /// </summary>
        public static OfflineDiscDatabase CreateFromStream(Stream dataStream)
        {
            XmlSerializer ser = new XmlSerializer(typeof(OfflineDiscDatabase));
            OfflineDiscDatabase offlineDiscDatabase = (OfflineDiscDatabase)ser.Deserialize(dataStream);

            return offlineDiscDatabase;
        }

        public void Merge(OfflineDiscDatabase otherDatabase)
        {
            foreach (OfflineDisc otherDisc in otherDatabase.OfflineDiscs)
            {
                AddIfNewer(otherDisc);
            }
        }

        /// <summary>
        /// A disc not yet present is added; a stored disc is replaced only if the other copy is
        /// strictly newer, so on a tie ours is kept.
        /// </summary>
        private void AddIfNewer(OfflineDisc otherDisc)
        {
            OfflineDisc ourDisc = FindDiscByID(otherDisc.ID);

            if (ourDisc == null)
            {
                AddOfflineDisc(otherDisc);
            }
            else if (otherDisc.LastModifiedUtc > ourDisc.LastModifiedUtc)
            {
                // The old record is removed first, so UMIDs found only in the old record stop
                // resolving to this disc.
                RemoveOfflineDisc(ourDisc);
                AddOfflineDisc(otherDisc);
            }
        }

        public OfflineDiscDatabase()
        {
            m_umidDictionary = new Dictionary<UMID, OfflineDisc>();
            m_discDictionary = new Dictionary<string, OfflineDisc>();
        }

        /// <summary>
        /// The new record gets the current time. An equivalent stored record is kept as it is, so
        /// its older timestamp survives and no save is triggered; a record that differs is
        /// replaced.
        /// </summary>
        public void AddDisc(Disc onlineDisc)
        {
            OfflineDisc newOffLineDisc = new OfflineDisc(onlineDisc.ID);
            newOffLineDisc.UserDiscID = onlineDisc.UserDiscID;
            AddClipInfoToOfflineDisc(onlineDisc, newOffLineDisc);

            OfflineDisc tempOldOfflindInfo;
            m_discDictionary.TryGetValue(onlineDisc.ID, out tempOldOfflindInfo);
            if (tempOldOfflindInfo != null)
            {
                if (tempOldOfflindInfo.IsEquivalent(newOffLineDisc))
                {
                    newOffLineDisc = null;
                }
                else
                {
                    RemoveOfflineDisc(tempOldOfflindInfo);
                }
            }
            if (newOffLineDisc != null)
            {
                AddOfflineDisc(newOffLineDisc);
            }
        }

        private void AddOfflineDisc(OfflineDisc offlineDisc)
        {
            // Assigning through the indexer overwrites earlier entries, so a UMID already mapped
            // to another disc now points to this one.
            m_discDictionary[offlineDisc.ID] = offlineDisc;

            foreach (OfflineClip clip in offlineDisc.Clips.Values)
            {
                m_umidDictionary[clip.UMID] = offlineDisc;
            }
            m_dirty = true;
        }

        /// <summary>
        /// UMIDs are removed by key alone, so a UMID that another disc has since claimed is removed
        /// from the index as well.
        /// </summary>
        private void RemoveOfflineDisc(OfflineDisc offlineDisc)
        {
            m_discDictionary.Remove(offlineDisc.ID);

            foreach (OfflineClip clip in offlineDisc.Clips.Values)
            {
                m_umidDictionary.Remove(clip.UMID);
            }
            m_dirty = true;
        }

        /// <summary>
        /// Orphan clips are skipped. Each other clip adds up to two entries, its proxy UMID as
        /// Proxy and its main UMID as FullRes, and a later clip with the same UMID overwrites an
        /// earlier one.
        /// </summary>
        private void AddClipInfoToOfflineDisc(Disc onlineDisc, OfflineDisc offlineDisc)
        {
            foreach (Clip clip in onlineDisc.Clips)
            {
                if (clip.IsOrphan == false)
                {
                    if (clip.ProxyUMID != null)
                    {
                        OfflineClip offlineClip = new OfflineClip();
                        offlineClip.Type = OfflineClip.ClipType.Proxy;
                        offlineClip.BaseFileName = clip.ProxyName;
                        offlineClip.UMID = clip.ProxyUMID;
                        offlineDisc.Clips[offlineClip.UMID] = offlineClip;
                    }
                    if (clip.UMID != null)
                    {
                        OfflineClip offlineClip = new OfflineClip();
                        offlineClip.Type = OfflineClip.ClipType.FullRes;
                        // The name originally on the disc is used when there is one, otherwise the
                        // clip's current name.
                        if (clip.OriginalNameOnDisc != null)
                        {
                            offlineClip.BaseFileName = clip.OriginalNameOnDisc;
                        }
                        else
                        {
                            offlineClip.BaseFileName = clip.Name;
                        }
                        offlineClip.UMID = clip.UMID;
                        offlineDisc.Clips[offlineClip.UMID] = offlineClip;
                    }
                }
            }
        }

        private OfflineDisc FindDiscByID(string ID)
        {
            OfflineDisc offlineDisc;
            m_discDictionary.TryGetValue(ID, out offlineDisc);
            return offlineDisc;
        }

        public OfflineDisc FindDiscByClipUMID(UMID clipUMID)
        {
            OfflineDisc offlineDisc;
            m_umidDictionary.TryGetValue(clipUMID, out offlineDisc);
            return offlineDisc;
        }

        /// <summary>
        /// The getter returns a new list, so changing that list does not change the database; the
        /// setter adds the given discs to what is already stored rather than replacing it.
        /// </summary>
        public List<OfflineDisc> OfflineDiscs
        {
            get
            {
                Dictionary<string, OfflineDisc>.ValueCollection values = m_discDictionary.Values;
                var list = new List<OfflineDisc>(values.Count);
                list.AddRange(values);
                return list;
            }
            set
            {
                foreach (OfflineDisc disc in value)
                {
                    AddOfflineDisc(disc);
                }
            }
        }

        public XmlSchema GetSchema()
        {
            throw new NotImplementedException("GetSchema has been obsoleted in .NET 2.0. Use XmlSchemaProvider instead.");
        }
        /// <summary>
        /// Reads the offline_disc children of the root and skips any other elements. The loop ends
        /// when the reader leaves the root's depth or reaches a node that is not an element.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            int depth = reader.Depth;
            reader.ReadStartElement("offline_discs");

            while (reader.Depth > depth && reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "offline_disc")
                {
                    OfflineDisc disc = new OfflineDisc();
                    disc.ReadXml(reader);
                    AddOfflineDisc(disc);
                }
                else
                {
                    reader.Skip();
                }
            }

            if (reader.NodeType == XmlNodeType.EndElement)
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes only the disc elements, because the XmlSerializer writes the offline_discs root
        /// named by the XmlRoot attribute around them.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            Dictionary<string, OfflineDisc>.ValueCollection values = m_discDictionary.Values;

            foreach (OfflineDisc disc in values)
            {
                disc.WriteXml(writer);
            }
        }

        Dictionary<string, OfflineDisc> m_discDictionary;
        /// <summary>
        /// Maps each clip UMID, proxy or full resolution, to the disc record that holds it.
        /// </summary>
        Dictionary<UMID, OfflineDisc> m_umidDictionary;

        /// <summary>
        /// Set by any add or remove, and cleared by Save and after Create loads the file.
        /// </summary>
        bool m_dirty;
    }
}
