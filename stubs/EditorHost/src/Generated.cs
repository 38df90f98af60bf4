// Stands in for the rest of the native editor's host interfaces (generated from 020's declarations by
// tools/GenerateUnreached.py): plain value pairs (GetX/SetX) kept as named values of their object,
// and the members no job reaches, which throw NotSupportedException.
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Sony.Vegas;

namespace EditorHost
{
    public partial class VegasCOM
    {
        public void CreateVidcapFileCOM(out IVidcapFileCOM vidcapFile) { throw new NotSupportedException("IVegasCOM.CreateVidcapFileCOM"); }
        public void GetBestThumbForFile(string filename, IntPtr scan0, long cx, long cy, out long lRealHR) { lRealHR = PropsOf().Get<long>(Props.Key("BestThumbForFile", filename, scan0, cx, cy)); }
        public void GetBypassAllAudioFX(out bool value) { value = PropsOf().Get<bool>(Props.Key("BypassAllAudioFX")); }
        public void GetShellLink(out object comObj) { comObj = PropsOf().Get<object>(Props.Key("ShellLink")); }
        public void GetSpecialPrefsPath(SpecialPrefsPathID specialPrefsPathID, out string prefsPath) { prefsPath = PropsOf().Get<string>(Props.Key("SpecialPrefsPath", specialPrefsPathID)); }
        public void SaveSnapshot(string outputFile, int format, long llNanos, out int iRenderStatus) { throw new NotSupportedException("IVegasCOM.SaveSnapshot"); }
        public void SetBypassAllAudioFX(bool value) { PropsOf().Set(Props.Key("BypassAllAudioFX"), value); }
        public void SetSpecialPrefsPath(SpecialPrefsPathID specialPrefsPathID, string prefsPath) { PropsOf().Set(Props.Key("SpecialPrefsPath", specialPrefsPathID), prefsPath); }
        public void TransportProfileAtTimeStamp(long start, long length, out double duration, out double framerate) { throw new NotSupportedException("IVegasCOM.TransportProfileAtTimeStamp"); }
        public void TransportProfileForMarker(uint startMarkerId, uint endMarkerId, out double duration, out double framerate) { throw new NotSupportedException("IVegasCOM.TransportProfileForMarker"); }
        public void TransportProfileForRegion(int index, out double duration, out double framerate) { throw new NotSupportedException("IVegasCOM.TransportProfileForRegion"); }
        public void TransportProfileSelection(out double duration, out double framerate) { throw new NotSupportedException("IVegasCOM.TransportProfileSelection"); }
        public void ViewCursor(bool centered) { throw new NotSupportedException("IVegasCOM.ViewCursor"); }
        public void ZoomSelection() { throw new NotSupportedException("IVegasCOM.ZoomSelection"); }
    }

