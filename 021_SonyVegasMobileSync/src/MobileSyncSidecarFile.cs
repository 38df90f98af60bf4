using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Sony.Vegas;

namespace Sony.Vegas.MobileSync {
    /// A helper class for the Mobile Sync plug-in export module.  This class 
    /// retrieves the start/end times of the export region, project last modified date, 
    /// a unique id for the export, and the (optional) thumbnail filename.  This class 
    /// can then write the information to a file.
    ///

    public class MobileSyncSidecarFile:IDisposable
    {

        private bool m_isInitialized; //is the sidecar file contents filled in?

        private String m_filename; //filename of sidecar xml
        private System.Guid m_fileUniqueId; //uuid of this file instance
        private bool m_entireProject; //true if we are exporting the entire project, false if exporting only loop region
        private long m_start; //project start (frames)
        private long m_end; //project end (frames)
        private long m_startNanos;  //project start (nanos)
        private long m_endNanos; //project end (nanos)
        private String m_startTimecodeString; //project start (hh:mm:ss:nnn)
        private String m_endTimecodeString; //project end (hh:mm:ss:nnn)
        private String m_parentProjectPath; //parent project full file path
        private DateTime m_lastModifiedDate; //date of last modification (ok if this is DateTime.MinValue for an Untitled project)
        /// <summary>
        /// Stays MinValue until a write finds the video file on disk.
        /// </summary>
        private DateTime m_videoLastModifiedDate; //date of last modification of video file
        private String m_thumbnailFilename; //(optional) thumbnail filename without path or extension
        private String m_videoFilename; //media file written.
        private String m_videoFileFullPath; //media file full path.
        private List<Marker> m_markerList; //list of markers

        public System.Guid FileUniqueId {
            get {
                return m_fileUniqueId;
            }
        }

        public bool EntireProject {
            get {
                return m_entireProject;
            }
        }

        public long StartFrame {
            get {
                return m_start;
            }
        }

        public long EndFrame {
            get {
                return m_end;
            }
        }

        public long StartNanos {
            get {
                return m_startNanos;
            }
        }

        public long EndNanos {
            get {
                return m_endNanos;
            }
        }

        public string StartTimecodeString {
            get {
                return m_startTimecodeString;
            }
        }

        public string EndTimecodeString {
            get {
                return m_endTimecodeString;
            }
        }


        public string ParentProjectPath {
            get {
                return m_parentProjectPath;
            }
        }

        public DateTime LastModifiedDate {
            get {
                return m_lastModifiedDate;
            }
        }

        public DateTime VideoFileLastModifiedDate {
            get {
                return m_videoLastModifiedDate;
            }
        }

        public string ThumbnailFilename {
            get {
                return m_thumbnailFilename;
            }
            set {
                m_thumbnailFilename = value;
            }
        }

        public string VideoFilename {
            get {
                return m_videoFilename;
            }
            set {
                m_videoFilename = value;
            }
        }

        public string VideoFileFullPath {
            get {
                return m_videoFileFullPath;
            }
            set {
                m_videoFileFullPath = value;
            }
        }

        public List<Marker> MarkerList {
            get {
                return m_markerList;
            }
        }

        /// Constructor for the MobileSyncSidecarFile class.
        /// Just sets up default values.
        /// <param name="mediaFileName">Filename of the media file to create a sidecar for</param>
        /// 
        public MobileSyncSidecarFile(String mediaFileName) {

            // The sidecar sits next to the media with its extension replaced. For example,
            // "clip.mp4" becomes "clip.xml".
            m_filename = Path.ChangeExtension(mediaFileName, "xml");
            m_isInitialized = false;
            m_markerList = new List<Marker>();

            //default to no media file written being recorded.
            m_videoLastModifiedDate = DateTime.MinValue;
        }

