/*
 * Looks for top-level XML files whose names contain "MobileSync" in the "Vegas Pro Connect" folder
 * under the user's personal folder. It passes their names to ListOfSyncFiles, which parses them.
 */
using System;
using Sony.Vegas;
using System.IO;

namespace Sony.Vegas.MobileSync
{
    class GetListOfFiles : IGetListOfFiles
    {
        private string m_syncDirectory;

        public GetListOfFiles()
        {
            m_syncDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            m_syncDirectory = System.IO.Path.Combine(m_syncDirectory, "Vegas Pro Connect");
        }

        public void Build(out IListOfSyncFiles listOfFilesCOM)
        {
            string[] filenames = new string[0];
            // Any failure while listing, such as a missing folder, is swallowed and leaves the
            // empty array, so an empty list is returned rather than an exception.
            try
            {
                // Find all the sidecar files in the sync folder
                filenames = Directory.GetFiles(m_syncDirectory, "*MobileSync*.xml", SearchOption.TopDirectoryOnly);
            }
            catch (System.Exception) { }
            listOfFilesCOM = new ListOfSyncFiles(filenames);
        }

    }
}
