using System;
using System.IO;
using System.Text;
using System.Xml;


namespace Sony.RaldaVo.DeviceExp 
{
    /// <summary>
    /// The XAVC device class is used to handle XAVC replay units.
    /// There are 2 types of units. One where the XAVC root directory is XDROOT, and one where it is M4ROOT.
    /// The ext for XAVC is .MXF and for XAVC-S it is .MP4
    /// </summary>
    public class XAVCDevice : IDevice
    {
        #region Constants that are related to the file structure on XAVC devices

        /// <summary>
        /// This is the name of the main index file which contain a list of all the clips on the card
        /// </summary>
        private const string IndexFileName = "mediapro.xml";

        /// <summary>
        /// This is the name of the directory where the media files are stored.
        /// </summary>
        private const string StreamDirectory = "CLIP";

        /// <summary>
        /// This is the search criteria when we seek the media files.
        /// </summary>
        /// <remarks>
        /// The search will return all XAVC clips including auxilliary files.
        /// </remarks>
        private const string StreamPattern = "*.mxf"; 

        /// <summary>
        /// This is the extension of the media files.
        /// </summary>
        private const string StreamExtension = ".mxf";

        #endregion


        private const string XAVC_BasePath = "XDROOT";
        private const string XAVC_S_BasePath = "M4ROOT";
        private string[] BasePaths;


        #region CTORs/Init

        public XAVCDevice()
        {
            Init(false);
        }

        public XAVCDevice(Boolean fAllowOnly_XAVC_S)
        {
            Init(fAllowOnly_XAVC_S);
        }


        /// <summary>
        /// Base directories are tried in array order, so a card holding both XDROOT and M4ROOT is
        /// read as XAVC, not XAVC-S. Passing true limits detection to M4ROOT.
        /// </summary>
        private void Init(Boolean fLimitTo_XAVC_S)
        {
            if (fLimitTo_XAVC_S)
            {
                BasePaths = new string[] { XAVC_S_BasePath };
            }
            else
            {
                BasePaths = new string[] { XAVC_BasePath, XAVC_S_BasePath };
            }
        }

        #endregion

        /// <summary>
        /// Returns the XAVC Base path that is valid for this device...
        /// </summary>
        /// <param name="rootPath"></param>
        /// <returns></returns>
        private string GetBaseDirectory(string rootPath)
        {
            // Returns the first base directory that exists under the root, or null when none does.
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

            // Detection only checks that a base directory exists; the index file is not opened
            // here.
            return (BasePath != null);
        }

        /// <summary>
        /// Builds a clip for one card file, adds it to the storage and returns it for the caller to
        /// refine. Aspect ratio starts at 16:9, and the index reader overwrites it.
        /// </summary>
        private DeviceClip AddDeviceClipInfo(DeviceStorage storage, String file)
        {
            /* Get the file information */
            FileInfo fi = new FileInfo(file);

            DeviceClip currentClip = new DeviceClip();
            currentClip.FilePath = file;
            currentClip.VideoFilesOnDevice.Add(file);
            currentClip.RecordTime = fi.LastWriteTime;
            currentClip.ID = string.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                storage.ID, Path.GetFileNameWithoutExtension(file), currentClip.RecordTime.Year,
                currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second);
            currentClip.Name = Path.GetFileNameWithoutExtension(file);
            // A file listed in the index but absent on the card makes Length throw
            // FileNotFoundException, which is an IOException. Its size then becomes 0 instead of
            // aborting the scan.
            try 
            {
                currentClip.FileSize = fi.Length;
            }
            catch (IOException)
            {
                currentClip.FileSize = 0;
            }
            // Local name is the card name, the record time and the original extension. 'C0001.MXF'
            // gives 'C0001_yyyyMMdd_HHmmss.MXF'.
            currentClip.LocalFileName = string.Format("{0}_{1:D4}{2:D2}{3:D2}_{4:D2}{5:D2}{6:D2}{7}",
                    Path.GetFileNameWithoutExtension(file), 
                    currentClip.RecordTime.Year, currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                    currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second,
                    Path.GetExtension(file));
            currentClip.LocalFilePath = DevicePath.Combine(storage.CapturePath, currentClip.LocalFileName);
            currentClip.Status = DeviceClip.StatusFlags.OnDevice;
            currentClip.AspectRatio = DeviceClip.AspectRatioEnum.AR16x9;

