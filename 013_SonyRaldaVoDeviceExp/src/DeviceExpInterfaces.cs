using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// One file handed to the host's importer; the name is a fixed 260-char buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ImportFileInfo
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public char[] fileName;
        public int iGroup;
        public long pcrFirst;
        public long pcrLast;
    }

    /// <summary>
    /// What the host's importer polls while it joins files: cancel, and progress in bytes.
    /// </summary>
    [ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IImportStatus
    {
        void GetCancel(out int canceled);
        void SetProgress(long progress, long total);
    }

    /// <summary>
    /// File services of the host: a video reader for thumbnails, and the importers that join
    /// M2T and AVI spans into one file.
    /// </summary>
    [ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileIOHost
    {
        void GetIVideoReader([MarshalAs(UnmanagedType.LPWStr)] string fileName, out IVideoReader reader, out int realHR);
        void ImportM2TFiles(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ImportFileInfo[] files,
            [MarshalAs(UnmanagedType.LPWStr)] string destFileName, IImportStatus status);
        void ImportMergeAVIFiles(int count, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] ImportFileInfo[] files,
            [MarshalAs(UnmanagedType.LPWStr)] string destFileName, IImportStatus status);
    }

    public delegate void PreviewEventHandler(object source, PreviewEventArgs e);

    public interface IPreviewMgr
    {
        event PreviewEventHandler OnPreviewStart;
        event EventHandler OnPreviewStop;
        void SetPreviewClips(List<DeviceClip> clipList);
        bool Start();
        void Stop();
        bool IsPreviewing();
        DeviceClip PreviewingClip { get; }
    }

    public interface IThumbRefresh
    {
        void RefreshMarker(DeviceClip clip);
    }

    public interface IThumbnailFileCachePrimatives
    {
        Image Load(Thumbnail tb, out DateTime created);
        void Save(Thumbnail tb);
        void Delete(Thumbnail tb);
    }

    public interface IWorkItemRequest
    {
        DeviceClip Next();
    }
}
