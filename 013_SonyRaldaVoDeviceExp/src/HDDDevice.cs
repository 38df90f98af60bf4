/*
 * Detects and lists camcorder recordings kept under HDVF (.M2T) or DVF (.AVI), each split into
 * subfolders. CanHandleMedia accepts media when any subfolder of either root holds a non-empty
 * file of the two types. GetMediaInformation builds at most one clip per subfolder. It makes the
 * clip from the first non-empty file whose name fits a pattern built from the subfolder's first
 * three characters, then recomputes the size over all matching non-empty files and attaches the
 * folder's IDX files. Imported status for .m2t clips is judged by a wildcard search of the capture
 * folder; other clips need an exact file match.
 */
using System;
using Sony.Vegas;
using Sony.RaldaVo.Kernel;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace Sony.RaldaVo.DeviceExp
{
    internal class HDDDevice : IDevice
    {
        /// <summary>
        /// "DVF\\" is also a substring of "HDVF\\", so the HDVF test in GetMediaInformation must
        /// stay ahead of the DVF test.
        /// </summary>
        private string[] rootDirectories = { "HDVF\\", "DVF\\" };
        private string[] fileIdentifiers = { "*.M2T" , "*.AVI" };

        public HDDDevice()
        { }
        #region IDevice メンバ

        /// <summary>
        /// Only the subfolders of each root are searched, never the root folders themselves; the
        /// first non-empty .M2T or .AVI returns true, and any exception gives false.
        /// </summary>
        public bool CanHandleMedia(string rootPath)
        {
            int i;
            string strRoot;
            string[] dirlist;
            int j;
            string[] filelist;
            System.IO.FileInfo info;

            try
            {
                for ( i = 0; i < rootDirectories.Length; i++ )
                {
                    strRoot = DevicePath.Combine(rootPath, rootDirectories[i] );

                     if ( DevicePath.DirectoryExists(strRoot) )
                    {
                        dirlist = DevicePath.GetDirectories(strRoot);

                        foreach (string dir in dirlist)
                        {
                            for (j = 0; j < fileIdentifiers.Length; j++)
                            {
                                filelist = DevicePath.GetFiles(dir, fileIdentifiers[j]);

                                foreach (string videofile in filelist)
                                {
                                    info = new System.IO.FileInfo(videofile);
                                    if (info.Length > 0)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception )
            {}

            return false;
        }

        public DeviceStorage GetMediaInformation(DeviceStorage storage)
        {
            ResourceFactory resource = ResourceFactory.GetInstance();

            storage.Name = System.String.Format(resource.GetString("deviceNameHDD"), storage.RootPath);
            // Same ID scheme as the other devices: the root path's string hash as eight hex
            // digits.
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");

            int i;
            string strRoot;
            string[] dirlist;
            string strDateDir;
            string strPattern;
            string[] filelist;
            string lastplayfile;
            DeviceClip clip;
            string timecode;
            int j;
            System.IO.FileInfo info;
            string[] filelist2;
            try 
            {
                for (i = 0; i < rootDirectories.Length; i++)
                {
                    strRoot = DevicePath.Combine(storage.RootPath, rootDirectories[i]);

                    if (DevicePath.DirectoryExists(strRoot))
                    {
                        dirlist = DevicePath.GetDirectories(strRoot);

                        foreach (string dir in dirlist)
                        {
                            // Takes the three characters after the root path, i.e. the start of
                            // the subfolder name when dir is strRoot followed by that name, e.g.
                            // "123" for "...\HDVF\123ABC". A name shorter than three characters
                            // throws, which ends the whole scan in the catch below.
                            strDateDir = dir.Substring(strRoot.Length, 3);
                            strPattern = null;

                            if (rootDirectories[i].Contains("HDVF\\"))
                            {
                                // Matches eight-character names whose fourth to sixth characters
                                // equal the folder prefix, e.g. "???123??.M2T" matches
                                // "ABC12301.M2T".
                                strPattern = System.String.Format("???{0}??.M2T", strDateDir);
                            }
                            else if (rootDirectories[i].Contains("DVF\\"))
                            {
                                strPattern = System.String.Format("???{0}??.AVI", strDateDir);
                            }
                            else
                            {
                                break;
                            }

                            // IDX files are matched by the folder prefix at the start of the name,
                            // e.g. "123*.IDX".
                            string strIdxPattern = System.String.Format("{0}*.IDX", strDateDir);

                            filelist = DevicePath.GetFiles(dir, strPattern);
                            filelist2 = DevicePath.GetFiles(dir, strIdxPattern);

                            Array.Sort(filelist2);
                            Array.Sort(filelist);
                            // Reset for each subfolder so a clip or timestamp from the previous
                            // folder is not extended.
                            lastplayfile = null;
                            clip = null;
                            timecode = null;

                            // Only the first non-empty file in sorted order becomes a clip; the
                            // break at the end of the body stops the loop after it.
                            for (int k = 0; k < filelist.Length; k++)
                            {
                                info = new FileInfo(filelist[k]);
                                if (0 >= info.Length)
                                {
                                    continue;
                                }

                                clip = new DeviceClip();

                                clip.FilePath = filelist[k];
                                clip.RecordTime = info.LastWriteTime;
                                clip.ID = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                                                        storage.ID, Path.GetFileNameWithoutExtension(filelist[k]),
                                                        clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                                                        clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);

                                timecode = Path.GetFileNameWithoutExtension(filelist[k]);
                                // Name is the first six characters of the file name, e.g. "ABC123"
                                // from "ABC12301".
                                clip.Name = timecode.Substring(0, 6);
                                clip.FileSize = info.Length;
                                // timecode is reused: it first held the file name and from here
                                // holds the timestamp, which the IDX naming below still reads
                                // after the loop.
                                timecode = String.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
                                                         clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                                                         clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);
                                clip.LocalFileName = timecode + clip.Name + Path.GetExtension(filelist[k]);
                                clip.LocalFilePath = DevicePath.Combine(storage.CapturePath, clip.LocalFileName);
                                clip.Status = DeviceClip.StatusFlags.OnDevice;
                                clip.AspectRatio = DeviceClip.AspectRatioEnum.Unknown;


                                clip.Status &= ~DeviceClip.StatusFlags.Imported;

                                if( ".m2t" == Path.GetExtension(clip.LocalFileName).ToLower() && DevicePath.DirectoryExists(storage.CapturePath) )
                                {
                                    // For .m2t the search pattern puts a wildcard before the
                                    // extension, e.g. "YYYYMMDD_hhmmssABC123*.m2t", so imported
                                    // copies with any suffix count. If the capture folder is
                                    // missing, the exact-path check in the else branch runs
                                    // instead.
                                    string strSearchFile = Path.GetFileNameWithoutExtension(clip.LocalFileName) + '*' + Path.GetExtension(clip.LocalFileName);
                                    string[] files = DevicePath.GetFiles(storage.CapturePath, strSearchFile );
                                    if (files.Length > 0)
                                    {
                                        clip.Status |= DeviceClip.StatusFlags.Imported;
                                    }
                                }
                                else
                                {
                                    if (DevicePath.FileExists(clip.LocalFilePath))
                                    {
                                        clip.Status |= DeviceClip.StatusFlags.Imported;
                                    }
                                }

                                storage.Add(clip);

                                // Here lastplayfile holds the clip's file path; it only signals
                                // below that a clip was built in this folder.
                                lastplayfile = filelist[k];
                                break;
                            }

                            // FileSize is rebuilt over every non-empty matching file, the first
                            // one included, e.g. sizes 0, 10 and 20 give 30, and the same files
                            // form the device file list.
                            if (null != lastplayfile && null != clip)
                            {
                                clip.FileSize = 0;
                                List<string> videoFilesOnDevice = new List<string>();

                                foreach( string videoFile in filelist )
                                {
                                    FileInfo fileInfo = new FileInfo(videoFile);
                                    if (0 >= fileInfo.Length)
                                        continue;
                                
                                    clip.FileSize += fileInfo.Length;
                                    videoFilesOnDevice.Add(videoFile);
                                }

                                clip.VideoFilesOnDevice = videoFilesOnDevice;
                            }

                            if (null != clip )
                            {
                                foreach (string idxfile in filelist2)
                                {
                                    FileInfo fileInfo = new FileInfo(idxfile);
                                    if (0 >= fileInfo.Length)
                                        continue;

                                    // IDX local names share the clip's timestamp and name prefix,
                                    // e.g. "YYYYMMDD_hhmmssABC123.IDX".
                                    clip.AddAuxFile(idxfile, timecode + clip.Name + Path.GetExtension(idxfile));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception )
            { }
            
            return storage;
        }

        #endregion
    }
}
