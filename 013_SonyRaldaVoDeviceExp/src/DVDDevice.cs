/*
 * Detects and lists video on a disc-style folder layout. CanHandleMedia looks in VIDEO_TS and
 * DVD_RTAV for any non-empty .VOB, .VRO or .MPG file. GetMediaInformation names the storage and
 * scans VIDEO_TS first: it groups VTS_nn_m.VOB files by prefix into one clip each, attaching the
 * matching IFO files, and then adds each loose MPG file. It then reads the VR_MOVIE.VRO recording,
 * with its VR_MANGR.IFO, and any MPG files in DVD_RTAV. BuildClip creates and registers every clip
 * and hands back its timestamp through a ref argument, so aux file names must be built after the
 * BuildClip call for the same clip.
 */
using System;
using Sony.Vegas;
using Sony.RaldaVo.Kernel;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Sony.RaldaVo.DeviceExp
{
    internal class DVDDevice : IDevice
    {
        /// <summary>
        /// Searched in this order by CanHandleMedia; GetMediaInformation names the two folders
        /// directly instead of using this array.
        /// </summary>
        private string[] rootDirectories = { "VIDEO_TS\\", "DVD_RTAV\\" };
        private string[] fileIdentifiers = { "*.VOB", "*.VRO", "*.MPG" };

        public DVDDevice()
        { }

        #region IDevice メンバ

        /// <summary>
        /// Returns true at the first non-empty matching file in either folder; any exception during
        /// the scan gives false rather than propagating.
        /// </summary>
        public bool CanHandleMedia(string rootPath)
        {
            int i;
            string strRoot;
            int j;
            string[] filelist;
            System.IO.FileInfo info;

            try
            {
                for (i = 0; i < rootDirectories.Length; i++)
                {
                    strRoot = DevicePath.Combine(rootPath, rootDirectories[i]);

                    if (DevicePath.DirectoryExists(strRoot))
                    {
                        for (j = 0; j < fileIdentifiers.Length; j++)
                        {
                            filelist = DevicePath.GetFiles(strRoot, fileIdentifiers[j]);

                            foreach (string videofile in filelist)
                            {
                                info = new System.IO.FileInfo(videofile);
                                // Zero-length files do not count as media, so a folder holding
                                // only empty placeholders is rejected.
                                if (info.Length > 0)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            { }

            return false;
        }

        public DeviceStorage GetMediaInformation(DeviceStorage storage)
        {
            ResourceFactory resource = ResourceFactory.GetInstance();

            storage.Name = System.String.Format(resource.GetString("deviceNameDVD"), storage.RootPath);
            // The ID is the hash of the root path string as eight uppercase hex digits, e.g. a
            // hash of 255 gives "000000FF"; every clip ID starts with it.
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");

            string strRoot;
            string[] dirlist;
            string lastplayfile;
            string[] filelist;
            string strPattern;
            string[] filelist2;

            try
            {
                strRoot = DevicePath.Combine(storage.RootPath, "VIDEO_TS\\");
                // Holds the timestamp string of the clip built most recently, set through
                // BuildClip's ref argument, not a file path.
                lastplayfile = null;
                if (DevicePath.DirectoryExists(strRoot))
                {
                    filelist = DevicePath.GetFiles(strRoot, "VTS_??_?.VOB");
                    // Sorting keeps the files of one title set next to each other, e.g. VTS_01_0,
                    // VTS_01_1, VTS_01_2, VTS_02_0, which the grouping loop below depends on.
                    Array.Sort(filelist);
                    
                    DeviceClip clip;

                    // i is advanced inside the body: once for the file that starts a group and
                    // once for each following file the inner loop takes into that group.
                    for (int i=0; i<filelist.Length; )
                    {
                        System.IO.FileInfo info;

                        info = new FileInfo(filelist[i]);
                        if (0 > info.Length)
                        {
                            i++;
                            continue;
                        }

                        // The group key is the first six characters of the file name, e.g.
                        // "VTS_01" from "VTS_01_1".
                        string name = System.IO.Path.GetFileNameWithoutExtension( filelist[i] ).Substring(0, 6);
                        // The first file of each group becomes the clip's main file, and its size
                        // seeds FileSize.
                        clip = BuildClip(info, name, ref lastplayfile, storage);

                        i++;

                        List<string> filesOnDevice = new List<string>();

                        filesOnDevice.Add(filelist[i - 1]);
                        // Takes following files while their path contains the group key. i is
                        // raised before the empty-file check, so zero-length files are consumed
                        // but neither counted in the size nor listed.
                        for (int j = i; j < filelist.Length; j++)
                        {
                            if ( !filelist[j].Contains( name ) )
                                break;

                            i++;

                            info = new FileInfo(filelist[j]);
                            if (0 >= info.Length)
                                continue;

                            clip.FileSize += info.Length;
                            filesOnDevice.Add(filelist[j]);
                        }

                        clip.VideoFilesOnDevice = filesOnDevice;

                        // IFO files of the title set, e.g. VTS_01_0.IFO, get a local name of
                        // timestamp + key + extension, such as "YYYYMMDD_hhmmssVTS_01.IFO", using
                        // the timestamp BuildClip just stored.
                        strPattern = System.String.Format("{0}*.IFO", name);
                        filelist2 = DevicePath.GetFiles(strRoot, strPattern);
                        Array.Sort(filelist2);

                        foreach (string auxfile in filelist2)
                        {
                            info = new FileInfo(auxfile);
                            if (0 >= info.Length)
                                continue;

                            clip.AddAuxFile(auxfile, lastplayfile + clip.Name + Path.GetExtension(auxfile));
                        }

                    }

					// Each MPG file in VIDEO_TS becomes its own clip, named by its full file name
					// without extension.
					filelist = DevicePath.GetFiles(strRoot, "*.MPG");

					foreach (string mpgFile in filelist)
					{
						System.IO.FileInfo info = new FileInfo(mpgFile);

						if( 0 > info.Length)
							continue;

						BuildClip(info, System.IO.Path.GetFileNameWithoutExtension( mpgFile ), ref lastplayfile, storage);
					}
                }

                // DVD_RTAV is scanned on its own, whether or not VIDEO_TS existed.
                strRoot = DevicePath.Combine(storage.RootPath, "DVD_RTAV\\");
                if (DevicePath.DirectoryExists(strRoot))
                {
                    string vrofile = DevicePath.Resolve(strRoot + "VR_MOVIE.VRO");
                    if (DevicePath.FileExists(vrofile))
                    {
                        System.IO.FileInfo fileInfo = new FileInfo(vrofile);
                        if (0 < fileInfo.Length)
                        {
                            // The whole VR_MOVIE.VRO recording becomes one clip named "VR_MOVIE".
                            DeviceClip clip = BuildClip(fileInfo, System.IO.Path.GetFileNameWithoutExtension( vrofile ), ref lastplayfile, storage);

                            string vrifofile = DevicePath.Resolve(strRoot + "VR_MANGR.IFO");

                            if (DevicePath.FileExists(vrifofile))
                            {
                                fileInfo = new FileInfo(vrifofile);
                                if (0 < fileInfo.Length)
                                {
                                    // The manager IFO is attached only when it is non-empty, and
                                    // its local name shares the VRO clip's timestamp prefix.
                                    clip.AddAuxFile(vrifofile, lastplayfile + clip.Name + Path.GetExtension(vrifofile));
                                }
                            }

                        }
                    }
                    
                    // Each MPG file in DVD_RTAV becomes its own clip, as in VIDEO_TS.
                    filelist = DevicePath.GetFiles(strRoot, "*.MPG");

                    foreach (string mpgFile in filelist)
                    {
                        System.IO.FileInfo info = new FileInfo(mpgFile);

                        if (0 > info.Length)
                            continue;

                        BuildClip(info, System.IO.Path.GetFileNameWithoutExtension(mpgFile), ref lastplayfile, storage);
                    }
                }

            }
            catch (Exception)
            { }

            // An exception anywhere above ends the scan early; clips added before it stay in the
            // storage.
            return storage;
        }

        #endregion

        /// <summary>
        /// Builds one clip from a file, adds it to storage, and writes its timestamp string into
        /// sTime so the caller can name aux files to match.
        /// </summary>
        private DeviceClip BuildClip(System.IO.FileInfo info, string name, ref string sTime, DeviceStorage storage)
        {
            DeviceClip clip = new DeviceClip();

            clip.FilePath = info.FullName;
            clip.RecordTime = info.LastWriteTime;
            // ID is storage ID, file name and last-write time, e.g.
            // "000000FF_VTS_01_0_YYYYMMDD_hhmmss". It uses the real file name, not the name
            // argument.
            clip.ID = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                         storage.ID, Path.GetFileNameWithoutExtension(info.FullName),
                         clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                         clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);

            clip.Name = name;
            clip.FileSize = info.Length;
            string timecode = String.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
                     clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                     clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);
            // Local name joins timestamp, name and extension with no separator, e.g.
            // "YYYYMMDD_hhmmssVTS_01.VOB".
            clip.LocalFileName = timecode + name + Path.GetExtension(info.FullName);
            clip.LocalFilePath = DevicePath.Combine(storage.CapturePath, clip.LocalFileName);
            clip.Status = DeviceClip.StatusFlags.OnDevice;
            clip.AspectRatio = DeviceClip.AspectRatioEnum.Unknown;

            // The clip counts as imported when a file with that local name already exists in the
            // capture folder.
            if (DevicePath.FileExists(clip.LocalFilePath))
            {
                clip.Status |= DeviceClip.StatusFlags.Imported;
            }

            storage.Add(clip);

            sTime = timecode;

            return clip;
        }
    }
}