            // Imported only when a local file with exactly this name exists in the capture folder.
            if (DevicePath.FileExists(currentClip.LocalFilePath))
            {
                currentClip.Status |= DeviceClip.StatusFlags.Imported;
            }

            storage.Add(currentClip);

            return currentClip;
        }

        #region Not used anymore by the product sine 4.0

        /// <summary>
        /// Scans CLIP and all its subfolders for .mxf files instead of reading the index, so no
        /// frame rate, duration or audio data is set.
        /// </summary>
        public DeviceStorage GetMediaInformation_old(DeviceStorage storage)
        {
            storage.Name = string.Format("XAVC Device ({0})", storage.RootPath);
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

            string BasePath = GetBaseDirectory(storage.RootPath);

            // We know the exact XAVC-S base path is included if the string saving it was quite specific.
            if (BasePath.Contains(XAVC_S_BasePath))
            {
                storage.Name = string.Format(factory.GetString("deviceNameXAVC_S"), storage.RootPath);
            }
            else
            {
                storage.Name = string.Format(factory.GetString("deviceNameXAVC"), storage.RootPath);
            }

            storage.ID = storage.RootPath.GetHashCode().ToString("X8");
            // Name and ID must be set before loading, because each clip ID embeds storage.ID.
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
                // FileShare.Read lets other readers open the index while it is parsed but refuses
                // writers.
                using (FileStream xmlstream = new FileStream(indexFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // DTDs are ignored and no resolver is set, so no external entity named in the
                    // index is fetched.
                    System.Xml.XmlReader xmlReader = new System.Xml.XmlTextReader(xmlstream) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    xmlReader.Read();
                    while (!xmlReader.EOF)
                    {
                        bool doRead = true;
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            if (xmlReader.Name == "Material")
                            {
                                // Only IOException is caught. The ApplicationException thrown for
                                // an unknown fps leaves this method and ends the whole load.
                                try
                                {
                                    ReadMediaProMaterialElement(xmlReader, storage, BasePath);
                                }
                                catch (IOException ioe)
                                {
                                    System.Diagnostics.Debug.Assert(false, ioe.Message);
                                }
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
            // The base directory decides the accepted clip type: mxf entries under XDROOT, mp4
            // entries under M4ROOT. A Material of any other type is skipped whole.
            Boolean fRead_XAVC_S_Clips = false;

            // Determine if we are looking at a  XAVC-S device, in which case we want to read the MP4 clips...
            if (baseDirectory.Contains(XAVC_S_BasePath))
            {
                fRead_XAVC_S_Clips = true;
            }

            // Read the XAVC clips (mxf format) - the XAVC-S clips are in mp4 format.
            if ((reader.GetAttribute("type").ToLower() == "mxf" && fRead_XAVC_S_Clips == false) ||
                (reader.GetAttribute("type").ToLower() == "mp4" && fRead_XAVC_S_Clips == true))
            {                
                string umid = reader.GetAttribute("umid");
                string dur = reader.GetAttribute("dur");
                string fps = reader.GetAttribute("fps");
                string ar = reader.GetAttribute("aspectRatio");
                string audioch = reader.GetAttribute("ch");

                DeviceClip currentClip = null;
                
                // Handle Clips
                string uri = reader.GetAttribute("uri");
                string type = reader.GetAttribute("type");

                if ((type.ToLower() == "mxf" && fRead_XAVC_S_Clips == false) || 
                    (type.ToLower() == "mp4" && fRead_XAVC_S_Clips == true))
                {
                    string file = DevicePath.Combine(baseDirectory, uri);
                    DeviceClip clip = AddDeviceClipInfo(storage, file);
                    currentClip = clip;
                    ParseFrameRateAndFrameType(clip, fps);
                    // ParseFrameRateAndFrameType stores the rate as a double; this cast holds only
                    // while that key keeps that type.
                    double rate = (double)clip.ExtraInfo["FrameRate"];
                    // dur is taken as frames. For example, 1500 frames at 25 fps give 1500 * 1000
                    // / 25 = 60000 ms, and 1800 frames at 30000/1001 fps give 60060 ms. A
                    // non-numeric dur leaves Duration unset.
                    try
                    {
                        // Calculate the milliseconds length
                        clip.Duration = (uint)((long.Parse(dur) * 1000) / rate);
                    }
                    catch (FormatException)
                    {
                    }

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

                    // Only counts above two are stored in AudioStreams; smaller or non-numeric
                    // values leave it at its default.
                    try
                    {
                        int channels = int.Parse(audioch);
                        if (channels > 2)
                        {
                            clip.AudioStreams = (uint)channels;
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }

                // Handle relevant Info
                int currentDepth = reader.Depth;
                // Children are read until the depth falls back to that of Material. This leaves
                // the reader past the element, which is why the caller does not read again.
                while (reader.Read() && reader.Depth > currentDepth)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "RelevantInfo")
                        {
                            string relUri = reader.GetAttribute("uri");
                            string relType = reader.GetAttribute("type");
                            // Only xml and bim companions are attached. Their uri starts at the
                            // card's base folder, which is replaced by '.' so it resolves against
                            // the base directory.
                            if (relType.ToLower() == "xml" || relType.ToLower() == "bim")
                            {
                                // Replace path for xml file from "/M4ROOT/CLIP/C0019.MP4.meta" to "./CLIP/C0019.MP4.meta"
                                if (relUri.StartsWith("/M4ROOT"))
                                {
                                    relUri = relUri.Replace("/M4ROOT", ".");
                                }
                                else if (relUri.StartsWith("/XDROOT"))
                                {
                                    relUri = relUri.Replace("/XDROOT", ".");
                                }

                                string relFile = DevicePath.Combine(baseDirectory, relUri);
                                if (currentClip != null)
                                {
                                    string localFileNamePrefix = System.IO.Path.GetFileNameWithoutExtension(currentClip.LocalFileName);
                                    string relFileName = System.IO.Path.GetFileNameWithoutExtension(relFile);
                                    // The companion keeps the last three characters of its own
                                    // name. 'C0019M01.XML' with prefix 'C0019_yyyyMMdd_HHmmss'
                                    // becomes 'C0019_yyyyMMdd_HHmmssM01.XML'.
                                    string relFileSuffix = relFileName.Substring(relFileName.Length - 3);
                                    currentClip.AddAuxFile(relFile, localFileNamePrefix + relFileSuffix + System.IO.Path.GetExtension(relFile));
                                }
                            }
                        }
                        else
                        {
                            // Any other child element is skipped together with its subtree.
                            reader.Skip();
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
            XAVCDevice.FrameType type;
                        
            // Interlaced values give the frame rate, not the field rate, so '50i' is 25 and
            // '59.94i' is 30000/1001, about 29.97. An unknown value throws ApplicationException.
            switch (fpsType)
            {
                case "50p":
                    rate = 50;
                    break;
                case "50i":
                    rate = 25;
                    break;
                case "60i":
                case "59.94i":
                    rate = 30000.0 / 1001.0;
                    break;
                case "24p":
                case "23.98p":
                    rate = 24000.0 / 1001.0; // 23.976
                    break;
                case "60p":
                case "59.94p":
                    rate = 60000.0 / 1001.0; // XAVC 60P format.
                    break;
                case "25p":
                    rate = 25.0; // XAVC 25P format.
                    break;
                case "30p":
                case "29.97p":
                    rate = 30000.0 / 1001.0; // XAVC 30P format.
                    break;
                default:
                    throw new System.ApplicationException("Unexpected fps " + fpsType + " for clip " + currentClip.Name);
            }
            // The last character selects the frame type; every accepted value ends in 'i' or 'p'.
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

            currentClip.ExtraInfo["FrameRate"] = rate;
            currentClip.ExtraInfo["FrameType"] = type;

        }
    }
}
