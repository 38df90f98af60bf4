using System;
using Sony.Vegas;

namespace LorveNo
{
    /// <summary>
    /// Receives one line for the job's log (an item the target format drops, a warning, an error).
    /// </summary>
    public delegate void LogCallback(string entry);

    /// <summary>
    /// Creates the exporter for one output file; the archive type and the commands hold one each.
    /// </summary>
    public delegate IExporter ExporterDelegate(string outputFile, Vegas vegas, Project project, LogCallback log,
        Action createUndoBlock, Action disposeUndoBlock);

    /// <summary>
    /// Maps one envelope keyframe of an event to the target format's value.
    /// </summary>
    public delegate Keyframe EnvelopePointRemap(TrackEvent trackEvent, Keyframe old);

    /// <summary>
    /// The module walks the project (bins, media, events of every track, markers, regions) and hands
    /// each item to the exporter; Export writes the file.
    /// </summary>
    public interface IExporter
    {
        void AddBin(string parentBin, MediaBin bin);
        void AddMediaItem(string parentBin, Media mediaItem);
        void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents);
        void AddSequenceMarker(Marker marker);
        void AddSequenceRegion(Region region);
        void Export();
    }

    /// <summary>
    /// Reads a file of another editor into the given (new) project.
    /// </summary>
    public interface IImporter
    {
        void Import(string fileName, Vegas vegas, Project project, LogCallback log,
            Action createUndoBlock, Action disposeUndoBlock);
    }

    /// <summary>
    /// How an event's pan/crop keyframes are written: the first keyframe that differs from the
    /// default decides.
    /// </summary>
    public enum PanCropExport
    {
        ExportNotSet,
        Scale,
        Crop,
        Rotate,
        Mixed
    }

    /// <summary>
    /// How audio levels above the target's maximum are handled: clamped (Default) or all halved.
    /// </summary>
    public enum ConvertAudioLevels
    {
        Default,
        ScaleDown
    }

    [Flags]
    public enum AAFExportFlags
    {
        Default = 0,
        ExportAudioEffects = 1
    }
}

namespace LorveNo
{
    /// <summary>
    /// The channel choices of an audio event that the channel helpers test: both channels as they
    /// are, or the right channel only.
    /// </summary>
    public static class EventChannels
    {
        public const ChannelRemapping Both = ChannelRemapping.None;
        public const ChannelRemapping Right = ChannelRemapping.Right;
    }
}
