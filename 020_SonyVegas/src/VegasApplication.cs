/*
 * Wraps the host application's COM interface as a single managed object that scripts use to reach
 * the active project, transport, plug-ins, renderers, file dialogs, dock views and host events.
 * The constructor stores the COM interface in a static slot, reads the app names, culture and skin
 * colors, and captures the active project and a transport controller. Initialize must then be
 * called separately to supply the main and notify window handles. Most members forward to the
 * stored COM interface or to the active project's COM object; open and import paths create a
 * short-lived file-open COM object per call and release it in a finally block. Event subscriptions
 * live in a per-event linked list that FireEvent walks, with each entry's invoker casting the
 * handler and building typed arguments from the raw COM payload.
 */
namespace Sony.Vegas{using S=System;using SR=System.Runtime.InteropServices;using SWF=System.Windows.Forms;using SC=System.Collections;using SG=System.Globalization;
/// <summary>
/// Only myCOM and myProject are read by most operations; myMainWindow and myHwndExternNotify stay
/// unset until Initialize runs, and myRenderers stays null until Renderers is first read.
/// </summary>
public class Vegas{private readonly TransportControl myTransportControl;private Project myProject;private IVegasCOM myCOM;private readonly string myLongAppName;private readonly string myShortAppName;private Win32Window myMainWindow;private nint myHwndExternNotify;private Renderers myRenderers;
/// <summary>
/// Looks up a localized string in theCultureInfo and falls back to the key itself, so a missing
/// resource shows e.g. "errCreateProj" instead of null.
/// </summary>
public static string LRZ(string rezName){string t=theVegasResourceManager.GetString(rezName,theCultureInfo);if(null==t)return rezName;return t;}
/// <summary>
/// The static COM property returns whichever interface the first constructed instance registered,
/// while GetCOM returns this instance's own field.
/// </summary>
public static IVegasCOM COM{get{return TheVegasCOM;}}internal IVegasCOM GetCOM(){return myCOM;}
/// <summary>
/// EventTable maps each VegasEventID to the head of an EventTableEntry chain.
/// </summary>
public string LongAppName{get{return myLongAppName;}}public string ShortAppName{get{return myShortAppName;}}private readonly SC.Hashtable EventTable=new SC.Hashtable();
/// <summary>
/// The static TheVegasCOM slot can be filled only once, so a second construction throws
/// ApplicationException. The culture built from the host language ID replaces the static default,
/// so LRZ results change after this point. InitAppColors runs before the transport and project are
/// captured.
/// </summary>
internal Vegas(IVegasCOM vegasCOM){myCOM=vegasCOM;if(null!=TheVegasCOM)throw new S.ApplicationException();TheVegasCOM=vegasCOM;myCOM.GetLongAppName(out myLongAppName);myCOM.GetShortAppName(out myShortAppName);theCultureInfo=new System.Globalization.CultureInfo(myCOM.GetLanguageID());InitAppColors();myTransportControl=new TransportControl();myProject=Project.ActiveProject;}
/// <summary>
/// Reads the custom-colors flag and each of the fifteen skin colors from the host as ARGB integers,
/// then publishes them through static skin settings that other UI code reads.
/// </summary>
private void InitAppColors(){bool t;myCOM.GetUsingCustomAppColors(out t);Sony.RaldaVo.Skins.Skins.UsingCustomColors=t;Sony.RaldaVo.Skins.Skins.Colors=new Sony.RaldaVo.Skins.SkinColors{ButtonFace=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ButtonFace)),ButtonText=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ButtonText)),ButtonShadow=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ButtonShadow)),ButtonHighlight=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ButtonHighlight)),ControlLight=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ControlLight)),ControlLightLight=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ControlLightLight)),ControlDarkDark=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ControlDarkDark)),ControlDark=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.ControlDark)),GrayText=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.GrayText)),Highlight=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.Highlight)),HighlightText=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.HighlightText)),MenuBackground=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.MenuBackground)),MenuText=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.MenuText)),WindowBackground=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.WindowBackground)),WindowText=S.Drawing.Color.FromArgb(myCOM.GetAppSkinColor(AppSkinColorID.WindowText))};}
/// <summary>
/// Kept separate from the constructor, so MainWindow returns null and ExternNotifyHWND returns zero
/// until the host calls this.
/// </summary>
internal void Initialize(nint hwndVegas,nint hwndExternNotify){myMainWindow=new Win32Window(hwndVegas);myHwndExternNotify=hwndExternNotify;}
public SWF.IWin32Window MainWindow{get{return myMainWindow;}}
public SG.CultureInfo AppCultureInfo{get{return theCultureInfo;}}
public nint ExternNotifyHWND{get{return myHwndExternNotify;}}
/// <summary>
/// The string comes from an out parameter of the COM call and stays null if the call leaves it
/// unset.
/// </summary>
public string Version{get{string t=null;myCOM.GetVersionString(out t);return t;}}
public string TemporaryFilesPath{get{string t=null;myCOM.GetTempFilesPath(out t);return t;}}
public string ApplicationDataPath{get{return GetApplicationDataPath(S.Environment.SpecialFolder.ApplicationData);}}
/// <summary>
/// Accepts only ApplicationData, LocalApplicationData and CommonApplicationData; any other folder
/// throws ArgumentException before the host is asked.
/// </summary>
public string GetApplicationDataPath(S.Environment.SpecialFolder baseFolder){string t=null;switch(baseFolder){case S.Environment.SpecialFolder.ApplicationData:case S.Environment.SpecialFolder.LocalApplicationData:case S.Environment.SpecialFolder.CommonApplicationData:myCOM.GetAppDataPath(baseFolder,out t);break;default:throw new S.ArgumentException();}return t;}
/// <summary>
/// Derived from the location of the executing assembly, not from the host, so it is the folder
/// holding this library.
/// </summary>
public string InstallationDirectory{get{return S.IO.Path.GetDirectoryName(S.Reflection.Assembly.GetExecutingAssembly().Location);}}
public Project Project{get{return myProject;}}
public TransportControl Transport{get{return myTransportControl;}}
/// <summary>
/// Asks the active project's COM object for the plug-in root of the given category and wraps it;
/// each property read builds a new PlugInNode, so callers should not expect the same instance
/// twice.
/// </summary>
private PlugInNode GetPlugInByType(PlugInType type){IPlugInNodeCOM root=null;myProject.GetCOM().GetPlugInRoot((int)type,out root);if(null==root)throw new S.ApplicationException(LRZ("errNoPlugInRoot"));return new PlugInNode(root);}
public PlugInNode PlugIns{get{return GetPlugInByType(PlugInType.Root);}}
public PlugInNode VideoFX{get{return GetPlugInByType(PlugInType.VideoFilter);}}
public PlugInNode AudioFX{get{return GetPlugInByType(PlugInType.AudioAll);}}
public PlugInNode Transitions{get{return GetPlugInByType(PlugInType.VideoTransition);}}
public PlugInNode Generators{get{return GetPlugInByType(PlugInType.VideoGenerator);}}
public PlugInNode VideoCompositeFX{get{return GetPlugInByType(PlugInType.Video2to1);}}
/// <summary>
/// Created lazily on first read and bound to the project current at that moment, then reused on
/// every later read.
/// </summary>
public Renderers Renderers{get{if(null==myRenderers)myRenderers=new Renderers(Project);return myRenderers;}}
/// <summary>
/// Cursor, LoopPlayback, LoopMode, SelectionStart and SelectionLength all forward to the one
/// transport controller, so LoopPlayback and LoopMode read and write the same value.
/// </summary>
public Timecode Cursor{get{return myTransportControl.CursorPosition;}set{myTransportControl.CursorPosition=value;}}
public bool LoopPlayback{get{return myTransportControl.LoopMode;}set{myTransportControl.LoopMode=value;}}
public bool LoopMode{get{return Transport.LoopMode;}set{Transport.LoopMode=value;}}
/// <summary>
/// The selection is the transport's loop region; setting SelectionStart moves the loop region
/// start.
/// </summary>
public Timecode SelectionStart{get{return Transport.LoopRegionStart;}set{Transport.LoopRegionStart=value;}}
public Timecode SelectionLength{get{return Transport.LoopRegionLength;}set{Transport.LoopRegionLength=value;}}
public bool BypassAllAudioFX{get{bool t=false;myCOM.GetBypassAllAudioFX(out t);return t;}set{myCOM.SetBypassAllAudioFX(value);}}
/// <summary>
/// The out flag from the host becomes the return value.
/// </summary>
public bool NewProject(bool promptSave,bool showDialog){bool t=false;myProject.GetCOM().NewProject(promptSave,showDialog,out t);return t;}
public bool NewProject(){return NewProject(true,false);}
public bool SaveProjectDialog(string fileName){return myProject.SaveProject(fileName,ShowDialogOption.Always,false,true);}
/// <summary>
/// A non-empty name saves without any dialog (Never); null or empty falls back to Default, leaving
/// the host to decide whether to prompt.
/// </summary>
public bool SaveProject(string fileName){ShowDialogOption flags=ShowDialogOption.Default;if(!string.IsNullOrEmpty(fileName))flags=ShowDialogOption.Never;return myProject.SaveProject(fileName,flags,false,true);}
public bool SaveProject(){return myProject.SaveProject(null,ShowDialogOption.Default,false,true);}
public bool ArchiveProject(string fileName){return myProject.ArchiveProject(fileName,ArchiveProjectFlags.None);}
public bool ArchiveProject(string fileName,ArchiveProjectFlags flags){return myProject.ArchiveProject(fileName,flags);}
public Project ReadProject(string path){return ReadProject(path,null);}
/// <summary>
/// Validates the path first, wraps the optional callback for the host, and returns a new Project
/// wrapper around the read project rather than replacing the active one; a null result from the
/// host throws with the localized errCreateProj message.
/// </summary>
public Project ReadProject(string path,IProgressCallback callback){ValidateInputFile(path);IProjectCOM project=null;IProjectProgressUpdateCOM progressCallback=null==callback?null:new ProgressManagerCallback(callback);myProject.GetCOM().ReadProject(path,progressCallback,out project);if(null==project)throw new S.ApplicationException(LRZ("errCreateProj"));return new Project(myCOM,project);}
public Project CreateEmptyProject(){return CreateEmptyProject(null);}
/// <summary>
/// Same pattern as ReadProject without a path; the new project is separate from the active one held
/// in myProject.
/// </summary>
public Project CreateEmptyProject(IProgressCallback callback){IProjectCOM project=null;IProjectProgressUpdateCOM progressCallback=null==callback?null:new ProgressManagerCallback(callback);myProject.GetCOM().CreateEmptyProject(progressCallback,out project);if(null==project)throw new S.ApplicationException(LRZ("errCreateProj"));return new Project(myCOM,project);}
/// <summary>
/// OpenFile and ImportFile differ only in the projectAsMedia flag passed to DoFileOpen, which
/// decides whether a project file is opened as a project or imported as media.
/// </summary>
public void OpenFile(string fileName){DoFileOpen(fileName,false,false);}
public void OpenFile(string fileName,bool mediaPoolOnly){DoFileOpen(fileName,mediaPoolOnly,false);}
public void ImportFile(string fileName){DoFileOpen(fileName,false,true);}
public void ImportFile(string fileName,bool mediaPoolOnly){DoFileOpen(fileName,mediaPoolOnly,true);}
public SWF.DialogResult OpenFileDialog(){return DoFileOpenDialog(null,false,false,false,null);}
public SWF.DialogResult OpenFileDialog(string initialDir){return DoFileOpenDialog(initialDir,false,false,false,null);}
public SWF.DialogResult OpenFileDialog(string initialDir,bool mediaPoolOnly){return DoFileOpenDialog(initialDir,false,mediaPoolOnly,false,null);}
/// <summary>
/// The collector receives one path per file the dialog opened; on Cancel the array may be empty.
/// </summary>
public SWF.DialogResult OpenFileDialog(string initialDir,bool mediaPoolOnly,out string[] filePaths){FileOpenInfoList fileOpenInfoList=new FileOpenInfoList();SWF.DialogResult result=DoFileOpenDialog(initialDir,false,mediaPoolOnly,false,fileOpenInfoList);filePaths=fileOpenInfoList.ToFilePathArray();return result;}
/// <summary>
/// Import dialogs pass true for both showMediaOnly and projectsAsMedia, while open dialogs pass
/// false for both.
/// </summary>
public SWF.DialogResult ImportFileDialog(){return DoFileOpenDialog(null,true,false,true,null);}
public SWF.DialogResult ImportFileDialog(string initialDir){return DoFileOpenDialog(initialDir,true,false,true,null);}
public SWF.DialogResult ImportFileDialog(string initialDir,bool mediaPoolOnly){return DoFileOpenDialog(initialDir,true,mediaPoolOnly,true,null);}
public SWF.DialogResult ImportFileDialog(string initialDir,bool mediaPoolOnly,out string[] filePaths){FileOpenInfoList fileOpenInfoList=new FileOpenInfoList();SWF.DialogResult result=DoFileOpenDialog(initialDir,true,mediaPoolOnly,true,fileOpenInfoList);filePaths=fileOpenInfoList.ToFilePathArray();return result;}
public SWF.DialogResult ImportMediaFromProjectDialog(){return DoImportMediaFromProjectDialog(null,null);}
public SWF.DialogResult ImportMediaFromProjectDialog(string initialDir){return DoImportMediaFromProjectDialog(initialDir,null);}
public SWF.DialogResult ImportMediaFromProjectDialog(string initialDir,out string[] filePaths){FileOpenInfoList fileOpenInfoList=new FileOpenInfoList();SWF.DialogResult result=DoImportMediaFromProjectDialog(initialDir,fileOpenInfoList);filePaths=fileOpenInfoList.ToFilePathArray();return result;}
public void ImportMediaFromProject(string fileName,bool importBins,bool mergeBins){DoImportMediaFromProject(fileName,importBins,mergeBins);}
/// <summary>
/// Any exception, including the ApplicationException for an unknown dialog result, is turned into
/// false; true means the dialog returned OK after the host went idle.
/// </summary>
public bool OpenProject(){try{SWF.DialogResult result=DoFileOpenDialog(null,false,false,false,null);WaitForIdle();return SWF.DialogResult.OK==result;}catch(S.Exception){return false;}}
/// <summary>
/// A null or empty name shows the open dialog; otherwise the file is opened directly and true is
/// returned once the host is idle, with any exception reported as false.
/// </summary>
public bool OpenProject(string fileName){try{if(string.IsNullOrEmpty(fileName)){SWF.DialogResult result=DoFileOpenDialog(null,false,false,false,null);myCOM.WaitForIdle();return SWF.DialogResult.OK==result;}{DoFileOpen(fileName,false,false);WaitForIdle();return true;}}catch(S.Exception){return false;}}
/// <summary>
/// Accepts a project file only when it is not being imported as media, or when it also contains
/// media; a non-project file must contain media. For example, importing a project with no media
/// throws ArgumentOutOfRangeException before OpenFiles runs. The finally releases the COM object
/// even when validation throws.
/// </summary>
private void DoFileOpen(string fileName,bool mediaPoolOnly,bool projectAsMedia){IFileOpenCOM fileOpen=null;try{ValidateInputFile(fileName);myProject.GetCOM().CreateFileOpenCOM(out fileOpen);fileOpen.AddFile(fileName,projectAsMedia);if(fileOpen.IsAnyProject()){if(projectAsMedia&&!fileOpen.IsAnyMedia())throw new S.ArgumentOutOfRangeException();}else if(!fileOpen.IsAnyMedia())throw new S.ArgumentOutOfRangeException();fileOpen.OpenFiles(mediaPoolOnly,projectAsMedia);}finally{if(null!=fileOpen&&SR.Marshal.IsComObject(fileOpen))SR.Marshal.ReleaseComObject(fileOpen);}}
/// <summary>
/// Only project files are accepted here; if the file-open object reports no project,
/// ArgumentOutOfRangeException is thrown and the COM object is still released.
/// </summary>
private void DoImportMediaFromProject(string fileName,bool importBins,bool mergeBins){IFileOpenCOM fileOpen=null;try{ValidateInputFile(fileName);myProject.GetCOM().CreateFileOpenCOM(out fileOpen);fileOpen.AddProjectFileForImportMedia(fileName);if(!fileOpen.IsAnyProject())throw new S.ArgumentOutOfRangeException();fileOpen.OpenMediaFromProjectFiles(importBins,mergeBins);}finally{if(null!=fileOpen&&SR.Marshal.IsComObject(fileOpen))SR.Marshal.ReleaseComObject(fileOpen);}}
/// <summary>
/// The directory is checked only when one is given. A host result of 0 maps to OK, 1 to Cancel, and
/// anything else throws ApplicationException; the COM object is released on every path.
/// </summary>
private SWF.DialogResult DoFileOpenDialog(string initialDir,bool showMediaOnly,bool mediaPoolOnly,bool projectsAsMedia,FileOpenInfoList infoList){IFileOpenCOM fileOpenCOM=null;try{if(null!=initialDir)ValidateDirectoryString(initialDir);myProject.GetCOM().CreateFileOpenCOM(out fileOpenCOM);if(null!=infoList)fileOpenCOM.SetFileOpenInfoList(infoList);int iResult=fileOpenCOM.DoFileOpenDialog(initialDir,showMediaOnly,mediaPoolOnly,projectsAsMedia);switch(iResult){case 0:return SWF.DialogResult.OK;case 1:return SWF.DialogResult.Cancel;default:throw new S.ApplicationException();}}finally{if(null!=fileOpenCOM&&SR.Marshal.IsComObject(fileOpenCOM))SR.Marshal.ReleaseComObject(fileOpenCOM);}}
/// <summary>
/// Follows the same result mapping and release rule as DoFileOpenDialog, but runs the
/// import-media-from-project dialog.
/// </summary>
private SWF.DialogResult DoImportMediaFromProjectDialog(string initialDir,FileOpenInfoList infoList){IFileOpenCOM fileOpenCOM=null;try{if(null!=initialDir)ValidateDirectoryString(initialDir);myProject.GetCOM().CreateFileOpenCOM(out fileOpenCOM);if(null!=infoList)fileOpenCOM.SetFileOpenInfoList(infoList);int iResult=fileOpenCOM.DoImportMediaFromProjectDialog(initialDir);switch(iResult){case 0:return SWF.DialogResult.OK;case 1:return SWF.DialogResult.Cancel;default:throw new S.ApplicationException();}}finally{if(null!=fileOpenCOM&&SR.Marshal.IsComObject(fileOpenCOM))SR.Marshal.ReleaseComObject(fileOpenCOM);}}
public void WaitForIdle(){myCOM.WaitForIdle();}
public RenderStatus BeginRender(RenderArgs args){return myProject.BeginRender(args);}
public RenderStatus Render(RenderArgs args){return myProject.Render(args);}
public RenderStatus Render(string outputFile,RenderTemplate renderTemplate,Timecode start,Timecode length){return myProject.Render(outputFile,renderTemplate,start,length);}
public RenderStatus Render(string outputFile,RenderTemplate renderTemplate){return myProject.Render(outputFile,renderTemplate);}
/// <summary>
/// A null renderer throws before the dialog. The current choice is passed only when it reports
/// itself valid, and the owner handle defaults to zero. Any nonzero host result yields Cancel with
/// a null template; zero wraps the edited COM template under the renderer's ID and yields OK.
/// </summary>
public SWF.DialogResult ShowRenderTemplateEditDialog(SWF.IWin32Window ownerWindow,Renderer renderer,bool includeDefaultTemplate,bool multichannelEnabled,RenderTemplate currentChoice,out RenderTemplate editedTemplate){if(null==renderer)throw new S.ArgumentNullException();nint ownerHandle=S.IntPtr.Zero;if(null!=ownerWindow)ownerHandle=ownerWindow.Handle;IRenderTemplateCOM editedTemplateCOM;IRenderTemplateCOM currentTemplateCOM=null;if(null!=currentChoice&&currentChoice.IsValid())currentTemplateCOM=currentChoice.COM;int iRes=myProject.GetCOM().ShowRenderTemplateEditDialog(ownerHandle,renderer.ID,includeDefaultTemplate,multichannelEnabled,currentTemplateCOM,out editedTemplateCOM);if(0!=iRes){editedTemplate=null;return SWF.DialogResult.Cancel;}editedTemplate=new RenderTemplate(renderer.ID,editedTemplateCOM);return SWF.DialogResult.OK;}
public SWF.DialogResult ShowRenderTemplateEditDialog(SWF.IWin32Window ownerWindow,Renderer renderer,bool includeDefaultTemplate,RenderTemplate currentChoice,out RenderTemplate editedTemplate){return ShowRenderTemplateEditDialog(ownerWindow,renderer,includeDefaultTemplate,false,currentChoice,out editedTemplate);}
public SWF.DialogResult ShowRenderTemplateEditDialog(SWF.IWin32Window ownerWindow,Renderer renderer,RenderTemplate currentChoice,out RenderTemplate editedTemplate){return ShowRenderTemplateEditDialog(ownerWindow,renderer,false,currentChoice,out editedTemplate);}
/// <summary>
/// A null output file skips validation, and a null seek time sends -1 to the host. A seek time past
/// the project end throws; e.g. with a 10 s project, a 12 s seek fails the Length.Nanos check. The
/// host's integer status is cast to RenderStatus.
/// </summary>
public RenderStatus SaveSnapshot(string outputFile,ImageFileFormat format,Timecode seekTime){if(null!=outputFile)ValidateOutputFile(outputFile);long llNanos=-1;if(null!=seekTime)llNanos=seekTime.Nanos;if(Project.Length.Nanos<llNanos)throw new S.ArgumentOutOfRangeException();int iRenderStatus=0;myCOM.SaveSnapshot(outputFile,(int)format,llNanos,out iRenderStatus);return(RenderStatus)iRenderStatus;}
public RenderStatus SaveSnapshot(string outputFile,ImageFileFormat format){return SaveSnapshot(outputFile,format,null);}
/// <summary>
/// Passing a null file and Unknown format leaves the destination and format to the host.
/// </summary>
public RenderStatus SaveSnapshot(Timecode seekTime){return SaveSnapshot(null,ImageFileFormat.Unknown,seekTime);}
public RenderStatus SaveSnapshot(){return SaveSnapshot(null,ImageFileFormat.Unknown,null);}
public void UpdateUI(){myCOM.UpdateUI();}
/// <summary>
/// The host reports being inside a script by returning 0.
/// </summary>
private bool IsInScript(){return 0==myCOM.IsInScript();}
/// <summary>
/// Inside a script the host is only flagged to exit the application when the script ends, and the
/// method returns without calling Exit.
/// </summary>
public void Exit(){if(IsInScript()){myCOM.SetScriptExitFlags(ScriptExitFlags.ExitApplication,true);return;}myCOM.Exit();}
public void DebugOut(string sz){myCOM.DebugOut(sz);}
public void DebugClear(){myCOM.DebugClear();}
/// <summary>
/// Rejects null, paths longer than 260 characters, and paths with no existing file; the last case
/// uses the localized errFileNoExist format with the path inserted.
/// </summary>
internal static void ValidateInputFile(string path){if(null==path)throw new S.ArgumentNullException();if(260<path.Length)throw new S.IO.PathTooLongException();if(!S.IO.File.Exists(path))throw new S.ArgumentException(string.Format(LRZ("errFileNoExist"),path));}
/// <summary>
/// Only the parent directory must exist, not the file. A bare file name gives an empty directory
/// string, which fails the existence check; a root path gives null, which throws
/// ArgumentNullException.
/// </summary>
internal static void ValidateOutputFile(string path){if(null==path)throw new S.ArgumentNullException();if(260<path.Length)throw new S.IO.PathTooLongException();ValidateDirectoryString(S.IO.Path.GetDirectoryName(path));}
internal static void ValidateDirectoryString(string path){if(null==path)throw new S.ArgumentNullException();if(260<path.Length)throw new S.IO.PathTooLongException();if(!S.IO.Directory.Exists(path))throw new S.ArgumentException(string.Format(LRZ("errDirNoExist"),path));}
/// <summary>
/// Requires the domain manager to exist, then hands the worker's inner worker to the host's
/// progress queue.
/// </summary>
public void QueueProgressWorker(ProgressWorker worker){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();myCOM.QueueProgmanEvent(worker.GetInnerWorker());}
public void CancelAsynchronousTasks(){myCOM.CancelProgMan();}
internal void ClearEventTable(){EventTable.Clear();}
/// <summary>
/// Appends the new entry at the tail of the chain for this event, so handlers fire in subscription
/// order. Adding the same handler twice creates two entries that both fire. The host is asked to
/// subscribe on every add, not only the first.
/// </summary>
internal void AddEventInvoker(VegasEventID id,VegasEventInvoker invoker,S.Delegate handler){EventTableEntry newEntry=new EventTableEntry(invoker,handler);EventTableEntry entry=(EventTableEntry)EventTable[id];if(null==entry){EventTable[id]=newEntry;}else{while(null!=entry.Next)entry=entry.Next;entry.Next=newEntry;}myCOM.SubscribeEvent(id);}
/// <summary>
/// Removes only the first entry matching both invoker and handler. If none matches, nothing changes
/// and the host is not told; otherwise the head is replaced or the previous entry is relinked, then
/// the host unsubscribes once.
/// </summary>
internal void RemoveEventInvoker(VegasEventID id,VegasEventInvoker invoker,S.Delegate handler){EventTableEntry previousEntry=null;EventTableEntry entry=(EventTableEntry)EventTable[id];while((null!=entry)&&!entry.Match(invoker,handler)){previousEntry=entry;entry=entry.Next;}if(null==entry)return;if(null==previousEntry){EventTable[id]=entry.Next;}else{previousEntry.Next=entry.Next;}myCOM.UnsubscribeEvent(id);}
/// <summary>
/// Called with the raw COM payload; each entry's invoker casts its handler to the right delegate
/// type and builds the typed event arguments.
/// </summary>
internal void FireEvent(VegasEventID id,object comArgs){for(EventTableEntry entry=(EventTableEntry)EventTable[id];null!=entry;entry=entry.Next){entry.Invoker(id,comArgs,entry.Handler);}}
/// <summary>
/// The COM payload is ignored and handlers receive EventArgs.Empty.
/// </summary>
internal void InvokeEventHandler(VegasEventID id,object comArgs,S.Delegate handler){((S.EventHandler)handler)(this,S.EventArgs.Empty);}
internal void InvokeProjectOpeningEventHandler(VegasEventID id,object comArgs,S.Delegate handler){((ProjectOpeningEventHandler)handler)(this,new ProjectOpeningEventArgs(comArgs));}
/// <summary>
/// Each accessor builds a fresh invoker delegate; delegate equality on the same target and method
/// lets remove find the entry that add created.
/// </summary>
public event ProjectOpeningEventHandler ProjectOpening{add{AddEventInvoker(VegasEventID.ProjectOpening,new VegasEventInvoker(InvokeProjectOpeningEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.ProjectOpening,new VegasEventInvoker(InvokeProjectOpeningEventHandler),value);}}
public event S.EventHandler ProjectOpened{add{AddEventInvoker(VegasEventID.ProjectOpened,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.ProjectOpened,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler ProjectClosed{add{AddEventInvoker(VegasEventID.ProjectClosed,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.ProjectClosed,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler RenderStarted{add{AddEventInvoker(VegasEventID.RenderStarted,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.RenderStarted,new VegasEventInvoker(InvokeEventHandler),value);}}
/// <summary>
/// Shared by RenderProgress and RenderFinished, wrapping the COM payload in RenderStatusEventArgs.
/// </summary>
internal void InvokeRenderStatusEventHandler(VegasEventID id,object comArgs,S.Delegate handler){((RenderStatusEventHandler)handler)(this,new RenderStatusEventArgs(comArgs));}
public event RenderStatusEventHandler RenderProgress{add{AddEventInvoker(VegasEventID.RenderProgress,new VegasEventInvoker(InvokeRenderStatusEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.RenderProgress,new VegasEventInvoker(InvokeRenderStatusEventHandler),value);}}
public event RenderStatusEventHandler RenderFinished{add{AddEventInvoker(VegasEventID.RenderFinished,new VegasEventInvoker(InvokeRenderStatusEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.RenderFinished,new VegasEventInvoker(InvokeRenderStatusEventHandler),value);}}
public event S.EventHandler AppInitialized{add{AddEventInvoker(VegasEventID.AppInitialized,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.AppInitialized,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler AppActivated{add{AddEventInvoker(VegasEventID.AppActivated,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.AppActivated,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler AppDeactivate{add{AddEventInvoker(VegasEventID.AppDeactivate,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.AppDeactivate,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler AppSkinChanged{add{AddEventInvoker(VegasEventID.AppSkinChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.AppSkinChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler ProjectSaving{add{AddEventInvoker(VegasEventID.ProjectSaving,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.ProjectSaving,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler ProjectSaved{add{AddEventInvoker(VegasEventID.ProjectSaved,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.ProjectSaved,new VegasEventInvoker(InvokeEventHandler),value);}}
public event MissingMediaEventHandler MissingMedia{add{AddEventInvoker(VegasEventID.MissingMedia,new VegasEventInvoker(InvokeMissingMedia),value);}remove{RemoveEventInvoker(VegasEventID.MissingMedia,new VegasEventInvoker(InvokeMissingMedia),value);}}
/// <summary>
/// Wraps the COM payload in MissingMediaEventArgs for MissingMedia subscribers.
/// </summary>
internal void InvokeMissingMedia(VegasEventID id,object comArgs,S.Delegate handler){((MissingMediaEventHandler)handler)(this,new MissingMediaEventArgs(comArgs));}
public event S.EventHandler TrackCountChanged{add{AddEventInvoker(VegasEventID.TrackCountChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.TrackCountChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler TrackStateChanged{add{AddEventInvoker(VegasEventID.TrackStateChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.TrackStateChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler TrackEventCountChanged{add{AddEventInvoker(VegasEventID.TrackEventCountChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.TrackEventCountChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler TrackEventStateChanged{add{AddEventInvoker(VegasEventID.TrackEventStateChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.TrackEventStateChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler TrackEventTimeChanged{add{AddEventInvoker(VegasEventID.TrackEventTimeChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.TrackEventTimeChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler MarkersChanged{add{AddEventInvoker(VegasEventID.MarkersChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.MarkersChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler MediaPoolChanged{add{AddEventInvoker(VegasEventID.MediaPoolChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.MediaPoolChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler RulerFormatChanged{add{AddEventInvoker(VegasEventID.RulerFormatChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.RulerFormatChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler PlaybackStarted{add{AddEventInvoker(VegasEventID.PlaybackStarted,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.PlaybackStarted,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler PlaybackStopped{add{AddEventInvoker(VegasEventID.PlaybackStopped,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.PlaybackStopped,new VegasEventInvoker(InvokeEventHandler),value);}}
public event S.EventHandler AppWindowChanged{add{AddEventInvoker(VegasEventID.AppWindowChanged,new VegasEventInvoker(InvokeEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.AppWindowChanged,new VegasEventInvoker(InvokeEventHandler),value);}}
/// <summary>
/// Used only by StatusLogVideoPlayback, whose handlers receive StatusLogEventArgs built from the
/// COM payload.
/// </summary>
internal void InvokeStatusLogEventHandler(VegasEventID id,object comArgs,S.Delegate handler){((StatusLogEventHandler)handler)(this,new StatusLogEventArgs(comArgs));}
public event StatusLogEventHandler StatusLogVideoPlayback{add{AddEventInvoker(VegasEventID.StatusLogVideoPlayback,new VegasEventInvoker(InvokeStatusLogEventHandler),value);}remove{RemoveEventInvoker(VegasEventID.StatusLogVideoPlayback,new VegasEventInvoker(InvokeStatusLogEventHandler),value);}}
public void ResetFPU(){myCOM.ResetFPU();}
/// <summary>
/// Both properties are write-only and set a single script-exit flag each, which the host reads when
/// the script ends.
/// </summary>
public bool ResumePlaybackOnScriptExit{set{myCOM.SetScriptExitFlags(ScriptExitFlags.ResumePlayback,value);}}
public bool UnloadScriptDomainOnScriptExit{set{myCOM.SetScriptExitFlags(ScriptExitFlags.UnloadScriptDomain,value);}}
/// <summary>
/// Dock view methods need the domain manager and throw ApplicationException when it is null.
/// </summary>
public void LoadDockView(IDockView dockview){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();Sony.Vegas.DomainManager.VegasDomainManager.LoadDockView(dockview);}
public bool ActivateDockView(string instanceName){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();return Sony.Vegas.DomainManager.VegasDomainManager.ActivateDockView(instanceName);}
public void InvokeCommand(string section,string name){myCOM.InvokeCommand(section,name);}
/// <summary>
/// Unlike the section and name overload, this one posts the command's numeric ID to the host frame.
/// </summary>
public void InvokeCommand(CustomCommand cmd){myCOM.PostFrameCommand(cmd.ID);}
/// <summary>
/// Checks the domain manager first, then requires the layout file to exist before the host loads
/// it.
/// </summary>
public void LoadWindowLayoutFile(string windowLayoutFile){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();ValidateInputFile(windowLayoutFile);myCOM.LoadWindowLayoutFile(windowLayoutFile);}
/// <summary>
/// GetFirstDockView and GetNextDockView form an iteration: start with the first view, then pass
/// each returned view back as current until false is returned.
/// </summary>
public bool GetFirstDockView(out IDockView dockview){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();return Sony.Vegas.DomainManager.VegasDomainManager.GetFirstDockView(out dockview);}
public bool GetNextDockView(IDockView current,out IDockView dockview){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();return Sony.Vegas.DomainManager.VegasDomainManager.GetNextDockView(current,out dockview);}
public bool FindDockView(string instanceName){IDockView dockview;return FindDockView(instanceName,out dockview);}
public bool FindDockView(string instanceName,out IDockView dockview){if(null==Sony.Vegas.DomainManager.VegasDomainManager)throw new S.ApplicationException();return Sony.Vegas.DomainManager.VegasDomainManager.FindDockView(instanceName,out dockview);}
public void RunScriptFile(string scriptFile){myCOM.RunScriptFile(scriptFile,null);}
public void RunScriptFile(string scriptFile,string scriptArgs){myCOM.RunScriptFile(scriptFile,scriptArgs);}
public void RunScriptText(ScriptEngineType engineType,string scriptText){myCOM.RunScriptText(scriptText,engineType,false,null);}
public void RunScriptText(ScriptEngineType engineType,string scriptText,string scriptArgs){myCOM.RunScriptText(scriptText,engineType,false,scriptArgs);}
/// <summary>
/// Fills the three fields of the caller's LicenseInfo directly through out arguments. Two specific
/// COM error codes become ApplicationExceptions with the localized errValidSerialNotFound and
/// errSerialNotReg messages; every other COMException is rethrown.
/// </summary>
public void GetLicenseInfo(string userSpecifiedLicense,ref LicenseInfo licenseInfo){try{myCOM.GetLicenseInfo(userSpecifiedLicense,out licenseInfo.Serial,out licenseInfo.MaxHostsPerSerial,out licenseInfo.MaxUnrestrictedRenderers);}catch(SR.COMException e){switch(e.ErrorCode){case unchecked((int)0x8004E12C):throw new S.ApplicationException(LRZ("errValidSerialNotFound"));case unchecked((int)0x8004E12D):throw new S.ApplicationException(LRZ("errSerialNotReg"));default:throw e;}}}
public bool IsRestrictedRenderFileClass(S.Guid classID){bool restricted=false;myCOM.IsRestrictedRenderFileClass(ref classID,out restricted);return restricted;}
/// <summary>
/// Casts the host COM object itself, so this throws InvalidCastException if that object does not
/// implement IFileUtilities.
/// </summary>
public IFileUtilities FileUtilities{get{return (IFileUtilities)myCOM;}}
/// <summary>
/// Converts tab separators to the pipe form file dialogs expect, e.g. "Text\t*.txt" becomes
/// "Text|*.txt"; null returns null.
/// </summary>
public string FixupFileUtilityFilterString(string filter){if(null==filter)return null;return filter.Replace('\t','|');}
public void ShowError(string msg){ShowError(msg,null);}
/// <summary>
/// Any exception thrown while the host shows the error is swallowed, so reporting an error never
/// raises a new one.
/// </summary>
public void ShowError(string msg,string details){try{myCOM.ShowError(msg,details);}catch{}}
public void ShowError(S.Exception e){ShowError(e.Message,e.ToString());}
public static void DPF(string fmt,params object[] objects){if(null!=objects&&0<objects.Length)string.Format(fmt,objects);}
public void SignalNewListOfSyncFiles(){myCOM.SignalNewListOfSyncFiles();}
/// <summary>
/// The host writes into a local first, which is then copied to the caller's out parameter.
/// </summary>
public void GetBestThumbForFile(string filename,nint scan0,long cx,long cy,out long realHR){long lRealHR=0;myCOM.GetBestThumbForFile(filename,scan0,cx,cy,out lRealHR);realHR=lRealHR;}
/// <summary>
/// Shared by every instance: the resource manager backs LRZ, the culture starts as the current UI
/// culture until the constructor replaces it, and TheVegasCOM holds the single registered host
/// interface.
/// </summary>
protected static S.Resources.ResourceManager theVegasResourceManager=new S.Resources.ResourceManager("Sony.Vegas",S.Reflection.Assembly.GetExecutingAssembly());protected static SG.CultureInfo theCultureInfo=S.Globalization.CultureInfo.CurrentUICulture;protected static IVegasCOM TheVegasCOM=null;
/// <summary>
/// Receives one callback per file from the host's file-open object and keeps only the path,
/// ignoring the file type and result code, in arrival order.
/// </summary>
class FileOpenInfoList:IFileOpenInfoList{public void AddFileInfo(string filePath,int eFileType,int hr){myPaths.Add(filePath);}public string[] ToFilePathArray(){return myPaths.ToArray();}private SC.Generic.List<string> myPaths=new SC.Generic.List<string>();}
/// <summary>
/// One node in the per-event subscription chain; Next links to the handler subscribed after it.
/// </summary>
class EventTableEntry{public readonly VegasEventInvoker Invoker;public readonly S.Delegate Handler;public EventTableEntry Next;
public EventTableEntry(VegasEventInvoker invoker,S.Delegate handler){Invoker=invoker;Handler=handler;}
/// <summary>
/// Two entries are equal when their invoker and handler delegates are both equal; the chain itself
/// is ignored.
/// </summary>
public override bool Equals(object obj){EventTableEntry other=obj as EventTableEntry;if(null==other)return false;return Match(other.Invoker,other.Handler);}
/// <summary>
/// Combines both delegate hashes, consistent with Equals since equal delegates have equal hashes.
/// </summary>
public override int GetHashCode(){return Invoker.GetHashCode()+Handler.GetHashCode();}
/// <summary>
/// Compares by delegate value equality, not by reference, so a newly built invoker for the same
/// method still matches.
/// </summary>
public bool Match(VegasEventInvoker invoker,S.Delegate handler){if(!Invoker.Equals(invoker))return false;if(!Handler.Equals(handler))return false;return true;}}
}}
