using System;
using System.Diagnostics;
using System.Collections;
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr.UI
{

  #region Class USCClipboard

  /// <summary>
  /// Represents the clipboard data for Cut, Copy and Paste operations.
  /// </summary>
  [Serializable]
  public class USCClipboard
  {
    #region Public properties
    public string Description;
    public ArrayList Nodes;
    public USCClipboardOperation Operation;
    public Image AnimationImage;
    #endregion 

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the <see cref="USCClipboard"/> class.
    /// </summary>
    public USCClipboard()
    {
      Description = "DNDTreeViewNodes";
      Nodes = new ArrayList(); 
      // The process ID and the active library's ID are captured once, at construction, so this
      // object records where it was created.
      ProcessID = Process.GetCurrentProcess().Id;
      AnimationImage = null;
      MediaMgrController mmc = MediaMgrController.GetInstance();
      // Construction needs an active library in the controller. The ID is read here and is not
      // refreshed later.
      MediaLibraryID = mmc.MediaLibraryManager.GetActiveLibrary().UniqueID;
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Processes the ID.
    /// </summary>
    public int ProcessID;

    /// <summary>
    /// Media Library ID
    /// </summary>
    public string MediaLibraryID;

    #endregion 
  }
  #endregion
}
