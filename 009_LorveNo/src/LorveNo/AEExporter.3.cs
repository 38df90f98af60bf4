using System;
using Sony.Vegas;

// NOT BUILT YET: the After Effects (Premiere project XML) export and import. AEExporter.cs and
// AEExporter.2.cs (the two halves of the exporter) stay out of the build (see the csproj) until the
// ~40 helpers they call are written; until then the two types the module's commands create say so
// when invoked. Nothing else calls them.
namespace LorveNo
{
    public partial class AEExporter : IExporter
    {
        public AEExporter(string outputFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            throw new NotSupportedException("After Effects export is not built yet.");
        }
        public void AddBin(string parentBin, MediaBin bin) { }
        public void AddMediaItem(string parentBin, Media mediaItem) { }
        public void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents) { }
        public void AddSequenceMarker(Marker marker) { }
        public void AddSequenceRegion(Region region) { }
        public void Export() { }
    }

    public class AEImporter : IImporter
    {
        public void Import(string fileName, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            throw new NotSupportedException("After Effects import is not built yet.");
        }
    }
}
