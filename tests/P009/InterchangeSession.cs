using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EditorHost;
using LorveNo;
using Sony.RaldaVo.Archive;
using Sony.Vegas;

namespace Tests.P009
{
    /// <summary>
    /// The editor stand-in in an application domain of its own (one DomainManager per domain, the
    /// edition unset in each new one). Exports run as the module's archive types through 011's
    /// engine; imports run the module's importers into a new project, as its commands do after
    /// their file dialogs.
    /// </summary>
    public class InterchangeSession : Tests.HOST.EditorDomainSession
    {
        public static InterchangeSession Create(out AppDomain domain)
        {
            return Create<InterchangeSession>("P009Interchange", out domain);
        }

        public string[] ArchiveTypeNames { get { return new List<string>(ArchiveTypeRegistry.Instance.Names).ToArray(); } }

        /// <summary>"category:name" of the commands the two modules hand out.</summary>
        public string[] ModuleCommands()
        {
            List<string> result = new List<string>();
            foreach (ICustomCommandModule module in new ICustomCommandModule[] { new ProjectInterchangeExporter(), new ProjectInterchangeImporter() }) {
                module.InitializeModule(myVegas);
                foreach (CustomCommand cmd in module.GetCustomCommands())
                    result.Add(cmd.Category + ":" + cmd.Name);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Video track: v.avi at 0 s for 4 s (fade in 1 s) and at 6 s for 2 s (fade out 1 s), ; audio track: a.wav at 0 s for 4 s, with a pan envelope; two markers, a region.
        /// </summary>
        public void BuildProject(string videoFile, string audioFile)
        {
            Project project = myVegas.Project;
            using (new UndoBlock(project, "build")) {
                project.Video.FrameRate = 25;
                project.Summary.Title = "demo";
                Media video = project.MediaPool.AddMedia(videoFile);
                Media audio = project.MediaPool.AddMedia(audioFile);

                VideoTrack vt = new VideoTrack(project, -1, "V");
                project.Tracks.Add(vt);
                VideoEvent v1 = vt.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(4));
                v1.AddTake(video.GetVideoStreamByIndex(0), true);
                v1.FadeIn.Length = Timecode.FromSeconds(1);
                VideoEvent v2 = vt.AddVideoEvent(Timecode.FromSeconds(6), Timecode.FromSeconds(2));
                v2.AddTake(video.GetVideoStreamByIndex(0), true);
                v2.ActiveTake.Offset = Timecode.FromSeconds(1);
                v2.FadeOut.Length = Timecode.FromSeconds(1);

                AudioTrack at = new AudioTrack(project, -1, "A");
                project.Tracks.Add(at);
                AudioEvent a1 = at.AddAudioEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(4));
                a1.AddTake(audio.GetAudioStreamByIndex(0), true);
                Envelope pan = new Envelope(EnvelopeType.Pan);
                at.Envelopes.Add(pan);
                pan.Points.Add(new EnvelopePoint(Timecode.FromSeconds(2), 0.5));

                project.Markers.Add(new Marker(Timecode.FromSeconds(1), "first"));
                project.Markers.Add(new Marker(Timecode.FromSeconds(5), "second"));
                project.Regions.Add(new Region(Timecode.FromSeconds(2), Timecode.FromSeconds(1), "part"));
            }
        }

        /// <summary>Runs the registered archive type (e.g. "fcp7") on the open project; returns the log text.</summary>
        public string Export(string type, string outputFile)
        {
            ArchiveChoices choices = new ArchiveChoices();
            IArchiveType archiveType = ArchiveTypeRegistry.Instance[type];
            choices.ArchiveType = archiveType;
            choices.Project = myVegas.Project;
            choices.ProjectFile = outputFile;
            choices.IncludeMedia = false;
            archiveType.Conform(choices);

            string logFile = outputFile + ".log";
            LogFile log = new LogFile(myVegas, logFile);
            Display display = new Display();
            try {
                archiveType.Invoke(choices, new ArchiveLogger(log), display);
                display.Run(myEditor.DeviceHost.ProgressManager);
            } finally {
                log.Close();
            }
            return File.Exists(logFile) ? File.ReadAllText(logFile) : "";
        }

        /// <summary>Imports into a new project as the import commands do; returns the log lines.</summary>
        public string[] Import(string kind, string file)
        {
            IImporter importer;
            switch (kind) {
                case "fcp7": importer = new Fcp7Importer(); break;
                case "fcpx": importer = new FcpXImporter(); break;
                case "ae": importer = new AEImporter(); break;
                default: importer = new AafImporter(); break;
            }
            myVegas.NewProject(false, false);
            // Files the exported document names without a folder are found beside it.
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.GetDirectoryName(file));
            List<string> log = new List<string>();
            UndoBlock undo = new UndoBlock(myVegas.Project, "import");
            try {
                importer.Import(file, myVegas, myVegas.Project, log.Add,
                    () => { undo = new UndoBlock(myVegas.Project, "import"); }, () => undo.Dispose());
            } finally {
                undo.Dispose();
                Directory.SetCurrentDirectory(cwd);
            }
            return log.ToArray();
        }

        /// <summary>The open project as lines: "video|audio start length fadeIn fadeOut offset file" per event, then "marker pos label".</summary>
        public string[] Describe()
        {
            List<string> lines = new List<string>();
            Project project = myVegas.Project;
            foreach (Track track in project.Tracks)
                foreach (TrackEvent ev in track.Events)
                    lines.Add(string.Format("{0} {1} {2} {3} {4} {5} {6}", track.IsVideo() ? "video" : "audio",
                        ev.Start.FrameCount, ev.Length.FrameCount, ev.FadeIn.Length.FrameCount, ev.FadeOut.Length.FrameCount,
                        null == ev.ActiveTake ? -1 : ev.ActiveTake.Offset.FrameCount,
                        null == ev.ActiveTake ? "-" : Path.GetFileName(ev.ActiveTake.MediaPath)));
            foreach (Marker m in project.Markers)
                lines.Add(string.Format("marker {0} {1}", m.Position.FrameCount, m.Label));
            return lines.ToArray();
        }

        /// <summary>The progress dialog's part: runs dispatched actions in order on this thread.</summary>
        class Display : IProgressDisplay
        {
            readonly Queue<Action> myActions = new Queue<Action>();
            public string Outcome = "cancelled";
            public event CancelledHandler Cancelled { add { } remove { } }
            public void Dispatch(Action action) { lock (myActions) myActions.Enqueue(action); }
            public void SetProgress(int overallPercent, int currentPercent, string currentLabel) { }
            public void Finish() { Outcome = "finish"; }
            public void Abort() { Outcome = "abort"; }

            public void Run(SimulatedDeck.SimulatedProgressManager manager)
            {
                DateTime limit = DateTime.Now.AddSeconds(60);
                while (DateTime.Now < limit) {
                    Action next = null;
                    lock (myActions)
                        if (0 < myActions.Count) next = myActions.Dequeue();
                    if (null != next)
                        next();
                    else if (manager.IsBusy)
                        Thread.Sleep(10);
                    else
                        return;
                }
                throw new TimeoutException("export did not end");
            }
        }
    }
}
