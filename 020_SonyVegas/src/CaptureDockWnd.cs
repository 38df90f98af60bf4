/*
 * Hosts the capture panel inside a dockable host window and connects the two. It relays host
 * events, focus changes and window lifecycle calls to the panel, and stores the panel's
 * per-project settings as XML in the project's custom data. The constructor builds the panel,
 * attaches the device controller, loads the settings file and then the project settings, in that
 * order. The panel can veto closing the application; the vetoed close arguments are kept until the
 * panel calls ReadyToClose, which resumes the close.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Xml;
using Sony.Vegas;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;
using System.Runtime.InteropServices;
using Sony.Capture;

#pragma warning disable 1591 // Missing XML comment for publicly visible type or member

namespace Sony.Vegas {
  public class CaptureDockWnd : DockableControl, IBatchCapture {

    /// <summary>
    /// Returned by DockWindowID; the setter refuses any other id.
    /// </summary>
    protected const uint IDW_Capture = 17;

    private VegasCapturePanel myCapturePanel;
    protected bool            IsFocusPane = false;
    /// <summary>
    /// Non-null only after the panel cancelled an application close; ReadyToClose uses it to resume
    /// that close.
    /// </summary>
    private CancelEventArgs   myAppWindowClosingArgs = null;

    // Random guid to distinguish our xml from other people's xml.
    // Unfortunately, we can't have the docker id in here, because the project might
    // be opened in a Vegas in which our capture window was never open.
    private Guid              ProjectSettingsCustomDataID =
                                              new Guid (  0x484f64ad, unchecked((short)0xbff6),
                                                          0x495b,
                                                          0xa7, 0xe4,
                                                          0x3f, 0xf0,
                                                          0x7a, 0xa6, 0x89, 0xd2        );

    //=================================================================================
    public CaptureDockWnd() : base ("NewCap") {
      // Sets the capture library's language from the host before the panel is built.
      Sony.Capture.RC.SetLCID (Vegas.COM.GetLanguageID());
      myCapturePanel = new VegasCapturePanel (myVegas,this);
      // The device controller is attached before InitSettings, because InitSettings also pulls in
      // the project settings.
      this.InitCaptureController();
      this.InitSettings();

      myVegas.AppActivated += new EventHandler (this.HandleAppActivated);
      myVegas.AppDeactivate += new EventHandler (this.HandleAppDeactivate);
      myVegas.AppSkinChanged += new EventHandler (this.HandleAppSkinChanged);
      myVegas.ProjectSaving += new EventHandler (this.HandleProjectSaving);
      myVegas.ProjectOpened += new EventHandler (this.HandleProjectOpened);
    }

    //=================================================================================
    public override string DisplayName {
      get {
        return myCapturePanel.Name;
      }
    }
    
    //=================================================================================
    protected override void Dispose (bool disposing) {
      try {
        if (disposing && myVegas != null) {
          // Removal with a new delegate instance works because delegates with the same target and
          // method compare equal.
          myVegas.AppActivated -= new EventHandler (this.HandleAppActivated);
          myVegas.AppDeactivate -= new EventHandler (this.HandleAppDeactivate);
          myVegas.AppSkinChanged -= new EventHandler (this.HandleAppSkinChanged);
          myVegas.ProjectSaving -= new EventHandler (this.HandleProjectSaving);
          myVegas.ProjectOpened -= new EventHandler (this.HandleProjectOpened);
        }
      } finally {
        // In finally so the base control is still disposed if an unsubscribe throws.
        base.Dispose (disposing);
      }
    }

    //=================================================================================
    #region DockableControl overrides
    protected override System.Drawing.Size DefaultSize {
      get {
        return new Size (640,480);
      }
    }

    public override uint DockWindowID {
      get {
        return IDW_Capture;
      }
      set {
        throw new NotSupportedException();
      }
    }

    public override bool PersistDockWindowState {
      get {
        return false; // they don't really want to persist state
      }
    }
    #endregion

    //=================================================================================
    protected void InitCaptureController() {
      object                device;

      // Gets the host's device controller as an untyped COM object and casts it for the panel; the
      // cast throws if it is not an IVideoDeviceController.
      Vegas.COM.GetVideoDeviceController (out device);
      myCapturePanel.InitCaptureController ((IVideoDeviceController)device);
    }

    //=================================================================================
    protected void InitSettings() {
      // Set when the stored settings path is unusable, when the file is missing, or when asking
      // the host for the path throws.
      bool                  defaultSettings = false;
      string                settingsPath = null;

      try {
        Vegas.COM.GetSettingsPath (SettingsPathID.Capture,out settingsPath);
        if (!IOHelpers.IsValidPathName(settingsPath) || !File.Exists(settingsPath))
          defaultSettings = true;
      } catch (Exception) {
        defaultSettings = true;
      }

      // The fallback file sits in the local application data folder; the flag tells the panel to
      // treat it as defaults.
      if (defaultSettings == true)
        settingsPath = Path.Combine (myVegas.GetApplicationDataPath (Environment.SpecialFolder.LocalApplicationData),
                                      "Capture.settings");

      // Always call this to do the work of ensuring a valid settings object
      myCapturePanel.InitSettings (settingsPath,defaultSettings);

      // Pick up the current project settings as well.
      HandleProjectOpened (null,null);
    }

    //=================================================================================
    protected override void OnLoad (System.EventArgs args) {
      base.OnLoad (args);
      // The panel is sized to the client area before it is anchored on all four sides, so it then
      // follows every resize of the dock window.
      myCapturePanel.Size = this.ClientSize;
      myCapturePanel.Anchor = AnchorStyles.Top|AnchorStyles.Bottom|AnchorStyles.Left|AnchorStyles.Right;
      this.Controls.Add (myCapturePanel);
      myCapturePanel.OnLoad (args);

      // Registered after the panel is added and loaded; OnClosed removes them before the panel
      // closes.
      myCapturePanel.InitTutorCallbacks();
    }

    //=================================================================================
    protected override void OnLoaded (EventArgs args) {
      base.OnLoaded (args);
      BringToTop();
    }

    //=================================================================================
    protected override void OnClosing (CancelEventArgs args) {
      base.OnClosing (args);
      myCapturePanel.OnClosing (args);
    }

    //=================================================================================
    protected override void OnClosed (EventArgs args) {
      myCapturePanel.FreeTutorCallbacks();
      myCapturePanel.OnClosed (args);
      base.OnClosed (args);
    }

    //=================================================================================
    protected override void OnCaptionDoubleClick (CaptionDoubleClickEventArgs args) {
      // Because the custom layout code may have changed, we need to check to make sure
      // that this fits the display on which it's currently located.  Resizewise, this
      // should ultimately make it not look 'quite' right, but it isn't going to overlap
      // any windows.

      Size          currentSize = Size;
      // The extra width and height are the space the window uses beyond the left panel's client
      // area, plus 12; for an 800x600 window around a 640x480 client area this gives 172 and 132.
      Size          panelClientSize = myCapturePanel.LeftPanel.ClientSize;
      int           widthDelta = 12 + currentSize.Width - panelClientSize.Width;
      int           heightDelta = 12 + currentSize.Height - panelClientSize.Height;
      Screen        screen = Screen.FromHandle (Handle);
      Size          maxSize;
      Size          newSize;

      maxSize = new Size (screen.WorkingArea.Width,screen.WorkingArea.Height);
      // Tries the smaller resize arguments first; if the result does not fit the screen's working
      // area, it tries the larger ones.
      newSize = myCapturePanel.AutoResize (1,2,widthDelta,heightDelta);

      if (newSize.Width > maxSize.Width || newSize.Height > maxSize.Height) {
        newSize = myCapturePanel.AutoResize (2,4,widthDelta,heightDelta);

        if (newSize.Width > maxSize.Width || newSize.Height > maxSize.Height) {
          // If neither size fits, the host's own size change is used instead of a computed
          // ControlSize.
          args.GenericSizeChange = true;
          return;
        }
      }

      args.ControlSize = newSize;
    }

    //=================================================================================
    //
    // Because we don't want this to overwrite project settings indiscriminately in a
    // vegas where one isn't opened, we need to make sure that the project settings are
    // read only when a project is opened.
    //
    protected void HandleProjectOpened (object sender, EventArgs args) {
      XmlDocument         doc = null;

      try {
        MemoryStream      ms = new MemoryStream();

        // GetStream writes any data stored under the GUID into ms, so a position above zero means
        // bytes were found.
        if (myVegas.Project.CustomData.GetStream (ProjectSettingsCustomDataID,ms) == true) {
          if (ms.Position > 0) {
            doc = new XmlDocument();
            // With no resolver, the loader does not fetch external resources that the stored XML
            // refers to.
            doc.XmlResolver = null;
            ms.Seek (0,SeekOrigin.Begin);
            doc.Load (ms);
          }
        }
      } catch {
        // Unreadable or malformed data is treated the same as no data.
        doc = null;
      } finally {
        // Always called, so a project without stored capture settings hands the panel null.
        myCapturePanel.SetProjectSettings (doc);
      }
    }

    //=================================================================================
    public void HandleProjectSaving (object sender, EventArgs args) {
      // Also called by the panel's SaveSettings, not only on the host's save event.
      MemoryStream        ms = null;
      XmlTextWriter       writer = null;

      try {
        XmlDocument       doc = myCapturePanel.GetProjectSettings();

        // If the panel has no project settings, nothing is written and existing custom data is
        // left in place.
        if (doc == null)
          return;

        ms = new MemoryStream();
        writer = new XmlTextWriter (ms,System.Text.Encoding.UTF8);
        doc.WriteTo (writer);
        writer.Flush();

        // SetStream takes an int length, so the stream must hold at least one byte and stay below
        // int.MaxValue.
        if (ms.Position > 0 && ms.Position < int.MaxValue) {
          int             length = (int)ms.Position;
          // Rewinds so SetStream reads from the first byte written.
          ms.Seek (0,SeekOrigin.Begin);
          try {
            // Turned on only around the write and reset in finally, even if SetStream throws.
            Vegas.COM.SuppressUndoBlockCheck (true);
            myVegas.Project.CustomData.SetStream (ProjectSettingsCustomDataID,ms,length);
          } finally {
            Vegas.COM.SuppressUndoBlockCheck (false);
          }
        }
      } finally {
        if (writer != null) writer.Close();
        if (ms != null) ms.Close();
      }
    }

    //=================================================================================
    public void HandleAppSkinChanged (object sender, EventArgs args) {
      // Reloads the image lists from the host before reapplying them to the panel's toolbar.
      myCapturePanel.InitToolBarImageList();
      myCapturePanel.ResetToolBarImages (myCapturePanel);
    }

    //=================================================================================
    protected void HandleAppActivated (object sender, EventArgs args) {
      // Only the pane that held focus reactivates its panel; deactivation below is unconditional.
      if (IsFocusPane)
        myCapturePanel.Activate();
    }

    //=================================================================================
    protected void HandleAppDeactivate (object sender, EventArgs args) {
      myCapturePanel.Deactivate();
    }

    //=================================================================================
    protected override void OnAppWindowClosing (CancelEventArgs args) {
      base.OnClosing (args);
      myCapturePanel.OnClosing (args);
      // A cancel by the panel is remembered so ReadyToClose can finish the close later.
      if (args.Cancel == true)
        myAppWindowClosingArgs = args;
    }

    //=================================================================================
    public void ReadyToClose() {
      if (myAppWindowClosingArgs != null)
        ResumeCloseAppWindow (myAppWindowClosingArgs);
    }

    //=================================================================================
    protected override void OnAppWindowClosed (EventArgs args) {
      myCapturePanel.Deactivate();
      // Deactivates the panel and stops its refresh timer before base handling of the
      // application's closing.
      myCapturePanel.StopRefreshTimer();
      base.OnAppWindowClosed (args);
    }

    //=================================================================================
    public override void SetFocus() {
      // The flag records focus so HandleAppActivated knows whether to reactivate the panel.
      IsFocusPane = true;
      myCapturePanel.Activate();
      base.SetFocus();
    }

    //=================================================================================
    public override void KillFocus() {
      IsFocusPane = false;
      myCapturePanel.Deactivate();
      base.KillFocus();
    }

    //=================================================================================
    public void BatchCapture (int count, CaptureMediaInfo[] mediaList, IVidCapFeedback feedback) {
      // Only the media list is passed on; the panel takes over from there.
      myCapturePanel.BatchCaptureMediaList = mediaList;
    }
  }

}
