using System;
using System.Runtime.InteropServices;

namespace Sony.Vegas.MobileSync
{
    // The COM interfaces the editor calls to learn which clips are prepared for mobile sync:
    // it creates GetListOfFiles, builds the list and reads it back as XML.

    /// <summary>Scans the sync folder for sidecar files.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGetListOfFiles
    {
        void Build(out IListOfSyncFiles listOfFilesCOM);
    }

    /// <summary>The sidecar files found, as the editor reads them.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IListOfSyncFiles
    {
        void Add(string filename);
        void GetAsXML(out string xmlString);
    }
}
