// Stands in for the native editor's project object (IProjectCOM): tracks, buses, markers, undo
// blocks, time conversions, project files (new, save, read, open) and the render engine, over
// the in-memory ProjectData.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Sony.Vegas;

namespace EditorHost
{
    public partial class ProjectCOM : HostObject, IProjectCOM
    {
        internal readonly Editor myEditor;
        public ProjectData Data;
        int myUndoDepth;
        bool myUndoCanceled;
        string myUndoSnapshot;
        string myUndoLabel;
        public readonly List<KeyValuePair<string, string>> UndoStack = new List<KeyValuePair<string, string>>();

        public ProjectCOM(Editor editor, ProjectData data)
        {
            myEditor = editor;
            Data = data;
        }

        bool IsActive { get { return this == myEditor.ProjectCOM; } }

        Props PropsOf() { return Data.Props; }

        internal void Changed(VegasEventID id)
        {
            Data.Modified = true;
            if (IsActive)
                myEditor.Fire(id, null);
        }

        //----------------------------------------------------------------------
        // Tracks.

        public void AddTrack(MediaType mediaType, ref int index, out uint trackID)
        {
            TrackData t = new TrackData();
            t.ID = Data.NextTrackID++;
            t.Type = mediaType;
            if (0 > index || index > Data.Tracks.Count)
                index = Data.Tracks.Count;
            Data.Tracks.Insert(index, t);
            trackID = t.ID;
            Changed(VegasEventID.TrackCountChanged);
        }

        public void RemoveTrack(uint trackID)
        {
            Data.Tracks.Remove(Data.Track(trackID));
            Changed(VegasEventID.TrackCountChanged);
        }

        public void GetTrackCount(out int count) { count = Data.Tracks.Count; }

        public void GetTrackID(int index, out uint id, out int type)
        {
            TrackData t = Data.Tracks[index];
            id = t.ID;
            type = (int)t.Type;
        }

        public void CreateTrackCOM(out ITrackCOM trackCOM) { trackCOM = new TrackCOM(this); }
        public void CreateEventCOM(out IEventCOM com) { com = new EventCOM(this); }
        public void CreateTakeCOM(out ITakeCOM com) { com = new TakeCOM(this); }
        public void CreateMediaCOM(out IMediaCOM com) { com = new MediaCOM(this); }
        public void CreateMediaBinCOM(out IMediaBinCOM com) { com = new MediaBinCOM(this); }
        public void CreateBusTrackCOM(out IBusTrackCOM com) { com = new BusTrackCOM(this); }
        public void CreateRendererCOM(uint id, out IRendererCOM com) { com = new RendererCOM(); }
        public void CreateGroupCOM(out IGroupCOM com) { com = new GroupCOM(this); }
        public void GetEventGroupCount(out int ret) { ret = Data.Groups.Count; }
        public void GetEventGroupID(int index, out uint groupID) { groupID = Data.Groups[index].ID; }
        public void CreateFileOpenCOM(out IFileOpenCOM fileOpen) { fileOpen = new FileOpenCOM(this); }
        public void GetMarkerCOM(MarkerType markerType, out IMarkerCOM markers) { markers = new MarkerCOM(this, markerType, 0); }

        public void GetPlugInRoot(int type, out IPlugInNodeCOM root) { root = PlugInNodeCOM.Root((PlugInType)type); }

        //----------------------------------------------------------------------
        // Buses: the master bus and the video bus are always there; more audio buses can be added.

        public void GetBusTrackCount(BusType busType, out int count)
        {
            count = 0;
            foreach (BusData b in Data.Buses)
                if (BusType.All == busType || b.Type == busType) count++;
        }

        public void GetBusTrackID(int index, out BusType type, out int id)
        {
            BusData b = Data.Buses[index];
            type = b.Type;
            id = b.ID;
        }

        public int AddBusTrack(BusType busType, Guid addFXClassID, out int busID, out int nindex)
        {
            BusData b = new BusData();
            b.ID = Data.NextBusID++;
            b.Type = BusType.Unknown == busType || BusType.All == busType ? BusType.SubBus : busType;
            Data.Buses.Add(b);
            busID = b.ID;
            nindex = Data.Buses.Count - 1;
            Data.Modified = true;
            return 0;
        }