        /// Given a Vegas project instance, determine if the mobile sync project
        /// should contain the entire project, or just the region of the project
        /// that is looped.  Also, store the path to the source Vegas project in the 
        /// sidecar file.
        /// <param name="vegas">Instance of the Vegas to initialize the object from (typically passed from the Export function)</param>
        /// <param name="useLoopRegion">This boolean determines whether or not the export range should be the Loop Region, or should export the entire project</param>
        /// <param name="usePreviousLoopRegion">This boolean determines whether or not the export range should be taken from the passed in previousLoopRegion timecode parameters, or taken from the current project loop region.</param>
        /// <param name="previousLoopRegionStart">If usePreviousLoopRegion is true, this should be the start time of the loop region when the project was last saved.</param>
        /// <param name="previousLoopRegionEnd">If usePreviousLoopRegion is true, this should be the end time of the loop region when the project was last saved.</param>
        /// 
        public void initFromVegasInstance(
                Vegas vegas, 
                bool useLoopRegion, 
                bool usePreviousLoopRegion, 
                Timecode previousLoopRegionStart, 
                Timecode previousLoopRegionEnd) 
        {
            //not initialized yet.
            m_isInitialized = false;

            //clear out the existing list of markers (if any)
            m_markerList.Clear();

            //generate a new guid for the export
            m_fileUniqueId = System.Guid.NewGuid();

            //the project must be saved and unmodified.
            if ((vegas.Project.IsUntitled) || (vegas.Project.IsModified)) {
                // By this point the marker list is cleared and a new id is generated. The object
                // stays uninitialized, so both write methods throw until a later init succeeds.
                throw new System.ApplicationException(LocalizedStrings.Err_InvalidProjectState);
            }

            // Taking the previous loop region and the current loop region together is rejected
            // before any range field changes.
            if (usePreviousLoopRegion) {
                if (useLoopRegion) {
                    throw new System.ApplicationException(LocalizedStrings.Err_Sidecar_Write_Failed);
                }
            }

            //determine if we are trying to export the entire project, or just the loop region.
            if (usePreviousLoopRegion) {
                //Export the previous sidecar file loop region
                m_entireProject = false;
            } else {
                // A loop region is used only when its length is above zero. With a zero-length
                // loop, or with useLoopRegion false, the whole project is exported.
                if ((vegas.Transport.LoopRegionLength.FrameCount > 0) && (useLoopRegion)) {
                    //custom start/end loop points
                    m_entireProject = false;
                } else {
                    //no loop points, so must export entire project
                    m_entireProject = true;
                }
            }


            //store the full path of the parent project.
            m_parentProjectPath = vegas.Project.FilePath;

            //what frames to use for the project.
            m_start = 0;
            m_end = 0;
            m_startNanos = 0;
            m_endNanos = 0;

            //no thumbnail, and no recorded video file.
            m_thumbnailFilename = "";
            // These are reset on every init, so a thumbnail or video name has to be set through
            // the properties after initializing. VideoFileFullPath is not reset.
            m_videoFilename = "";

            if (m_entireProject)
            {
                //encompass the entire Vegas project
                m_start = 0;
                m_startNanos = 0;

                m_end = vegas.Project.Length.FrameCount;
                m_endNanos = vegas.Project.Length.Nanos;

            } else {

                // The previous loop bounds are used as given, with no check against the current
                // project length.
                if (usePreviousLoopRegion) {
                    m_start = previousLoopRegionStart.FrameCount;
                    m_startNanos = previousLoopRegionStart.Nanos;

                    m_end = previousLoopRegionEnd.FrameCount;
                    m_endNanos = previousLoopRegionEnd.Nanos;
                } else {
                    m_start = vegas.Transport.LoopRegionStart.FrameCount;
                    m_startNanos = vegas.Transport.LoopRegionStart.Nanos;

                    // End is start plus length, in frames and in nanos separately. For example, a
                    // loop starting at frame 100 with length 50 ends at frame 150.
                    m_end = vegas.Transport.LoopRegionStart.FrameCount + vegas.Transport.LoopRegionLength.FrameCount;
                    m_endNanos = vegas.Transport.LoopRegionStart.Nanos + vegas.Transport.LoopRegionLength.Nanos;
                }

            }

            //also, make a pretty timecode string for the start and end time.
            m_startTimecodeString = Timecode.FromNanos(m_startNanos).ToPositionString();
            // The display strings come from the nanos values, not the frame counts.
            m_endTimecodeString = Timecode.FromNanos(m_endNanos).ToPositionString();

            //also, need to push a last modified date for the project file into the sidecar file as well, so we can detect right away 
            //if the user edited the Vegas project after saving the sidecar file.
            if (vegas.Project.IsUntitled) {
                m_lastModifiedDate = DateTime.MinValue; //Untitled means DateTime must be DateTime.MinValue to indicate never saved.
            } else {
                // The saved project must still be on disk, because its write time is the reference
                // used to detect later edits.
                if (System.IO.File.Exists(vegas.Project.FilePath)) {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(vegas.Project.FilePath);
                    m_lastModifiedDate = fileInfo.LastWriteTime;
                } else {
                    throw new System.ApplicationException(String.Format(LocalizedStrings.Err_MissingProjectFile, vegas.Project.FilePath));
                }
            }

            //now, initialize the list of Marker objects in the sidecar based on the 
            //markers have been placed on the current project, within the sidecar start/end offset
            foreach (Sony.Vegas.Marker vegasMarker in vegas.Project.Markers)
            {
                long markerNanos = vegasMarker.Position.Nanos;
                String markerLabel = vegasMarker.Label;

                // Both bounds are inclusive, so a marker exactly on the end point is kept. Offsets
                // stay absolute project positions and are not made relative to the start.
                if ((markerNanos >= m_startNanos) && (markerNanos <= m_endNanos)) {
                    //marker fits within the sidecar ranges.
                    Marker m = new Marker(markerNanos, markerLabel);
                    m_markerList.Add(m);
                }
            }

            m_isInitialized = true;
        }


