using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml;

namespace Sony.Vegas
{
    // Interfaces of managed objects: those the editor calls (the domain manager, the script host,
    // dock views, render arguments, progress and file-open callbacks) and the contracts the object
    // model's own classes share.

    /// <summary>What the editor calls on the DomainManager it creates at start-up.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDomainManager
    {
        void Initialize(object objVegasCOM);
        void AppInitialized(IntPtr hwndVegas, IntPtr hwndExternNotify);
        void FireEvent(VegasEventID id, object comArgs);
        void AddExtraCommandModule(string modulePath);
        void InitCustomCommands(uint minID, uint maxID, bool noUI);
        int GetCustomCmdByToolbarIndex(int ndex, out CommandCategory category, out uint cmdID, out int glyphIndex, out string cmdName);
        int GetCustomCmdGlyphIndex(uint cmdID, out CommandCategory category, out int glyphIndex);
        int GetCustomCmdMenuSelectMsg(uint cmdID, out string msg);
        int GetCustomCmdInfo(uint cmdID, out CommandCategory category, out string name, out string scriptFile);
        void InvokeCustomCmd(uint cmdID);
        void InvokeCustomCmdByName(string cmdName);
        bool GetFirstDockView(out IDockView dockView);
        bool GetNextDockView(IDockView current, out IDockView dockView);
        bool FindDockView(string instanceName, out IDockView dockview);
        bool ActivateDockView(string instanceName);
        void LoadDockView(string className);
        void FreeDockView(IDockView dockView);
        void GetDefaultDockWindowState(IDockView dockView, out DockWindowStyle windowStyle, out int floatingLeft, out int floatingTop, out int floatingWidth, out int floatingHeight);
        int GetDockWindowState(IDockView dockView, ref uint dockStyle, ref ulong dockInfo, ref int floatingWidth, ref int floatingHeight, ref int normalLeft, ref int normalTop, ref int normalRight, ref int normalBottom);
        int SetDockWindowState(IDockView dockView, uint dockStyle, ulong dockInfo, int floatingWidth, int floatingHeight, int normalLeft, int normalTop, int normalRight, int normalBottom);
        bool GetAutoLoadCommandName(out string commandName, IDockView dockView);
        void CreateDefaultDockViews();
        int AppWindowClosing(IntPtr hwndApp);
        void AppWindowClosed();
        void SavePrefs();
        int IsVideoDeviceModuleAllowed(Guid moduleID);
        void OnCustomCmdMenuPopup(CommandCategory category, UIntPtr hmenu);
        void BeginPersistToolbarCmds();
        void PersistToolbarCmd(uint cmdID);
        void EndPersistToolbarCmds();
        int GetCustomCmdByPersistID(uint persistID, out uint newID);
        int GetTutorRect(string callbackName, out MS.RECT rect);
        int CanTutorProceed(string callbackName);
        void HandleXmlMessage(string xmlMsg);
    }

    /// <summary>What the editor calls on the ScriptHost it creates in a script's domain.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IScriptHost
    {
        void Initialize(object vegasCOM, IntPtr hwndVegas, IntPtr hwndExternNotify);
        void RunScriptFile(string szScriptFile, string szArgs);
        void RunScriptText(string szScriptText, ScriptHost.ScriptEngineType eType, bool fCompileOnly, string szArgs);
        void RunScriptData(XmlElement cmdElt);
        void FireEvent(VegasEventID id, object comArgs);
    }

    /// <summary>A managed view the editor shows in one of its dock windows.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDockView
    {
        string InstanceName { get; }
        string DisplayName { get; }
        IDockWindow DockWindow { get; set; }
        uint DockWindowID { get; set; }
        bool HasModalDockWindow { get; }
        bool PersistDockWindowState { get; }
        void AttachedToWindow(IntPtr hwndParent);
        void InvokeLoaded();
        void InvokeCreateControl();
        int InvokeClosing();
        void InvokeClosed();
        int InvokeAppWindowClosing(IntPtr hwndApp);
        void InvokeAppWindowClosed();
        int InvokeCaptionDoubleClick(out int newWidth, out int newHeight);
        void InvokeWindowMove();
        void SetFocus();
        void KillFocus();
    }

    /// <summary>The render request the editor reads when a render starts.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRenderArgs
    {
        string OutputFile { get; }
        long StartNanos { get; }
        long LengthNanos { get; }
        bool UseSelection { get; }
        bool IncludeMarkers { get; }
        bool StretchToFill { get; }
        bool SaveAsMonoStreams { get; }
        bool SaveAsMono { get; }
        bool UseChannelMapping { get; }
        bool UseProjectRotation { get; }
        bool SaveProjectPathLink { get; }
        void GetTemplateCOM(out IRenderTemplateCOM templateCOM);
        Stereo3DOutputMode Stereo3DModeOverride { get; }
        bool WaitForIdle { get; }
        bool ShowOpenButtonsOnComplete { get; }
        bool CancelRender { get; }
        bool GenerateLoudnessLog { get; }
    }

    /// <summary>
    /// A command module: a class with a parameterless constructor in a module assembly, which
    /// DomainManager creates, initializes with the Vegas object and asks for its commands.
    /// </summary>
    public interface ICustomCommandModule
    {
        void InitializeModule(Vegas vegas);
        ICollection GetCustomCommands();
    }

    /// <summary>Progress of a long project operation, reported by the editor.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProjectProgressUpdateCOM
    {
        void AnnouncePercentComplete(int val);
    }

    /// <summary>A script's progress callback for project reads and creation.</summary>
    public interface IProgressCallback
    {
        void UpdatePercentComplete(int val);
    }

    /// <summary>Collects the files the editor's open dialog chose.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileOpenInfoList
    {
        void AddFileInfo(string filePath, int eFileType, int hr);
    }

    /// <summary>An object that owns an effect chain (track, event, bus, media generator, fade).</summary>
    public interface IEffectOwner
    {
        IEffectCOM EffectCOM { get; }
        Project Project { get; }
    }

    /// <summary>An object that owns envelopes (track, video event, bus, fade).</summary>
    public interface IEnvelopeOwner
    {
        IEnvelopeCOM EnvelopeCOM { get; }
        Project Project { get; }
        bool CanAddEnvelope(EnvelopeType type);
    }

    /// <summary>A node of the media pool's bin tree: a bin or a media reference.</summary>
    public interface IMediaBinNode
    {
        uint NodeID { get; }
        MediaBinNodeType NodeType { get; }
        bool IsValid();
    }

    /// <summary>A marker that belongs to a media file rather than to the project.</summary>
    public interface IMediaMarker
    {
        void Initialize(Project project, IMarkerCOM com, uint markerID, uint mediaID);
        bool IsOwner(uint mediaID);
    }

    /// <summary>The settings of a network render, as the editor's render dialog filled them.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetRenderDialogArgs
    {
        string OutputFile { get; }
        long StartNanos { get; }
        long LengthNanos { get; }
        bool IncludeMarkers { get; }
        bool UseChannelMapping { get; }
        Guid FinalRendererGuid { get; }
        Guid SegmentRendererGuid { get; }
        StreamType SaveType { get; }
        void GetTemplateData(out IStream iStream, out uint numBytes);
    }
}

namespace Sony.Vegas
{
    /// <summary>What the editor calls on the capture window to capture a list of logged clips.</summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBatchCapture
    {
        void BatchCapture(int count, Sony.RaldaVo.CaptureMediaInfo[] mediaList, Sony.RaldaVo.IVidCapFeedback feedback);
    }
}