        public void RemoveBusTrack(int busID) { Data.Buses.Remove(Data.Bus(busID)); Data.Modified = true; }
        public void ActivateBusTracks(out bool ok) { ok = true; }
        public void DeactivateBusTracks() { }

        //----------------------------------------------------------------------
        // Undo blocks: the outermost block keeps a snapshot of the project; a cancelled block
        // puts it back, a finished one becomes an undo step.

        public int StartUndoBlock(string label)
        {
            if (0 == myUndoDepth) {
                myUndoSnapshot = Data.ToXml().OuterXml;
                myUndoLabel = label;
                myUndoCanceled = false;
            }
            myUndoDepth++;
            return 0;
        }

        public void FinishUndoBlock(bool cancel)
        {
            if (0 == myUndoDepth)
                return;
            myUndoCanceled |= cancel;
            if (0 != --myUndoDepth)
                return;
            if (myUndoCanceled)
                Restore(myUndoSnapshot);
            else
                UndoStack.Add(new KeyValuePair<string, string>(myUndoLabel ?? "Script", myUndoSnapshot));
            myUndoSnapshot = null;
            myEditor.UpdateUI();
        }

        /// <summary>Undoes the last finished undo block; false when there is none.</summary>
        public bool Undo()
        {
            if (0 == UndoStack.Count)
                return false;
            KeyValuePair<string, string> step = UndoStack[UndoStack.Count - 1];
            UndoStack.RemoveAt(UndoStack.Count - 1);
            Restore(step.Value);
            myEditor.Write("undo {0}", step.Key);
            Changed(VegasEventID.TrackCountChanged);
            return true;
        }

        void Restore(string snapshot)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(snapshot);
            ProjectData restored = ProjectData.FromXml(doc);
            restored.FilePath = Data.FilePath;
            restored.Modified = true;
            Data = restored;
        }


        //----------------------------------------------------------------------
        // Time: 100 ns units shown and read in the ruler formats.

        public double ProjectVideoFrameRate { get { return Data.Props.Get<double>("FrameRate", 30000.0 / 1001.0); } set { Data.Props.Set("FrameRate", value); } }
        public int ProjectVideoWidth { get { return Data.Props.Get<int>("Width", 720); } set { Data.Props.Set("Width", value); } }
        public int ProjectVideoHeight { get { return Data.Props.Get<int>("Height", 480); } set { Data.Props.Set("Height", value); } }
        public double ProjectVideoPixelAspect { get { return Data.Props.Get<double>("PixelAspect", 0.9091); } set { Data.Props.Set("PixelAspect", value); } }
        public VideoFieldOrder ProjectVideoInterlace { get { return Data.Props.Get<VideoFieldOrder>("FieldOrder", VideoFieldOrder.LowerFieldFirst); } set { Data.Props.Set("FieldOrder", value); } }
        public PixelFormat ProjectVideoPixelFormat { get { return Data.Props.Get<PixelFormat>("PixelFormat"); } set { Data.Props.Set("PixelFormat", value); } }
        public VideoOutputRotation ProjectVideoRotation { get { return Data.Props.Get<VideoOutputRotation>("Rotation"); } set { Data.Props.Set("Rotation", value); } }
        public double PreviewVideoFrameRate { get { return ProjectVideoFrameRate; } }
        public int PreviewVideoWidth { get { return ProjectVideoWidth / 2; } }
        public int PreviewVideoHeight { get { return ProjectVideoHeight / 2; } }
        public VideoFieldOrder PreviewVideoInterlace { get { return ProjectVideoInterlace; } }
        public double PreviewVideoPixelAspect { get { return ProjectVideoPixelAspect; } }

        public void GetMixerInfo(out uint sampleRate, out uint bitDepth) { sampleRate = Data.Props.Get<uint>("SampleRate", 48000); bitDepth = Data.Props.Get<uint>("BitDepth", 16); }
        public void SetMixerInfo(uint value, uint bitDepth) { Data.Props.Set("SampleRate", value); Data.Props.Set("BitDepth", bitDepth); }