        /// Read the contents of an existing sidecar XML file into the MobileSyncSidecarFile object.
        /// 
        public void initFromExistingXmlDocument() {

            //mark as uninitialized
            m_isInitialized = false;

            try {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A document that contains a DTD is refused with an exception instead of being
                // processed. With no resolver, no external resources are fetched.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;

                XElement root;
                using (XmlReader reader = XmlReader.Create(m_filename, readerSettings)) {
                    root = XElement.Load(reader);
                }

                //parse UUID of sidecar file into a string, then to a Guid.
                String tempId;
                // A missing required element makes Element return null and Value throw. Bad Guid,
                // bool or number text throws too, and every case ends in the wrapper below.
                tempId = root.Element(MobileSyncSidecarFileKeys.FileUniqueId).Value;
                m_fileUniqueId = new System.Guid(tempId);

                m_entireProject = Boolean.Parse(root.Element(MobileSyncSidecarFileKeys.EntireProject).Value);
                m_start = Int64.Parse(root.Element(MobileSyncSidecarFileKeys.StartFrame).Value);
                m_end = Int64.Parse(root.Element(MobileSyncSidecarFileKeys.EndFrame).Value);
                m_startNanos = Int64.Parse(root.Element(MobileSyncSidecarFileKeys.StartNanos).Value);
                m_endNanos = Int64.Parse(root.Element(MobileSyncSidecarFileKeys.EndNanos).Value);
                m_parentProjectPath = root.Element(MobileSyncSidecarFileKeys.ParentProjectPath).Value;
                m_lastModifiedDate = FromEpochTimeInMilliseconds(Int64.Parse(root.Element(MobileSyncSidecarFileKeys.ProjectLastModifiedDateTime).Value));
                m_videoLastModifiedDate = FromEpochTimeInMilliseconds(Int64.Parse(root.Element(MobileSyncSidecarFileKeys.VideoFileLastModifiedDateTime).Value));
                m_thumbnailFilename = root.Element(MobileSyncSidecarFileKeys.ThumbnailFilename).Value;
                m_videoFilename = root.Element(MobileSyncSidecarFileKeys.VideoFilename).Value;
                // Only the two timecode strings are optional. Any failure reading either one
                // resets both to empty so they stay paired.
                try {
                    //older sidecars (sidecars written without this code) wouldn't have these elements available
                    //in the sidecar file, so we need to gracefully catch for that case, initializing them to the
                    //empty string if they aren't available in the sidecar file.
                    m_startTimecodeString = root.Element(MobileSyncSidecarFileKeys.StartTimecodeString).Value;
                    m_endTimecodeString = root.Element(MobileSyncSidecarFileKeys.EndTimecodeString).Value;
                } catch (Exception) {
                    m_startTimecodeString = "";
                    m_endTimecodeString = "";
                }


                //MarkerList might not exist at all if there aren't any selected markers.
                XElement markerList = root.Element(MobileSyncSidecarFileKeys.MarkerList);

                // The list is cleared only after every required field has parsed. An earlier
                // failure leaves the old markers alongside partly overwritten fields, with the
                // object marked uninitialized.
                m_markerList.Clear();

                if (markerList != null) {
                    IEnumerable<XElement> elements = markerList.Elements(MobileSyncSidecarFileKeys.Marker);
                    foreach (XElement element in elements) {
                        // A marker missing its offset or text attribute fails the whole read
                        // rather than being skipped.
                        long offset = long.Parse(element.Attribute(MobileSyncSidecarFileKeys.OffsetAttribute).Value);
                        String text = element.Attribute(MobileSyncSidecarFileKeys.TextAttribute).Value;
                        Marker new_m = new Marker(offset, text);
                        m_markerList.Add(new_m);
                    }
                }
            } catch (Exception e) {
                // The file name is added and the cause kept as the inner exception.
                // m_isInitialized stays false, so writes are refused afterward.
                throw new ApplicationException(String.Format(LocalizedStrings.Err_CouldNotParseSidecar, m_filename), e);
            }


            m_isInitialized = true;
        }

