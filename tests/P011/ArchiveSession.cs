using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using EditorHost;
using Sony.RaldaVo.Archive;
using Sony.Vegas;

namespace Tests.P011
{
    /// <summary>
    /// One editor (the host stand-in with its DomainManager) in an application domain of its own:
    /// the editor and the DomainManager allow one instance per domain, and the edition starts
    /// unset in every new domain. The test builds a project through the object model and runs the
    /// registered "vegas" archive type on it, playing the progress dialog's part (a queue run on
    /// the test thread, as the dialog's dispatcher ran the steps).
    /// </summary>
    public class ArchiveSession : Tests.HOST.EditorDomainSession
    {
        public static ArchiveSession Create(out AppDomain domain)
        {
            return Create<ArchiveSession>("P011Archive", out domain);
        }

        public string[] ArchiveTypeNames { get { return new List<string>(ArchiveTypeRegistry.Instance.Names).ToArray(); } }

        /// <summary>The commands the archive module hands out, as "category:name:display name".</summary>
        public string[] ModuleCommands()
        {
            ICustomCommandModule module = new ArchiveModule();
            module.InitializeModule(myVegas);
            List<string> result = new List<string>();
            foreach (CustomCommand cmd in module.GetCustomCommands())
                result.Add(cmd.Category + ":" + cmd.Name + ":" + cmd.DisplayName);
            return result.ToArray();
        }

        public void NewProject() { myVegas.NewProject(false, false); }

        public void AddMedia(string path) { myVegas.Project.MediaPool.AddMedia(path); }

        /// <summary>A video event whose takes are the given files; the last take added is active.</summary>
        public void AddEvent(params string[] takeFiles)
        {
            Project project = myVegas.Project;
            VideoTrack track = new VideoTrack(project, -1, null);
            project.Tracks.Add(track);
            VideoEvent evt = track.AddVideoEvent(Timecode.FromSeconds(0), Timecode.FromSeconds(1));
            foreach (string file in takeFiles)
                evt.AddTake(project.MediaPool.AddMedia(file).GetVideoStreamByIndex(0), true);
        }

        public void SaveProject(string path)
        {
            if (!myVegas.Project.SaveProject(path))
                throw new ApplicationException("save failed");
        }

        public string ProjectFilePath { get { return myVegas.Project.FilePath; } }

        /// <summary>
        /// Archives the open project into projectFile. cancelAtCopy &gt; 0 closes the progress
        /// display (its Cancel) when the copy of that many-th file begins. Returns what the display
        /// saw: "finish", "abort", or "cancelled" when the steps stopped after a cancel.
        /// </summary>
        public string Archive(string projectFile, bool includeMedia, bool excludeUnused, bool includeNested, int cancelAtCopy)
        {
            ArchiveChoices choices = new ArchiveChoices();
            IArchiveType type = ArchiveTypeRegistry.Instance["vegas"];
            choices.ArchiveType = type;
            choices.Project = myVegas.Project;
            choices.ProjectFile = projectFile;
            choices.IncludeMedia = includeMedia;
            choices.ExcludeUnusedMedia = excludeUnused;
            choices.IncludeNested = includeNested;
            type.Conform(choices);

            LogFile log = new LogFile(myVegas, projectFile + ".log");
            Display display = new Display(cancelAtCopy);
            try {
                type.Invoke(choices, new ArchiveLogger(log), display);
                display.Run(myEditor.DeviceHost.ProgressManager);
            } finally {
                log.Close();
            }
            return display.Outcome;
        }

        /// <summary>The progress dialog's part: runs dispatched actions in order on this thread.</summary>
        class Display : IProgressDisplay
        {
            readonly Queue<Action> myActions = new Queue<Action>();
            readonly int myCancelAtCopy;
            readonly List<string> myCopies = new List<string>();
            bool myCancelled;
            public string Outcome = "cancelled";

            public Display(int cancelAtCopy) { myCancelAtCopy = cancelAtCopy; }

            public event CancelledHandler Cancelled;

            public void Dispatch(Action action) { lock (myActions) myActions.Enqueue(action); }

            public void SetProgress(int overallPercent, int currentPercent, string currentLabel)
            {
                string copying = string.Format(LocalizedStrings.Label_Progress_Copying, "");
                lock (myCopies) {
                    if (null == currentLabel || !currentLabel.StartsWith(copying) || currentLabel.EndsWith("...") || myCopies.Contains(currentLabel))
                        return;
                    myCopies.Add(currentLabel);
                    if (myCopies.Count != myCancelAtCopy || myCancelled)
                        return;
                    myCancelled = true;
                }
                if (null != Cancelled)
                    Cancelled();
            }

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
                throw new TimeoutException("archive did not end");
            }
        }
    }
}