        public void GetRulerInfo(out RulerFormat format, out long offset, out double beatsPerMinute, out uint beatsPerMeasure, out uint beatValue)
        {
            format = Data.Props.Get<RulerFormat>("RulerFormat", RulerFormat.Time);
            offset = Data.Props.Get<long>("RulerOffset");
            beatsPerMinute = Data.Props.Get<double>("BeatsPerMinute", 120.0);
            beatsPerMeasure = Data.Props.Get<uint>("BeatsPerMeasure", 4);
            beatValue = Data.Props.Get<uint>("BeatValue", 4);
        }

        public void SetRulerInfo(RulerFormat format, long offset, double beatsPerMinute, uint beatsPerMeasure, uint beatValue)
        {
            Data.Props.Set("RulerFormat", format);
            Data.Props.Set("RulerOffset", offset);
            Data.Props.Set("BeatsPerMinute", beatsPerMinute);
            Data.Props.Set("BeatsPerMeasure", beatsPerMeasure);
            Data.Props.Set("BeatValue", beatValue);
            Changed(VegasEventID.RulerFormatChanged);
        }

        public void FrameCountToNano(long value, out long nanos) { nanos = FramesToNanos(value, ProjectVideoFrameRate); }
        public void NanoToFrameCount(long nanos, out long frames) { frames = NanosToFrames(nanos, ProjectVideoFrameRate); }

        public static long FramesToNanos(long frames, double fps) { return (long)Math.Round(frames * 10000000.0 / fps); }
        public static long NanosToFrames(long nanos, double fps) { return (long)Math.Floor(nanos * fps / 10000000.0 + 1e-6); }

        /// <summary>The frame rate a ruler format counts in: its own for the fixed-rate SMPTE formats, else the project's.</summary>
        public static double FormatRate(RulerFormat format, double projectRate)
        {
            switch (format) {
            case RulerFormat.SmpteFilmSync:
            case RulerFormat.Smpte24:
                return 24.0;
            case RulerFormat.SmpteFilmSyncIVTC:
                return 24000.0 / 1001.0;
            case RulerFormat.SmpteEBU:
            case RulerFormat.Smpte25:
                return 25.0;
            case RulerFormat.Smpte30:
                return 30.0;
            case RulerFormat.SmpteNonDrop:
            case RulerFormat.SmpteDrop:
            case RulerFormat.Smpte30Drop:
            case RulerFormat.SmpteDF:
                return 30000.0 / 1001.0;
            default:
                return projectRate;
            }
        }

        public void NanoToString(long nanos, RulerFormat format, bool isPosition, out string value)
        {
            if (RulerFormat.Unknown == format)
                format = Data.Props.Get<RulerFormat>("RulerFormat", RulerFormat.Time);
            if (isPosition)
                nanos += Data.Props.Get<long>("RulerOffset");
            value = FormatNanos(nanos, format, FormatRate(format, ProjectVideoFrameRate), Data.Props.Get<uint>("SampleRate", 48000));
        }

        public void StringToNano(string timestamp, RulerFormat rulerFormat, bool isPosition, out long nanos)
        {
            if (RulerFormat.Unknown == rulerFormat)
                rulerFormat = Data.Props.Get<RulerFormat>("RulerFormat", RulerFormat.Time);
            nanos = ParseNanos(timestamp, rulerFormat, FormatRate(rulerFormat, ProjectVideoFrameRate), Data.Props.Get<uint>("SampleRate", 48000));
            if (isPosition)
                nanos -= Data.Props.Get<long>("RulerOffset");
        }

        public static string FormatNanos(long nanos, RulerFormat format)
        {
            return FormatNanos(nanos, format, 30000.0 / 1001.0, 48000);
        }