        /// Finalizer; calls Dispose.
        /// 
        ~MobileSyncSidecarFile() {
            Dispose();
        }

        /// See comment for ~MobileSyncSidecarFile.
        /// 
        public void Dispose() {
        }


        /// Convert the epochTimeInMilliseconds value to a DateTime, assumed UTC
        /// <param name="epochTimeInMilliseconds">Epoch timeto convert to UTC DateTime assumed value</param>
        /// <returns>DateTime object of the epoch converted to UTC</returns>
        /// 
        static public DateTime FromEpochTimeInMilliseconds(long epochTimeInMilliseconds) {
            System.DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            // The result is UTC kind. For example, 86,400,000 gives 1970-01-02 00:00 UTC.
            return epoch.AddMilliseconds(epochTimeInMilliseconds);
        }

        /// Convert a DateTime value to epoch time
        /// <param name="dateTime">DateTime object to convert to epoch</param>
        /// <returns>Milliseconds since 1970</returns>
        /// 
        static public long ToEpochTimeInMilliseconds(DateTime dateTime) {

            //python method:  calendar.timegm(datetime_object.utctimetuple())
            System.DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            //since Convert.ToInt64 rounds, by default.
            if (dateTime.Equals(DateTime.MinValue)) {
                //make sure date is always equal to min value to prevent
                //possible DST problems in comparisions later.
                dateTime = epoch;
            }

            // Convert.ToInt64 rounds the fractional milliseconds to the nearest whole value
            // instead of truncating them.
            return Convert.ToInt64((dateTime - epoch).TotalMilliseconds);
        }

