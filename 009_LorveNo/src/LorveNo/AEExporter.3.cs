using System;
using Sony.Vegas;
namespace LorveNo
{
    public partial class AEExporter : IExporter
    {
        public AEExporter(string outputFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock) { throw new NotImplementedException(); }
        public void AddBin(string parentBin, MediaBin bin) { throw new NotImplementedException(); }
        public void AddMediaItem(string parentBin, Media mediaItem) { throw new NotImplementedException(); }
        public void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents) { throw new NotImplementedException(); }
        public void AddSequenceMarker(Marker marker) { throw new NotImplementedException(); }
        public void AddSequenceRegion(Region region) { throw new NotImplementedException(); }
        public void Export() { throw new NotImplementedException(); }
    }
}
namespace LorveNo
{
    public class AEImporter : IImporter
    {
        public void Import(string fileName, Sony.Vegas.Vegas vegas, Sony.Vegas.Project project, LogCallback log, System.Action createUndoBlock, System.Action disposeUndoBlock) { throw new System.NotImplementedException(); }
    }
}
