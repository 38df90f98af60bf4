/*
 * Builds a Disc model from a disc folder's XML metadata and MXF files, then fills in each clip's
 * markers, format and start timecode. ParseDisc reads DISCMETA.XML, INDEX.XML and MEDIAPRO.XML in
 * that order, and MEDIAPRO entries are merged into clips already read from INDEX by UMID.
 * ParseMarkers needs the clips that ParseDisc produced: it scans the Clip and Sub folders to
 * reconcile renamed, orphan and subclip MXF files, then parses each clip's M01.XML file.
 * Cancellation is polled through a worker stored in the thread's "CurrentWorker" named data slot,
 * and when no worker is stored there, parsing runs to the end. DiscParserWorker runs these passes
 * in the background, either for one disc root or for every subfolder of a set of capture folders,
 * and dispatches progress events that carry each parsed Disc.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.Xml;
using System.IO;
using Sony.Vegas;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel.Threading;
using System.Threading;
using log4net;

namespace Sony.RaldaVo.XDCAMExp
{
    /// <summary>
    /// Holds no per-disc state of its own: every pass takes the Disc it works on as an argument, so
    /// one instance can parse several discs one after another, as DiscParserWorker does for capture
    /// folders.
    /// </summary>
    public class DiscParser
    {
        /// <summary>
        /// The logger is named after the runtime type, so a subclass logs under its own name.
        /// </summary>
        ILog m_log;
        /// <summary>
        /// Supplies the two things this parser cannot read itself from an MXF file: the file's UMID
        /// (ExamineLocalMXFFile) and its embedded XML (ExtractEmbeddedXMLToNonRealTimeMetaFile).
        /// </summary>
        IFileIOHost m_fileIOHost;

        public DiscParser(IFileIOHost fileIOHost)
        {
            m_fileIOHost = fileIOHost;
            m_log = log4net.LogManager.GetLogger(GetType());
        }

        /// <summary>
        /// First pass over a disc root. DISCMETA.XML must exist, because LoadDiscMetaFile does not
        /// catch a missing file, so its absence ends up in the catch below. INDEX.XML and
        /// MEDIAPRO.XML are optional. Any exception is logged as fatal and yields null instead of a
        /// partial Disc, so callers must test for null, as ParseSingleDisc does.
        /// </summary>
        public Disc ParseDisc(string discRoot)
        {
            try
            {
                Disc newDisc = new Disc();
                newDisc.RootPath = discRoot;
                LoadDiscMetaFile(newDisc);
                // INDEX.XML has to be loaded before MEDIAPRO.XML: LoadIndexFile rebuilds the UMID
                // dictionary, and ReadMediaProMaterialElement relies on it to update INDEX clips
                // in place instead of creating duplicates.
                LoadIndexFile(newDisc);
                LoadMediaProFile(newDisc);
                return newDisc;
            }
            catch (Exception x)
            {
                m_log.Fatal("Bad Disc XML parse: ", x);
                return null;
            }
        }

        /// <summary>
        /// Second pass, run on a Disc that ParseDisc returned. Exceptions are logged and swallowed,
        /// so the clips handled before a failure keep what they gathered and the rest stay as
        /// ParseDisc left them.
        /// </summary>
        public void ParseMarkers(Disc currentDisc)
        {
            try
            {
                // Returns null when nothing was stored in the slot on this thread; each cancel
                // test below checks for null first for that reason.
                WorkerBase currentWorker = (WorkerBase) Thread.GetData(Thread.GetNamedDataSlot("CurrentWorker"));
                // The MXF scan runs before any M01.XML file is read. That way, orphan clips it
                // adds get their meta files read too, and renamed clips are looked up under their
                // new name with OriginalNameOnDisc as the fallback.
                LookForMXFFiles(currentDisc);

                foreach (Clip clip in currentDisc.Clips)
                {
                    LoadClipNonRealTimeMetaFile(clip);
                    // Cancellation is tested after a clip is finished, so the clip being parsed is
                    // always completed, and the clips after it keep no marker data.
                    if (currentWorker != null && currentWorker.IsCancelRequested())
                    {
                        break;
                    }
                }
            }
            catch (Exception x)
            {
                m_log.Fatal("Bad Disc XML parse: ", x);
            }

        }

        /// <summary>
        /// Gives the subfolder of the disc root that holds each clip type. These are the same
        /// "Clip" and "Sub" folder names that LookForMXFFiles scans. Any other ClipType value
        /// throws.
        /// </summary>
        public static string GetDirNameForClipType(OfflineClip.ClipType clipType)
        {
            if (clipType == OfflineClip.ClipType.FullRes)
            {
                return "Clip";
            }
            else if (clipType == OfflineClip.ClipType.Proxy)
            {
                return "Sub";
            }
            else
            {
                throw new ApplicationException("Unsupported clip type " + clipType);
            }
        }

        /// <summary>
        /// Builds the name that DealWithPossibleSubClip parses back. Example: ("C0001", 100, 250)
        /// gives "C0001-SubClip-100-250.MXF", which splits on '-' and '.' into five parts.
        /// </summary>
        public static string GetClipFileName(string clipFileNameNoExt,
                                             long startFrameIndex, long frameCount)
        {
            // Only the pair (0, 0) means the whole clip. A start of 0 with 50 frames still gives
            // "C0001-SubClip-0-50.MXF".
            if (startFrameIndex == 0 && frameCount == 0)
            {
                return GetClipFileName(clipFileNameNoExt);
            }
            else
            {
                string ret = string.Format("{0}-SubClip-{1}-{2}.MXF", 
                                           clipFileNameNoExt,
                                           startFrameIndex, frameCount);
                return ret;
            }
        }

        public static string GetClipFileName(string clipFileNameNoExt)
        {
            return string.Format("{0}.MXF", clipFileNameNoExt);
        }

        /// <summary>
        /// Every XML file in this parser is opened through this method. Setting XmlResolver to null
        /// means DTDs and external entities named in a file are not fetched while reading.
        /// </summary>
        private static XmlReader CreateXmlReader(Stream stream)
        {
            XmlTextReader textReader = new XmlTextReader(stream);
            textReader.XmlResolver = null;
            return textReader;
        }

        /// <summary>
        /// Collects clip and editlist elements at any depth of INDEX.XML. Both lists are kept local
        /// and handed to the disc only after the loop. Because of that, a cancel, or an IOException
        /// while reading, leaves the disc with nothing from this file.
        /// </summary>
        private void LoadIndexFile(Disc currentDisc)
        {
            try
            {
                string indexPath = Path.Combine(currentDisc.RootPath, "INDEX.XML");
                using (FileStream indexStream = new FileStream(
                    indexPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    WorkerBase currentWorker = (WorkerBase) Thread.GetData(Thread.GetNamedDataSlot("CurrentWorker"));
                    IList clips = new ArrayList();
                    IList editLists = new ArrayList();
                    XmlReader reader = CreateXmlReader(indexStream);
                    // Moves to the first node. The loop runs until EOF, and each branch either
                    // advances the reader itself or leaves readNext true.
                    reader.Read();
                    while (!reader.EOF)
                    {
                        bool readNext = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "clip")
                            {
                                Clip clip = ReadIndexFileClipElement(
                                    reader, currentDisc);
                                clips.Add(clip);
                                // The element readers stop on the first node after the element's
                                // descendants, which may already be the next sibling clip. Calling
                                // Read again here would pass over that node.
                                readNext = false;
                            }
                            else if (reader.Name == "editlist")
                            {
                                EditList editList = ReadIndexFileEditListElement(
                                    reader, currentDisc);
                                editLists.Add(editList);
                                readNext = false;
                            }
                        }
                        if (readNext)
                        {
                            reader.Read();
                        }
                        if (currentWorker != null && currentWorker.IsCancelRequested())
                        {
                            // A cancelled load discards everything read so far, but the empty
                            // lists are still added and the dictionary is still rebuilt below.
                            clips.Clear();
                            editLists.Clear();
                            break;
                        }
                    }
                    reader.Close();
                    ListUtil.AddList(currentDisc.Clips, clips);
                    ListUtil.AddList(currentDisc.EditLists, editLists);
                    // This has to happen before LoadMediaProFile, whose FindClipByUMID calls look
                    // up the clips just added.
                    currentDisc.RebuildUmidDictionary();
                }
            }
            catch (IOException x)
            {
                // thrown by FileStream constructor if it can't find a file
                // with the name INDEX.XML
                // ignore it.
            }
        }

        /// <summary>
        /// Only the editlistId is kept. Skip moves past the whole subtree, which is why the caller
        /// sets readNext to false.
        /// </summary>
        private EditList ReadIndexFileEditListElement(XmlReader reader,
                                                      Disc currentDisc)
        {
            EditList editList = new EditList(currentDisc);
            editList.Name = reader.GetAttribute("editlistId");

            // we don't handle the contents of these.
            reader.Skip();
            return editList;
        }

        /// <summary>
        /// Sets two fields from one fps string: the rate comes from the table and the frame type
        /// from the last character. Interlaced labels store the frame rate, not the field rate, so
        /// "50i" gives 25.0 and "59.94i" gives the same rate as "29.97p". Any other string,
        /// including null from a missing attribute, reaches default and throws
        /// ApplicationException.
        /// </summary>
        private void ParseFrameRateAndFrameType(Clip currentClip,
                                                string fpsType)
        {
            switch (fpsType)
            {
                case "50p":
                    currentClip.FrameRate = 50.0;
                    break;
                case "50i":
                    currentClip.FrameRate = 25.0;
                    break;
                case "59.94i":
                    currentClip.FrameRate = 29.97002997002997;
                    break;
                case "23.98p":
                    currentClip.FrameRate = 23.976023976023978;
                    break;
                case "59.94p":
                    currentClip.FrameRate = 59.94005994005994;
                    break;
                case "25p":
                    currentClip.FrameRate = 25.0;
                    break;
                case "29.97p":
                    currentClip.FrameRate = 29.97002997002997;
                    break;
                default:
                    throw new ApplicationException(
                        "Unexpected fps " + fpsType + 
                        " for clip " + currentClip.Name);
            }
            // Example: for "23.98p" the last character is "p", so the clip is Progressive. For
            // "50i" it is "i", so the clip is Interlaced.
            string fpsIndicator = fpsType.Substring(fpsType.Length - 1);
            if (fpsIndicator == "i")
            {
                currentClip.FrameType = FrameType.Interlaced;
            }
            else if (fpsIndicator == "p")
            {
                currentClip.FrameType = FrameType.Progressive;
            }
            else
            {
                throw new ApplicationException(
                    "Unexpected frame type indicator " + fpsIndicator +
                    " for clip " + currentClip.Name);
            }
        }

        /// <summary>
        /// Reads one INDEX.XML clip element: its attributes first, then its descendant elements.
        /// The reader is left on the first node after those descendants, which is the clip's end
        /// tag or the next sibling.
        /// </summary>
        private Clip ReadIndexFileClipElement(XmlReader reader,
                                              Disc currentDisc)
        {
            Clip clip = new Clip(currentDisc);
            clip.Name = reader.GetAttribute("clipId");
            // The umid attribute in INDEX.XML is stored with XDCAM_UMID_LABEL_PREFIX put in front
            // of it. The UMIDs from MEDIAPRO.XML and from the file host are used as they are.
            string umid = XDCAM_UMID_LABEL_PREFIX + reader.GetAttribute("umid");
            clip.UMID = new UMID(umid);
            string fpsType = reader.GetAttribute("fps");
            ParseFrameRateAndFrameType(clip, fpsType);
            clip.AspectRatio = reader.GetAttribute("aspectRatio");
            string durString = reader.GetAttribute("dur");
            try
            {
                // Only a FormatException is handled here. It is logged at Info and leaves
                // FrameCount unchanged; other parse failures propagate up to ParseDisc.
                clip.FrameCount = long.Parse(durString);
            }
            catch (FormatException x)
            {
                m_log.Info("Bad dur attribute " + durString +
                          " on clip " + clip.Name, x);
            }
            // Depends on FrameRate, which ParseFrameRateAndFrameType set a few lines earlier.
            clip.DurationInNanos = SfNano.FramesToTime(clip.FrameCount,
                                                    clip.FrameRate);
            // The loop runs only while the reader is deeper than the clip element, which keeps it
            // inside this clip.
            int clipDepth = reader.Depth;
            while (reader.Read() && reader.Depth > clipDepth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "audio")
                    {
                        // Each audio element adds one channel; there is no channel attribute read
                        // here.
                        clip.AudioChannelCount++;
                    }
                    else if (reader.Name == "video")
                    {
                        clip.VideoType = reader.GetAttribute("type");
                    }
                    else if (reader.Name == "subStream")
                    {
                        // The subStream UMID gets the same prefix as the clip UMID and becomes the
                        // proxy's UMID.
                        string subStreamUMID = XDCAM_UMID_LABEL_PREFIX +
                            reader.GetAttribute("umid");
                        clip.ProxyUMID = new UMID(subStreamUMID);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
            return clip;
        }

        /// <summary>
        /// Handles one MEDIAPRO.XML Material element. Only type "MXF" is read; the others are
        /// skipped and give null. An MXF entry whose UMID is already known updates that clip in
        /// place and also returns null. A new clip object is returned only when the UMID is
        /// unknown, so the caller adds each clip once.
        /// </summary>
        private Clip ReadMediaProMaterialElement(XmlReader reader, 
                                                 Disc currentDisc)
        {
            if (reader.GetAttribute("type") == "MXF")
            {
                bool clipIsNew = false;
                // No prefix is added here, unlike in ReadIndexFileClipElement, so a match depends
                // on the UMID strings in the two files having the same form.
                UMID umid = new UMID(reader.GetAttribute("umid"));
                Clip clip = currentDisc.FindClipByUMID(umid);
                if (clip == null)
                {
                    clipIsNew = true;
                    clip = new Clip(currentDisc);
                    clip.UMID = umid;
                }
                string uri = reader.GetAttribute("uri");
                // The lengths are the character counts of the prefixes, and the match ignores
                // case. Example: "./Clip/C0001.MXF" takes Substring(7) = "C0001.MXF", which gives
                // the Name "C0001" and the ProxyName "C0001S01". A uri with neither prefix leaves
                // both names unchanged.
                const string URI_FULL_PREFIX = "/Clip/";
                const int URI_FULL_PREFIX_LEN = 6;
                const string URI_LOCAL_PREFIX = "./Clip/";
                const int URI_LOCAL_PREFIX_LEN = 7;
                if (uri.StartsWith(URI_FULL_PREFIX, 
                                   StringComparison.InvariantCultureIgnoreCase))
                {
                    string name = Path.GetFileNameWithoutExtension(
                                        uri.Substring(URI_FULL_PREFIX_LEN));
                    clip.Name = name;
                    // The "S01" suffix ties the proxy to its clip; ExamineLocalMXFFile strips the
                    // same suffix to pair Sub files with orphan full-res clips.
                    clip.ProxyName = name + "S01";
                }
                else if (uri.StartsWith(URI_LOCAL_PREFIX, 
                                        StringComparison.InvariantCultureIgnoreCase))
                {
                    string name = Path.GetFileNameWithoutExtension(
                                        uri.Substring(URI_LOCAL_PREFIX_LEN));
                    clip.Name = name;
                    clip.ProxyName = name + "S01";
                }
                string fpsType = reader.GetAttribute("fps");
                ParseFrameRateAndFrameType(clip, fpsType);
                clip.AspectRatio = reader.GetAttribute("aspectRatio");
                string durString = reader.GetAttribute("dur");
                try
                {
                    clip.FrameCount = long.Parse(durString);
                }
                catch (FormatException x)
                {
                    m_log.Info("Bad dur attribute " + durString + 
                                " on clip " + clip.Name, x);
                }
                clip.DurationInNanos = SfNano.FramesToTime(clip.FrameCount,
                                                        clip.FrameRate);
                string chString = reader.GetAttribute("ch");
                try
                {
                    // This overwrites the count that ReadIndexFileClipElement built from audio
                    // elements.
                    clip.AudioChannelCount = int.Parse(chString);
                }
                catch (FormatException x)
                {
                    m_log.Info("Bad ch attribute " + chString +
                                " on clip " + clip.Name, x);
                }
                clip.VideoType = reader.GetAttribute("videoType");
                int materialDepth = reader.Depth;
                // Same depth-bounded walk as in the INDEX reader. Here only a Proxy child is read,
                // and its umid is stored without a prefix.
                while (reader.Read() && reader.Depth > materialDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Proxy")
                        {
                            string subStreamUMID = reader.GetAttribute("umid");
                            clip.ProxyUMID = new UMID(subStreamUMID);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                }
                // A clip found by UMID is already in currentDisc.Clips, so it falls through to
                // return null.
                if (clipIsNew)
                {
                    return clip;
                }
            }
            else
            {
                // Skip leaves the reader past the element, which the caller relies on by setting
                // readNext to false.
                reader.Skip();
            }
            return null;
        }

        /// <summary>
        /// Same loop shape, cancellation and error handling as LoadIndexFile, but only Material
        /// elements are handled, so editLists stays empty.
        /// </summary>
        private void LoadMediaProFile(Disc currentDisc)
        {
            string mediaProPath = Path.Combine(currentDisc.RootPath, "MEDIAPRO.XML");
            try
            {
                using (FileStream mediaProStream = new FileStream(
                    mediaProPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    WorkerBase currentWorker =  (WorkerBase) Thread.GetData(Thread.GetNamedDataSlot("CurrentWorker") );
                    IList clips = new ArrayList();
                    IList editLists = new ArrayList();
                    XmlReader reader = CreateXmlReader(mediaProStream);
                    reader.Read();
                    while (!reader.EOF)
                    {
                        bool readNext = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            if (reader.Name == "Material")
                            {
                                Clip clip = ReadMediaProMaterialElement(
                                    reader, currentDisc);
                                if (clip != null)
                                {
                                    clips.Add(clip);
                                }
                                readNext = false;
                            }
                        }
                        if (readNext)
                        {
                            reader.Read();
                        }
                        if (currentWorker != null && currentWorker.IsCancelRequested())
                        {
                            clips.Clear();
                            editLists.Clear();
                            break;
                        }
                    }
                    reader.Close();
                    ListUtil.AddList(currentDisc.Clips, clips);
                    ListUtil.AddList(currentDisc.EditLists, editLists);
                    // This also has to be done for Clips. FindClipByUMID depends on the
                    // UMIDs being in the dictionary.
                    currentDisc.RebuildUmidDictionary();
                }
            }
            catch (IOException x)
            {
                // thrown by FileStream constructor if it can't find a file
                // with the name MEDIAPRO.XML
                // ignore it.
            }
        }

        /// <summary>
        /// Put in front of every umid read from INDEX.XML, both for clip and for subStream
        /// elements.
        /// </summary>
        static string XDCAM_UMID_LABEL_PREFIX = "060A2B34010101050101";

        /// <summary>
        /// Has no catch for a missing file: the FileStream exception reaches ParseDisc, which then
        /// returns null for the whole disc. Every node is visited with a plain Read, so these
        /// elements are found at any depth, and a later occurrence overwrites an earlier one.
        /// </summary>
        private void LoadDiscMetaFile(Disc currentDisc)
        {
            string discMetaPath =
                Path.Combine(currentDisc.RootPath, "DISCMETA.XML");
            using (FileStream discMetaStream = new FileStream(
                discMetaPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                XmlReader reader = CreateXmlReader(discMetaStream);
                reader.Read();
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "ProavIdRef")
                        {
                            currentDisc.ID = reader.GetAttribute("value");
                        }
                        else if (reader.Name == "UserDiscId")
                        {
                            currentDisc.UserDiscID = reader.GetAttribute("value");
                        }
                        else if (reader.Name == "MainTitle")
                        {
                            currentDisc.MainTitle = reader.GetAttribute("usAscii");
                        }
                    }
                    reader.Read();
                }
                reader.Close();
            }
        }

        /// <summary>
        /// Recognises names made by GetClipFileName. Example: "C0001-SubClip-100-250.MXF" splits on
        /// '-' and '.' into ["C0001","SubClip","100","250","MXF"], which gives ClipName "C0001",
        /// StartFrameIndex 100 and FrameCount 250. Any other part count, a non-numeric or
        /// overflowing number, or a wrong second or fifth part gives false, and the caller then
        /// treats the file as a new clip.
        /// </summary>
        private bool DealWithPossibleSubClip(string fileName, Disc currentDisc)
        {
            fileName = Path.GetFileName(fileName);
            try
            {
                // see also OfflineClip.GetClipFileNameNoExtension()
                string[] splitFileName = fileName.Split(new char[] { '-', '.' });
                // Both text parts are compared without regard to case, so "subclip" and ".mxf"
                // also match.
                if (splitFileName.Length == 5 &&
                   string.Compare(splitFileName[1], "SubClip", true) == 0 &&
                   string.Compare(splitFileName[4], "MXF", true) == 0)
                {
                    // we now know that this really is a subclip.
                    SubClip subClip = new SubClip(currentDisc);
                    subClip.StartFrameIndex = 0;
                    subClip.FrameCount = 0;
                    subClip.ClipName = splitFileName[0];
                    subClip.StartFrameIndex = long.Parse(splitFileName[2]);
                    subClip.FrameCount = long.Parse(splitFileName[3]);
                    // The subclip is added only after both numbers have parsed, so a failed parse
                    // adds nothing.
                    currentDisc.SubClips.Add(subClip);
                    // we've dealt with it.
                    return true;
                }
            }
            catch (FormatException)
            {
                // don't care, just move on to the next naming scheme
            }
            catch (OverflowException)
            {
                // don't care, just move on to the next naming scheme
            }

            return false;
        }

        /// <summary>
        /// Returns a readable stream of the clip's non-real-time XML, kept in a cache file beside
        /// the MXF. Example: ".../Clip/C0001.MXF" uses ".../Clip/C0001M01.XML". The caller owns the
        /// returned stream and disposes it. When the host returns no content, ApplicationException
        /// is thrown, and callers use it to mean the file has no embedded XML.
        /// </summary>
        private Stream ExtractEmbeddedXMLToNonRealTimeMetaFile(string mxfFilePath)
        {
            string dirPath = Path.GetDirectoryName(mxfFilePath);
            string clipFileNameNoExt = Path.GetFileNameWithoutExtension(mxfFilePath);
            string metaFilePath =
                Path.Combine(dirPath, clipFileNameNoExt + "M01.XML");
            FileInfo mxfFileInfo = new FileInfo(mxfFilePath);
            FileInfo metaFileInfo = new FileInfo(metaFilePath);
            // The file is extracted again when the cache file is missing or when the MXF is not
            // older than it. Equal write times also count, so a cache file stamped with the same
            // time is rewritten.
            if (!metaFileInfo.Exists ||
                DateTime.Compare(mxfFileInfo.LastWriteTimeUtc,
                                          metaFileInfo.LastWriteTimeUtc) >= 0)
            {
                // extract it out anew.
                // get the embedded XML
                IntPtr cContent = IntPtr.Zero;
                int cContentSize = 0;
                m_fileIOHost.GetEmbeddedXML(mxfFilePath, out cContent,
                                    out cContentSize);
                // The content is used only if the pointer is non-zero and the size is positive; a
                // zero size counts as having no data.
                if (cContent != IntPtr.Zero && cContentSize > 0)
                {
                    // Setting the length makes GetBuffer return at least cContentSize bytes to
                    // copy into. The Position stays at 0, so the caller reads the returned stream
                    // from the start.
                    MemoryStream buffer = new MemoryStream(cContentSize);
                    buffer.SetLength(cContentSize);
                    System.Runtime.InteropServices.Marshal.Copy(cContent, buffer.GetBuffer(), 0, cContentSize);
                    // The host's buffer is released with FreeCoTaskMem right after the copy, so
                    // this method takes ownership of it. The pointer is then zeroed.
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(cContent);
                    cContent = IntPtr.Zero;

                    using (FileStream fileStream = new FileStream(metaFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        // FileMode.Create replaces any older cache file, so the next call can open
                        // it directly unless the MXF changes.
                        fileStream.Write(buffer.GetBuffer(), 0, Convert.ToInt32(buffer.Length));
                    }

                    return buffer;
                }
                else
                {
                    throw new ApplicationException("No embedded XML data");
                }
            }
            else
            {
                // use the existing file.
                return new FileStream(metaFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
        }

        /// <summary>
        /// Reconciles one MXF file with the clips already on the disc. A file whose path already
        /// belongs to a clip is left alone. Without a UMID, the file is only logged. A known UMID
        /// at a new path renames the existing clip or its proxy. An unknown UMID becomes a subclip
        /// if the name fits the subclip pattern, and otherwise becomes a new clip marked IsOrphan.
        /// </summary>
        private void ExamineLocalMXFFile(OfflineClip.ClipType clipType, string filePath, 
                                         Disc currentDisc)
        {
            Clip existingClip = currentDisc.FindClipByFilePath(filePath);
            if (existingClip != null)
            {
                // we've already got a clip associated
                // with this file, nothing to do.
                return;
            }

            RawUmid rawUmid;
            bool success = m_fileIOHost.GetUMID(filePath, out rawUmid);
            // GetUMID returning false is the only case in which the file is ignored without an
            // exception.
            if (success)
            {
                // we need to convert it to an Vegas-style UMID.
                UMID umid = new UMID(rawUmid.umid);

                // OK, do we know about this clip already?
                existingClip = currentDisc.FindClipByUMID(umid);
                if (existingClip != null)
                {
                    // it's one we already know about.
                    // Is it a new file?
                    if (clipType == OfflineClip.ClipType.FullRes &&
                        string.Compare(filePath, existingClip.FullPath, true) == 0)
                    {
                        return;
                    }
                    else if (clipType == OfflineClip.ClipType.Proxy &&
                             string.Compare(filePath, existingClip.ProxyFullPath, true) == 0)
                    {
                        return;
                    }
                    else if (clipType == OfflineClip.ClipType.FullRes)
                    {
                        // I think this is the only way to detect an XFAVC expansion is to
                        // check to see if the name before expansion is different.
                        // it also gets a different name.
                        if (existingClip.OriginalNameOnDisc == null)
                        {
                            // Set only the first time, so after several renames OriginalNameOnDisc
                            // still holds the name from the disc metadata.
                            // LoadClipNonRealTimeMetaFile falls back to that name.
                            existingClip.OriginalNameOnDisc = existingClip.Name;
                        }
                        existingClip.Name = Path.GetFileNameWithoutExtension(filePath);
                        // If the file has no embedded XML, the ApplicationException thrown here
                        // reaches LookForMXFFiles and is logged there. The new Name set above is
                        // kept.
                        using (Stream metaStream =
                            ExtractEmbeddedXMLToNonRealTimeMetaFile(filePath))
                        {
                            // the stream itself is not used; extracting it
                            // brings the non-real time meta file on disk up to date.
                        }
                        return;
                    }
                    else if (clipType == OfflineClip.ClipType.Proxy)
                    {
                        // is it the XFAVC version of proxy?
                        // I think this is the only way to detect an XFAVC expansion is to
                        // check to see if the name before expansion is different.
                        // it also gets a different name.
                        if (existingClip.OriginalNameOnDisc == null)
                        {
                            existingClip.OriginalNameOnDisc = existingClip.Name;
                        }
                        existingClip.ProxyName = Path.GetFileNameWithoutExtension(filePath);
                        return;
                    }
                }
                else
                {

                    // it's a file name we don't know about.
                    // see if it's a subclip.
                    if (DealWithPossibleSubClip(filePath, currentDisc))
                    {
                        // subclip dealt with, we're done with this file.
                        return;
                    }

                    // brand new clip.
                    Clip clip = new Clip(currentDisc);
                    clip.IsOrphan = true;
                    // set stuff
                    string nameNoExt = Path.GetFileNameWithoutExtension(filePath);
                    // Do we need to make a Marker for this orphaned clip?
                    bool addMarker = false; 
                    if (clipType == OfflineClip.ClipType.FullRes)
                    {
                        clip.Name = nameNoExt;
                        clip.UMID = umid;
                        // The clip is added before its meta is parsed, so it stays on the disc
                        // even when the embedded XML is missing.
                        currentDisc.Clips.Add(clip);
                        try
                        {
                            using (Stream metaStream =
                                ExtractEmbeddedXMLToNonRealTimeMetaFile(filePath))
                            {
                                ParseNonRealTimeMetaStream(metaStream, clip);
                            }
                        }
                        catch (ApplicationException x)
                        {
                            // not really a big deal, we may just
                            // be dealing with a non-xdcam file
                            // wrapped in MXF.
                            addMarker = true;
                        }
                    }
                    else if (clipType == OfflineClip.ClipType.Proxy)
                    {
                        if (nameNoExt.EndsWith("S01", 
                                             StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Example: "C0001S01" becomes "C0001", which is the Name its full-res
                            // orphan was given.
                            nameNoExt = nameNoExt.Substring(0, nameNoExt.Length - 3);
                        }
                        // see if we already have an associated full-res clip
                        bool foundAssociatedClip = false;
                        foreach (Clip associatedClip in currentDisc.Clips)
                        {
                            // Only orphan clips are matched here by name. Clips from INDEX or
                            // MEDIAPRO are paired with their proxies by UMID instead, earlier in
                            // this method.
                            if (associatedClip.IsOrphan &&
                                string.Compare(associatedClip.Name, nameNoExt, true) == 0)
                            {
                                foundAssociatedClip = true;
                                associatedClip.ProxyUMID = umid;
                                break;
                            }
                        }
                        // With no full-res partner, the clip carries only a proxy UMID and is
                        // still added to the disc.
                        if (!foundAssociatedClip)
                        {
                            clip.Name = nameNoExt;
                            clip.ProxyUMID = umid;
                            currentDisc.Clips.Add(clip);
                            addMarker = true;
                        }
                    }
                    if (addMarker)
                    {
                        // make a single RecStart marker for these
                        // otherwise try-no-borders just uses the whole file.
                        Marker marker = new Marker(clip);
                        // Both the frame and the position are set here, because
                        // ParseNonRealTimeMetaStream, which normally turns frames into
                        // nanoseconds, is not run on this marker.
                        marker.Frame = 0;
                        marker.PositionInNanos = 0;
                        marker.Type = Marker.MarkerType.RecStart;
                        clip.Markers.Add(marker);
                    }
                }
            }
            else
            {
                m_log.Warn("Ignoring file during disc parse due to lack of umid: " + filePath);
            }
        }

        /// <summary>
        /// Full-res files are scanned before proxies. The proxy branch of ExamineLocalMXFFile can
        /// only attach to orphan full-res clips that already exist. Cancellation is checked before
        /// each file. An ApplicationException skips only that file, while other exceptions leave
        /// this method and end ParseMarkers.
        /// </summary>
        private void LookForMXFFiles(Disc currentDisc)
        {
            WorkerBase currentWorker = (WorkerBase) Thread.GetData(Thread.GetNamedDataSlot("CurrentWorker") );

            string clipDirPath = Path.Combine(currentDisc.RootPath, "Clip");
            if (Directory.Exists(clipDirPath))
            {
                // full-res clips
                string[] mxfFiles = Directory.GetFiles(clipDirPath, @"*.MXF");
                for (int i = 0; i < mxfFiles.Length; i++)
                {
                    if (currentWorker != null && currentWorker.IsCancelRequested())
                    {
                        break;
                    }
                    try
                    {
                        ExamineLocalMXFFile(OfflineClip.ClipType.FullRes, 
                                            mxfFiles[i], currentDisc);
                    }
                    catch (ApplicationException x)
                    {
                        m_log.Warn("mxf file ignored during disc parse " +
                                    "due to application exception: " + mxfFiles[i], x);
                    }
                }
            }
            // now the proxy clips.
            clipDirPath = Path.Combine(currentDisc.RootPath, "Sub");
            if (Directory.Exists(clipDirPath))
            {
                string[] mxfFiles = Directory.GetFiles(clipDirPath, @"*.MXF");
                for (int i = 0; i < mxfFiles.Length; i++)
                {
                    if (currentWorker != null && currentWorker.IsCancelRequested())
                    {
                        break;
                    }
                    try
                    {
                        ExamineLocalMXFFile(OfflineClip.ClipType.Proxy, 
                                            mxfFiles[i], currentDisc);
                    }
                    catch (ApplicationException x)
                    {
                        m_log.Warn("mxf file ignored during disc parse " +
                                    "due to application exception: " + mxfFiles[i], x);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the clip's M01.XML file under the disc's Clip folder. Example: Name "C0001" gives
        /// "&lt;root&gt;/Clip/C0001M01.XML". If that file is absent and the clip was renamed, the
        /// name from OriginalNameOnDisc is tried. If no file exists, the clip is left unchanged.
        /// </summary>
        private void LoadClipNonRealTimeMetaFile(Clip currentClip)
        {
            string metaFileName = string.Format("{0}M01.XML", currentClip.Name);
            string metaPath = Path.Combine(currentClip.Disc.RootPath, 
                                           Path.Combine("Clip", metaFileName));
            if (!File.Exists(metaPath))
            {
                if (currentClip.OriginalNameOnDisc != null)
                {
                    metaFileName = string.Format("{0}M01.XML",
                                                 currentClip.OriginalNameOnDisc);
                    metaPath = Path.Combine(currentClip.Disc.RootPath,
                                            Path.Combine("Clip", metaFileName));
                }
            }
            if (File.Exists(metaPath) == true)
            {
                using (FileStream metaStream = new FileStream(
                    metaPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    ParseNonRealTimeMetaStream(metaStream, currentClip);
                }
            }
        }

        /// <summary>
        /// Reads the VideoFormat subtree. Values found there overwrite the width, height, aspect
        /// ratio, codec and frame rate taken from the index files. A missing or non-numeric pixel
        /// count throws out of this method.
        /// </summary>
        private void ReadVideoFormatElement(XmlReader reader, Clip currentClip)
        {
            int videoFormatDepth = reader.Depth;
            while (reader.Read() && reader.Depth > videoFormatDepth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "VideoLayout")
                    {
                        currentClip.Width = int.Parse(reader.GetAttribute("pixel"));
                        currentClip.Height = int.Parse(reader.GetAttribute("numOfVerticalLine"));
                        currentClip.AspectRatio = reader.GetAttribute("aspectRatio");
                    }
                    else if (reader.Name == "VideoFrame")
                    {
                        currentClip.VideoType = reader.GetAttribute("videoCodec");
                        string fpsType = reader.GetAttribute("formatFps");
                        // Goes through the same fps table, so an unknown formatFps throws
                        // ApplicationException here.
                        ParseFrameRateAndFrameType(currentClip, fpsType);
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the clip's markers with the KlvPacket entries. Clearing first keeps markers
        /// from being doubled when a clip's meta is parsed more than once. A packet without
        /// lengthValue is not added. Positions in nanoseconds are filled in later, by
        /// ParseNonRealTimeMetaStream.
        /// </summary>
        private void ReadKlvPacketTableElement(XmlReader reader,
                                               Clip currentClip)
        {
            currentClip.Markers.Clear();
            int klvDepth = reader.Depth;
            while (reader.Read() && reader.Depth > klvDepth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "KlvPacket")
                    {
                        Marker newMarker = new Marker(currentClip);
                        newMarker.Key = reader.GetAttribute("key");
                        string lengthValue = reader.GetAttribute("lengthValue");
                        if (lengthValue != null)
                        {
                            // ASCII-HEX encoded: a length byte followed
                            // by the characters of the marker name.
                            StringBuilder sb = new StringBuilder(40);
                            // Example: "024142" gives a length of 2 from "02", then the pairs "41"
                            // and "42" give the characters 'A' and 'B', so the name is "AB". A
                            // name with no case below maps to Unknown.
                            string strLen = lengthValue.Substring(0, 2);
                            int len = int.Parse(strLen, System.Globalization.NumberStyles.HexNumber);
                            string markerString = lengthValue.Substring(2);
                            for (int i = 0; i < len; i++)
                            {
                                char c;
                                int charVal = int.Parse( markerString.Substring(i * 2, 2), 
                                         System.Globalization.NumberStyles.HexNumber);
                                c = Convert.ToChar(charVal);
                                sb.Append(c);
                            }
                            // The comparison is exact and case-sensitive, so the leading
                            // underscore and the case must match.
                            switch (sb.ToString())
                            {
                                case "_RecStart":
                                    newMarker.Type = Marker.MarkerType.RecStart;
                                    break;
                                case "_RecEnd":
                                    newMarker.Type = Marker.MarkerType.RecEnd;
                                    break;
                                case "_ShotMark1":
                                    newMarker.Type = Marker.MarkerType.ShotMark1;
                                    break;
                                case "_ShotMark2":
                                    newMarker.Type = Marker.MarkerType.ShotMark2;
                                    break;
                                case "_Flash":
                                    newMarker.Type = Marker.MarkerType.Flash;
                                    break;
                                case "_FilterChange":
                                    newMarker.Type = Marker.MarkerType.FilterChange;
                                    break;
                                case "_ShutterSpeedChange":
                                    newMarker.Type = Marker.MarkerType.ShutterSpeedChange;
                                    break;
                                case "_GainChange":
                                    newMarker.Type = Marker.MarkerType.GainChange;
                                    break;
                                case "_WhiteBalanceChange":
                                    newMarker.Type = Marker.MarkerType.WhiteBalanceChange;
                                    break;
                                case "_OverAudioLimiter":
                                    newMarker.Type = Marker.MarkerType.OverAudioLimiter;
                                    break;
                                default:
                                    newMarker.Type = Marker.MarkerType.Unknown;
                                    break;
                            }
                            newMarker.Status = reader.GetAttribute("status");
                            string frameCountString = reader.GetAttribute("frameCount");
                            try
                            {
                                // An unparsable frameCount is logged, and the marker is still
                                // added with its Frame unchanged.
                                newMarker.Frame =
                                    long.Parse(frameCountString);
                            }
                            catch (FormatException x)
                            {
                                m_log.Info("Bad value attribute " + frameCountString +
                                          " for frameCount element on clip " +
                                          currentClip.Name, x);
                            }
                            currentClip.Markers.Add(newMarker);
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the clip's start timecode from the LtcChange entry at frame 0 whose status is
        /// "increment". Other entries are ignored, and so is a value whose length is not 8. The
        /// ruler format depends on tcFps; for any tcFps other than 25, 30 or 24, StartTCString is
        /// set to empty and the ruler format is not changed. A missing frameCount attribute throws
        /// from long.Parse.
        /// </summary>
        private void ReadLtcChangeTableElement(XmlReader reader,
                                               Clip currentClip, string tcFps)
        {
            int timecodeTableDepth = reader.Depth;
            while (reader.Read() && reader.Depth > timecodeTableDepth)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "LtcChange")
                    {
                        long frameCount = long.Parse(
                            reader.GetAttribute("frameCount"));
                        string status = reader.GetAttribute("status");
                        if (frameCount == 0 &&
                            status == "increment")
                        {
                            string tcStr = reader.GetAttribute("value");
                            // The value is 8 hex digits in four pairs: frames, seconds, minutes,
                            // hours. The pairs are rebuilt as HH:MM:SS plus the frames. The frames
                            // pair is parsed as hex so that its flag bits are kept.
                            if (tcStr.Length == BEPackOfTimeCodeStr)
                            {
                                // Example: the value "45302010" gives "10" from index 6, "20" from
                                // index 4 and "30" from index 2, so the string starts as
                                // "10:20:30".
                                string startTCString = tcStr.Substring(6, 2) 
                                            + ":" + tcStr.Substring(4, 2) 
                                            + ":" + tcStr.Substring(2, 2);
                                byte firstByte = byte.Parse(tcStr.Substring(0, 2),
                                    System.Globalization.NumberStyles.HexNumber);

                                bool dropFrame = false;
                                // Continuing the example, firstByte 0x45 has the 0x40 bit set, so
                                // this is drop frame, the separator is ";", and 0x45 & 0x3f = 5
                                // gives "10:20:30;5".
                                if ((firstByte & DropByte) == DropByte)
                                {
                                    dropFrame = true;
                                    startTCString += ";";
                                }
                                else
                                {
                                    startTCString += ":";
                                }
                                // The masked value is printed in hex, so 0x12 is written as "12"
                                // and 0x09 as "9", with no leading zero.
                                startTCString += (firstByte & CountByte).ToString("X");

                                if (tcFps == "25")
                                {
                                    currentClip.TimecodeRulerFormat =
                                        RulerFormat.SmpteEBU;
                                }
                                else if (tcFps == "30")
                                {
                                    // The drop flag only matters for 30 fps timecode; 25 and 24
                                    // each map to one ruler format whatever the flag.
                                    if (dropFrame)
                                    {
                                        currentClip.TimecodeRulerFormat =
                                            RulerFormat.SmpteDrop;
                                    }
                                    else
                                    {
                                        currentClip.TimecodeRulerFormat =
                                            RulerFormat.SmpteNonDrop;
                                    }
                                }
                                else if (tcFps == "24")
                                {
                                    currentClip.TimecodeRulerFormat =
                                        RulerFormat.SmpteFilmSync;
                                }
                                else
                                {
                                    startTCString = string.Empty;
                                }

                                currentClip.StartTCString = startTCString;
                            }
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
            }
        }

        /// <summary>
        /// DropByte is the bit tested in the first byte to choose drop-frame timecode, and
        /// CountByte keeps the low six bits of that byte as the frame part. BEPackOfTimeCodeStr is
        /// the exact value length that ReadLtcChangeTableElement accepts.
        /// </summary>
        const int DropByte = 0x40;
        const int CountByte = 0x3f;
        const int BEPackOfTimeCodeStr = 8;

        /// <summary>
        /// Walks the whole M01 document and fills the clip from the elements it knows. Nanosecond
        /// values are computed only after the loop, because VideoFormat can change FrameRate after
        /// Duration or the markers were read. The reader is closed here, and the caller disposes
        /// the stream.
        /// </summary>
        private void ParseNonRealTimeMetaStream(Stream metaStream, Clip currentClip)
        {
            XmlReader reader = CreateXmlReader(metaStream);
            reader.Read();
            while (!reader.EOF)
            {
                bool readNext = true;
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "Duration")
                    {
                        // Only a FormatException is handled: it is logged and leaves FrameCount
                        // unchanged.
                        string durationString = reader.GetAttribute("value");
                        try
                        {
                            long duration = long.Parse(durationString);
                            currentClip.FrameCount = duration;
                        }
                        catch (FormatException x)
                        {
                            m_log.Info("Bad value attribute " + durationString +
                                      " for duration element on clip " +
                                      currentClip.Name, x);
                        }
                    }
                    else if (reader.Name == "CreationDate")
                    {
                        // we don't need any of this data at this time
                        // skip it.
                    }
                    else if (reader.Name == "KlvPacketTable")
                    {
                        // do marker stuff
                        ReadKlvPacketTableElement(reader, currentClip);
                        // The table reader ends on the first node after the table's subtree, so
                        // reading again would pass over it.
                        readNext = false;
                    }
                    else if (reader.Name == "VideoFormat")
                    {
                        ReadVideoFormatElement(reader, currentClip);
                    }
                    else if (reader.Name == "AudioFormat")
                    {
                        // A missing or non-numeric numOfChannel throws out of this method and so
                        // out of the clip's parse.
                        currentClip.AudioChannelCount = int.Parse(
                            reader.GetAttribute("numOfChannel"));
                    }
                    else if (reader.Name == "Title")
                    {
                        currentClip.Title = reader.GetAttribute("usAscii");
                    }
                    else if (reader.Name == "Description")
                    {
                        // ReadElementString consumes the element, including its end tag, and
                        // leaves the reader on the next node, hence readNext is false.
                        currentClip.Description = reader.ReadElementString();
                        readNext = false;
                    }
                    else if (reader.Name == "LtcChangeTable")
                    {
                        // tcFps is read from the table element itself before its children are
                        // walked, then passed down to choose the ruler format.
                        string tcFps = reader.GetAttribute("tcFps");
                        ReadLtcChangeTableElement(reader, currentClip, tcFps);
                        readNext = false;
                    }
                }
                if (readNext)
                {
                    reader.Read();
                }
            }

            // Recomputed with the final FrameCount and FrameRate, so this replaces any duration
            // set from INDEX.XML or MEDIAPRO.XML.
            currentClip.DurationInNanos = SfNano.FramesToTime(currentClip.FrameCount,
                                                           currentClip.FrameRate);
            
            foreach (Marker marker in currentClip.Markers)
            {
                // this can't be done until after we know the frame rate.
                marker.PositionInNanos = SfNano.FramesToTime(marker.Frame,
                                                          marker.Clip.FrameRate);
            }

            reader.Close();
        }
    }

    /// <summary>
    /// Background worker that runs DiscParser. Each public constructor sets either one disc root or
    /// a list of capture folders, and DoWork chooses the mode from whichever was set. Results are
    /// reported only through progress events that carry Disc objects.
    /// </summary>
    public class DiscParserWorker : Kernel.ProgManWorkerBase
    {
        private string m_discRootPath;
        private string[] m_captureFolders;
        private DiscParser m_discParser;
        private ParseDepth m_depth;
        private Kernel.ResourceFactory m_rf;

        /// <summary>
        /// Shared setup for both public constructors: the parser is given the controller's
        /// FileIOHost, which provides the MXF UMID and embedded-XML access.
        /// </summary>
        private DiscParserWorker(Controller controller, ParseDepth depth)
        {
            m_rf = Kernel.ResourceFactory.GetInstance();
            m_depth = depth;
            m_discParser = new DiscParser(controller.FileIOHost);
        }

        public DiscParserWorker(Controller controller, ParseDepth depth, string discRootPath)
            : this(controller, depth)
        {
            m_discRootPath = discRootPath;
        }

        public DiscParserWorker(Controller controller, ParseDepth depth, string[] captureFolders)
            : this(controller, depth)
        {
            m_captureFolders = captureFolders;
        }

        /// <summary>
        /// Flags, so the values can be combined. ParseSingleDisc tests only the Markers bit;
        /// ParseDisc runs whatever the depth is.
        /// </summary>
        [Flags]
        public enum ParseDepth
        {
            Disc = 0x1,
            Markers = 0x2
        }

        /// <summary>
        /// A cancel requested before the start returns WasCanceled at once. Otherwise capture
        /// folders are checked first, and a disc root is used only when no folder list was given.
        /// If neither is set, nothing is parsed.
        /// </summary>
        protected override WorkerCompleteEventArgs DoWork(object genericArg)
        {
            if (IsCancelRequested())
            {
                WorkerCompleteEventArgs ret = new WorkerCompleteEventArgs(false);
                ret.WasCanceled = true;
                return ret;
            }

            if (m_captureFolders != null)
            {
                // we're looking at a bunch of folders
                ParseAllCaptureFolders();
            }
            else if (m_discRootPath != null)
            {
                // we only care about a single disc folder
                Disc disc = ParseSingleDisc(m_discRootPath);
                // One event carries the parsed disc, which is null if ParseDisc failed.
                WorkerProgressEventArgs prog =
                    new WorkerProgressEventArgs(0, 1, 1, disc);
                DispatchProgressEvent(prog);
            }

            return new WorkerCompleteEventArgs(null);
        }

        /// <summary>
        /// Runs the first pass, then the marker pass only if the Markers flag is set and the disc
        /// parsed. A null disc is passed on to the caller's progress event as it is.
        /// </summary>
        private Disc ParseSingleDisc(string discRoot)
        {
            Disc disc = m_discParser.ParseDisc(discRoot);
            if (disc != null)
            {
                if ((m_depth & ParseDepth.Markers) != 0)
                {
                    m_discParser.ParseMarkers(disc);
                }
            }
            return disc;
        }

        /// <summary>
        /// Treats each immediate subfolder of each existing capture folder as a disc root; capture
        /// folders that do not exist are skipped. Every subfolder produces two events: one before
        /// parsing, with index j and no disc, and one after, with j + 1 and the result.
        /// </summary>
        private void ParseAllCaptureFolders()
        {
            for (int i = 0; i < m_captureFolders.Length; i++)
            {
                if (Directory.Exists(m_captureFolders[i]))
                {
                    string[] discDirectoryPaths = Directory.GetDirectories(m_captureFolders[i]);
                    for (int j = 0; j < discDirectoryPaths.Length; j++)
                    {
                        // The description comes from the resource factory, looked up by key with
                        // the folder path as an argument, and is used for both events of this
                        // folder.
                        string currentPath = m_rf.GetString("parsingLocalDiscDir", discDirectoryPaths[j]);
                        WorkerProgressEventArgs progress =
                            new WorkerProgressEventArgs(0, discDirectoryPaths.Length, j);
                        progress.Description = currentPath;
                        DispatchProgressEvent(progress);

                        Disc disc = ParseSingleDisc(discDirectoryPaths[j]);

                        // A fresh event object is made for the second report instead of reusing
                        // the first, and it adds the disc, which may be null.
                        progress = new WorkerProgressEventArgs(0, discDirectoryPaths.Length,
                                                j + 1, disc);
                        progress.Description = currentPath;
                        DispatchProgressEvent(progress);
                    }
                }
            }
        }
    }
}
