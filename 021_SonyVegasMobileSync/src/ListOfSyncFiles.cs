/*
 * Keeps sidecar files that have been read from disk and writes them out together as one XML
 * string. GetAsXML joins each file's XML in list order and gives an empty string when there are
 * none. GetUnderlyingList hands out the live list, so a caller's changes alter this object.
 */
using System;
using System.Collections.Generic;

namespace Sony.Vegas.MobileSync
{
    class ListOfSyncFiles : IListOfSyncFiles
    {
        private List<MobileSyncSidecarFile> m_sidecarFiles;

        public ListOfSyncFiles()
        {
            m_sidecarFiles = new List<MobileSyncSidecarFile>();
        }
        public ListOfSyncFiles(string[] filenames)
        {
            m_sidecarFiles = new List<MobileSyncSidecarFile>();
            MobileSyncSidecarFile msSidecarFile;

            foreach (string fn in filenames)
            {
                msSidecarFile = new MobileSyncSidecarFile(fn);
                try
                {
                    msSidecarFile.initFromExistingXmlDocument();
                    // The file is added only after its XML has been parsed, so a file that fails
                    // to parse is logged and left out.
                    m_sidecarFiles.Add(msSidecarFile);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("Mobile GetListOfFiles Exception while parsing sidecar XML: {0}", e.ToString());
                }
            }
        }

        /// <summary>
        /// Unlike the filename constructor, this does not read the file's XML.
        /// </summary>
        public void Add(string filename)
        {
            m_sidecarFiles.Add(new MobileSyncSidecarFile(filename));
        }

        public void GetAsXML(out string xmlString)
        {
            xmlString = "";

            foreach (MobileSyncSidecarFile f in m_sidecarFiles)
            {
                xmlString += f.GetAsXMLString();
            }
        }

        public List<MobileSyncSidecarFile> GetUnderlyingList()
        {
            return m_sidecarFiles;
        }
    }
}
