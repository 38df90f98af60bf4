// Stands in for the native editor's render engine: three renderers, "Event List" (.txt) with one
// template, "MP4" (.mp4) with a default template and the internet presets, and "AIFF" (.aif) with a mono template; a render writes a small text file from the project's events (and markers when asked)
// and reports its progress and status to subscribers as the editor's render events.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Sony.Vegas;

namespace EditorHost
{
    public class RendererEnumCOM : HostObject, IRendererEnumCOM
    {
        public void Detach() { }

        public int GetNextInfo(int enumIndex, out uint id, out Guid guid, out string name, out string extension, out uint streamTypes)
        {
            if (2 == enumIndex) {
                id = RendererCOM.AIFRendererID;
                guid = Renderer.CLSID_CSfAIFRenderFileClass;
                name = "AIFF";
                extension = "*.aif";
                streamTypes = (uint)StreamType.Audio;
                return 0;
            }
            if (1 == enumIndex) {
                id = RendererCOM.MP4RendererID;
                guid = RendererCOM.MP4RendererGuid;
                name = "MP4";
                extension = "*.mp4";
                streamTypes = (uint)(StreamType.Audio | StreamType.Video);
                return 0;
            }
            if (0 != enumIndex) {
                id = 0;
                guid = Guid.Empty;
                name = null;
                extension = null;
                streamTypes = 0;
                return 1;
            }
            id = RendererCOM.EventListRendererID;
            guid = RendererCOM.EventListRendererGuid;
            name = "Event List";
            extension = "*.txt";
            streamTypes = (uint)(StreamType.Audio | StreamType.Video);
            return 0;
        }
    }

    public class RendererLoadCOM : HostObject, IRendererLoadCOM
    {
        public int LoadRenderer(Guid guid) { return RendererCOM.EventListRendererGuid == guid || RendererCOM.MP4RendererGuid == guid || Renderer.CLSID_CSfAIFRenderFileClass == guid ? 0 : 1; }
    }

    public partial class RendererCOM : HostObject, IRendererCOM
    {
        public const uint EventListRendererID = 1;
        public static readonly Guid EventListRendererGuid = new Guid("6f0a3c1e-5b7d-4e8a-9c21-4d3b2a1f0e57");
        public const uint MP4RendererID = 2;
        public static readonly Guid MP4RendererGuid = new Guid("b7966bb4-7af7-49ce-a57e-5a1b01b04039");
        public const uint AIFRendererID = 3;
        public static readonly RenderTemplateCOM AIFTemplate = new RenderTemplateCOM(new Guid("5e0b6c2d-31a4-4f7e-9d58-0c7a2e6b4f19"), "48 kHz, 16 Bit, Mono", "*.aif", 0, 0, 0) { AudioChannels = 1 };

        /// <summary>The MP4 renderer's templates: a default one, then the internet presets.</summary>
        public static readonly RenderTemplateCOM[] MP4Templates = {
            new RenderTemplateCOM(new Guid("3d0e1c52-8f6a-4b9e-a1d7-5c2b9e4f7a60"), "Default", "*.mp4", 1280, 720, 4000000),
            new RenderTemplateCOM(new Guid("6cc295b5-2487-456d-b40d-2aa00133e978"), "Internet 1080p", "*.mp4", 1920, 1080, 8000000),
            new RenderTemplateCOM(new Guid("f0666dfa-7e74-49d1-9dc6-122c62b01cb3"), "Internet 720p", "*.mp4", 1280, 720, 5000000),
            new RenderTemplateCOM(new Guid("f076ea73-aacf-4743-a52c-549eea90e1fb"), "Internet 480p", "*.mp4", 854, 480, 2500000),
            new RenderTemplateCOM(new Guid("dc1a58ba-549e-4a91-925f-ba3319e9a130"), "Internet 360p", "*.mp4", 640, 360, 1500000),
            new RenderTemplateCOM(new Guid("0d251b6e-6271-47ec-a8d3-cfb5b8ee0f4e"), "Internet 480p 4:3", "*.mp4", 640, 480, 2000000),
            new RenderTemplateCOM(new Guid("ea345a6d-ed81-462f-9d52-0a87ab6f3055"), "Internet 360p 4:3", "*.mp4", 480, 360, 1000000),
        };

        public void RefreshTemplateList() { }
        public void GetTemplateCount(uint rendererID, out int templateCount) { templateCount = EventListRendererID == rendererID || AIFRendererID == rendererID ? 1 : (MP4RendererID == rendererID ? MP4Templates.Length : 0); }