    public partial class ProjectCOM
    {
        public void ArchiveProject(string fileName, uint flags, out bool ok) { throw new NotSupportedException("IProjectCOM.ArchiveProject"); }
        public void GetAudioCDFirstTrack(out uint trackNumber) { trackNumber = PropsOf().Get<uint>(Props.Key("AudioCDFirstTrack")); }
        public void GetAudioCDUPC(out string value) { value = PropsOf().Get<string>(Props.Key("AudioCDUPC")); }
        public void GetAudioResampleQuality(out uint q) { q = PropsOf().Get<uint>(Props.Key("AudioResampleQuality")); }
        public void GetGroupIDOfTrack(int indexOfTrack, out uint groupId) { groupId = PropsOf().Get<uint>(Props.Key("GroupIDOfTrack", indexOfTrack)); }
        public void GetLFELowpassCutoff(out uint f) { f = PropsOf().Get<uint>(Props.Key("LFELowpassCutoff")); }
        public void GetLFELowpassEnable(out bool e) { e = PropsOf().Get<bool>(Props.Key("LFELowpassEnable")); }
        public void GetLFELowpassQuality(out uint q) { q = PropsOf().Get<uint>(Props.Key("LFELowpassQuality")); }
        public void GetMasterBusMode(out int a) { a = PropsOf().Get<int>(Props.Key("MasterBusMode")); }
        public void GetMotionBlurType(out int type) { type = PropsOf().Get<int>(Props.Key("MotionBlurType")); }
        public void GetPreviewPath(out string path) { path = PropsOf().Get<string>(Props.Key("PreviewPath")); }
        public void GetProject3DCrosstalk(Stereo3DOutputMode mode, out float amount) { amount = PropsOf().Get<float>(Props.Key("Project3DCrosstalk", mode)); }
        public void GetProject3DCrosstalkRender(Stereo3DOutputMode mode, out bool include) { include = PropsOf().Get<bool>(Props.Key("Project3DCrosstalkRender", mode)); }
        public void GetProject3DMode(out Stereo3DOutputMode mode) { mode = PropsOf().Get<Stereo3DOutputMode>(Props.Key("Project3DMode")); }
        public void GetProject3DSwap(Stereo3DOutputMode mode, out bool swap) { swap = PropsOf().Get<bool>(Props.Key("Project3DSwap", mode)); }
        public void GetRecordedFilesFolder(out string path) { path = PropsOf().Get<string>(Props.Key("RecordedFilesFolder")); }
        public void GetSummaryItem(uint fcc, out string s) { s = PropsOf().Get<string>(Props.Key("SummaryItem", fcc)) ?? ""; }
        public void GetTrackGroupID(int index, out uint groupID) { groupID = PropsOf().Get<uint>(Props.Key("TrackGroupID", index)); }
        public void GetTrackGroupsCount(out int value) { value = PropsOf().Get<int>(Props.Key("TrackGroupsCount")); }
        public void GetVideoDeinterlaceMethod(out int method) { method = PropsOf().Get<int>(Props.Key("VideoDeinterlaceMethod")); }
        public void GetVideoPreviewSize(out VideoPreviewSize size) { size = PropsOf().Get<VideoPreviewSize>(Props.Key("VideoPreviewSize")); }
        public void GetVideoRenderQuality(VideoPropertiesType type, out int q) { q = PropsOf().Get<int>(Props.Key("VideoRenderQuality", type)); }
        public void GroupSelectedTracks(out uint newGroupID) { throw new NotSupportedException("IProjectCOM.GroupSelectedTracks"); }
        public void InsertTime(long start, long length, bool ignoreSelection) { throw new NotSupportedException("IProjectCOM.InsertTime"); }
        public void MatchVideoSettings(string filePath, out bool changes) { throw new NotSupportedException("IProjectCOM.MatchVideoSettings"); }
        public void MatchVideoSettingsToMedia(uint mediaID, out bool changes) { throw new NotSupportedException("IProjectCOM.MatchVideoSettingsToMedia"); }
        public void SetAudioCDFirstTrack(uint value) { PropsOf().Set(Props.Key("AudioCDFirstTrack"), value); }
        public void SetAudioCDUPC(string value) { PropsOf().Set(Props.Key("AudioCDUPC"), value); }
        public void SetAudioResampleQuality(uint value) { PropsOf().Set(Props.Key("AudioResampleQuality"), value); }
        public void SetLFELowpassCutoff(uint value) { PropsOf().Set(Props.Key("LFELowpassCutoff"), value); }
        public void SetLFELowpassEnable(bool value) { PropsOf().Set(Props.Key("LFELowpassEnable"), value); }
        public void SetLFELowpassQuality(uint value) { PropsOf().Set(Props.Key("LFELowpassQuality"), value); }
        public void SetMasterBusMode(int value) { PropsOf().Set(Props.Key("MasterBusMode"), value); }
        public void SetMotionBlurType(int value) { PropsOf().Set(Props.Key("MotionBlurType"), value); }
        public void SetPreviewPath(string value) { PropsOf().Set(Props.Key("PreviewPath"), value); }
        public void SetProject3DCrosstalk(Stereo3DOutputMode mode, float value) { PropsOf().Set(Props.Key("Project3DCrosstalk", mode), value); }
        public void SetProject3DCrosstalkRender(Stereo3DOutputMode mode, bool value) { PropsOf().Set(Props.Key("Project3DCrosstalkRender", mode), value); }
        public void SetProject3DMode(Stereo3DOutputMode value) { PropsOf().Set(Props.Key("Project3DMode"), value); }
        public void SetProject3DSwap(Stereo3DOutputMode mode, bool value) { PropsOf().Set(Props.Key("Project3DSwap", mode), value); }
        public void SetRecordedFilesFolder(string value) { PropsOf().Set(Props.Key("RecordedFilesFolder"), value); }
        public void SetSummaryItem(uint fcc, string value) { PropsOf().Set(Props.Key("SummaryItem", fcc), value); }
        public void SetVideoDeinterlaceMethod(int value) { PropsOf().Set(Props.Key("VideoDeinterlaceMethod"), value); }
        public void SetVideoPreviewSize(VideoPreviewSize value) { PropsOf().Set(Props.Key("VideoPreviewSize"), value); }
        public void SetVideoRenderQuality(VideoPropertiesType type, int value) { PropsOf().Set(Props.Key("VideoRenderQuality", type), value); }
        public int ShowMultichannelMappingDialog(IntPtr nativeParent) { throw new NotSupportedException("IProjectCOM.ShowMultichannelMappingDialog"); }
        public int ShowRenderTemplateEditDialog(IntPtr ownerHandle, uint id, bool includeDefaultTemplate, bool multichannelEnabled, IRenderTemplateCOM currentTemplateCOM, out IRenderTemplateCOM editedTemplateCOM) { throw new NotSupportedException("IProjectCOM.ShowRenderTemplateEditDialog"); }
        public void UngroupSelectedTracks() { throw new NotSupportedException("IProjectCOM.UngroupSelectedTracks"); }
    }

