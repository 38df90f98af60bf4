using System;
using System.Collections;
using System.ComponentModel;

namespace Sony.RaldaVo.MediaMgr.UI
{
  /// <summary>
  /// FolderInfoComparer compares two FolderInfo items, allowing you
  /// to sort them by the Path, NewFiles, or TotalFiles.
  /// </summary>
  public class FolderInfoComparer : System.Collections.IComparer
  {
    private ListSortDirection m_dir;    
    private CompareField m_cf;

    public enum CompareField
    {
      Path,
      NewFiles,
      TotalFiles
    };

    public FolderInfoComparer(ListSortDirection dir, CompareField cf)
    {
      m_dir = dir;      
      m_cf = cf;
    }

    #region IComparer implementation
    
    /// <summary>
    /// When x and y are not both FolderInfo, no field is compared: a non-null x gives 1, otherwise
    /// -1, so two nulls also give -1.
    /// </summary>
    public int Compare(object x, object y)
    {
      int result = 0;
      FolderInfo fix = x as FolderInfo;
      FolderInfo fiy = y as FolderInfo;

      if( fix != null && fiy != null )
      {
        switch( m_cf )
        {
          case CompareField.Path:
            result = fix.Path.CompareTo(fiy.Path);
            break;
          case CompareField.NewFiles:
            result = fix.NewFiles.CompareTo(fiy.NewFiles);
            break;
          case CompareField.TotalFiles:
            result = fix.TotalFiles.CompareTo(fiy.TotalFiles);
            break;
          default:
            // You updated the CompareField enum and haven't updated this app or library.
            // Go fix the code!!!
            string s="Someone updated CompareField enum and didn't maintain this switch.";
            throw new System.Exception(s);
        }// end switch
      }
      else if( x != null ) result = 1;
      else result = -1;

      // Direction is applied last, so Descending also flips the null ordering; a Path result of 3
      // becomes -3.
      if( m_dir == ListSortDirection.Descending) result = result * -1;
      
      return result;
    }

    #endregion
  }
}
