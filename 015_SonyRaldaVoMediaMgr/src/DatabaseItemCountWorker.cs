using System.ServiceProcess;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.Win32;
using Syncfusion.Windows.Forms;
using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.MediaMgr;
using Sony.RaldaVo.MediaMgr.DataAccess;


namespace Sony.RaldaVo.MediaMgr
{
    #region DatabaseItemCountWorker
    public class DatabaseItemCountWorker : WorkerBase
	{
		private DataAccess.IDataAccessMgr			m_DataAccessMgr;		
		private IItemMgr							m_ItemMgr;
		public	DatabaseItemCountWorker()
		{
		}
		/// <summary>
		/// Counts all library items on a worker thread and returns the count in GenericResult.
		/// </summary>
		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			// Do not do some first-time actions if we have been asked to quit.
			if( base.IsCancelRequested() )
			{
				// A cancel before any work returns a canceled result with no count.
				WorkerCompleteEventArgs rslt = new WorkerCompleteEventArgs(null);
				rslt.WasCanceled = true;
				return rslt;
			}

			// Global access to the MediaMgr (singleton for the entire plugin).
			MediaMgrController mediaMgr = MediaMgrController.GetInstance();

			// The worker thread takes ownership of the DataAccess object for the library.
			try
			{
				// Get item manager.
				m_DataAccessMgr = mediaMgr.DataManager;
				m_ItemMgr		= mediaMgr.ItemManager;
				uint threadId = Sony.RaldaVo.Tools.NativeWin32.GetCurrentThreadId();
				// The data access object is bound to this thread only while counting; the finally
				// block hands it back to the GUI thread even when counting throws.
				m_DataAccessMgr.SetThreadOwner( threadId );
		
				// Get count.
				int count = m_ItemMgr.GetTotalItemCount();
				
				// Report results.
				WorkerCompleteEventArgs rslt = new WorkerCompleteEventArgs(null);
				rslt.GenericResult = count;
				return rslt;
			}
			finally
			{
				// Return ownership to the GUI.
				m_DataAccessMgr.SetThreadOwner( mediaMgr.GUIThreadId );
			}
		}
	}

    #endregion
}
