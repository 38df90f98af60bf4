using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace Sony.Vegas
{
    // The editor's side of the object model: the native host implements these interfaces and the
    // managed wrappers (Vegas, Project, Track, TrackEvent, Media, ...) call them. Members take the
    // ids the wrappers hold and return their results in out parameters.

    [Guid("B24B26D8-9BA9-560C-B9D6-39EB4B086371")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVegasCOM
    {
        void AddCustomCommand(CommandCategory category, string fullName, uint id, int glyphIndex, string fullDisplayName);
        int AddScriptToolbarGlyph(string iconPath, out int glyphIndex);
        void AppendMenu(UIntPtr hmenu, uint flags, uint idNewItem, string text);
        void CancelProgMan();
        void ChangeAttachedMetaFilename(string metadataFilename, string mediaFilename);
        void CompilerError(string errorNumber, bool isWarning, string scriptFile, int line, int column, int endColumn, string errorText, string description);
        void CreateDockWindow(IDockView dockview, string displayName, uint dockWindowID, bool hasModalDockWindow);
        void CreatePopupMenu(out UIntPtr hmenu);
        void CreateProjectCOM(out IProjectCOM theProjectCOM);
        void CreateRendererEnumCOM(out IRendererEnumCOM enumCOM);
        void CreateRendererLoadCOM(out IRendererLoadCOM loadCOM);
        void CreateVidcapFileCOM(out IVidcapFileCOM vidcapFile);
        long CursorPosition { get; set; }
        void DebugClear();
        void DebugOut(string sz);
        void ErrMsg(string msg);
        void Exit();
        void GetAppDataPath(Environment.SpecialFolder baseFolder, out string value);
        int GetAppSkinColor(AppSkinColorID colorID);
        void GetBestThumbForFile(string filename, IntPtr scan0, long cx, long cy, out long lRealHR);
        void GetBypassAllAudioFX(out bool value);
        void GetDefaultRenderClassID(int templateMRU, uint streamType, out Guid classGuid);
        int GetLanguageID();
        void GetLicenseInfo(string userSpecifiedLicense, out string serial, out uint maxHostsPerSerial, out uint maxUnrestrictedRenderers);
        void GetLongAppName(out string longAppName);
        void GetMainToolBarHIL(out IntPtr hILStd, out IntPtr hILHot, out IntPtr hILDis);
        void GetMaxUndoDescriptionLength(out int maxUndoLength);
        void GetMemStream(out IStream dataStream);
        void GetMenuItemCount(UIntPtr hmenu, out int count);
        void GetPlayLoop(out long start, out long length);
        void GetProductID(ref uint productID);
        void GetSelection(out long start, out long length);
        void GetSettingsPath(SettingsPathID settingsPathID, out string settingsPath);
        void GetShellLink(out object comObj);
        void GetShortAppName(out string shortAppName);
        void GetSpecialPrefsPath(SpecialPrefsPathID specialPrefsPathID, out string prefsPath);
        void GetTempFilesPath(out string value);
        void GetUsingCustomAppColors(out bool value);
        void GetVersionString(out string value);
        void GetVideoDeviceController(out object device);
        void InvokeCommand(string section, string name);
        int IsInScript();
        void IsRestrictedRenderFileClass(ref Guid classID, out bool restricted);
        void LoadWindowLayoutFile(string windowLayoutFile);
        void OnEnterScript();
        void OnExitScript();
        long PlayCursorPosition { get; }
        void PostFrameCommand(uint id);
        void QueueProgmanEvent(object worker);
        void ResetFPU();
        void RunScriptFile(string scriptFile, string scriptArgs);
        void RunScriptText(string scriptText, ScriptEngineType engineType, bool compileOnly, string scriptArgs);
        void SaveSnapshot(string outputFile, int format, long llNanos, out int iRenderStatus);
        void SetBypassAllAudioFX(bool value);
        void SetPlayLoop(long start, long length, int which);
        void SetScriptExitFlags(ScriptExitFlags scriptExitFlags, bool value);
        void SetSelection(long start, long length, int which);
        void SetSettingsPath(SettingsPathID settingsPathID, string settingsFile);
        void SetSpecialPrefsPath(SpecialPrefsPathID specialPrefsPathID, string prefsPath);
        void ShowError(string msg, string details);
        int ShowHelp(IntPtr handle, uint helpID);
        void SignalNewListOfSyncFiles();
        void SubscribeEvent(VegasEventID id);
        void SuppressUndoBlockCheck(bool suppress);
        bool TransportIsPlaying { get; }
        bool TransportIsRecMonitoring { get; }
        bool TransportIsRecording { get; }
        bool TransportLoopMode { get; set; }
        void TransportPause();
        void TransportPlay();
        void TransportPlayFromStart();
        void TransportProfileAtTimeStamp(long start, long length, out double duration, out double framerate);
        void TransportProfileForMarker(uint startMarkerId, uint endMarkerId, out double duration, out double framerate);
        void TransportProfileForRegion(int index, out double duration, out double framerate);
        void TransportProfileSelection(out double duration, out double framerate);
        void TransportResume(bool fx);
        void TransportStop();
        int TransportSuspend(bool fx);
        void UnsubscribeEvent(VegasEventID id);
        void UpdateUI();
        void ViewCursor(bool centered);
        void WaitForIdle();
        void ZoomSelection();
    }

    [Guid("4954FAB5-B022-5DC3-881A-A3405A244A92")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IProjectCOM
    {
        void ActivateBusTracks(out bool ok);
        int AddBusTrack(BusType busType, Guid addFXClassID, out int busID, out int nindex);
        void AddTrack(MediaType mediaType, ref int index, out uint trackID);
        void ArchiveProject(string fileName, uint flags, out bool ok);
        void BeginWrite(string fileName, int saveType, out bool ok);
        void CloneProject(string newPath, IProjectProgressUpdateCOM callbackCOM, out IProjectCOM newProject);
        void CreateBusTrackCOM(out IBusTrackCOM com);
        void CreateEmptyProject(IProjectProgressUpdateCOM progressCallback, out IProjectCOM project);
        void CreateEventCOM(out IEventCOM com);
        void CreateFileOpenCOM(out IFileOpenCOM fileOpen);
        void CreateGroupCOM(out IGroupCOM com);
        void CreateMediaBinCOM(out IMediaBinCOM com);
        void CreateMediaCOM(out IMediaCOM com);
        void CreateRendererCOM(uint id, out IRendererCOM com);
        void CreateTakeCOM(out ITakeCOM com);
        void CreateTrackCOM(out ITrackCOM trackCOM);
        void CreateVideoMotionCOM(out IVideoMotionCOM com);
        void DeactivateBusTracks();
        string FilePath { get; }
        void FinishUndoBlock(bool cancel);
        void FrameCountToNano(long value, out long nanos);
        void FreeClonedProject();
        void GetAudioCDFirstTrack(out uint trackNumber);
        void GetAudioCDUPC(out string value);
        void GetAudioResampleQuality(out uint q);
        void GetBusTrackCount(BusType busType, out int count);
        void GetBusTrackID(int index, out BusType type, out int id);
        void GetDefaultProjectPath(ProjectPathID projectPathID, bool createIfNeeded, out string renderPath);
        void GetEventGroupCount(out int value);
        void GetEventGroupID(int index, out uint groupID);
        int GetGenericMetadata(Guid dataID, IStream comStream);
        void GetGroupIDOfTrack(int indexOfTrack, out uint groupId);
        void GetLFELowpassCutoff(out uint f);
        void GetLFELowpassEnable(out bool e);
        void GetLFELowpassQuality(out uint q);
        void GetLength(out long totalLength);
        void GetMarkerCOM(MarkerType markerType, out IMarkerCOM markers);
        void GetMasterBusMode(out int a);
        void GetMixerInfo(out uint sampleRate, out uint bitDepth);
        void GetMotionBlurType(out int type);
        void GetNumberOfMappedAudioChannels(out int numChannels);
        void GetPlugInRoot(int type, out IPlugInNodeCOM root);
        void GetPreviewPath(out string path);
        void GetProject3DCrosstalk(Stereo3DOutputMode mode, out float amount);
        void GetProject3DCrosstalkRender(Stereo3DOutputMode mode, out bool include);
        void GetProject3DMode(out Stereo3DOutputMode mode);
        void GetProject3DSwap(Stereo3DOutputMode mode, out bool swap);
        void GetProjectPath(ProjectPathID projectPathID, bool createIfNeeded, out string renderPath);
        void GetRecordedFilesFolder(out string path);
        void GetRulerInfo(out RulerFormat format, out long offset, out double beatsPerMinute, out uint beatsPerMeasure, out uint beatValue);
        void GetSummaryItem(uint fcc, out string s);
        void GetTrackCount(out int count);
        void GetTrackGroupID(int index, out uint groupID);
        void GetTrackGroupsCount(out int value);
        void GetTrackID(int index, out uint id, out int type);
        void GetVideoDeinterlaceMethod(out int method);
        void GetVideoPreviewSize(out VideoPreviewSize size);
        void GetVideoRenderQuality(VideoPropertiesType type, out int q);
        void GroupSelectedTracks(out uint newGroupID);
        void InsertTime(long start, long length, bool ignoreSelection);
        int IsModified();
        bool IsUntitled { get; }
        void MatchVideoSettings(string filePath, out bool changes);
        void MatchVideoSettingsToMedia(uint mediaID, out bool changes);
        void NanoToFrameCount(long nanos, out long frames);
        void NanoToString(long nanos, RulerFormat format, bool isPosition, out string value);
        void NewProject(bool promptSave, bool showDialog, out bool ok);
        double PreviewVideoFrameRate { get; }
        int PreviewVideoHeight { get; }
        VideoFieldOrder PreviewVideoInterlace { get; }
        double PreviewVideoPixelAspect { get; }
        int PreviewVideoWidth { get; }
        double ProjectVideoFrameRate { get; set; }
        int ProjectVideoHeight { get; set; }
        VideoFieldOrder ProjectVideoInterlace { get; set; }
        double ProjectVideoPixelAspect { get; set; }
        PixelFormat ProjectVideoPixelFormat { get; set; }
        VideoOutputRotation ProjectVideoRotation { get; set; }
        int ProjectVideoWidth { get; set; }
        void ReadProject(string filePath, IProjectProgressUpdateCOM progressCallback, out IProjectCOM projectCOM);
        void RemoveBusTrack(int busID);
        void RemoveTrack(uint trackID);
        void Render(RenderArgs args, out int renderStatus);
        void SaveProject(string fileName, ShowDialogOption showDialog, bool exitApp, bool waitForIdle, out bool ok);
        void SetAudioCDFirstTrack(uint value);
        void SetAudioCDUPC(string value);
        void SetAudioResampleQuality(uint value);
        void SetGenericMetadata(Guid dataID, UIntPtr cbData, IStream comStream);
        void SetLFELowpassCutoff(uint value);
        void SetLFELowpassEnable(bool value);
        void SetLFELowpassQuality(uint value);
        void SetMasterBusMode(int value);
        void SetMixerInfo(uint value, uint bitDepth);
        void SetMotionBlurType(int value);
        void SetPreviewPath(string value);
        void SetProject3DCrosstalk(Stereo3DOutputMode mode, float value);
        void SetProject3DCrosstalkRender(Stereo3DOutputMode mode, bool value);
        void SetProject3DMode(Stereo3DOutputMode value);
        void SetProject3DSwap(Stereo3DOutputMode mode, bool value);
        void SetRecordedFilesFolder(string value);
        void SetRulerInfo(RulerFormat format, long offset, double beatsPerMinute, uint beatsPerMeasure, uint beatValue);
        void SetSummaryItem(uint fcc, string value);
        void SetVideoDeinterlaceMethod(int value);
        void SetVideoPreviewSize(VideoPreviewSize value);
        void SetVideoRenderQuality(VideoPropertiesType type, int value);
        int ShowMultichannelMappingDialog(IntPtr nativeParent);
        int ShowRenderTemplateEditDialog(IntPtr ownerHandle, uint id, bool includeDefaultTemplate, bool multichannelEnabled, IRenderTemplateCOM currentTemplateCOM, out IRenderTemplateCOM editedTemplateCOM);
        int StartUndoBlock(string label);
        void StringToNano(string timestamp, RulerFormat rulerFormat, bool isPosition, out long nanos);
        void UngroupSelectedTracks();
        void UpdateProjectPath(ProjectPathID projectPathID, string value);
    }

    [Guid("32358986-5D47-503C-80D5-366C6373FACE")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITrackCOM
    {
        void AddEvent(uint trackID, long startNanos, long lengthNanos, out long eventID, out int index);
        void AddTrackMotionKeyframe(uint trackID, TrackMotionType motionType, long nanos, out uint argOutID);
        void CollapseTrackGroup(uint groupID);
        void ExpandTrackGroup(uint groupID);
        void GetArmRecord(uint trackID, out bool arm);
        void GetAudioPanCenterTrim(uint trackID, out float pan);
        void GetAudioPanX(uint trackID, out float pan);
        void GetAudioPanXTrim(uint trackID, out float pan);
        void GetAudioPanYTrim(uint trackID, out float pan);
        void GetAudioVolumeTrim(uint trackID, out float vol);
        void GetBusTrack(uint trackID, out int id);
        void GetBypassMotionBlur(uint trackID, out bool value);
        void GetCompositeMode(uint trackID, bool parentMode, out CompositeMode mode);
        void GetCompositeModeEffectCOM(uint trackID, out IEffectCOM com);
        void GetCompositeNestingLevel(uint trackID, out int value);
        void GetDisplayIndex(uint trackID, out int displayIndex);
        void GetEffectCOM(uint trackID, out IEffectCOM effectCOM);
        void GetEnvelopeCOM(uint trackID, out IEnvelopeCOM envelopeCOM);
        void GetEventCount(uint trackID, out int count);
        void GetEventID(uint trackID, int index, out long eventID);
        int GetGenericMetadata(uint trackID, Guid dataID, IStream comStream);
        void GetIndex(uint trackID, out int index);
        void GetInvertPhase(uint trackID, out bool inv);
        void GetLength(uint trackID, out long nanos);
        void GetMute(uint trackID, out bool mute);
        void GetName(uint trackID, out string name);
        void GetPanXAutomationState(uint trackID, out AutomationControlAutomationState state);
        void GetParentCompositeModeEffectCOM(uint trackID, out IEffectCOM com);
        void GetSelected(uint trackID, out bool selected);
        void GetSolo(uint trackID, out bool solo);
        void GetTrackFadeBottomColor(uint trackID, out Sony.RaldaVo.SFDIBPIXEL value);
        void GetTrackFadeTopColor(uint trackID, out Sony.RaldaVo.SFDIBPIXEL value);
        void GetTrackGroupCount(uint groupID, out int value);
        void GetTrackGroupItem(uint groupID, int index, out uint trackID, out int mediaType);
        void GetTrackGroupMute(uint groupID, out bool value);
        void GetTrackGroupName(uint groupID, out string value);
        void GetTrackGroupSolo(uint groupID, out bool value);
        void GetTrackMotion3DCameraDepthAdjust(uint trackID, TrackMotionType motionType, out double val);
        void GetTrackMotion3DCameraLensSeparation(uint trackID, TrackMotionType motionType, out double val);
        void GetTrackMotionBlur(uint trackID, TrackMotionType type, uint sessionID, out double val);
        void GetTrackMotionColor(uint trackID, TrackMotionType type, uint sessionID, out Sony.RaldaVo.SFDIBPIXEL px);
        void GetTrackMotionEnabled(uint trackID, TrackMotionType shadowType, out bool val);
        void GetTrackMotionIntensity(uint trackID, TrackMotionType type, uint sessionID, out double val);
        void GetTrackMotionKeyframeCount(uint trackID, TrackMotionType type, out int n);
        void GetTrackMotionKeyframeIndex(uint trackID, TrackMotionType type, uint sessionID, out int val);
        void GetTrackMotionKeyframeNanos(uint trackID, TrackMotionType type, uint sessionID, out long nanos);
        void GetTrackMotionKeyframeSelected(uint trackID, TrackMotionType type, uint sessionID, out bool val);
        void GetTrackMotionKeyframeSessionID(uint trackID, TrackMotionType type, int index, out uint sessionID);
        void GetTrackMotionKeyframeSmoothness(uint trackID, TrackMotionType type, uint sessionID, out double val);
        void GetTrackMotionKeyframeType(uint trackID, TrackMotionType type, uint sessionID, out VideoKeyframeType val);
        void GetTrackMotionOrgX(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionOrgY(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionOrgZ(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionOriX(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionOriY(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionOriZ(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionPosX(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionPosY(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionPosZ(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionRotX(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionRotY(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionRotZ(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionSclX(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionSclY(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetTrackMotionSclZ(uint trackID, TrackMotionType type, uint sessionID, out double value);
        void GetVideoCompositeLevel(uint trackID, out float value);
        int InsertTrackIntoGroup(uint groupID, uint trackID, int ixWhereToInsert);
        void IsCompositingChild(uint trackID, out bool value);
        void IsCompositingParent(uint trackID, out bool value);
        void RemoveEvent(uint trackID, long eventID);
        int RemoveTrackMotionKeyframe(uint trackID, TrackMotionType type, uint sessionID);
        void SetAudioPanCenterTrim(uint trackID, float value);
        void SetAudioPanX(uint trackID, float value);
        void SetAudioPanXTrim(uint trackID, float value);
        void SetAudioPanYTrim(uint trackID, float value);
        void SetAudioVolumeTrim(uint trackID, float value);
        void SetAutomationState(uint trackID, AutomationReadWriteState value);
        void SetAutomationWritingMode(uint trackID, AutomationWritingMode value);
        void SetBusTrack(uint trackID, int id);
        void SetBypassMotionBlur(uint trackID, bool value);
        int SetCompositeMode(uint trackID, CompositeMode mode, bool showWarningDialog, bool parentMode);
        void SetCompositeNestingLevel(uint trackID, int value, out int nesting);
        void SetGenericMetadata(uint trackID, Guid dataID, UIntPtr cbData, IStream comStream);
        void SetInvertPhase(uint trackID, bool value);
        void SetMute(uint trackID, bool value);
        void SetName(uint trackID, string value);
        void SetPanXTouch(uint trackID, bool value);
        void SetSelected(uint trackID, bool value);
        void SetSolo(uint trackID, bool value);
        void SetTrackFadeBottomColor(uint trackID, Sony.RaldaVo.SFDIBPIXEL value);
        void SetTrackFadeTopColor(uint trackID, Sony.RaldaVo.SFDIBPIXEL value);
        void SetTrackGroupMute(uint groupID, bool value);
        void SetTrackGroupName(uint groupID, string value);
        void SetTrackGroupSolo(uint groupID, bool value);
        void SetTrackMotion3DCameraDepthAdjust(uint trackID, TrackMotionType motionType, double value);
        void SetTrackMotion3DCameraLensSeparation(uint trackID, TrackMotionType motionType, double value);
        void SetTrackMotionBlur(uint trackID, TrackMotionType type, uint sessionID, double value);
        void SetTrackMotionColor(uint trackID, TrackMotionType type, uint sessionID, Sony.RaldaVo.SFDIBPIXEL pxl);
        int SetTrackMotionEnabled(uint trackID, TrackMotionType type, bool value);
        void SetTrackMotionIntensity(uint trackID, TrackMotionType type, uint sessionID, double value);
        void SetTrackMotionKeyframeNanos(uint trackID, TrackMotionType type, uint sessionID, long nanos);
        void SetTrackMotionKeyframeSelected(uint trackID, TrackMotionType type, uint sessionID, bool value);
        void SetTrackMotionKeyframeSmoothness(uint trackID, TrackMotionType type, uint sessionID, double value);
        void SetTrackMotionKeyframeType(uint trackID, TrackMotionType type, uint sessionID, VideoKeyframeType value);
        int SetTrackMotionOrgX(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionOrgY(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionOrgZ(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionOriX(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionOriY(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionOriZ(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionPosX(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionPosY(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionPosZ(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionRotX(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionRotY(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionRotZ(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionSclX(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionSclY(uint trackID, TrackMotionType type, uint sessionID, double value);
        int SetTrackMotionSclZ(uint trackID, TrackMotionType type, uint sessionID, double value);
        void SetVideoCompositeLevel(uint trackID, float value);
        void TrackMotionHasData(uint trackID, TrackMotionType type, out bool val);
        void TrackMotionInitialize(uint trackID, TrackMotionType motionType);
    }

    [Guid("C92B841C-02DD-5C48-A42B-DD026055F54B")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEventCOM
    {
        void AddTake(uint trackID, long eventID, uint mediaID, uint streamID, bool active, out int takeID);
        void Copy(uint trackID, long eventID, uint destinationTrackID, long nanos, out long newEventID);
        void GetActiveTake(uint trackID, long eventID, out int takeIndex);
        void GetAudioEffectCOM(uint trackID, long eventID, out IEffectCOM effectCOM);
        void GetChannelRemapping(uint trackID, long eventID, out ChannelRemapping channels);
        void GetEffectCOM(uint trackID, long eventID, out IEffectCOM effectCOM);
        void GetEnvelopeCOM(uint trackID, long eventID, out IEnvelopeCOM envelopeCOM);
        void GetFadeCurve(uint trackID, long eventID, OwnerType ownerType, int reciprocal, out int value);
        void GetFadeEffectCOM(uint trackID, long eventID, OwnerType ownerType, out IEffectCOM effectCOM);
        void GetFadeGain(uint trackID, long eventID, OwnerType ownerType, out float gain);
        void GetFadeLength(uint trackID, long eventID, OwnerType ownerType, out long length);
        int GetGenericMetadata(uint trackID, long eventID, Guid dataID, IStream comStream);
        void GetGroupCount(uint trackID, long eventID, out int groupCount);
        void GetGroupID(uint trackID, long eventID, out uint groupID);
        void GetIndex(uint trackID, long eventID, out int index);
        void GetInvertPhase(uint trackID, long eventID, out bool invertPhase);
        void GetLength(uint trackID, long eventID, out long nanos);
        void GetLocked(uint trackID, long eventID, out bool locked);
        void GetLoop(uint trackID, long eventID, out bool loop);
        void GetMaintainAspect(uint trackID, long eventID, out bool maintainAspect);
        void GetMute(uint trackID, long eventID, out bool mute);
        void GetName(uint trackID, long eventID, out string name);
        void GetNormalize(uint trackID, long eventID, out bool normalize);
        void GetNormalizeGain(uint trackID, long eventID, out double gain);
        void GetPlaybackRate(uint trackID, long eventID, out double rate);
        void GetReduceInterlace(uint trackID, long eventID, out bool reduceInterlace);
        void GetResampleMode(uint trackID, long eventID, out VideoResampleMode mode);
        void GetSelected(uint trackID, long eventID, out bool selected);
        void GetSnapOffset(uint trackID, long eventID, out long nanos);
        void GetSourceFirstChannel(uint trackID, long eventID, out uint firstChannel);
        void GetSourceNumOfChannels(uint trackID, long eventID, out uint numOfChannels);
        void GetSourceStreamIndex(uint trackID, long eventID, out int streamIndex);
        void GetStart(uint trackID, long eventID, out long nanos);
        void GetSyncEventID(uint trackID, long eventID, out uint syncTrackID, out long syncEventID, out MediaType syncMediaType);
        void GetSyncOffset(uint trackID, long eventID, out long nanos);
        void GetTakeCount(uint trackID, long eventID, out int takeCount);
        void GetTransitionEnvelopeCOM(uint trackID, long eventID, OwnerType ownerType, out IEnvelopeCOM envelopeCOM);
        void GetUnderSampleRate(uint trackID, long eventID, out double rate);
        void RemoveTake(uint trackID, long eventID, int takeID);
        void SetActiveTake(uint trackID, long eventID, int index);
        void SetChannelRemapping(uint trackID, long eventID, ChannelRemapping value);
        void SetFadeCurve(uint trackID, long eventID, OwnerType ownerType, int reciprocal, int value);
        void SetFadeGain(uint trackID, long eventID, OwnerType ownerType, float value);
        void SetFadeLength(uint trackID, long eventID, OwnerType ownerType, long nanos);
        void SetGenericMetadata(uint trackID, long eventID, Guid dataID, UIntPtr cbData, IStream comStream);
        void SetInvertPhase(uint trackID, long eventID, bool value);
        void SetLocked(uint trackID, long eventID, bool value);
        void SetLoop(uint trackID, long eventID, bool value);
        void SetMaintainAspect(uint trackID, long eventID, bool value);
        void SetMute(uint trackID, long eventID, bool value);
        void SetName(uint trackID, long eventID, string value);
        void SetNormalize(uint trackID, long eventID, NormalizeFlags normalizeFlags, bool value, double gain);
        void SetPlaybackRate(uint trackID, long eventID, double rate, bool adjustStart);
        void SetReduceInterlace(uint trackID, long eventID, bool value);
        void SetResampleMode(uint trackID, long eventID, VideoResampleMode value);
        void SetSelected(uint trackID, long eventID, bool value);
        void SetSnapOffset(uint trackID, long eventID, long nanos);
        void SetStartLength(uint trackID, long eventID, long start, long length, int flags);
        void SetTrack(uint trackID, long eventID, uint newTrackID);
        void SetUnderSampleRate(uint trackID, long eventID, double value);
        void Split(uint trackID, long eventID, long nanos, out long newEventID);
        void SyncEvent(uint trackID, long eventID, bool selected, bool grouped);
    }

    [Guid("39AEF92F-15C8-50FA-A5FF-3769AE1ADE02")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaCOM
    {
        void GetMediaFileCount(uint mediaID, out int count);
        void GetMediaFile(uint mediaID, int index, out string filePath, out string pathPattern, out int fileType, out bool isProxy);
        void AddImageSequence(string path, int imageCount, double fps, bool addToSelectedBin, out uint mediaID, out MetaPathType metaPathType);
        void AddSubClip(string path, long start, long length, bool reverse, string displayName, out uint mediaID);
        void AddToPool(string path, bool addToSelectedBin, out uint mediaID, out MetaPathType metaType);
        int CanCreate3DSubClip(uint leftNodeID, uint rightNodeID);
        void CloseMediaFile(string path);
        int Create3DSubClip(uint leftNodeID, uint rightNodeID, out uint mediaID);
        void CreateDummyStream(uint mediaID, MediaType type, out uint streamID, out int containerStreamIndex);
        void CreateIterator(out IMediaPoolIterator iterator, out int currentState);
        void EnumSelectedMedia(int i, out uint mediaID, out MetaPathType metaType);
        void GenerateImageSequencePath(uint mediaID, string baseName, uint index, out string path);
        void GetAverageDataRate(uint mediaID, out long rate);
        void GetComment(uint mediaID, out string comment);
        void GetCount(out int count);
        void GetDefaultTakeName(uint mediaID, out string name);
        void GetEffectCOM(uint mediaID, out IEffectCOM effectCOM);
        void GetFilePath(uint mediaID, out string path);
        void GetFlags(uint mediaID, out uint flags);
        void GetGeneratorEffectCOM(uint mediaID, out IEffectCOM com);
        int GetGenericMetadata(uint mediaID, Guid dataID, IStream comStream);
        void GetImageSequenceBaseName(uint mediaID, out string name);
        void GetImageSequenceCount(uint mediaID, out uint count);
        void GetImageSequencePath(uint mediaID, uint index, out string path);
        void GetKeyString(uint mediaID, out string key);
        void GetLength(uint mediaID, out long length);
        void GetMarkerCOM(uint mediaID, MarkerType markerType, out IMarkerCOM com);
        void GetMediaID(string path, out uint mediaID, out MetaPathType metaType);
        void GetMetaPathType(uint mediaID, out MetaPathType metaType);
        void GetRating(uint mediaID, out string rating);
        void GetRecordedDateTime(uint mediaID, out long time);
        void GetRulerFormat(uint mediaID, out RulerFormat format);
        void GetStreamAlphaType(uint mediaID, uint streamID, out int alphaType);
        void GetStreamAttributesText(uint mediaID, uint streamID, out string retval);
        void GetStreamAudioBitDepth(uint mediaID, uint streamID, out uint depth);
        void GetStreamAudioChannels(uint mediaID, uint streamID, out int channels);
        void GetStreamAudioDataRate(uint mediaID, uint streamID, out long rate);
        void GetStreamAudioFormat(uint mediaID, uint streamID, out string text);
        void GetStreamAudioSampleRate(uint mediaID, uint streamID, out uint sampleRate);
        void GetStreamByRawIndex(uint mediaID, int index, out uint streamID, out MediaType type);
        void GetStreamByTypedIndex(uint mediaID, int index, MediaType type, out uint streamID, out int containerStreamIndex);
        void GetStreamCodecFourCC(uint mediaID, uint streamID, out string retval);
        void GetStreamColorDepth(uint mediaID, uint streamID, out int depth);
        void GetStreamCount(uint mediaID, MediaType mediaType, out int count);
        void GetStreamFieldOrder(uint mediaID, uint streamID, out int order);
        void GetStreamFrameRate(uint mediaID, uint streamID, out double fps);
        void GetStreamIsOffline(uint mediaID, uint streamID, out bool retval);
        void GetStreamPixelAspectRatio(uint mediaID, uint streamID, out double ratio);
        void GetStreamRegion(uint mediaID, uint streamID, out long offsetNanos, out long lengthNanos);
        void GetStreamSize(uint mediaID, uint streamID, out int width, out int height);
        void GetStreamVideo3DMode(uint mediaID, uint streamID, out Stereo3DInputMode stereoMode);
        void GetStreamVideo3DSwap(uint mediaID, uint streamID, out bool swap);
        void GetStreamVideoBackgroundColor(uint mediaID, uint streamID, out uint color);
        void GetStreamVideoDataRate(uint mediaID, uint streamID, out long rate);
        void GetStreamVideoFormat(uint mediaID, uint streamID, out string format);
        void GetStreamVideoRotation(uint mediaID, uint streamID, out VideoOutputRotation rotation);
        void GetSubClipParent(uint mediaID, out uint parentMediaID);
        void GetSubClipReversed(uint mediaID, out bool reversed);
        void GetSubClipStart(uint mediaID, out long nanos);
        void GetTapeName(uint mediaID, out string tapeName);
        void GetTimecodeIn(uint mediaID, out long offsetFlags);
        void GetTimecodeOut(uint mediaID, out long offsetFlags);
        void GetTitle(uint mediaID, out string title);
        void GetUMID(uint mediaID, out UMIDType nativeType, out int umidSize, out IntPtr umidData);
        void GetUseCount(uint mediaID, out int count);
        void GetVidCapComment(uint mediaID, out string vidCapComment);
        void IsNestableProject(uint mediaID, out bool isNested);
        void IsOffline(uint mediaID, out bool isOffline);
        void OpenAllMedia();
        void Remove(uint mediaID, out int count);
        void RemoveUnusedMedia();
        void Replace(uint mediaID, uint replacementMediaID);
        void RestoreTimecodeIn(uint mediaID);
        void SetComment(uint mediaID, string value);
        void SetGeneratorLength(uint mediaID, long nanos);
        void SetGeneratorSize(uint mediaID, uint streamID, int width, int height);
        void SetGenericMetadata(uint mediaID, Guid dataID, UIntPtr cbData, IStream comStream);
        void SetRulerFormat(uint mediaID, RulerFormat value);
        void SetStreamAlphaType(uint mediaID, uint streamID, int value);
        void SetStreamFieldOrder(uint mediaID, uint streamID, int value);
        void SetStreamPixelAspectRatio(uint mediaID, uint streamID, double value);
        void SetStreamVideo3DMode(uint mediaID, uint streamID, Stereo3DInputMode value);
        void SetStreamVideo3DSwap(uint mediaID, uint streamID, bool value);
        void SetStreamVideoBackgroundColor(uint mediaID, uint streamID, uint color);
        void SetStreamVideoRotation(uint mediaID, uint streamID, VideoOutputRotation value);
        void SetTapeName(uint mediaID, string value);
        void SetTimecodeIn(uint mediaID, long nanos);
        void SetTimecodeOut(uint mediaID, long nanos);
    }

    [Guid("46D1E051-CA4D-5BFB-8427-92516C029C42")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOFXPlugCOM
    {
        int DeleteKeyframe(int paramID, int keyframeID);
        int EnumParameterChoices(int index, int choiceIndex, out string entry);
        int FindParameterByName(string name, out int index);
        void GetBool(int index, out bool value);
        void GetBoolAt(int index, long nanos, out bool value);
        void GetBoolKf(int paramID, int keyframeID, out bool value);
        void GetChoice(int index, out int choice);
        void GetChoiceAt(int index, long nanos, out int choice);
        void GetChoiceKf(int paramID, int keyframeID, out int choice);
        void GetControlPoint(int paramID, int keyframeID, OFXControlPointType cpType, int cpIndex, out long nanos, out double value);
        void GetCustom(int index, out string val);
        void GetCustomAt(int index, long nanos, out string val);
        void GetCustomKf(int paramID, int keyframeID, out string value);
        void GetDouble(int index, out double val);
        void GetDouble2D(int index, out double x, out double y);
        void GetDouble2DAt(int index, long nanos, out double x, out double y);
        void GetDouble2DKf(int paramID, int keyframeID, out double x, out double y);
        void GetDouble3D(int index, out double x, out double y, out double z);
        void GetDouble3DAt(int index, long nanos, out double x, out double y, out double z);
        void GetDouble3DKf(int paramID, int keyframeID, out double x, out double y, out double z);
        void GetDoubleAt(int index, long nanos, out double val);
        void GetDoubleKf(int paramID, int keyframeID, out double value);
        void GetEffectType(out OFXEffectType effectType);
        void GetGrouping(out string grouping);
        void GetInteger(int index, out int val);
        void GetInteger2D(int index, out int x, out int y);
        void GetInteger2DAt(int index, long nanos, out int x, out int y);
        void GetInteger2DKf(int paramID, int keyframeID, out int x, out int y);
        void GetInteger3D(int index, out int x, out int y, out int z);
        void GetInteger3DAt(int index, long nanos, out int x, out int y, out int z);
        void GetInteger3DKf(int paramID, int keyframeID, out int x, out int y, out int z);
        void GetIntegerAt(int index, long nanos, out int val);
        void GetIntegerKf(int paramID, int keyframeID, out int value);
        void GetKeyframeCount(int paramID, out int value);
        void GetKeyframeID(int paramID, int index, out int keyframeID);
        void GetKeyframeIndex(int paramID, int keyframeID, out int index);
        void GetKeyframeInterp(int paramID, int keyframeID, out OFXInterpolationType value);
        void GetKeyframeTime(int paramID, int keyframeID, out long value);
        void GetLabel(out string label);
        void GetParamPropDouble(int index, string propName, int element, out double val);
        void GetParamPropInteger(int index, string propName, int element, out int choice);
        void GetParamPropString(int index, string propName, int element, out string val);
        void GetParameterAnimated(int index, out bool value);
        void GetParameterCanAnimate(int index, out bool value);
        void GetParameterCount(out int value);
        void GetParameterDefinition(int index, out string value);
        void GetParameterEnabled(int index, out bool value);
        void GetParameterHint(int index, out string value);
        void GetParameterLabel(int index, out string value);
        void GetParameterName(int index, out string name);
        void GetParameterParentName(int index, out string value);
        void GetParameterPersist(int index, out bool value);
        void GetParameterSecret(int index, out bool value);
        void GetParameterSubservient(int index, out bool value);
        void GetParameterType(int index, out OFXParameterType type);
        void GetPluginPath(out string plugInPath);
        void GetPluginTime(out long nanos);
        void GetRGB(int index, out double r, out double g, out double b);
        void GetRGBA(int index, out double r, out double g, out double b, out double a);
        void GetRGBAAt(int index, long nanos, out double r, out double g, out double b, out double a);
        void GetRGBAKf(int paramID, int keyframeID, out double r, out double g, out double b, out double a);
        void GetRGBAt(int index, long nanos, out double r, out double g, out double b);
        void GetRGBKf(int paramID, int keyframeID, out double r, out double g, out double b);
        void GetString(int index, out string val);
        void GetStringAt(int index, long nanos, out string val);
        void GetStringKf(int paramID, int keyframeID, out string value);
        void GetUniqueID(out string uniqueID);
        void GetVersion(out int a, out int b);
        void MoveControlPoint(int paramID, int keyframeID, OFXControlPointType cpType, int cpIndex, long nanos, double value);
        void NotifyPluginOfAllParametersChanged();
        void NotifyPluginOfUserChange(int index);
        void SetBool(int index, bool value);
        void SetBoolAt(int index, long nanos, bool value);
        void SetBoolKf(int paramID, int keyframeID, bool value);
        void SetChoice(int index, int choice);
        void SetChoiceAt(int index, long nanos, int choice);
        void SetChoiceKf(int paramID, int keyframeID, int index);
        void SetCustom(int index, string value);
        void SetCustomAt(int index, long nanos, string value);
        void SetCustomKf(int paramID, int keyframeID, string value);
        void SetDouble(int index, double value);
        void SetDouble2D(int index, double x, double y);
        void SetDouble2DAt(int index, long nanos, double x, double y);
        void SetDouble2DKf(int paramID, int keyframeID, double x, double y);
        void SetDouble3D(int index, double x, double y, double z);
        void SetDouble3DAt(int index, long nanos, double x, double y, double z);
        void SetDouble3DKf(int paramID, int keyframeID, double x, double y, double z);
        void SetDoubleAt(int index, long nanos, double value);
        void SetDoubleKf(int paramID, int keyframeID, double value);
        void SetInteger(int index, int value);
        void SetInteger2D(int index, int x, int y);
        void SetInteger2DAt(int index, long nanos, int x, int y);
        void SetInteger2DKf(int paramID, int keyframeID, int x, int y);
        void SetInteger3D(int index, int x, int y, int z);
        void SetInteger3DAt(int index, long nanos, int x, int y, int z);
        void SetInteger3DKf(int paramID, int keyframeID, int x, int y, int z);
        void SetIntegerAt(int index, long nanos, int value);
        void SetIntegerKf(int paramID, int keyframeID, int value);
        void SetKeyframeInterp(int paramID, int keyframeID, OFXInterpolationType value);
        void SetKeyframeTime(int paramID, int keyframeID, long nanos);
        void SetParameterAnimated(int index, bool value);
        void SetPluginTime(long nanos);
        void SetRGB(int index, double r, double g, double b);
        void SetRGBA(int index, double r, double g, double b, double a);
        void SetRGBAAt(int index, long nanos, double r, double g, double b, double a);
        void SetRGBAKf(int paramID, int keyframeID, double r, double g, double b, double a);
        void SetRGBAt(int index, long nanos, double r, double g, double b);
        void SetRGBKf(int paramID, int keyframeID, double r, double g, double b);
        void SetString(int index, string value);
        void SetStringAt(int index, long nanos, string value);
        void SetStringKf(int paramID, int keyframeID, string value);
    }

    [Guid("81B8CBFE-9D45-5A0D-A590-A2ACC54DC660")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEffectCOM
    {
        void AddEffect(IPlugInNodeCOM plugIn, ref int index, out uint retval);
    
        void AddKeyframe(uint sessionID, long nanos, out int retval);
        int CreateOFXPlugCOM(uint sessionID, out IOFXPlugCOM plugCOM);
        void GetBypass(uint sessionID, out bool retval);
        int GetCurrentPreset(uint sessionID, int presetType, out int retval);
        void GetEffectCount(out int retval);
        void GetEffectIndex(uint sessionID, out int retval);
        void GetEffectPlugIn(uint sessionID, out IPlugInNodeCOM newCOM);
        void GetKeyframeCount(uint effectID, out int retval);
        void GetKeyframeIndex(uint effectID, long position, out int retval);
        void GetKeyframePosition(uint effectID, int index, out long position);
        void GetKeyframeType(uint effectID, long position, out VideoKeyframeType retval);
        void GetPrePostSwitch(uint sessionID, out bool value);
        void GetSessionID(int index, out uint sessionID);
        void RemoveEffect(uint sessionID);
        int RemoveKeyframe(uint effectID, long position);
        void SetBypass(uint sessionID, bool value);
        void SetCurrentPreset(uint sessionID, int presetType, int index);
        void SetKeyframePosition(uint effectID, long position, long nanos, out int retval);
        void SetKeyframeType(uint effectID, long position, VideoKeyframeType value);
        void SetPrePostSwitch(uint sessionID, bool value);
        void SetPreset(uint effectID, long position, string value);
    }

    [Guid("CA41098F-3B11-5F9A-920E-ECE31D8DA153")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMarkerCOM
    {
        void Add(long position, long length, string label, out uint markerID, out int addIndex);
        void GetCommand(uint markerID, out string commandType, out string commandParam);
        void GetCount(out int count);
        void GetLabel(uint markerID, out string label);
        void GetLength(uint markerID, out long length);
        void GetMarkerIDForTypeIndex(int index, out MarkerType markerType, out uint markerID);
        void GetPosition(uint markerID, out long nanos);
        void GetTypeIndex(uint markerID, out int index);
        void Remove(uint markerID);
        void SetCommand(uint markerID, string cmdType, string param);
        void SetLabel(uint markerID, string value);
        void SetLength(uint markerID, long nanos);
        void SetPosition(uint markerID, long nanos);
    }

    [Guid("EE2D111F-3753-5CB9-B13E-B678A8CB2791")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnvelopeCOM
    {
        void Add(int type, out int index);
        void AddPoint(int type, long nanos, double y, int curve, out int index);
        void ContainsPoint(int envelopeType, long nanos, out int index);
        void GetAutomationName(int type, out string retval);
        void GetCount(out int retval);
        void GetEnvelopeID(int index, out int type);
        void GetIndex(int type, out int index);
        void GetMax(int type, out double retval);
        void GetMid(int type, out double retval);
        void GetMin(int type, out double retval);
        void GetPointCount(int envelopeType, out int retval);
        void GetPointCurve(int envelopeType, int pointID, out int curve);
        void GetPointX(int envelopeType, int pointID, out long nanos);
        void GetPointY(int envelopeType, int pointID, out double y);
        void GetValueAt(int type, long nanos, out double retval);
        void Remove(int type);
        void RemovePoint(int envelopeType, int pointID);
        void SetPointCurve(int envelopeType, int pointID, int value);
        void SetPointX(int envelopeType, ref int newId, long nanos);
        void SetPointY(int envelopeType, int pointID, double value);
    
    }

    [Guid("755F2259-6E6C-5307-89F1-8050BC705423")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRenderTemplateCOM
    {
        int GetAVInfo(Sony.RaldaVo.IFormatInfoList infoList);
        void GetAudioBitsPerSample(out int bitsPerSample);
        void GetAudioChannelCount(out int channelCount);
        void GetAudioChannelMask(out uint audioChannelFlags);
        void GetAudioSampleRate(out uint sampleRate);
        void GetAudioStreamCount(out int streamCount);
        int GetBitrate(uint streamTypes, out long bitrate);
        void GetDescription(out string description);
        void GetFileExtensions(uint rendererID, out string output);
        void GetGuid(out Guid guid);
        void GetName(out string name);
        void GetNotes(out string notes);
        void GetStatusForContext(int videoStreams, bool surroundEnabled, bool allowMultiFile, bool mappingEnabled, int mappedChannels, out int templateStatus);
        void GetTemplateData(out IStream templateDataStream, out uint cbTemplateStream);
        void GetVideoDataRate(out long videoDataRate);
        void GetVideoFPS(out double fps);
        void GetVideoFieldOrder(out VideoFieldOrder fieldOrder);
        void GetVideoHeight(out int height);
        void GetVideoPAR(out double par);
        void GetVideoStreamCount(out int streamCount);
        void GetVideoWidth(out int width);
        void ReportInvalidTemplate(int status, IntPtr hwndOwner);
    }

    [Guid("93DE5297-A1F8-53B7-9447-E832638BB129")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IBusTrackCOM
    {
        void GetBusTrackFadeBottomColor(int busID, out Sony.RaldaVo.SFDIBPIXEL value);
        void GetBusTrackFadeTopColor(int busID, out Sony.RaldaVo.SFDIBPIXEL value);
        void GetBusTrackIndex(int busID, out int value);
        void GetBypass(int busID, out bool value);
        void GetDescription(int busID, out string value);
        void GetEffectCOM(int busID, out IEffectCOM effectCOM);
        void GetEnvelopeCOM(int busID, out IEnvelopeCOM envelopeCOM);
        void GetMute(int busID, out bool onOff);
        void GetName(int busID, out string name);
        void GetPanType(int busID, out int index);
        void GetRenderEnabled(int busID, int mix, out bool onOff);
        void GetRenderOrder(int busID, int mix, out int value);
        void GetSolo(int busID, out bool onOff);
        void SetBusTrackFadeBottomColor(int busID, Sony.RaldaVo.SFDIBPIXEL value);
        void SetBusTrackFadeTopColor(int busID, Sony.RaldaVo.SFDIBPIXEL value);
        void SetBypass(int busID, bool value);
        void SetDescription(int busID, string value);
        void SetMute(int busID, bool value);
        void SetPanType(int busID, int value);
        void SetRenderEnabled(int busID, int mix, bool value);
        void SetRenderOrder(int busID, int mix, int value);
        void SetSolo(int busID, bool value);
    }

    [Guid("DE506B90-242D-5C3A-9755-9D808CECDB17")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IVideoMotionCOM
    {
        void AddKeyframe(uint trackID, long eventID, VMKeyframeType listType, long addPosition, out int keyframeID);
        void GetFlags(uint trackID, long eventID, out uint flags);
        void GetKeyframeAngle(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out double value);
        void GetKeyframeBounds(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out float x, out float y, out float x2, out float y2, out float x3, out float y3, out float x4, out float y4);
        void GetKeyframeCount(uint trackID, long eventID, VMKeyframeType listType, out int n);
        void GetKeyframePosition(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out long nanos);
        void GetKeyframeTension(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out float value);
        void GetKeyframeType(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, out VideoKeyframeType val);
        void GetKeyframeVertex(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, int vertexID, out float x, out float y);
        void RemoveKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID);
        void RotateKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, double delta);
        void ScaleKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y);
        void SetKeyframeAngle(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, double value);
        int SetKeyframeBounds(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y, float x2, float y2, float x3, float y3, float x4, float y4);
        void SetKeyframePosition(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, long nanos, out int tmpKeyframeID);
        void SetKeyframeTension(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float value);
        void SetKeyframeType(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, VideoKeyframeType value);
        void SetKeyframeVertex(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, int vertexID, float x, float y);
        void SetScaleToFit(uint trackID, long eventID, bool value);
        void TranslateKeyframe(uint trackID, long eventID, VMKeyframeType listType, int keyframeID, float x, float y);
    }

    [Guid("F8FE662C-9E07-5F9B-B931-D3B314E1AEB0")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRendererCOM
    {
        void CanEditTemplates(uint rendererID, out bool canEdit);
        void CreateTemplateCOM(IStream dataStream, uint length, out IRenderTemplateCOM com);
        void GetCapCommands(uint rendererID, out bool supportsCommands);
        void GetCapLinkedProject(uint rendererID, out bool supportsLinkedProject);
        void GetCapMarkers(uint rendererID, out bool supportsMarkers);
        void GetCapMultichannel(uint rendererID, out bool supportsMultichannel);
        void GetCapMultistream(uint rendererID, out bool supportsMultistream);
        void GetTemplateCOM(uint rendererID, uint templateID, out IRenderTemplateCOM com);
        void GetTemplateCount(uint rendererID, out int templateCount);
        void HasAboutBox(uint rendererID, out bool aboutBox);
        void HasReader(uint rendererID, out bool hasReader);
        void RefreshTemplateList();
        void ShowAboutBox(uint rendererID, IntPtr hwndOwner);
    }

    [Guid("92F14555-6FA7-5AD2-B415-3E7965D12813")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITakeCOM
    {
        void GetAvailableLength(uint trackID, long eventID, int takeID, out long availableLength);
        void GetLength(uint trackID, long eventID, int takeID, out long length);
        int GetMediaInfo(uint trackID, long eventID, int takeID, out uint mediaID, out MetaPathType metaPathType, out MediaType mediaType, out uint streamID, out int streamIndex);
        int GetMultichannelAudioInfo(uint trackID, long eventID, int takeID, out int sourceChannel, out int sourceChannelIndex, out int sourceChannelCount);
        void GetName(uint trackID, long eventID, int takeID, out string result);
        void GetOffset(uint trackID, long eventID, int takeID, out long offset);
        void GetStreamIndex(uint trackID, long eventID, int takeID, out int streamIndex);
        void IsActive(uint trackID, long eventID, int takeID, out bool active);
        void SetMultichannelAudioInfo(uint trackID, long eventID, int takeID, int firstChannelIndex, int channelCount);
        void SetName(uint trackID, long eventID, int takeID, string value);
        void SetOffset(uint trackID, long eventID, int takeID, long nanos);
    }

    [Guid("586E3862-C02A-54B7-B59E-892154CDB51D")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPlugInNodeCOM
    {
        void GetChildByClassID(Guid classID, out IPlugInNodeCOM childCOM);
        void GetChildByIndex(int index, out IPlugInNodeCOM childCOM);
        void GetChildByName(string name, out IPlugInNodeCOM childCOM);
        void GetChildByUniqueID(string uniqueID, out IPlugInNodeCOM childCOM);
        void GetClassID(out Guid classID, out string uniqueID);
        void GetCount(out int count);
        void GetFlags(out uint flags);
        void GetMetaPath(out string path);
        void GetName(out string name);
        void GetPresetCount(out int count);
        void GetPresetName(int index, out string name);
    }

    [Guid("702CE192-C1C3-52AA-A9AE-5C262B92DEB0")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaBinCOM
    {
        void AddBin(uint nodeID, string addName, out uint newNodeID, out int index);
        void AddMedia(uint nodeID, uint mediaID, out int index);
        void GetChildID(uint nodeID, int index, out uint childNodeID, out MediaBinNodeType nodeType);
        void GetChildIndex(uint nodeID, uint childNodeID, MediaBinNodeType childNodeType, out int index);
        void GetCount(uint nodeID, out int result);
        void GetName(uint nodeID, out string result);
        void GetParentID(uint nodeID, out uint parentNodeID);
        void GetRoot(out uint nodeID);
        void RemoveBin(uint nodeID);
        void RemoveMedia(uint nodeID, uint mediaID);
        void SetName(uint nodeID, string value);
    }

    [Guid("C3D7D2C5-EB1C-5CEB-AB3B-924CF4E194C9")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileOpenCOM
    {
        void AddFile(string fileName, bool projectAsMedia);
        void AddProjectFileForImportMedia(string fileName);
        int DoFileOpenDialog(string initialDir, bool showMediaOnly, bool mediaPoolOnly, bool projectsAsMedia);
        int DoImportMediaFromProjectDialog(string initialDir);
        bool IsAnyMedia();
        bool IsAnyProject();
        void OpenFiles(bool mediaPoolOnly, bool projectAsMedia);
        void OpenMediaFromProjectFiles(bool importBins, bool mergeBins);
        void SetFileOpenInfoList(IFileOpenInfoList infoList);
    }

    [Guid("8D1F80D0-3040-5688-AF5C-8A8CEFD060F1")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IGroupCOM
    {
        void Add(out uint groupID, out int addIndex);
        void AddTrackEvent(uint groupID, uint trackID, long eventID, out int addIndex);
        void GetEventCount(uint groupID, out int value);
        void GetEventID(uint groupID, int index, out uint trackID, out long eventID, out int mediaType);
        void Remove(uint groupID);
        void RemoveTrackEvent(uint groupID, uint trackID, long eventID);
    }

    [Guid("38BDBB65-B444-535C-BF2F-6B8EEE75B031")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDockWindow
    {
        void BringToTop();
        void DockViewHandleCreated(IntPtr handle);
        void DockViewHandleDestroyed();
        void SaveFocus(IntPtr handle);
        void SetFocusToMainTrackView();
    }

    [Guid("31E4DFC5-745F-518B-8997-6AE11BE2BA4F")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IFileUtilities
    {
        void CreateFileDlg(IntPtr handle, string title, string filter, string defaultFile, ref string path, ref int filterIndex);
        uint GetDiskFreeSpace(string path, uint divisor);
        uint GetDiskTotalSpace(string path, uint divisor);
        void SelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet, out string path);
        void SelectFileDlg(IntPtr handle, string title, string filter, string defaultFile, out string path, ref int filterIndex);
    }

    [Guid("4344517F-569E-5B27-8F51-4FA4DA5945F2")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRenderStatusEventArgs
    {
        string ErrorMessage { get; }
        int PercentComplete { get; }
        int Result { get; }
        RenderStatus Status { get; }
    }

    [Guid("EF61CDC2-8914-5CB8-A25F-DCC2A8CE6849")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaPoolIterator
    {
        void GetCurrent(out uint mediaID, out MetaPathType metaPathType);
        void MoveNext(out bool atEnd);
        void Reset();
    }

    [Guid("0F77D2A2-2242-5D20-BACB-C1A6437C34C1")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRendererEnumCOM
    {
        void Detach();
        int GetNextInfo(int enumIndex, out uint id, out Guid guid, out string name, out string extension, out uint streamTypes);
    }

    [Guid("6142FBB7-2B02-5D28-B3C1-F093A0F84A65")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRendererLoadCOM
    {
        int LoadRenderer(Guid guid);
    }

    [Guid("9415A406-A9C2-5B79-B96A-66006DF4EF93")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMissingMediaEventArgs
    {
        bool IgnoreMissingMedia { get; set; }
        string MissingMedia { get; }
    }

    [Guid("6C81A36C-7789-597B-92F4-5FB1552905F4")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMessageEventArgs
    {
        string Message { get; }
    }

    [Guid("216DD944-DFAD-54AA-A13F-76E0750DAF7E")]
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IShellLinkW
    {
        void GetArguments(StringBuilder args, int capacity);
        void GetPath(StringBuilder targetPath, int capacity, IntPtr findData, uint flags);
        void Resolve(IntPtr hwnd, uint flags);
    }
}
