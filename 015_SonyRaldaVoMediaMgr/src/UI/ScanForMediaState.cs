using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
  /// <summary>
  /// ScanForMediaState is a serializable bucket of data with values used by
  /// the ScanForMedia dialog so that it can come up the same way each time
  /// the user brings it up.
  /// </summary>
  [Serializable]
  public class ScanForMediaState
  {
    public ScanForMediaState()
    {
    }

    #region Properties
    
    public bool AudioChecked
    {
      get { return m_checkboxAudio; }
      set { m_checkboxAudio = value; }
    }
    public bool VideoChecked
    {
      get { return m_checkboxVideo; }
      set { m_checkboxVideo = value; }
    }
    public bool ImagesChecked
    {
      get { return m_checkboxImages; }
      set { m_checkboxImages = value; }
    }
    public bool MIDIChecked
    {
      get { return m_checkboxMIDI; }
      set { m_checkboxMIDI = value; }
    }

    /// <summary>
    /// The default of 1 equals (int)FolderInfoComparer.CompareField.NewFiles, where Path is 0 and
    /// TotalFiles is 2.
    /// </summary>
    public int SortCol
    {
      get { return m_sortCol; }
      set { m_sortCol = value; }
    }

    public ListSortDirection SortDir
    {
      get { return m_sortDir; }
      set { m_sortDir = value; }
    }

    public System.Drawing.Size LastSize
    {
      get { return m_lastSize; }
      set { m_lastSize = value; }
    }
    public IList Folders
    {
      get { return m_folders; }
      set { m_folders = value; }
    }
    public string PreviousPath
    {
      get { return m_previousPath; }
      set { m_previousPath = value; }
    }
    public bool AddNewFilesOnly
    {
      get { return m_addNewFilesOnly; }
      set { m_addNewFilesOnly = value; }
    }
    public bool IncludeSubfolders
    {
      get { return m_includeSubfolders; }
      set { m_includeSubfolders = value; }
    }
    #endregion

    // This is our "identity", so if the state we're deserializing
    // is of a different format, we can properly initialize those bits
    // that are missing and ignore those that are deprecated.
    // Increment this when you serialize new data.
    public static string Identifier = "ScanForMediaState v1.0";

    /// <summary>
    /// Starts as an empty list rather than null, but the setter accepts any IList, null included.
    /// </summary>
    private IList m_folders = new ArrayList();
    /// <summary>
    /// Null until a path is stored.
    /// </summary>
    private string m_previousPath;
    /// <summary>
    /// Size.Empty, 0 by 0, until a size is stored.
    /// </summary>
    private Size m_lastSize = Size.Empty;
    /// <summary>
    /// No initializer, so this starts at the enum default, ListSortDirection.Ascending.
    /// </summary>
    private ListSortDirection m_sortDir;
    
    // Sort by NewFiles by default
    private int m_sortCol = 1;
    
    /// <summary>
    /// All four media types start checked.
    /// </summary>
    private bool m_checkboxAudio = true;
    private bool m_checkboxVideo = true;
    private bool m_checkboxImages = true;
    private bool m_checkboxMIDI = true;

    // Unless the user asks, don't ever add the same data twice.
    private bool m_addNewFilesOnly = true;
    
    // Always include subfolders by default
    private bool m_includeSubfolders = true;
  }
}