        public void GetTemplateCOM(uint rendererID, uint templateID, out IRenderTemplateCOM com)
        {
            if (MP4RendererID == rendererID && templateID < MP4Templates.Length) {
                com = MP4Templates[templateID];
                return;
            }
            if (AIFRendererID == rendererID && 0 == templateID) {
                com = AIFTemplate;
                return;
            }
            if (EventListRendererID != rendererID || 0 != templateID)
                throw new ArgumentException("no template");
            com = new RenderTemplateCOM();
        }

        /// <summary>A template from its saved data (its GUID): a preset of the MP4 renderer, else the Event List one.</summary>
        public void CreateTemplateCOM(IStream dataStream, uint length, out IRenderTemplateCOM com)
        {
            com = new RenderTemplateCOM();
            if (16 > length)
                return;
            byte[] data = new byte[16];
            dataStream.Read(data, 16, IntPtr.Zero);
            Guid guid = new Guid(data);
            foreach (RenderTemplateCOM t in MP4Templates)
                if (t.TemplateGuid == guid) com = t;
        }
        public void CanEditTemplates(uint rendererID, out bool canEdit) { canEdit = false; }
        public void GetCapCommands(uint rendererID, out bool supportsCommands) { supportsCommands = false; }
        public void GetCapLinkedProject(uint rendererID, out bool supportsLinkedProject) { supportsLinkedProject = false; }
        public void GetCapMarkers(uint rendererID, out bool supportsMarkers) { supportsMarkers = true; }
        public void GetCapMultichannel(uint rendererID, out bool supportsMultichannel) { supportsMultichannel = false; }
        public void GetCapMultistream(uint rendererID, out bool supportsMultistream) { supportsMultistream = false; }
        public void HasAboutBox(uint rendererID, out bool aboutBox) { aboutBox = false; }
        public void HasReader(uint rendererID, out bool hasReader) { hasReader = false; }
    }

    public partial class RenderTemplateCOM : HostObject, IRenderTemplateCOM
    {
        public static readonly Guid DefaultTemplateGuid = new Guid("0c6f8f5e-2a4b-4f49-8e61-7b0c5d2e9a13");
        public readonly Guid TemplateGuid = DefaultTemplateGuid;
        readonly string myName = "Default";
        readonly string myExtension = "*.txt";
        readonly int myWidth = 720, myHeight = 480;
        readonly long myDataRate;
        readonly double myPAR = 0.9091;
        public int AudioChannels = 2;

        public RenderTemplateCOM() { }

        public RenderTemplateCOM(Guid guid, string name, string extension, int width, int height, long videoDataRate)
        {
            TemplateGuid = guid;
            myName = name;
            myExtension = extension;
            myWidth = width;
            myHeight = height;
            myDataRate = videoDataRate;
            myPAR = 1.0;
        }

        public void GetGuid(out Guid guid) { guid = TemplateGuid; }
        public void GetName(out string name) { name = myName; }
        public void GetDescription(out string description) { description = "Lists the project's events as text."; }
        public void GetNotes(out string notes) { notes = ""; }
        public void GetFileExtensions(uint rendererID, out string output) { output = myExtension; }
        public void GetVideoStreamCount(out int streamCount) { streamCount = 1; }
        public void GetAudioStreamCount(out int streamCount) { streamCount = 1; }
        public void GetAudioChannelCount(out int channelCount) { channelCount = AudioChannels; }
        public void GetAudioChannelMask(out uint audioChannelFlags) { audioChannelFlags = 3; }
        public void GetAudioSampleRate(out uint sampleRate) { sampleRate = 48000; }
        public void GetAudioBitsPerSample(out int bitsPerSample) { bitsPerSample = 16; }
        public void GetVideoWidth(out int width) { width = myWidth; }
        public void GetVideoHeight(out int height) { height = myHeight; }
        public void GetVideoPAR(out double par) { par = myPAR; }
        public void GetVideoFPS(out double fps) { fps = 30000.0 / 1001.0; }
        public void GetVideoFieldOrder(out VideoFieldOrder fieldOrder) { fieldOrder = VideoFieldOrder.LowerFieldFirst; }
        public void GetVideoDataRate(out long videoDataRate) { videoDataRate = myDataRate; }
        public int GetBitrate(uint streamTypes, out long bitrate) { bitrate = 0; return 1; }
        public void GetStatusForContext(int videoStreams, bool surroundEnabled, bool allowMultiFile, bool mappingEnabled, int mappedChannels, out int templateStatus) { templateStatus = 0; /* valid */ }

