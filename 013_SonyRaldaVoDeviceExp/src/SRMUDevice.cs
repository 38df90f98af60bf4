/*
 * Recognises SRMU recording media by a VIDEO\HVR folder and turns its recordings into clips on a
 * DeviceStorage. CanHandleMedia only probes for one non-empty media file. GetMediaInformation
 * names the storage, lists the .M2T and .AVI files whose names fit a fixed pattern, sorts them,
 * and joins consecutive files that share their first seven characters into one clip. Each clip
 * gets a local capture name built from its last-write time, an imported flag taken from the
 * capture folder, and any matching .IDX file as an auxiliary file.
 */
using System;
using System.IO;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// The SRMU device class is used to handle SRMU recording units.
    /// The root directory is "VIDEO\HVR" and the available file extensions are .M2T, .AVI and .DV.
    /// </summary>
    class SRMUDevice : IDevice
    {
        #region IDevice Members

        private string rootDirectory = @"VIDEO\HVR\";
        /// <summary>
        /// Search patterns used only by CanHandleMedia; .DV files count toward detection, but
        /// GetMediaInformation never lists them as clips.
        /// </summary>
        private string[] fileIdentifiers = new string[] { "*.M2T", "*.AVI", "*.DV" };
        
        /// <summary>
        /// Returns true on the first matching file longer than zero bytes, so a folder holding only
        /// empty files yields false.
        /// </summary>
        public bool CanHandleMedia(string rootPath)
        {
            try
            {
                string testPath = DevicePath.Combine(rootPath, rootDirectory);
                if (DevicePath.DirectoryExists(testPath))
                {
                    for (int i = 0; i < fileIdentifiers.Length; i++)
                    {
                        string[] files = DevicePath.GetFiles(testPath, fileIdentifiers[i]);
                        foreach (string file in files)
                        {
                            FileInfo fi = new FileInfo(file);
                            if (fi.Length > 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while probing, such as an unreadable folder, is treated as media
                // this device cannot handle.
                return false;
            }

            return false;
        }

        public DeviceStorage GetMediaInformation(DeviceStorage storage)
        {
            Sony.RaldaVo.Kernel.ResourceFactory factory = Sony.RaldaVo.Kernel.ResourceFactory.GetInstance();
            storage.Name = string.Format(factory.GetString("deviceNameSRMU"), storage.RootPath);
            // The ID is the root path's hash code as eight hex digits. It is embedded in every
            // clip ID below, so it must be set before the scan.
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");

            try
            {
                string basePath = DevicePath.Combine(storage.RootPath, rootDirectory);
                if (DevicePath.DirectoryExists(basePath))
                {
                    // Only names fitting this pattern become clips. Their first seven characters
                    // serve as the clip key, both for joining segments and in local file names.
                    string[] m2tfiles = DevicePath.GetFiles(basePath, "??_????_????-??-??_??????.M2T");
                    string[] avifiles = DevicePath.GetFiles(basePath, "??_????_????-??-??_??????.AVI");
                    string[] files = new string[m2tfiles.Length + avifiles.Length];
                    m2tfiles.CopyTo(files, 0);
                    avifiles.CopyTo(files, m2tfiles.Length);
                    // Sorting puts files with the same seven-character key next to each other,
                    // which the segment loop below relies on.
                    Array.Sort(files);
                    // The index is advanced inside the body, both for skipped empty files and for
                    // segments absorbed into the current clip.
                    for (int i = 0; i < files.Length; )
                    {
                        FileInfo fi = new FileInfo(files[i]);
                        if (0 == fi.Length)
                        {
                            i++;
                            continue;
                        }
                        string localFileNameBase = null;
                        DeviceClip currentClip = new DeviceClip();
                        currentClip.FilePath = files[i];
                        currentClip.RecordTime = fi.LastWriteTime;
                        currentClip.ID = string.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                            storage.ID, Path.GetFileNameWithoutExtension(files[i]), currentClip.RecordTime.Year,
                            currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                            currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second);
                        currentClip.Name = Path.GetFileNameWithoutExtension(files[i]);
                        currentClip.FileSize = fi.Length;
                        localFileNameBase = string.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
                            currentClip.RecordTime.Year, currentClip.RecordTime.Month, currentClip.RecordTime.Day,
                            currentClip.RecordTime.Hour, currentClip.RecordTime.Minute, currentClip.RecordTime.Second);
                        // The local name is the record time as yyyyMMdd_HHmmss, then the
                        // seven-character key, then the original extension; segments joined into
                        // this clip share this one name.
                        currentClip.LocalFileName = localFileNameBase + currentClip.Name.Substring(0, 7) + Path.GetExtension(files[i]);
                        currentClip.LocalFilePath = DevicePath.Combine(storage.CapturePath, currentClip.LocalFileName);
                        currentClip.Status = DeviceClip.StatusFlags.OnDevice;
                        currentClip.AspectRatio = DeviceClip.AspectRatioEnum.Unknown;
                        currentClip.Status &= ~DeviceClip.StatusFlags.Imported;
                        // For .m2t clips, any .m2t file in the capture folder that starts with the
                        // local base name counts as imported, so numbered copies also match. Other
                        // types need the exact local path.
                        if ((".m2t" == Path.GetExtension(currentClip.LocalFileName).ToLower()) && DevicePath.DirectoryExists(storage.CapturePath))
                        {
                            string fileSearchPattern = Path.GetFileNameWithoutExtension(currentClip.LocalFileName) + '*' + Path.GetExtension(currentClip.LocalFileName);
                            string[] importedFiles = DevicePath.GetFiles(storage.CapturePath, fileSearchPattern);
                            if (importedFiles.Length > 0)
                            {
                                currentClip.Status |= DeviceClip.StatusFlags.Imported;
                            }
                        }
                        else if (DevicePath.FileExists(currentClip.LocalFilePath))
                        {
                            currentClip.Status |= DeviceClip.StatusFlags.Imported;
                        }
                        storage.Add(currentClip);
                        i++;
                        System.Collections.Generic.List<string> clipFiles = new System.Collections.Generic.List<string>();
                        clipFiles.Add(files[i - 1]); // Add the first file
                        // Segments are joined only when the extension text contains upper-case
                        // .M2T or .AVI.
                        if (Path.GetExtension(files[i - 1]).Contains(".M2T") || Path.GetExtension(files[i - 1]).Contains(".AVI"))
                        {
                            string clipId = currentClip.Name.Substring(0, 7);
                            // Consumes the following files that carry the same key. For example, a
                            // 200-byte first file with segments of 100 and 50 bytes gives FileSize
                            // 350. Empty segments are consumed but not added to the size or the
                            // file list.
                            for (int j = i; j < files.Length; j++)
                            {
                                string clipIdFromSegment = Path.GetFileNameWithoutExtension(files[j]).Substring(0, 7);
                                if (clipIdFromSegment != clipId)
                                {
                                    break;
                                }
                                else
                                {
                                    i++;
                                    FileInfo fileInfo = new FileInfo(files[j]);
                                    if (0 < fileInfo.Length)
                                    {
                                        currentClip.FileSize += fileInfo.Length;
                                        clipFiles.Add(files[j]);
                                    }
                                }
                            }
                        }
                        currentClip.VideoFilesOnDevice = clipFiles;
                        // Looks for an index file named exactly after the first segment with .IDX.
                        // A non-empty one is attached under the clip's time prefix and key,
                        // keeping its own extension.
                        string auxFilePattern = string.Format("{0}.IDX", currentClip.Name);
                        string[] auxFiles = DevicePath.GetFiles(basePath, auxFilePattern);
                        Array.Sort(auxFiles);
                        foreach (string auxFile in auxFiles)
                        {
                            FileInfo auxFileInfo = new FileInfo(auxFile);
                            if (0 < auxFileInfo.Length)
                            {
                                currentClip.AddAuxFile(auxFile, localFileNameBase + currentClip.Name.Substring(0, 7) + Path.GetExtension(auxFile));
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Exceptions inside the scan are swallowed, so the storage comes back with whatever
            // clips were added before the failure.
            return storage;
        }

        #endregion
    }
}
