using System;

namespace Sony.Vegas.MobileSync
{
    /// <summary>
    /// Element and attribute names of a mobile-sync sidecar file: one MobileSyncClip element
    /// holding the clip's fields and a MarkerList of Marker elements (offset and text attributes).
    /// </summary>
    public static class MobileSyncSidecarFileKeys
    {
        public const string MobileSyncClip = "MobileSyncClip";
        public const string FileUniqueId = "FileUniqueId";
        public const string EntireProject = "EntireProject";
        public const string StartFrame = "StartFrame";
        public const string EndFrame = "EndFrame";
        public const string StartNanos = "StartNanos";
        public const string EndNanos = "EndNanos";
        public const string StartTimecodeString = "StartTimecode";
        public const string EndTimecodeString = "EndTimecode";
        public const string ParentProjectPath = "ParentProjectPath";
        public const string ProjectLastModifiedDateTime = "ProjectLastModifiedDateTime";
        public const string VideoFileLastModifiedDateTime = "VideoFileLastModifiedDateTime";
        public const string ThumbnailFilename = "ThumbnailFilename";
        public const string VideoFilename = "VideoFilename";
        public const string MarkerList = "MarkerList";
        public const string Marker = "Marker";
        public const string OffsetAttribute = "offset";
        public const string TextAttribute = "text";
    }
}
