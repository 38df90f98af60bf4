using System;
using System.Xml;
using Sony.Vegas;
using ProjectInterchange.Resources.FcpXExport;

namespace LorveNo
{
    /// <summary>
    /// Exports the project as an FCPXML document: a project element holding the resources (format,
    /// effects, one asset per media file) and the sequence that FcpXSequence writes event by event.
    /// </summary>
    public class FcpXExporter : IExporter
    {
        private readonly string outputFile;
        private readonly LogCallback log;
        private readonly Project myProject;
        private readonly XmlDocument doc;
        private readonly FcpXResources resources;
        private readonly FcpXSequence sequence;

        public FcpXExporter(string outputFile, Vegas vegas, Project project, LogCallback log, Action createUndoBlock, Action disposeUndoBlock)
        {
            this.outputFile = outputFile;
            this.log = log;
            this.myProject = project;
            EnvelopeRemap.SetLogCallback(this.log);

            doc = new XmlDocument();
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
            doc.AppendChild(doc.CreateDocumentType("fcpxml", null, null, null));
            XmlElement root = doc.CreateElement("fcpxml");
            root.SetAttribute("version", "1.1");
            doc.AppendChild(root);

            XmlElement eltProject = XmlHelper.AddChild(root, "project");
            eltProject.SetAttribute("name", project.Summary.Title.Length == 0 ? "Untitled Project 1" : project.Summary.Title);

            // The resources come first: the sequence looks its format and effects up there.
            resources = new FcpXResources(eltProject, project);
            sequence = new FcpXSequence(eltProject, log, project);
            sequence.ExportMainSequenceFormat();
        }

        /// <summary>FCP X projects have no bins: media go to the resources only.</summary>
        public void AddBin(string parentBin, MediaBin bin)
        {
        }

        public void AddMediaItem(string parentBin, Media mediaItem)
        {
            // A subclip is played from its parent file, so the parent's asset stands for it.
            if (mediaItem.IsSubclip())
            {
                log(string.Format(FcpXExportRes.IgnoreLogMediaSubclip, mediaItem.FilePath));
                mediaItem = ((Subclip)mediaItem).ParentMedia;
            }
            resources.AddAsset(mediaItem);
        }

        public void AddSequenceItem(int trackEventIdx, TrackEvents trackEvents)
        {
            TrackEvent trackEvent = trackEvents[trackEventIdx];
            if (trackEvent.Mute)
                log(string.Format(FcpXExportRes.IgnoreLogEventMute, trackEvent.Start, trackEvent.Track.DisplayIndex));
            if (trackEvent.Takes.Count > 1)
                log(string.Format(ProjectInterchange.Resources.Fcp7Export.Fcp7ExportRes.IgnoreLogEventTakes, trackEvent.Start, trackEvent.Track.DisplayIndex));
            if (trackEvent.Index == 0 && trackEvent.Track.Mute)
                log(string.Format(FcpXExportRes.IgnoreLogTrackMute, trackEvent.Track.DisplayIndex));
            if (trackEvent.Index == 0 && trackEvent.Track.Solo)
                log(string.Format(FcpXExportRes.IgnoreLogTrackSolo, trackEvent.Track.DisplayIndex));

            sequence.ExportTrackEvent(trackEventIdx, trackEvents, resources.GetMediaFormatId);
        }

        /// <summary>A project marker becomes a marker of the sequence's primary storyline.</summary>
        public void AddSequenceMarker(Marker marker)
        {
            XmlElement eltSequence = (XmlElement)doc.SelectSingleNode("//project/sequence");
            string frameDuration = FcpXSequence.GetProjectFrameDurationFromResources((XmlElement)eltSequence.ParentNode["resources"]);
            XmlElement eltMarker = XmlHelper.AddChild(eltSequence, "marker");
            eltMarker.SetAttribute("start", FcpXSequence.GetDuration(marker.Position.FrameCount, frameDuration));
            eltMarker.SetAttribute("duration", FcpXSequence.GetDuration(1, frameDuration));
            eltMarker.SetAttribute("value", marker.Label);
        }

        public void AddSequenceRegion(Region region)
        {
            log(string.Format(FcpXExportRes.IgnoreLogRegion, region.Label, region.Position));
        }

        public void Export()
        {
            doc.Save(outputFile);
        }
    }
}