        /// <summary>Time "hh:mm:ss.fff", samples, or "hh:mm:ss:ff" (the SMPTE-like formats).</summary>
        public static string FormatNanos(long nanos, RulerFormat format, double fps, uint sampleRate)
        {
            string sign = 0 > nanos ? "-" : "";
            long abs = Math.Abs(nanos);
            switch (format) {
            case RulerFormat.Samples:
                return sign + (abs * sampleRate / 10000000L).ToString(CultureInfo.InvariantCulture);
            case RulerFormat.Time:
            case RulerFormat.Unknown: {
                long ms = (abs + 5000) / 10000;
                return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}:{3:00}.{4:000}", sign, ms / 3600000, ms / 60000 % 60, ms / 1000 % 60, ms % 1000);
            }
            default: {
                int rate = (int)Math.Round(fps);
                long frames = NanosToFrames(abs, fps);
                long secs = frames / rate;
                return string.Format(CultureInfo.InvariantCulture, "{0}{1:00}:{2:00}:{3:00}:{4:00}", sign, secs / 3600, secs / 60 % 60, secs % 60, frames % rate);
            }
            }
        }

        public static long ParseNanos(string text, RulerFormat format, double fps, uint sampleRate)
        {
            if (string.IsNullOrEmpty(text))
                throw new FormatException("no time");
            text = text.Trim();
            bool negative = text.StartsWith("-");
            if (negative)
                text = text.Substring(1);
            long nanos;
            string[] parts = text.Split(':', ';');
            if (4 == parts.Length) {
                long frames = ((long.Parse(parts[0], CultureInfo.InvariantCulture) * 60 + long.Parse(parts[1], CultureInfo.InvariantCulture)) * 60 + long.Parse(parts[2], CultureInfo.InvariantCulture)) * (long)Math.Round(fps) + long.Parse(parts[3], CultureInfo.InvariantCulture);
                nanos = FramesToNanos(frames, fps);
            } else if (1 < parts.Length) {
                double secs = 0;
                foreach (string p in parts)
                    secs = secs * 60 + double.Parse(p, CultureInfo.InvariantCulture);
                nanos = (long)Math.Round(secs * 10000000.0);
            } else if (RulerFormat.Samples == format) {
                nanos = long.Parse(text, CultureInfo.InvariantCulture) * 10000000L / sampleRate;
            } else {
                nanos = (long)Math.Round(double.Parse(text, CultureInfo.InvariantCulture) * 10000000.0);
            }
            return negative ? -nanos : nanos;
        }

        //----------------------------------------------------------------------
        // The document: length, path, files.

        public void GetLength(out long totalLength) { totalLength = Data.Length; }
        public string FilePath { get { return Data.FilePath; } }
        public bool IsUntitled { get { return null == Data.FilePath; } }
        public int IsModified() { return Data.Modified ? 0 : 1; }
        public void FreeClonedProject() { }

        public void NewProject(bool promptSave, bool showDialog, out bool ok)
        {
            if (IsActive)
                myEditor.Fire(VegasEventID.ProjectClosed, null);
            Data = new ProjectData();
            UndoStack.Clear();
            ok = true;
            myEditor.UpdateUI();
        }

        public void SaveProject(string fileName, ShowDialogOption showDialog, bool exitApp, bool waitForIdle, out bool ok)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = Data.FilePath;
            if (string.IsNullOrEmpty(fileName) && ShowDialogOption.Never != showDialog && null != myEditor.MainForm)
                fileName = myEditor.MainForm.AskSavePath();
            if (string.IsNullOrEmpty(fileName)) {
                ok = false;
                return;
            }
            if (IsActive)
                myEditor.Fire(VegasEventID.ProjectSaving, null);
            if (IsActive)
                Parts.Tell(delegate(Parts.IHostedPart part) { part.ProjectSaving(Data); });
            Data.Save(fileName);
            Data.FilePath = fileName;
            Data.Modified = false;
            ok = true;
            myEditor.Write("project saved to {0}", fileName);
            if (IsActive)
                MediaManagerHost.Relate(Sony.RaldaVo.MediaMgr.RelationType.UsedInProject, Data.Media.ConvertAll(m => m.Path), fileName);
            if (IsActive)
                myEditor.Fire(VegasEventID.ProjectSaved, null);
            if (exitApp)
                myEditor.VegasCOM.Exit();
        }

        public void BeginWrite(string fileName, int saveType, out bool ok)
        {
            Data.Save(fileName);
            ok = true;
        }

        /// <summary>Opens a project file as the active project (the editor's File/Open of a project).</summary>
        public void Open(string filePath)
        {
            MessageArgs args = new MessageArgs(filePath);
            myEditor.Fire(VegasEventID.ProjectOpening, args);
            ProjectData p = ProjectData.Load(filePath);
            myEditor.Fire(VegasEventID.ProjectClosed, null);
            Data = p;
            UndoStack.Clear();
            Parts.Tell(delegate(Parts.IHostedPart part) { part.ProjectOpened(p); });
            myEditor.Write("project opened from {0}", filePath);
            myEditor.Fire(VegasEventID.ProjectOpened, null);
            myEditor.UpdateUI();
        }

        public void ReadProject(string filePath, IProjectProgressUpdateCOM progressCallback, out IProjectCOM projectCOM)
        {
            ProjectData p = ProjectData.Load(filePath);
            if (null != progressCallback)
                progressCallback.AnnouncePercentComplete(100);
            projectCOM = new ProjectCOM(myEditor, p);
        }

        public void CreateEmptyProject(IProjectProgressUpdateCOM progressCallback, out IProjectCOM project)
        {
            if (null != progressCallback)
                progressCallback.AnnouncePercentComplete(100);
            project = new ProjectCOM(myEditor, new ProjectData());
        }

        public void CloneProject(string newPath, IProjectProgressUpdateCOM callbackCOM, out IProjectCOM newProject)
        {
            System.Xml.XmlDocument doc = Data.ToXml();
            ProjectData p = ProjectData.FromXml(doc);
            p.FilePath = newPath;
            newProject = new ProjectCOM(myEditor, p);
        }

        public void GetProjectPath(ProjectPathID projectPathID, bool createIfNeeded, out string renderPath)
        {
            renderPath = Data.Props.Get<string>(Props.Key("ProjectPath", projectPathID));
            if (string.IsNullOrEmpty(renderPath))
                GetDefaultProjectPath(projectPathID, createIfNeeded, out renderPath);
        }

        public void GetDefaultProjectPath(ProjectPathID projectPathID, bool createIfNeeded, out string renderPath)
        {
            renderPath = null != Data.FilePath ? Path.GetDirectoryName(Path.GetFullPath(Data.FilePath)) : Path.Combine(Path.GetTempPath(), "EditorHost");
            if (createIfNeeded)
                Directory.CreateDirectory(renderPath);
        }

        public void UpdateProjectPath(ProjectPathID projectPathID, string value) { Data.Props.Set(Props.Key("ProjectPath", projectPathID), value); }

        //----------------------------------------------------------------------
        // Custom data.

        public int GetGenericMetadata(Guid dataID, IStream comStream) { return Metadata.Get(Data, dataID, comStream); }
        public void SetGenericMetadata(Guid dataID, UIntPtr cbData, IStream comStream) { Metadata.Set(Data, dataID, cbData, comStream); Data.Modified = true; }

        //----------------------------------------------------------------------
        // Render.

        /// <summary>
        /// Renders at once when the args wait for idle (Project.Render); else answers Pending and
        /// renders after returning, on the caller's message loop (a pool thread without one).
        /// </summary>
        public void Render(RenderArgs args, out int renderStatus)
        {
            RenderEngine engine = new RenderEngine(myEditor, this);
            if (args.WaitForIdle) {
                renderStatus = (int)engine.Render(args);
                return;
            }
            (SynchronizationContext.Current ?? new SynchronizationContext()).Post(delegate { engine.Render(args); }, null);
            renderStatus = (int)RenderStatus.Pending;
        }

        public void GetNumberOfMappedAudioChannels(out int numChannels) { numChannels = 2; }
    }

    /// <summary>The message a host event carries (IMessageEventArgs: a project file, a status line).</summary>
    public class MessageArgs : HostObject, IMessageEventArgs
    {
        readonly string myMessage;
        public MessageArgs(string message) { myMessage = message; }
        public string Message { get { return myMessage; } }
    }

    /// <summary>Custom data of an object: whole byte blocks by id, copied through IStream.</summary>
    public static class Metadata
    {
        public static int Get(OwnerData owner, Guid dataID, IStream comStream)
        {
            byte[] data;
            if (!owner.Metadata.TryGetValue(dataID, out data))
                return 1;
            comStream.Write(data, data.Length, IntPtr.Zero);
            return 0;
        }

        /// <summary>
        /// The stream copies its bytes into one of the host's: its Write hands them over by value,
        /// which works from a script's domain too (the buffer a Read fills is not copied back there).
        /// </summary>
        public static void Set(OwnerData owner, Guid dataID, UIntPtr cbData, IStream comStream)
        {
            MemStream data = new MemStream();
            if (0 < cbData.ToUInt64())
                comStream.CopyTo(data, (long)cbData.ToUInt64(), IntPtr.Zero, IntPtr.Zero);
            owner.Metadata[dataID] = data.ToArray();
        }
    }
}