    public partial class TrackCOM
    {
        public void AddTrackMotionKeyframe(uint trackID, TrackMotionType motionType, long nanos, out uint argOutID) { throw new NotSupportedException("ITrackCOM.AddTrackMotionKeyframe"); }
        public void CollapseTrackGroup(uint groupID) { throw new NotSupportedException("ITrackCOM.CollapseTrackGroup"); }
        public void ExpandTrackGroup(uint groupID) { throw new NotSupportedException("ITrackCOM.ExpandTrackGroup"); }
        public void GetArmRecord(uint trackID, out bool arm) { arm = PropsOf(trackID).Get<bool>(Props.Key("ArmRecord")); }
        public void GetAudioPanCenterTrim(uint trackID, out float pan) { pan = PropsOf(trackID).Get<float>(Props.Key("AudioPanCenterTrim")); }
        public void GetAudioPanX(uint trackID, out float pan) { pan = PropsOf(trackID).Get<float>(Props.Key("AudioPanX")); }
        public void GetAudioPanXTrim(uint trackID, out float pan) { pan = PropsOf(trackID).Get<float>(Props.Key("AudioPanXTrim")); }
        public void GetAudioPanYTrim(uint trackID, out float pan) { pan = PropsOf(trackID).Get<float>(Props.Key("AudioPanYTrim")); }
        public void GetBypassMotionBlur(uint trackID, out bool value) { value = PropsOf(trackID).Get<bool>(Props.Key("BypassMotionBlur")); }
        public void GetCompositeMode(uint trackID, bool parentMode, out CompositeMode mode) { mode = PropsOf(trackID).Get<CompositeMode>(Props.Key("CompositeMode", parentMode)); }
        public void GetCompositeModeEffectCOM(uint trackID, out IEffectCOM com) { com = PropsOf(trackID).Get<IEffectCOM>(Props.Key("CompositeModeEffectCOM")); }
        public void GetCompositeNestingLevel(uint trackID, out int value) { value = PropsOf(trackID).Get<int>(Props.Key("CompositeNestingLevel")); }
        public void GetInvertPhase(uint trackID, out bool inv) { inv = PropsOf(trackID).Get<bool>(Props.Key("InvertPhase")); }
        public void GetMute(uint trackID, out bool mute) { mute = PropsOf(trackID).Get<bool>(Props.Key("Mute")); }
        public void GetPanXAutomationState(uint trackID, out AutomationControlAutomationState state) { state = PropsOf(trackID).Get<AutomationControlAutomationState>(Props.Key("PanXAutomationState")); }
        public void GetParentCompositeModeEffectCOM(uint trackID, out IEffectCOM com) { com = PropsOf(trackID).Get<IEffectCOM>(Props.Key("ParentCompositeModeEffectCOM")); }
        public void GetSelected(uint trackID, out bool selected) { selected = PropsOf(trackID).Get<bool>(Props.Key("Selected")); }
        public void GetSolo(uint trackID, out bool solo) { solo = PropsOf(trackID).Get<bool>(Props.Key("Solo")); }
        public void GetTrackFadeBottomColor(uint trackID, out Sony.RaldaVo.SFDIBPIXEL value) { value = PropsOf(trackID).Get<Sony.RaldaVo.SFDIBPIXEL>(Props.Key("TrackFadeBottomColor")); }
        public void GetTrackFadeTopColor(uint trackID, out Sony.RaldaVo.SFDIBPIXEL value) { value = PropsOf(trackID).Get<Sony.RaldaVo.SFDIBPIXEL>(Props.Key("TrackFadeTopColor")); }
        public void GetTrackGroupCount(uint groupID, out int value) { value = PropsOf(groupID).Get<int>(Props.Key("TrackGroupCount")); }
        public void GetTrackGroupItem(uint groupID, int index, out uint trackID, out int mediaType) { throw new NotSupportedException("ITrackCOM.GetTrackGroupItem"); }
        public void GetTrackGroupMute(uint groupID, out bool value) { value = PropsOf(groupID).Get<bool>(Props.Key("TrackGroupMute")); }
        public void GetTrackGroupName(uint groupID, out string value) { value = PropsOf(groupID).Get<string>(Props.Key("TrackGroupName")); }
        public void GetTrackGroupSolo(uint groupID, out bool value) { value = PropsOf(groupID).Get<bool>(Props.Key("TrackGroupSolo")); }
        public void GetTrackMotion3DCameraDepthAdjust(uint trackID, TrackMotionType motionType, out double val) { val = PropsOf(trackID).Get<double>(Props.Key("TrackMotion3DCameraDepthAdjust", motionType)); }
        public void GetTrackMotion3DCameraLensSeparation(uint trackID, TrackMotionType motionType, out double val) { val = PropsOf(trackID).Get<double>(Props.Key("TrackMotion3DCameraLensSeparation", motionType)); }
        public void GetTrackMotionBlur(uint trackID, TrackMotionType type, uint sessionID, out double val) { val = PropsOf(trackID).Get<double>(Props.Key("TrackMotionBlur", type, sessionID)); }
        public void GetTrackMotionColor(uint trackID, TrackMotionType type, uint sessionID, out Sony.RaldaVo.SFDIBPIXEL px) { px = PropsOf(trackID).Get<Sony.RaldaVo.SFDIBPIXEL>(Props.Key("TrackMotionColor", type, sessionID)); }
        public void GetTrackMotionEnabled(uint trackID, TrackMotionType shadowType, out bool val) { val = PropsOf(trackID).Get<bool>(Props.Key("TrackMotionEnabled", shadowType)); }
        public void GetTrackMotionIntensity(uint trackID, TrackMotionType type, uint sessionID, out double val) { val = PropsOf(trackID).Get<double>(Props.Key("TrackMotionIntensity", type, sessionID)); }
        public void GetTrackMotionKeyframeCount(uint trackID, TrackMotionType type, out int n) { n = PropsOf(trackID).Get<int>(Props.Key("TrackMotionKeyframeCount", type)); }
        public void GetTrackMotionKeyframeIndex(uint trackID, TrackMotionType type, uint sessionID, out int val) { val = PropsOf(trackID).Get<int>(Props.Key("TrackMotionKeyframeIndex", type, sessionID)); }
        public void GetTrackMotionKeyframeNanos(uint trackID, TrackMotionType type, uint sessionID, out long nanos) { nanos = PropsOf(trackID).Get<long>(Props.Key("TrackMotionKeyframeNanos", type, sessionID)); }
        public void GetTrackMotionKeyframeSelected(uint trackID, TrackMotionType type, uint sessionID, out bool val) { val = PropsOf(trackID).Get<bool>(Props.Key("TrackMotionKeyframeSelected", type, sessionID)); }
        public void GetTrackMotionKeyframeSessionID(uint trackID, TrackMotionType type, int index, out uint sessionID) { sessionID = PropsOf(trackID).Get<uint>(Props.Key("TrackMotionKeyframeSessionID", type, index)); }
        public void GetTrackMotionKeyframeSmoothness(uint trackID, TrackMotionType type, uint sessionID, out double val) { val = PropsOf(trackID).Get<double>(Props.Key("TrackMotionKeyframeSmoothness", type, sessionID)); }
        public void GetTrackMotionKeyframeType(uint trackID, TrackMotionType type, uint sessionID, out VideoKeyframeType val) { val = PropsOf(trackID).Get<VideoKeyframeType>(Props.Key("TrackMotionKeyframeType", type, sessionID)); }
        public void GetTrackMotionOrgX(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOrgX", type, sessionID)); }
        public void GetTrackMotionOrgY(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOrgY", type, sessionID)); }
        public void GetTrackMotionOrgZ(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOrgZ", type, sessionID)); }
        public void GetTrackMotionOriX(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOriX", type, sessionID)); }
        public void GetTrackMotionOriY(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOriY", type, sessionID)); }
        public void GetTrackMotionOriZ(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionOriZ", type, sessionID)); }
        public void GetTrackMotionPosX(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionPosX", type, sessionID)); }
        public void GetTrackMotionPosY(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionPosY", type, sessionID)); }
        public void GetTrackMotionPosZ(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionPosZ", type, sessionID)); }
        public void GetTrackMotionRotX(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionRotX", type, sessionID)); }
        public void GetTrackMotionRotY(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionRotY", type, sessionID)); }
        public void GetTrackMotionRotZ(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionRotZ", type, sessionID)); }
        public void GetTrackMotionSclX(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionSclX", type, sessionID)); }
        public void GetTrackMotionSclY(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionSclY", type, sessionID)); }
        public void GetTrackMotionSclZ(uint trackID, TrackMotionType type, uint sessionID, out double value) { value = PropsOf(trackID).Get<double>(Props.Key("TrackMotionSclZ", type, sessionID)); }
        public int InsertTrackIntoGroup(uint groupID, uint trackID, int ixWhereToInsert) { throw new NotSupportedException("ITrackCOM.InsertTrackIntoGroup"); }
        public void IsCompositingChild(uint trackID, out bool value) { value = false; }
        public void IsCompositingParent(uint trackID, out bool value) { value = false; }
        public int RemoveTrackMotionKeyframe(uint trackID, TrackMotionType type, uint sessionID) { throw new NotSupportedException("ITrackCOM.RemoveTrackMotionKeyframe"); }
        public void SetAudioPanCenterTrim(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("AudioPanCenterTrim"), value); }
        public void SetAudioPanX(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("AudioPanX"), value); }
        public void SetAudioPanXTrim(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("AudioPanXTrim"), value); }
        public void SetAudioPanYTrim(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("AudioPanYTrim"), value); }
        public void SetAudioVolumeTrim(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("AudioVolumeTrim"), value); }
        public void SetAutomationState(uint trackID, AutomationReadWriteState value) { throw new NotSupportedException("ITrackCOM.SetAutomationState"); }
        public void SetAutomationWritingMode(uint trackID, AutomationWritingMode value) { throw new NotSupportedException("ITrackCOM.SetAutomationWritingMode"); }
        public void SetBusTrack(uint trackID, int id) { PropsOf(trackID).Set(Props.Key("BusTrack"), id); }
        public void SetBypassMotionBlur(uint trackID, bool value) { PropsOf(trackID).Set(Props.Key("BypassMotionBlur"), value); }
        public int SetCompositeMode(uint trackID, CompositeMode mode, bool showWarningDialog, bool parentMode) { PropsOf(trackID).Set(Props.Key("CompositeMode", mode, showWarningDialog), parentMode); return 0; }
        public void SetCompositeNestingLevel(uint trackID, int value, out int nesting) { throw new NotSupportedException("ITrackCOM.SetCompositeNestingLevel"); }
        public void SetInvertPhase(uint trackID, bool value) { PropsOf(trackID).Set(Props.Key("InvertPhase"), value); }
        public void SetMute(uint trackID, bool value) { PropsOf(trackID).Set(Props.Key("Mute"), value); }
        public void SetPanXTouch(uint trackID, bool value) { throw new NotSupportedException("ITrackCOM.SetPanXTouch"); }
        public void SetSelected(uint trackID, bool value) { PropsOf(trackID).Set(Props.Key("Selected"), value); }
        public void SetSolo(uint trackID, bool value) { PropsOf(trackID).Set(Props.Key("Solo"), value); }
        public void SetTrackFadeBottomColor(uint trackID, Sony.RaldaVo.SFDIBPIXEL value) { PropsOf(trackID).Set(Props.Key("TrackFadeBottomColor"), value); }
        public void SetTrackFadeTopColor(uint trackID, Sony.RaldaVo.SFDIBPIXEL value) { PropsOf(trackID).Set(Props.Key("TrackFadeTopColor"), value); }
        public void SetTrackGroupMute(uint groupID, bool value) { PropsOf(groupID).Set(Props.Key("TrackGroupMute"), value); }
        public void SetTrackGroupName(uint groupID, string value) { PropsOf(groupID).Set(Props.Key("TrackGroupName"), value); }
        public void SetTrackGroupSolo(uint groupID, bool value) { PropsOf(groupID).Set(Props.Key("TrackGroupSolo"), value); }
        public void SetTrackMotion3DCameraDepthAdjust(uint trackID, TrackMotionType motionType, double value) { PropsOf(trackID).Set(Props.Key("TrackMotion3DCameraDepthAdjust", motionType), value); }
        public void SetTrackMotion3DCameraLensSeparation(uint trackID, TrackMotionType motionType, double value) { PropsOf(trackID).Set(Props.Key("TrackMotion3DCameraLensSeparation", motionType), value); }
        public void SetTrackMotionBlur(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionBlur", type, sessionID), value); }
        public void SetTrackMotionColor(uint trackID, TrackMotionType type, uint sessionID, Sony.RaldaVo.SFDIBPIXEL pxl) { PropsOf(trackID).Set(Props.Key("TrackMotionColor", type, sessionID), pxl); }
        public int SetTrackMotionEnabled(uint trackID, TrackMotionType type, bool value) { PropsOf(trackID).Set(Props.Key("TrackMotionEnabled", type), value); return 0; }
        public void SetTrackMotionIntensity(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionIntensity", type, sessionID), value); }
        public void SetTrackMotionKeyframeNanos(uint trackID, TrackMotionType type, uint sessionID, long nanos) { PropsOf(trackID).Set(Props.Key("TrackMotionKeyframeNanos", type, sessionID), nanos); }
        public void SetTrackMotionKeyframeSelected(uint trackID, TrackMotionType type, uint sessionID, bool value) { PropsOf(trackID).Set(Props.Key("TrackMotionKeyframeSelected", type, sessionID), value); }
        public void SetTrackMotionKeyframeSmoothness(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionKeyframeSmoothness", type, sessionID), value); }
        public void SetTrackMotionKeyframeType(uint trackID, TrackMotionType type, uint sessionID, VideoKeyframeType value) { PropsOf(trackID).Set(Props.Key("TrackMotionKeyframeType", type, sessionID), value); }
        public int SetTrackMotionOrgX(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOrgX", type, sessionID), value); return 0; }
        public int SetTrackMotionOrgY(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOrgY", type, sessionID), value); return 0; }
        public int SetTrackMotionOrgZ(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOrgZ", type, sessionID), value); return 0; }
        public int SetTrackMotionOriX(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOriX", type, sessionID), value); return 0; }
        public int SetTrackMotionOriY(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOriY", type, sessionID), value); return 0; }
        public int SetTrackMotionOriZ(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionOriZ", type, sessionID), value); return 0; }
        public int SetTrackMotionPosX(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionPosX", type, sessionID), value); return 0; }
        public int SetTrackMotionPosY(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionPosY", type, sessionID), value); return 0; }
        public int SetTrackMotionPosZ(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionPosZ", type, sessionID), value); return 0; }
        public int SetTrackMotionRotX(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionRotX", type, sessionID), value); return 0; }
        public int SetTrackMotionRotY(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionRotY", type, sessionID), value); return 0; }
        public int SetTrackMotionRotZ(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionRotZ", type, sessionID), value); return 0; }
        public int SetTrackMotionSclX(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionSclX", type, sessionID), value); return 0; }
        public int SetTrackMotionSclY(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionSclY", type, sessionID), value); return 0; }
        public int SetTrackMotionSclZ(uint trackID, TrackMotionType type, uint sessionID, double value) { PropsOf(trackID).Set(Props.Key("TrackMotionSclZ", type, sessionID), value); return 0; }
        public void SetVideoCompositeLevel(uint trackID, float value) { PropsOf(trackID).Set(Props.Key("VideoCompositeLevel"), value); }
        public void TrackMotionHasData(uint trackID, TrackMotionType type, out bool val) { val = false; }
        public void TrackMotionInitialize(uint trackID, TrackMotionType motionType) { }
    }

    public partial class EventCOM
    {
        public void GetChannelRemapping(uint trackID, long eventID, out ChannelRemapping channels) { channels = PropsOf(trackID, eventID).Get<ChannelRemapping>(Props.Key("ChannelRemapping")); }
        public void GetInvertPhase(uint trackID, long eventID, out bool invertPhase) { invertPhase = PropsOf(trackID, eventID).Get<bool>(Props.Key("InvertPhase")); }
        public void GetLocked(uint trackID, long eventID, out bool locked) { locked = PropsOf(trackID, eventID).Get<bool>(Props.Key("Locked")); }
        public void GetLoop(uint trackID, long eventID, out bool loop) { loop = PropsOf(trackID, eventID).Get<bool>(Props.Key("Loop")); }
        public void GetMaintainAspect(uint trackID, long eventID, out bool maintainAspect) { maintainAspect = PropsOf(trackID, eventID).Get<bool>(Props.Key("MaintainAspect")); }
        public void GetMute(uint trackID, long eventID, out bool mute) { mute = PropsOf(trackID, eventID).Get<bool>(Props.Key("Mute")); }
        public void GetReduceInterlace(uint trackID, long eventID, out bool reduceInterlace) { reduceInterlace = PropsOf(trackID, eventID).Get<bool>(Props.Key("ReduceInterlace")); }
        public void GetResampleMode(uint trackID, long eventID, out VideoResampleMode mode) { mode = PropsOf(trackID, eventID).Get<VideoResampleMode>(Props.Key("ResampleMode")); }
        public void GetSelected(uint trackID, long eventID, out bool selected) { selected = PropsOf(trackID, eventID).Get<bool>(Props.Key("Selected")); }
        public void GetSnapOffset(uint trackID, long eventID, out long nanos) { nanos = PropsOf(trackID, eventID).Get<long>(Props.Key("SnapOffset")); }
        public void GetSourceFirstChannel(uint trackID, long eventID, out uint firstChannel) { firstChannel = PropsOf(trackID, eventID).Get<uint>(Props.Key("SourceFirstChannel")); }
        public void GetSourceNumOfChannels(uint trackID, long eventID, out uint numOfChannels) { numOfChannels = PropsOf(trackID, eventID).Get<uint>(Props.Key("SourceNumOfChannels")); }
        public void GetSyncEventID(uint trackID, long eventID, out uint syncTrackID, out long syncEventID, out MediaType syncMediaType) { syncTrackID = 0; syncEventID = -1; syncMediaType = MediaType.Unknown; }
        public void GetSyncOffset(uint trackID, long eventID, out long nanos) { nanos = PropsOf(trackID, eventID).Get<long>(Props.Key("SyncOffset")); }
        public void SetChannelRemapping(uint trackID, long eventID, ChannelRemapping value) { PropsOf(trackID, eventID).Set(Props.Key("ChannelRemapping"), value); }
        public void SetInvertPhase(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("InvertPhase"), value); }
        public void SetLocked(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("Locked"), value); }
        public void SetLoop(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("Loop"), value); }
        public void SetMaintainAspect(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("MaintainAspect"), value); }
        public void SetMute(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("Mute"), value); }
        public void SetReduceInterlace(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("ReduceInterlace"), value); }
        public void SetResampleMode(uint trackID, long eventID, VideoResampleMode value) { PropsOf(trackID, eventID).Set(Props.Key("ResampleMode"), value); }
        public void SetSelected(uint trackID, long eventID, bool value) { PropsOf(trackID, eventID).Set(Props.Key("Selected"), value); }
        public void SetSnapOffset(uint trackID, long eventID, long nanos) { PropsOf(trackID, eventID).Set(Props.Key("SnapOffset"), nanos); }
        public void SetUnderSampleRate(uint trackID, long eventID, double value) { PropsOf(trackID, eventID).Set(Props.Key("UnderSampleRate"), value); }
        public void SyncEvent(uint trackID, long eventID, bool selected, bool grouped) { throw new NotSupportedException("IEventCOM.SyncEvent"); }
    }

    public partial class MediaCOM
    {
        public void AddImageSequence(string path, int imageCount, double fps, bool addToSelectedBin, out uint mediaID, out MetaPathType metaPathType) { throw new NotSupportedException("IMediaCOM.AddImageSequence"); }
        public void AddSubClip(string path, long start, long length, bool reverse, string displayName, out uint mediaID) { throw new NotSupportedException("IMediaCOM.AddSubClip"); }
        public int CanCreate3DSubClip(uint leftNodeID, uint rightNodeID) { throw new NotSupportedException("IMediaCOM.CanCreate3DSubClip"); }
        public int Create3DSubClip(uint leftNodeID, uint rightNodeID, out uint mediaID) { throw new NotSupportedException("IMediaCOM.Create3DSubClip"); }
        public void EnumSelectedMedia(int i, out uint mediaID, out MetaPathType metaType) { throw new NotSupportedException("IMediaCOM.EnumSelectedMedia"); }
        public void GenerateImageSequencePath(uint mediaID, string baseName, uint index, out string path) { throw new NotSupportedException("IMediaCOM.GenerateImageSequencePath"); }
        public void GetAverageDataRate(uint mediaID, out long rate) { rate = PropsOf(mediaID).Get<long>(Props.Key("AverageDataRate")); }
        public void GetComment(uint mediaID, out string comment) { comment = PropsOf(mediaID).Get<string>(Props.Key("Comment")); }
        public void GetDefaultTakeName(uint mediaID, out string name) { name = PropsOf(mediaID).Get<string>(Props.Key("DefaultTakeName")); }
        public void GetGeneratorEffectCOM(uint mediaID, out IEffectCOM com) { com = PropsOf(mediaID).Get<IEffectCOM>(Props.Key("GeneratorEffectCOM")); }
        public void GetImageSequenceBaseName(uint mediaID, out string name) { name = PropsOf(mediaID).Get<string>(Props.Key("ImageSequenceBaseName")); }
        public void GetImageSequenceCount(uint mediaID, out uint count) { count = PropsOf(mediaID).Get<uint>(Props.Key("ImageSequenceCount")); }
        public void GetImageSequencePath(uint mediaID, uint index, out string path) { path = PropsOf(mediaID).Get<string>(Props.Key("ImageSequencePath", index)); }
        public void GetRating(uint mediaID, out string rating) { rating = PropsOf(mediaID).Get<string>(Props.Key("Rating")); }
        public void GetRecordedDateTime(uint mediaID, out long time) { time = PropsOf(mediaID).Get<long>(Props.Key("RecordedDateTime")); }
        public void GetRulerFormat(uint mediaID, out RulerFormat format) { format = PropsOf(mediaID).Get<RulerFormat>(Props.Key("RulerFormat")); }
        public void GetStreamAlphaType(uint mediaID, uint streamID, out int alphaType) { alphaType = PropsOf(mediaID).Get<int>(Props.Key("StreamAlphaType", streamID)); }
        public void GetStreamAttributesText(uint mediaID, uint streamID, out string retval) { retval = PropsOf(mediaID).Get<string>(Props.Key("StreamAttributesText", streamID)); }
        public void GetStreamAudioDataRate(uint mediaID, uint streamID, out long rate) { rate = PropsOf(mediaID).Get<long>(Props.Key("StreamAudioDataRate", streamID)); }
        public void GetStreamAudioFormat(uint mediaID, uint streamID, out string text) { text = PropsOf(mediaID).Get<string>(Props.Key("StreamAudioFormat", streamID)); }
        public void GetStreamCodecFourCC(uint mediaID, uint streamID, out string retval) { retval = PropsOf(mediaID).Get<string>(Props.Key("StreamCodecFourCC", streamID)); }
        public void GetStreamColorDepth(uint mediaID, uint streamID, out int depth) { depth = PropsOf(mediaID).Get<int>(Props.Key("StreamColorDepth", streamID)); }
        public void GetStreamFieldOrder(uint mediaID, uint streamID, out int order) { order = PropsOf(mediaID).Get<int>(Props.Key("StreamFieldOrder", streamID)); }
        public void GetStreamPixelAspectRatio(uint mediaID, uint streamID, out double ratio) { ratio = PropsOf(mediaID).Get<double>(Props.Key("StreamPixelAspectRatio", streamID)); }
        public void GetStreamVideo3DMode(uint mediaID, uint streamID, out Stereo3DInputMode stereoMode) { stereoMode = PropsOf(mediaID).Get<Stereo3DInputMode>(Props.Key("StreamVideo3DMode", streamID)); }
        public void GetStreamVideo3DSwap(uint mediaID, uint streamID, out bool swap) { swap = PropsOf(mediaID).Get<bool>(Props.Key("StreamVideo3DSwap", streamID)); }
        public void GetStreamVideoBackgroundColor(uint mediaID, uint streamID, out uint color) { color = PropsOf(mediaID).Get<uint>(Props.Key("StreamVideoBackgroundColor", streamID)); }
        public void GetStreamVideoDataRate(uint mediaID, uint streamID, out long rate) { rate = PropsOf(mediaID).Get<long>(Props.Key("StreamVideoDataRate", streamID)); }
        public void GetStreamVideoFormat(uint mediaID, uint streamID, out string format) { format = PropsOf(mediaID).Get<string>(Props.Key("StreamVideoFormat", streamID)) ?? ""; }
        public void GetStreamVideoRotation(uint mediaID, uint streamID, out VideoOutputRotation rotation) { rotation = PropsOf(mediaID).Get<VideoOutputRotation>(Props.Key("StreamVideoRotation", streamID)); }
        public void GetSubClipParent(uint mediaID, out uint parentMediaID) { parentMediaID = PropsOf(mediaID).Get<uint>(Props.Key("SubClipParent")); }
        public void GetSubClipReversed(uint mediaID, out bool reversed) { reversed = PropsOf(mediaID).Get<bool>(Props.Key("SubClipReversed")); }
        public void GetSubClipStart(uint mediaID, out long nanos) { nanos = PropsOf(mediaID).Get<long>(Props.Key("SubClipStart")); }
        public void GetTapeName(uint mediaID, out string tapeName) { tapeName = PropsOf(mediaID).Get<string>(Props.Key("TapeName")); }
        public void GetTimecodeIn(uint mediaID, out long offsetFlags) { offsetFlags = PropsOf(mediaID).Get<long>(Props.Key("TimecodeIn")); }
        public void GetTimecodeOut(uint mediaID, out long offsetFlags) { offsetFlags = PropsOf(mediaID).Get<long>(Props.Key("TimecodeOut")); }
        public void GetTitle(uint mediaID, out string title) { title = PropsOf(mediaID).Get<string>(Props.Key("Title")); }
        public void GetVidCapComment(uint mediaID, out string vidCapComment) { vidCapComment = PropsOf(mediaID).Get<string>(Props.Key("VidCapComment")); }
        public void RestoreTimecodeIn(uint mediaID) { throw new NotSupportedException("IMediaCOM.RestoreTimecodeIn"); }
        public void SetComment(uint mediaID, string value) { PropsOf(mediaID).Set(Props.Key("Comment"), value); }
        public void SetGeneratorSize(uint mediaID, uint streamID, int width, int height) { throw new NotSupportedException("IMediaCOM.SetGeneratorSize"); }
        public void SetRulerFormat(uint mediaID, RulerFormat value) { PropsOf(mediaID).Set(Props.Key("RulerFormat"), value); }
        public void SetStreamAlphaType(uint mediaID, uint streamID, int value) { PropsOf(mediaID).Set(Props.Key("StreamAlphaType", streamID), value); }
        public void SetStreamFieldOrder(uint mediaID, uint streamID, int value) { PropsOf(mediaID).Set(Props.Key("StreamFieldOrder", streamID), value); }
        public void SetStreamPixelAspectRatio(uint mediaID, uint streamID, double value) { PropsOf(mediaID).Set(Props.Key("StreamPixelAspectRatio", streamID), value); }
        public void SetStreamVideo3DMode(uint mediaID, uint streamID, Stereo3DInputMode value) { PropsOf(mediaID).Set(Props.Key("StreamVideo3DMode", streamID), value); }
        public void SetStreamVideo3DSwap(uint mediaID, uint streamID, bool value) { PropsOf(mediaID).Set(Props.Key("StreamVideo3DSwap", streamID), value); }
        public void SetStreamVideoBackgroundColor(uint mediaID, uint streamID, uint color) { PropsOf(mediaID).Set(Props.Key("StreamVideoBackgroundColor", streamID), color); }
        public void SetStreamVideoRotation(uint mediaID, uint streamID, VideoOutputRotation value) { PropsOf(mediaID).Set(Props.Key("StreamVideoRotation", streamID), value); }
        public void SetTapeName(uint mediaID, string value) { PropsOf(mediaID).Set(Props.Key("TapeName"), value); }
        public void SetTimecodeIn(uint mediaID, long nanos) { PropsOf(mediaID).Set(Props.Key("TimecodeIn"), nanos); }
        public void SetTimecodeOut(uint mediaID, long nanos) { PropsOf(mediaID).Set(Props.Key("TimecodeOut"), nanos); }
    }

    public partial class BusTrackCOM
    {
        public void GetBusTrackFadeBottomColor(int busID, out Sony.RaldaVo.SFDIBPIXEL value) { value = PropsOf(busID).Get<Sony.RaldaVo.SFDIBPIXEL>(Props.Key("BusTrackFadeBottomColor")); }
        public void GetBusTrackFadeTopColor(int busID, out Sony.RaldaVo.SFDIBPIXEL value) { value = PropsOf(busID).Get<Sony.RaldaVo.SFDIBPIXEL>(Props.Key("BusTrackFadeTopColor")); }
        public void GetBypass(int busID, out bool value) { value = PropsOf(busID).Get<bool>(Props.Key("Bypass")); }
        public void GetDescription(int busID, out string value) { value = PropsOf(busID).Get<string>(Props.Key("Description")); }
        public void GetMute(int busID, out bool onOff) { onOff = PropsOf(busID).Get<bool>(Props.Key("Mute")); }
        public void GetPanType(int busID, out int index) { index = PropsOf(busID).Get<int>(Props.Key("PanType")); }
        public void GetRenderEnabled(int busID, int mix, out bool onOff) { onOff = PropsOf(busID).Get<bool>(Props.Key("RenderEnabled", mix)); }
        public void GetRenderOrder(int busID, int mix, out int value) { value = PropsOf(busID).Get<int>(Props.Key("RenderOrder", mix)); }
        public void GetSolo(int busID, out bool onOff) { onOff = PropsOf(busID).Get<bool>(Props.Key("Solo")); }
        public void SetBusTrackFadeBottomColor(int busID, Sony.RaldaVo.SFDIBPIXEL value) { PropsOf(busID).Set(Props.Key("BusTrackFadeBottomColor"), value); }
        public void SetBusTrackFadeTopColor(int busID, Sony.RaldaVo.SFDIBPIXEL value) { PropsOf(busID).Set(Props.Key("BusTrackFadeTopColor"), value); }
        public void SetBypass(int busID, bool value) { PropsOf(busID).Set(Props.Key("Bypass"), value); }
        public void SetDescription(int busID, string value) { PropsOf(busID).Set(Props.Key("Description"), value); }
        public void SetMute(int busID, bool value) { PropsOf(busID).Set(Props.Key("Mute"), value); }
        public void SetPanType(int busID, int value) { PropsOf(busID).Set(Props.Key("PanType"), value); }
        public void SetRenderEnabled(int busID, int mix, bool value) { PropsOf(busID).Set(Props.Key("RenderEnabled", mix), value); }
        public void SetRenderOrder(int busID, int mix, int value) { PropsOf(busID).Set(Props.Key("RenderOrder", mix), value); }
        public void SetSolo(int busID, bool value) { PropsOf(busID).Set(Props.Key("Solo"), value); }
    }

    public partial class RendererCOM
    {
        public void ShowAboutBox(uint rendererID, IntPtr hwndOwner) { throw new NotSupportedException("IRendererCOM.ShowAboutBox"); }
    }

    public partial class RenderTemplateCOM
    {
        public int GetAVInfo(Sony.RaldaVo.IFormatInfoList infoList) { throw new NotSupportedException("IRenderTemplateCOM.GetAVInfo"); }
        public void ReportInvalidTemplate(int status, IntPtr hwndOwner) { throw new NotSupportedException("IRenderTemplateCOM.ReportInvalidTemplate"); }
    }

}