        private void writeXML(XmlWriter writer, bool fullDocument) {

            //update the video file last modified date, if it exists.
            if (System.IO.File.Exists(VideoFileFullPath)) {
                System.IO.FileInfo fileInfo = new System.IO.FileInfo(VideoFileFullPath);
                m_videoLastModifiedDate = fileInfo.LastWriteTime;
            }

            //write the DateTime fields as epoch times to remove ambiguity about what timezone each DateTime used.
            long projectLastModifiedDateTimeValue = ToEpochTimeInMilliseconds(m_lastModifiedDate == DateTime.MinValue ? m_lastModifiedDate : m_lastModifiedDate.ToUniversalTime());
            long videoFileLastModifiedDateTimeValue = ToEpochTimeInMilliseconds(m_videoLastModifiedDate == DateTime.MinValue ? m_videoLastModifiedDate : m_videoLastModifiedDate.ToUniversalTime());

            // Only the file form gets an XML declaration. The string form is a bare element.
            if (fullDocument) {
                writer.WriteStartDocument();
            }

            writer.WriteStartElement(MobileSyncSidecarFileKeys.MobileSyncClip);

            writer.WriteElementString(MobileSyncSidecarFileKeys.FileUniqueId, m_fileUniqueId.ToString());
            // Convert.ToString writes "True" or "False", which Boolean.Parse reads back, since it
            // ignores case.
            writer.WriteElementString(MobileSyncSidecarFileKeys.EntireProject, Convert.ToString(m_entireProject));
            writer.WriteElementString(MobileSyncSidecarFileKeys.StartFrame, Convert.ToString(m_start));
            writer.WriteElementString(MobileSyncSidecarFileKeys.EndFrame, Convert.ToString(m_end));
            writer.WriteElementString(MobileSyncSidecarFileKeys.StartNanos, Convert.ToString(m_startNanos));
            writer.WriteElementString(MobileSyncSidecarFileKeys.EndNanos, Convert.ToString(m_endNanos));
            writer.WriteElementString(MobileSyncSidecarFileKeys.StartTimecodeString, m_startTimecodeString);
            writer.WriteElementString(MobileSyncSidecarFileKeys.EndTimecodeString, m_endTimecodeString);
            writer.WriteElementString(MobileSyncSidecarFileKeys.ParentProjectPath, m_parentProjectPath);
            writer.WriteElementString(MobileSyncSidecarFileKeys.ProjectLastModifiedDateTime, Convert.ToString(projectLastModifiedDateTimeValue));
            writer.WriteElementString(MobileSyncSidecarFileKeys.VideoFileLastModifiedDateTime, Convert.ToString(videoFileLastModifiedDateTimeValue));
            // A null thumbnail or video name is written as an empty element and reads back as an
            // empty string.
            writer.WriteElementString(MobileSyncSidecarFileKeys.ThumbnailFilename, m_thumbnailFilename);
            writer.WriteElementString(MobileSyncSidecarFileKeys.VideoFilename, m_videoFilename);

            //marker list

            writer.WriteStartElement(MobileSyncSidecarFileKeys.MarkerList);

            //add in any markers found on the parent .wfs project that are located within the selected range
            //for the mobile sync clip.
            foreach (Marker m in m_markerList) {
                writer.WriteStartElement(MobileSyncSidecarFileKeys.Marker);
                writer.WriteAttributeString(MobileSyncSidecarFileKeys.OffsetAttribute, Convert.ToString(m.offset));
                writer.WriteAttributeString(MobileSyncSidecarFileKeys.TextAttribute, m.text);
                writer.WriteEndElement();
            }
            writer.WriteEndElement(); //end of markerList

            writer.WriteEndElement(); //end of MobileSyncClip

            if (fullDocument) {
                writer.WriteEndDocument();
            }
        }


        /// Use this function to write a sidecar file from the properties that this class holds on
        /// its in-memory file.
        /// 
        public void WriteSidecarFile() {
            // Only a successful init sets m_isInitialized. A failed or never-run init makes this
            // throw before the file is created or truncated.
            if (!m_isInitialized) {
                throw new System.ApplicationException(LocalizedStrings.Err_InvalidProjectState);
            }

            //create a writer.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(m_filename)) {
                writeXML(writer, true);
            }
        }

        /// Use this function to write a sidecar, just the data portion, from the properties
        /// that this class holds on its in-memory file.
        /// <returns>The sidecar file data represented as an XML-formatted string</returns>
        /// 
        public string GetAsXMLString() {
            if (!m_isInitialized) {
                throw new System.ApplicationException(LocalizedStrings.Err_InvalidProjectState);
            }

            using (StringWriter stringWriter = new StringWriter()) {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                // Fragment conformance is needed because writeXML skips WriteStartDocument when
                // fullDocument is false.
                settings.ConformanceLevel = ConformanceLevel.Fragment;

                //create a writer into the StringWriter instance.
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(stringWriter, settings)) {
                    writeXML(writer, false);
                }
                // The string is read only after the inner writer is disposed, so all buffered
                // output has been flushed into it.
                return stringWriter.ToString();
            }
        }
    }//end of MobileSyncSidecarFile
}
