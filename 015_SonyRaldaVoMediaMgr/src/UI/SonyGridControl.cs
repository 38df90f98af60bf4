/*
 * Escape during a cell edit discards the typed change and ends the edit; every other key, and
 * Escape with no edit open, gets the base grid handling.
 */
using System.Timers;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
  /// <summary>
  /// Grid control that cancels an in-progress cell edit on Escape.
  /// </summary>
  public class SonyGridControl : GridControl
  {    
    #region Custom key handling

    protected override bool ProcessDialogKey(Keys keyData)
    {
      if( keyData == System.Windows.Forms.Keys.Escape )
      {
        if( this.CurrentCell.IsEditing )
        {
          // Rejecting before ending the edit keeps the typed text from being committed.
          this.CurrentCell.RejectChanges();
          this.CurrentCell.EndEdit();
          this.Focus();
          // Returning true marks Escape handled, so the parent form does not also act on it.
          return true;
        }
      }
      return base.ProcessDialogKey(keyData);
    }

    #endregion
  }
}
