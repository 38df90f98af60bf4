/*
 * Adapts the shared capture panel and print wizard to the host application, and adds an OFX
 * plug-in wrapper. VegasCapturePanel overrides the base panel's hooks so that file dialogs, disk
 * queries, undo blocks, media pool additions, project paths and settings saving go through the
 * host. It also registers tutor callbacks that report where key buttons are and whether a step is
 * done. PrintWizard reads selection and project length, ruler format and test-pattern presets from
 * the host, and keeps the preferred start time in a static shared by every instance. OFXPlugIn
 * gives value equality with null-safe operators.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Sony.Vegas;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using Sony.Capture;

namespace Sony.Vegas {
  public class VegasCapturePanel : Sony.Capture.Capture {
    private Vegas           myVegas;
    /// <summary>
    /// Used to reach the dock window's owner windows, its focus saving, project saving and
    /// ReadyToClose.
    /// </summary>
    private CaptureDockWnd  myDockWnd;

    //=========================================================================
    public VegasCapturePanel (Vegas vegas, CaptureDockWnd dockWnd) {
      myVegas = vegas;
      myDockWnd = dockWnd;
    }


    // the main toolbar images are initialized through COM
    public override void InitToolBarImageList() {
      // Fills the three image-list handles from the host's main toolbar before the base class
      // builds its images from them.
      Vegas.COM.GetMainToolBarHIL (out myHILStd,out myHILHot,out myHILDis);
      base.InitToolBarImageList();
    }

    public override int ImageIndexForIconID (IconID id) {
      // The returned numbers are image indices in the host toolbar images; an id with no case
      // throws, so each new IconID needs an entry here.
      switch (id) {
      case IconID.OpenPath:           return 0x01; // from the Open icon
      case IconID.ChangePath:         return 0x01; // from the Open icon
      case IconID.Prefs:              return 0x02; // from the Properties icon
      case IconID.DeviceSetup:        return 0x07; // from the External Camera icon
      case IconID.CapMode:            return 0x0a; // from the Separate Dig/Analog icon
      case IconID.CapRegion:          return 0x11;
      case IconID.Tape:               return 0x17;
      case IconID.RecBatch:           return 0x1a;
      case IconID.FRev:               return 0x28;
      case IconID.Rev:                return 0x2b;
      case IconID.RevPlay:            return 0x2c; // from the Playback Reverse icon
      case IconID.Play:               return 0x2d; // from the Play icon
      case IconID.FFwd:               return 0x2f; // from the Two-Speed Forward icon
      case IconID.Ffwd:               return 0x30; // from the Forward icon  yes, this is little f
      case IconID.Pause:              return 0x50;
      case IconID.Stop:               return 0x7d;
      case IconID.Record:             return 0x80;
      case IconID.Eject:              return 0x81;
      case IconID.TimecodePublish:    return 0xa4;
      case IconID.TimecodeSync:       return 0xa5;
      case IconID.AudioCapability:    return 0xa6;
      case IconID.Unattended:         return 0xa7;
      case IconID.Breaking:           return 0xa8;
      default: throw new ArgumentOutOfRangeException();
      }
    }

    //=================================================================================
    protected override void OnActivating (EventArgs args) {
      // Host playback is stopped before the panel activates.
      if (myVegas != null)
        myVegas.Transport.Stop();
      base.OnActivating (args);
    }

    //=================================================================================
    protected override string  ShowSelectFileDlg (string title, string filter, string defaultFile, ref int filterIndex) {
      string                path = null;
      // The filter string is adapted to the host's file utilities before the dialog opens.
      filter = myVegas.FixupFileUtilityFilterString (filter);
      myVegas.FileUtilities.SelectFileDlg (Handle, title, filter, defaultFile, out path, ref filterIndex);
      return path;
    }

    //=================================================================================
    protected override string  ShowCreateFileDlg (string title, string filter, string defaultFile, ref int filterIndex) {
      string                path = null;
      filter = myVegas.FixupFileUtilityFilterString (filter);
      myVegas.FileUtilities.CreateFileDlg (Handle, title, filter, defaultFile, ref path, ref filterIndex);
      return path;
    }

    //=================================================================================
    protected override string ShowSelectDirectoryDlg(IntPtr hwndOwner, string title, string defaultDir, bool useNet) {
      string                path = null;
      myVegas.FileUtilities.SelectDirectoryDlg (hwndOwner,title,defaultDir,useNet, out path);
      return path;
    }

    //=================================================================================
    public override IWin32Window GetOwnerWindow() {
      return myDockWnd.OwnerWindow;
    }

    //=================================================================================
    public override IWin32Window GetParentWindow() {
      return myDockWnd.ParentWindow;
    }

    //=================================================================================
    public override void SaveFocus() {
      myDockWnd.SaveFocus();
    }

    //=================================================================================
    public override uint    GetDiskTotalSpace (string path, uint divisor) {
      return myVegas.FileUtilities.GetDiskTotalSpace (path,divisor);
    }

    //=================================================================================
    public override uint    GetDiskFreeSpace (string path, uint divisor) {
      return myVegas.FileUtilities.GetDiskFreeSpace (path,divisor);
    }

    //=================================================================================
    protected override IDisposable StartUndoBlock (string label) {
      // The caller disposes the returned block to end the undo step in the current project.
      return new UndoBlock (myVegas.Project,label);
    }

    //=================================================================================
    protected override void AddClipToPool (Sony.Capture.Clip clip) {
      if (myVegas == null)
        return;

      // Nothing is added unless the capture settings ask for captured clips in the project media.
      if (!CapSet.AddClipsToProjectMedia)
        return;

      // Media already in the pool under the same file path is left as it is, so repeated captures
      // to one file do not add it twice.
      Media               existingMedia = myVegas.Project.MediaPool[clip.FilePath] as Media;
      if (null != existingMedia)
        return;

      Media               newMedia = myVegas.Project.MediaPool.AddMedia (clip.FilePath,true);
      // Offline media gets the tape name, its in and out timecodes converted from the clip's times
      // in nanoseconds, and an offline video and audio stream.
      if (newMedia.IsOffline() == true) {
        newMedia.TapeName = clip.TapeName;
        newMedia.TimecodeIn  = ProjectTimecode.FromNanos (myVegas.Project,clip.In.ConvertToTime());
        newMedia.TimecodeOut = ProjectTimecode.FromNanos (myVegas.Project,clip.Out.ConvertToTime());
        newMedia.CreateOfflineStream (MediaType.Video);
        newMedia.CreateOfflineStream (MediaType.Audio);
      }
    }

    //=================================================================================
    protected override void CloseMediaFile (string path) {
      // ignore the media close failures
      try {
        // Any exception from closing is swallowed, so a failed close does not stop the capture
        // flow.
        Media.CloseMediaFile (path);
      }
      catch { }
    }

    //=================================================================================
    protected override void BringMediaOnline () {
      try {
        // Failures while reopening media are swallowed in the same way.
        Media.OpenAllMedia();
      }
      catch { }
    }

    //=================================================================================
    protected override void ChangeAttachedMetaFilename (string metadataFilename, string mediaFilename) {
      Vegas.COM.ChangeAttachedMetaFilename (metadataFilename,mediaFilename);
    }

    //=================================================================================
    public override string GetProjectCaptureDir (bool createIfNeeded) {
      string            path = null;
      // Goes through the active project, not myVegas.Project; when createIfNeeded is set the host
      // may create the directory.
      Project.ActiveProject.GetCOM().GetProjectPath (ProjectPathID.Capture, createIfNeeded, out path);
      return path;
    }

    //=================================================================================
    public override string GetDefaultProjectCaptureDir(bool createIfNeeded) {
      string            path = null;
      Project.ActiveProject.GetCOM().GetDefaultProjectPath(ProjectPathID.Capture, createIfNeeded, out path);
      return path;
    }

    //=================================================================================
    public override void SetProjectCaptureDir (string dir) {
      Project.ActiveProject.GetCOM().UpdateProjectPath (ProjectPathID.Capture,dir);
    }

    //=================================================================================
    protected override void ReadyToClose () {
      // Lets the dock window resume an application close that this panel cancelled earlier.
      myDockWnd.ReadyToClose();
    }

    //=================================================================================
    public override void SaveSettings() {

      // Project settings are written first, even when the settings file below is not saved.
      myDockWnd.HandleProjectSaving (null,null);

      if ((null != CapSet) && (null != CapSet.SettingsFile)) {
        base.SaveSettings();
        // Records the saved file as the capture settings path, which CaptureDockWnd.InitSettings
        // reads on the next start.
        Vegas.COM.SetSettingsPath (SettingsPathID.Capture,CapSet.SettingsFile);
      }
    }

    //=================================================================================
    #region Tutor related stuff
    public void InitTutorCallbacks() {
      // Each step name is registered twice: once with a callback giving the target rectangle, and
      // once with a callback giving a bool for whether the step is done.
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.OpenPrefs",
                                                         delegate { return ButtonRect (myPrefsToolBarButton); });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.OpenPrefs",
                                                         delegate() { return myPrefsDialogIsShowing; });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.CueTape",
                                                         delegate { return TransportControlsRectangle; });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.CueTape",
                                                         delegate() { return false; });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.StartCapture",
                                                         delegate { return ButtonRect (myRecordButton); });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.StartCapture",
                                                         delegate() { return ManualCaptureInProgress; });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.StopCapture",
                                                         delegate { return ButtonRect (myStopButton); });
      DomainManager.VegasDomainManager.SetTutorCallback ("Sony.Vegas.Capture.StopCapture",
                                                         delegate() { return !ManualCaptureInProgress; });
    }

    public void FreeTutorCallbacks() {
      // Removes each of the four step names that InitTutorCallbacks registers.
      DomainManager.VegasDomainManager.RemoveTutorCallback ("Sony.Vegas.Capture.OpenPrefs");
      DomainManager.VegasDomainManager.RemoveTutorCallback ("Sony.Vegas.Capture.CueTape");
      DomainManager.VegasDomainManager.RemoveTutorCallback ("Sony.Vegas.Capture.StartCapture");
      DomainManager.VegasDomainManager.RemoveTutorCallback ("Sony.Vegas.Capture.StopCapture");
    }

    private Rectangle OffsetToWindowCoordinates(Rectangle bounds, Control parent)
    {
        // Adds the offset of every ancestor up the parent chain; for a rectangle at (5,3) in a
        // toolbar at (10,20) inside a panel at (0,40), the result is (15,63) plus the offsets of
        // any higher ancestors.
        while (parent != null)
        {
            bounds.Offset(parent.Left, parent.Top);
            parent = parent.Parent;
        }

        return bounds;
    }

    private Rectangle ButtonRect(ToolBarButton button)
    {
        return OffsetToWindowCoordinates(button.Rectangle, button.Parent);
    }

    private Rectangle TransportControlsRectangle 
    {
        get
        {
            // Starts from the reverse button and grows to include the shuttle and jog controls
            // only while they are visible, then converts the result using the button's parent
            // chain.
            Rectangle bounds = myFRevButton.Rectangle;
            if (myShuttleControl.Visible)
              bounds = Rectangle.Union(bounds, myShuttleControl.Bounds);
            if (myJogControl.Visible)
              bounds = Rectangle.Union(bounds, myJogControl.Bounds);

            return OffsetToWindowCoordinates(bounds, myFRevButton.Parent);
        }
    }
    #endregion
  }

  public class PrintWizard : Sony.Capture.PrintWizard {

      protected Vegas             myVegas;
      /// <summary>
      /// Static, so a start time set in one wizard is seen by every later wizard in the same
      /// process.
      /// </summary>
      protected static ISMPTETimecode ThePreferredStartTime = null;

      public PrintWizard () {
          Sony.Capture.RC.SetLCID (Vegas.COM.GetLanguageID());
          myVegas = DomainManager.VegasDomainManager.GetVegas();
      }

      protected override bool       AllowMultichannelMapping () {
          return true;
      }

      protected override long       GetSelectionTime () {
          return myVegas.SelectionLength.Nanos;
      }

      protected override long       GetProjectTime () {
          return myVegas.Project.Length.Nanos;
      }

      protected override void       InitTestPatternOptions () {
          myTestPatternCombo.Items.Clear();

          // When test patterns are not allowed, the combo stays empty.
          if (!myAllowTestPattern)
              return;

          PlugInNode pattern = myVegas.Generators.GetChildByClassID (myPatternGeneratorID);

          // If the host has no pattern generator, test patterns, the pattern option and the tone
          // option are all switched off.
          if (null == pattern) {
              myAllowTestPattern = false;
              myPatternCheckBox.Checked = false;
              myGenerateToneCheckBox.Checked = false;
              return;
          }

          myAllowTestPattern = true;

          int             index = 0;
          int             selection = 0;
          foreach (EffectPreset preset in pattern.Presets) {
              myTestPatternCombo.Items.Add (preset.Name);
              // The preset at position myPatternPresetID is selected: with 5 presets and id 3 it
              // is the fourth; with id 7 no index matches and the first is selected.
              if (index == myPatternPresetID)
                  selection = index;
              index++;
          }

          if (0 < myTestPatternCombo.Items.Count)
              myTestPatternCombo.SelectedIndex = selection;

      }

    protected override DialogResult ShowMultichannelMappingDialog(IWin32Window parentWindow)
    {
      return myVegas.Project.ShowMultichannelMappingDialog(parentWindow);
    }

    protected override string     ShowSelectDirectoryDlg (IntPtr hwndOwn, string title, string defaultDir, bool useNet) {
          string              path = null;
          myVegas.FileUtilities.SelectDirectoryDlg (hwndOwn,title,defaultDir,useNet, out path);
          return path;
      }

      //=================================================================================
      protected override IWin32Window    GetOwnerWindow () {
          return myVegas.MainWindow;
      }

      protected override string     GetShortAppName () {
          return myVegas.ShortAppName;
      }

      protected override ISMPTETimecode PreferredStartTime {
          get { return ThePreferredStartTime; }
          set { ThePreferredStartTime = value; }
      }
 
      protected override SMPTEType  GetCurrentAppSmpteType () {
          // Ruler formats with no case here, including any non-SMPTE format, map to Automatic.
          switch (myVegas.Project.Ruler.Format) {
              case RulerFormat.SmpteDrop:               return SMPTEType.Drop;           
              case RulerFormat.Smpte30:                 return SMPTEType.NonDrop30;
              case RulerFormat.SmpteEBU:                return SMPTEType.SlowFps25;     
              case RulerFormat.SmpteFilmSync:           return SMPTEType.FilmSync;       
              case RulerFormat.SmpteNonDrop:            return SMPTEType.NonDrop;        
              case RulerFormat.SmpteFilmSyncIVTC:       return SMPTEType.FilmSyncIVTC;   
              default:                                  return SMPTEType.Automatic;
          }
      }
  }

  public class OFXPlugIn : OFXBase {
    internal OFXPlugIn (IOFXPlugCOM com)
      : base (com) {
    }
    public bool Equals (OFXPlugIn that) {
      return base.Equals (that);
    }
    public override bool Equals (object that) {
      // An object of another type, or null, is never equal.
      return (that is OFXPlugIn) && Equals ((OFXPlugIn)that);
    }
    public static bool operator == (OFXPlugIn a, OFXPlugIn b) {
      // Two nulls, or the same instance, are equal; one null alone is not.
      if (object.ReferenceEquals (a, b))
        return true;
      if (null == a || null == b)
        return false;
      return a.Equals (b);
    }
    public static bool operator != (OFXPlugIn a, OFXPlugIn b) {
      if (object.ReferenceEquals (a, b))
        return false;
      if (null == a || null == b)
        return true;
      return !a.Equals (b);
    }
    public override int GetHashCode () {
      // The hash comes from myUniqueID only.
      return this.myUniqueID.GetHashCode ();
    }
  }
}