        public void GetTemplateData(out IStream templateDataStream, out uint cbTemplateStream)
        {
            MemStream s = new MemStream();
            byte[] data = TemplateGuid.ToByteArray();
            s.Write(data, data.Length, IntPtr.Zero);
            s.Seek(0, 0, IntPtr.Zero);
            templateDataStream = s;
            cbTemplateStream = (uint)data.Length;
        }
    }

    /// <summary>The render status a host render event carries.</summary>
    public class RenderStatusArgs : HostObject, IRenderStatusEventArgs
    {
        readonly RenderStatus myStatus;
        readonly int myPercent;
        readonly int myResult;
        readonly string myError;

        public RenderStatusArgs(RenderStatus status, int percent, int result, string error)
        {
            myStatus = status;
            myPercent = percent;
            myResult = result;
            myError = error;
        }

        public string ErrorMessage { get { return myError; } }
        public int PercentComplete { get { return myPercent; } }
        public int Result { get { return myResult; } }
        public RenderStatus Status { get { return myStatus; } }
    }

    public class RenderEngine
    {
        readonly Editor myEditor;
        readonly ProjectCOM myProject;

        public RenderEngine(Editor editor, ProjectCOM project)
        {
            myEditor = editor;
            myProject = project;
        }

        public RenderStatus Render(IRenderArgs args)
        {
            myEditor.Fire(VegasEventID.RenderStarted, null);
            RenderStatus status;
            string error = null;
            try {
                IRenderTemplateCOM template;
                args.GetTemplateCOM(out template);
                string name;
                template.GetName(out name);
                WriteOutput(args, name);
                status = RenderStatus.Complete;
                MediaManagerHost.Relate(Sony.RaldaVo.MediaMgr.RelationType.RenderedTo, new[] { myProject.Data.FilePath }, args.OutputFile);
            } catch (Exception e) {
                status = RenderStatus.Failed;
                error = "\n" + e.Message;
                myEditor.Write("render failed: {0}", e.Message);
            }
            myEditor.Fire(VegasEventID.RenderFinished, new RenderStatusArgs(status, RenderStatus.Complete == status ? 100 : 0, RenderStatus.Complete == status ? 0 : unchecked((int)0x80004005), error));
            return status;
        }

        void WriteOutput(IRenderArgs args, string templateName)
        {
            ProjectData p = myProject.Data;
            long start = args.StartNanos;
            long length = 0 < args.LengthNanos ? args.LengthNanos : Math.Max(0, p.Length - start);
            long end = start + length;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Event List render of " + (p.FilePath ?? "(untitled)"));
            sb.AppendLine("template: " + templateName);
            sb.AppendLine("range: " + ProjectCOM.FormatNanos(start, RulerFormat.Time) + " - " + ProjectCOM.FormatNanos(end, RulerFormat.Time));
            int total = 0;
            foreach (TrackData t in p.Tracks)
                total += t.Events.Count;
            int done = 0;
            for (int i = 0; i < p.Tracks.Count; i++) {
                TrackData t = p.Tracks[i];
                foreach (EventData e in t.Events) {
                    done++;
                    if (e.Start + e.Length > start && e.Start < end) {
                        string media = 0 <= e.ActiveTake ? p.MediaByID(e.Takes[e.ActiveTake].MediaID).Path : "";
                        sb.AppendFormat("track {0} {1}: '{2}' {3} - {4} {5}\n", i + 1, t.Type, e.Props.Get<string>("Name"),
                            ProjectCOM.FormatNanos(Math.Max(start, e.Start) - start, RulerFormat.Time),
                            ProjectCOM.FormatNanos(Math.Min(end, e.Start + e.Length) - start, RulerFormat.Time), media);
                    }
                    int percent = 100 * done / Math.Max(1, total);
                    myEditor.Fire(VegasEventID.RenderProgress, new RenderStatusArgs(RenderStatus.Rendering, percent, 0, null));
                    if (null != myEditor.MainForm)
                        myEditor.MainForm.ShowProgress(percent, "Rendering");
                }
            }
            if (args.IncludeMarkers)
                foreach (MarkerData m in p.Markers)
                    if (m.Position >= start && m.Position < end)
                        sb.AppendFormat("{0} '{1}' at {2}\n", m.Type, m.Label, ProjectCOM.FormatNanos(m.Position - start, RulerFormat.Time));
            File.WriteAllText(args.OutputFile, sb.ToString());
            myEditor.Write("rendered {0}", args.OutputFile);
        }
    }
}
