/*
 * Recognises an XDCAM EX card by a "bpav" folder under the root and builds its clip list from the
 * mediapro.xml index in that folder. GetMediaInformation names the storage and sets its ID, then
 * LoadMediaProFile walks the index with one XmlReader. That reader is handed to
 * ReadMediaProMaterialElement for each Material element, which leaves it past that element. Each
 * mp4 Component becomes a clip through AddDeviceClipInfo, which adds it to the storage at once;
 * the clip is then filled in with duration, frame rate, aspect ratio and audio channels. Xml
 * RelevantInfo entries become auxiliary files of the latest clip.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;


namespace Sony.RaldaVo.DeviceExp.XDCAMEX
{
    /// <summary>
    /// The XDCAM EX device class is used to handle XDCAM EX units.
    /// The root directory is "BPAV" and the clips are .MP4 files listed in the mediapro.xml index file.
    /// </summary>
    internal class XDCAMEXDevice : IDevice
    {

        #region Constants that are related to the file structure on XDCAM EX devices

        /// <summary>
        /// This is the name of the main index file which contain a list of all the clips on the card
        /// </summary>
        private const string IndexFileName = "mediapro.xml";

        /// <summary>
        /// This is the name of the directory where the media files are stored.
        /// </summary>
        private const string StreamDirectory = "clpr";

        /// <summary>
        /// This is the search criteria when we seek the media files.
        /// </summary>
        /// <remarks>
        /// The search will return all XDCAM EX clips including auxilliary files.
        /// </remarks>
        private const string StreamPattern = "*.mp4";

        /// <summary>
        /// This is the extension of the media files.
        /// </summary>
        private const string StreamExtension = ".mp4";

        #endregion

        #region IDevice interface implentation

        /// <summary>
        /// Candidate folder names, tried in order by GetBaseDirectory. The first existing one
        /// becomes the base for detection, for the index file and for clip uris.
        /// </summary>
        private string[] BasePaths = { "bpav" };

        /// <summary>
        /// Returns the XDCAM EX Base path that is valid for this device...
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        private string GetBaseDirectory(string rootPath)
        {
            // Stays null when no candidate folder exists, which CanHandleMedia reports as false.
            string BasePath = null;

            foreach (string path in BasePaths)
            {
                string TestPath = DevicePath.Combine(rootPath, path);
                if (DevicePath.DirectoryExists(TestPath))
                {
                    BasePath = TestPath;
                    break;
                }
            }

            return BasePath;
        }


        /// <summary>
        /// Return if the Devices con handle the media inside the file
        /// </summary>
        /// <param name="rootPath">drive letter</param>
        /// <returns>if devices can handle the media</returns>
        public bool CanHandleMedia(string rootPath)
        {
            string BasePath = GetBaseDirectory(rootPath);

            // Only the folder's presence is checked; the index file is not opened here.
            return (BasePath != null);
        }


        /// <summary>
        /// Builds one clip for a single media file and adds it to the storage before returning it,
        /// so callers set further properties on an object already in the list.
        /// </summary>
        private DeviceClip AddDeviceClipInfo(DeviceStorage storage, String file)
        {
            /* Get the file information */
            FileInfo fi = new FileInfo(file);

            DeviceClip currentClip = new DeviceClip();
            currentClip.FilePath = file;
            currentClip.VideoFilesOnDevice.Add(file);
            currentClip.RecordTime = fi.LastWriteTime;
            // The clip ID joins the storage ID, the file name and the last-write time as
            // yyyyMMdd_HHmmss, so storage.ID must be set before this runs.
            currentClip.ID = string.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                storage.ID, Path.GetFileNameWithoutExtension(file), currentClip.RecordTime.Year,
                currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second);
            currentClip.Name = Path.GetFileNameWithoutExtension(file);
            // FileInfo.Length throws FileNotFoundException for a missing file; on the index path,
            // LoadMediaProFile catches that IOException per Material.
            currentClip.FileSize = fi.Length;
            // The local name is the file name, an underscore, the last-write time as
            // yyyyMMdd_HHmmss and the original extension.
            currentClip.LocalFileName = string.Format("{0}_{1:D4}{2:D2}{3:D2}_{4:D2}{5:D2}{6:D2}{7}",
                    Path.GetFileNameWithoutExtension(file),
                    currentClip.RecordTime.Year, currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                    currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second,
                    Path.GetExtension(file));
            currentClip.LocalFilePath = DevicePath.Combine(storage.CapturePath, currentClip.LocalFileName);
            currentClip.Status = DeviceClip.StatusFlags.OnDevice;
            // 16:9 is only a starting value; ReadMediaProMaterialElement overwrites it from the
            // index.
            currentClip.AspectRatio = DeviceClip.AspectRatioEnum.AR16x9;

            // A file already at that exact local path marks the clip as imported.
            if (DevicePath.FileExists(currentClip.LocalFilePath))
            {
                currentClip.Status |= DeviceClip.StatusFlags.Imported;
            }

            storage.Add(currentClip);

            return currentClip;
        }

        #region Not used anymore by the product sine 4.0

        /// <summary>
        /// Builds clips without the index. Each .mp4 anywhere under the clpr folder becomes a clip
        /// with no duration, frame rate or auxiliary files, and its second info line is copied into
        /// the first.
        /// </summary>
        public DeviceStorage GetMediaInformation_old(DeviceStorage storage)
        {
            storage.Name = string.Format("XDCAM EX Device ({0})", storage.RootPath);
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");

            string BasePath = GetBaseDirectory(storage.RootPath);

            string[] files = DevicePath.GetFiles(DevicePath.Combine(BasePath, StreamDirectory), StreamPattern, SearchOption.AllDirectories);
            foreach (string file in files)
            {
                DeviceClip currentClip = AddDeviceClipInfo(storage, file);
                currentClip.InfoLine1 = currentClip.InfoLine2;
            }

            return storage;
        }

        /// <summary>
        /// Frame type stored in a clip's ExtraInfo under "FrameType", taken from the last character
        /// of the fps text.
        /// </summary>
        public enum FrameType
        {
            Interlaced,
            Progressive,
        };

        #endregion

        /// <summary>
        /// Get the clip information mainly for creating the UI in the UI Proj.
        /// </summary>
        /// <param name="storage"></param>
        /// <returns></returns>
        public DeviceStorage GetMediaInformation(DeviceStorage storage)
        {
            Sony.RaldaVo.Kernel.ResourceFactory factory = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
            storage.Name = string.Format(factory.GetString("deviceNameXDCAMEX"), storage.RootPath);
            // Must be set before LoadMediaProFile, because every clip ID embeds it.
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");
            LoadMediaProFile(storage);

            return storage;
        }

        /// <summary>
        /// Load the information from the MediaPro XML files.
        /// </summary>
        /// <param name="storage">the storage device to load</param>
        private void LoadMediaProFile(DeviceStorage storage)
        {
            string BasePath = GetBaseDirectory(storage.RootPath);

            // Use a xml stream to make sure no one else can modify the XML...
            string indexFile = DevicePath.Combine(BasePath, IndexFileName);
            try
            {
                // FileShare.Read lets other readers open the index but keeps writers out while it
                // is parsed.
                using (FileStream xmlstream = new FileStream(indexFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // DTDs are ignored and no resolver is set, so external entities named in the
                    // index are not fetched.
                    System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(xmlstream) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    xmlReader.Read();
                    // Walks every node. Only Material elements are handed off; every other node is
                    // stepped over with one Read.
                    while (!xmlReader.EOF)
                    {
                        bool doRead = true;
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            if (xmlReader.Name == "Material")
                            {
                                try
                                {
                                    // An IOException from one Material, such as a listed media
                                    // file that is missing, is reported through Debug.Assert, and
                                    // parsing continues. Other exceptions, including XmlException
                                    // and the ApplicationException from frame-rate parsing, leave
                                    // this method.
                                    ReadMediaProMaterialElement(xmlReader, storage, BasePath);
                                }
                                catch (IOException ioe)
                                {
                                    System.Diagnostics.Debug.Assert(false, ioe.Message);
                                }
                                // Without this, the extra Read would pass over the node the
                                // handler stopped on, which can be the next Material.
                                doRead = false; // xmlReader has already been moved to the next tag
                            }
                        }
                        if (doRead)
                        {
                            xmlReader.Read();
                        }
                    }
                    xmlReader.Close();
                }
            }
            catch (IOException ex)
            {
                System.Diagnostics.Debug.Assert(false, ex.Message);
            }
        }

        private void ReadMediaProMaterialElement(XmlReader reader, DeviceStorage storage, string baseDirectory)
        {
            // Only PD-EDL materials are read, and the comparison is case-sensitive. Any other type
            // is skipped as a whole.
            if (reader.GetAttribute("type") == "PD-EDL")
            {
                string umid = reader.GetAttribute("umid");
                string dur = reader.GetAttribute("dur");
                string fps = reader.GetAttribute("fps");
                string ar = reader.GetAttribute("aspectRatio");
                string audioch = reader.GetAttribute("ch");

                DeviceClip currentClip = null;
                // Children are read while the depth stays greater than the Material's. The loop
                // ends on the Material's end tag, or on the next sibling when the element is
                // empty.
                int currentDepth = reader.Depth;
                bool skipped = false;
                // After Skip the reader already sits on the next node, so the skipped flag keeps
                // the condition from reading again and losing that node.
                while ((skipped || reader.Read()) && reader.Depth > currentDepth)
                {
                    skipped = false;
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Component")
                        {
                            // Reset so that a RelevantInfo following a non-mp4 component is not
                            // attached to an earlier clip.
                            currentClip = null;
                            // Handle Clips
                            string uri = reader.GetAttribute("uri");
                            string type = reader.GetAttribute("type");
                            // The uri is joined to the bpav folder. Fps, dur, aspect ratio and
                            // channels come from the Material, so every mp4 component in one
                            // Material shares them.
                            if (type.ToLower() == "mp4")
                            {
                                string file = DevicePath.Combine(baseDirectory, uri);
                                DeviceClip clip = AddDeviceClipInfo(storage, file);
                                currentClip = clip;
                                // Throws ApplicationException for an fps value it does not list,
                                // before any duration is set.
                                ParseFrameRateAndFrameType(clip, fps);
                                double rate = (double)clip.ExtraInfo["FrameRate"];
                                // Dur is treated as a frame count. For example, dur 1500 at 25p
                                // gives 1500 * 1000 / 25 = 60000 ms, and at 29.97p it gives 50050
                                // ms. A non-numeric dur leaves Duration unset.
                                try
                                {
                                    // Calculate the milliseconds length
                                    clip.Duration = (uint)((long.Parse(dur) * 1000) / rate);
                                }
                                catch (FormatException)
                                {
                                }

                                // Any ratio other than these two exact strings, including a
                                // missing attribute, gives Unknown.
                                switch (ar)
                                {
                                    case "16:9":
                                        clip.AspectRatio = DeviceClip.AspectRatioEnum.AR16x9;
                                        break;
                                    case "4:3":
                                        clip.AspectRatio = DeviceClip.AspectRatioEnum.AR4x3;
                                        break;
                                    default:
                                        clip.AspectRatio = DeviceClip.AspectRatioEnum.Unknown;
                                        break;
                                }

                                try
                                {
                                    int channels = int.Parse(audioch);
                                    // Channel counts of two or fewer leave AudioStreams at the
                                    // clip's default, and unparsable values are ignored.
                                    if (channels > 2)
                                    {
                                        clip.AudioStreams = (uint)channels;
                                    }
                                }
                                catch (FormatException)
                                {
                                }
                            }
                        }
                        else if (reader.Name == "RelevantInfo")
                        {
                            string relUri = reader.GetAttribute("uri");
                            string relType = reader.GetAttribute("type");
                            // Only xml entries, compared case-insensitively, become auxiliary
                            // files; other RelevantInfo types are passed over.
                            if (relType.ToLower() == "xml")
                            {
                                string relFile = DevicePath.Combine(baseDirectory, relUri);
                                if (currentClip != null)
                                {
                                    string localFileNamePrefix = System.IO.Path.GetFileNameWithoutExtension(currentClip.LocalFileName);
                                    string relFileName = System.IO.Path.GetFileNameWithoutExtension(relFile);
                                    // The aux local name is the clip's local name without
                                    // extension, plus the last three characters of the related
                                    // file's name, plus its extension. Aux files therefore keep
                                    // the clip's timestamped prefix.
                                    string relFileSuffix = relFileName.Substring(relFileName.Length - 3);
                                    currentClip.AddAuxFile(relFile, localFileNamePrefix + relFileSuffix + System.IO.Path.GetExtension(relFile));
                                }
                            }
                        }
                        else
                        {
                            // Any other child element is skipped whole, including its descendants.
                            reader.Skip();
                            skipped = true;
                        }
                    }
                }
            }
            else
            {
                // Unknown type
                reader.Skip();
            }
        }

        /// <summary>
        /// Parse the XML string relating to frame rate and frame type from the device.
        /// </summary>
        /// <param name="currentClip">the device clip</param>
        /// <param name="fpsType">the xml string</param>
        private void ParseFrameRateAndFrameType(DeviceClip currentClip, string fpsType)
        {
            double rate;
            string fpsTypeManualEntry;
            XDCAMEXDevice.FrameType type;

            // Maps the index's fps text to frames per second by exact match. Interlaced values
            // give the frame rate, so "50i" gives 25.
            switch (fpsType)
            {
                case "50p":
                    rate = 50;
                    break;
                case "50i":
                    rate = 25;
                    break;
                case "59.94i":
                    // This is 30000/1001; the 23.98p and 59.94p cases use 24000/1001 and
                    // 60000/1001.
                    rate = 29.97002997002997;
                    break;
                case "23.98p":
                    rate = 23.976023976023978;
                    break;
                case "59.94p":
                    rate = 59.94005994005994;
                    break;
                case "25p":
                    rate = 25;
                    break;
                case "29.97p":
                    rate = 29.97002997002997;
                    break;
                default:
                    // This exception is not an IOException, so LoadMediaProFile does not catch it.
                    throw new System.ApplicationException("Unexpected fps " + fpsType + " for clip " + currentClip.Name);
            }
            // The frame type comes from the last character of the fps text: "i" means interlaced
            // and "p" means progressive.
            fpsTypeManualEntry = fpsType.Substring(fpsType.Length - 1);
            if (fpsTypeManualEntry == "i")
            {
                type = FrameType.Interlaced;
            }
            else if (fpsTypeManualEntry == "p")
            {
                type = FrameType.Progressive;
            }
            else
            {
                throw new System.ApplicationException("Unexpected frame type indicator " + fpsTypeManualEntry + " for clip " + currentClip.Name);
            }

            // Stored boxed, as a double and a FrameType; the caller reads FrameRate back with a
            // double cast.
            currentClip.ExtraInfo["FrameRate"] = rate;
            currentClip.ExtraInfo["FrameType"] = type;

        }
        #endregion
    }
}
