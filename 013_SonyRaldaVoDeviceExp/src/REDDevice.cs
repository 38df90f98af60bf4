/*
 * Recognizes camera media made of *.RDM folders, each holding *.RDC clip folders with *.R3D
 * segment files. CanHandleMedia accepts the media when any clip folder has a non-empty R3D file.
 * GetMediaInformation makes one clip per clip folder. The lexically first R3D file is the main
 * file; the later segments and any .SfDecProp files are attached as aux files. Local names reuse
 * the text after the last underscore of each file under the main file's timestamp.
 */
using System;
using Sony.Vegas;
using Sony.RaldaVo.Kernel;
using System.IO;
using System.Windows;

namespace Sony.RaldaVo.DeviceExp
{
    internal class REDDevice : IDevice
    {
        /// <summary>
        /// Indices used here: 0 for top-level folders, 1 for clip folders, 2 for segment files and
        /// 4 for extra project files.
        /// </summary>
        private string[] redpatterns = { "*.RDM", "*.RDC", "*.R3D", "*.mov", "*.SfDecProp" };

        public REDDevice()
        { }

        #region IDevice メンバ

        /// <summary>
        /// Walks root, RDM folders, RDC folders and R3D files, and returns true at the first
        /// non-empty R3D; any exception gives false.
        /// </summary>
        public bool CanHandleMedia(string rootPath)
        {
            string[] dirlist1;
            string[] dirlist2;
            string[] filelist;
            System.IO.FileInfo info;

            try
            {
                dirlist1 = DevicePath.GetDirectories(rootPath, redpatterns[0]);

                foreach (string dir1 in dirlist1)
                {
                    dirlist2 = DevicePath.GetDirectories(dir1, redpatterns[1]);

                    foreach (string dir2 in dirlist2)
                    {
                        filelist = DevicePath.GetFiles(dir2, redpatterns[2]);

                        foreach (string redfile in filelist)
                        {
                            info = new System.IO.FileInfo(redfile);
                            if (info.Length > 0)
                            {
                                return true;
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

            storage.Name = System.String.Format(resource.GetString("deviceNameRED"), storage.RootPath);
            storage.ID = storage.RootPath.GetHashCode().ToString("X8");

            string[] dirlist1;
            string[] dirlist2;
            string[] filelist;
            DeviceClip clip;
            System.IO.FileInfo info;
            string sTime;
            int pos;
            try
            {
                dirlist1 = DevicePath.GetDirectories(storage.RootPath, redpatterns[0]);

                foreach (string dir1 in dirlist1)
                {
                    dirlist2 = DevicePath.GetDirectories(dir1, redpatterns[1]);

                    foreach (string dir2 in dirlist2)
                    {
                        filelist = DevicePath.GetFiles(dir2, redpatterns[2]);
                        
                        if( filelist.Length > 0 )
                        {
                            // Sorting makes the first segment the main file, and the rest attach
                            // in order.
                            Array.Sort(filelist);

                            clip = new DeviceClip();

                            info = new System.IO.FileInfo(filelist[0]);

                            clip.FilePath = filelist[0];
                            clip.RecordTime = info.LastWriteTime;
                            clip.ID = String.Format("{0}_{1}_{2:D4}{3:D2}{4:D2}_{5:D2}{6:D2}{7:D2}",
                                 storage.ID, Path.GetFileNameWithoutExtension(filelist[0]),
                                 clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                                 clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);

                            clip.Name = Path.GetFileNameWithoutExtension(filelist[0]);
                            clip.FileSize = info.Length;
                            sTime = String.Format("{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
                                     clip.RecordTime.Year, clip.RecordTime.Month, clip.RecordTime.Day,
                                     clip.RecordTime.Hour, clip.RecordTime.Minute, clip.RecordTime.Second);
                            // The local name keeps everything after the last underscore in the
                            // full path, e.g. "A001_C001_001.R3D" becomes
                            // "YYYYMMDD_hhmmss_001.R3D". A path with no underscore gives -1 and
                            // Substring throws, which ends the scan in the catch below.
                            pos = filelist[0].LastIndexOf('_');
                            clip.LocalFileName = sTime + filelist[0].Substring(pos);
                            clip.LocalFilePath = DevicePath.Combine(storage.CapturePath, clip.LocalFileName);
                            clip.Status = DeviceClip.StatusFlags.OnDevice;
                            clip.AspectRatio = DeviceClip.AspectRatioEnum.Unknown;

                            if (DevicePath.FileExists(clip.LocalFilePath))
                            {
                                clip.Status |= DeviceClip.StatusFlags.Imported;
                            }

                            storage.Add(clip);

                            // The remaining segments share the main file's timestamp, and their
                            // sizes, zero-length ones included, add to FileSize.
                            for (int i = 1; i < filelist.Length; i++)
                            {
                                pos = filelist[i].LastIndexOf('_');
                                clip.AddAuxFile(filelist[i], sTime + filelist[i].Substring(pos));

                                info = new FileInfo(filelist[i]);

                                clip.FileSize += info.Length;
                            }

                            // add RED Proxy Proj
                            filelist = DevicePath.GetFiles(dir2, redpatterns[4]);

                            // These extra files become aux files, but their sizes are not added to
                            // FileSize.
                            foreach (string auxfile in filelist)
                            {
                                pos = auxfile.LastIndexOf('_');
                                clip.AddAuxFile(auxfile, sTime + auxfile.Substring(pos));
                            }
                        }
                    }
                }
            }
            catch (Exception )
            { }
            
            // Clips added before any exception stay in the storage.
            return storage;
        }

        #endregion
    }
}
