/*
 * Carries one item's results from ThumbnailWorker's progress event: the item, its thumbnail
 * collection, and an opaque control object passed through from the worker's caller.
 */
using Sony.RaldaVo.Kernel.Threading; 

namespace Sony.RaldaVo.MediaMgr
{
	public class ThumbnailWorkerProgressEventArgs : WorkerProgressEventArgs
	{
		private object m_ControlToUpdate;
		private IItem m_Item;
		private ThumbnailCollection m_ThumbCollection;

		public ThumbnailWorkerProgressEventArgs()
		{
		}

		/// <summary>
		/// Copies references only, so the copy shares the item and the thumbnail collection with
		/// the original.
		/// </summary>
		public ThumbnailWorkerProgressEventArgs(ThumbnailWorkerProgressEventArgs copy) 
			: base(copy)
		{
			m_ControlToUpdate = copy.m_ControlToUpdate;
			m_Item = copy.m_Item;
			m_ThumbCollection = copy.m_ThumbCollection;
		}

		public object ControlToUpdate
		{
			get
			{
				return m_ControlToUpdate;
			}
			set
			{

				m_ControlToUpdate = value;
			}
		}

		public IItem Item
		{
			get
			{
				return m_Item;
			}
			set
			{
				m_Item = value;
			}
		}

		public ThumbnailCollection ThumbnailCollection
		{
			get
			{
				return m_ThumbCollection;
			}
			set
			{
				m_ThumbCollection = value;
			}
		}
	}
}
