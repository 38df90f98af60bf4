/*
 * Pulls items from the request until it returns null or a cancel is requested. For each item, any
 * thumbnail whose image cannot be loaded is decoded from the video file through a reader from the
 * file I/O host. After each item a progress event carries the item and its collection back to the
 * control supplied by the caller.
 */
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// This worker takes the items of a work request, generates and saves
	/// any thumbnail images that are missing, and reports progress per item.
	/// </summary>
	public class ThumbnailWorker : WorkerBase
	{
		private object m_ControlToUpdate;
		private IFileIOHost2 m_fio;
		private IWorkItemRequest m_Request;
		private ThumbThinker m_thinker;
		private ThumbnailFileCache m_FileCache;

		public ThumbnailWorker(IFileIOHost2 fio, IWorkItemRequest request, 
			object controlToUpdate, 
			PropertyType ptFrameWidth,
			PropertyType ptFrameHeight,
			PropertyType ptThumbIndex)
		{
			m_FileCache = new ThumbnailFileCache();
			m_fio = fio;
			m_Request = request;
			m_ControlToUpdate = controlToUpdate;
			m_thinker = new ThumbThinker(ptFrameWidth, ptFrameHeight, ptThumbIndex, m_FileCache);
		}


		protected override WorkerCompleteEventArgs DoWork(bool cancelRequested, object genericArg)
		{
			IItem item = m_Request.Next();
			while (item != null)
			{
				if (IsCancelRequested())
				{
					break;
				}

				ThumbnailCollection coll = m_thinker.GetShallowThumbnailCollection(item);
				IVideoReader videoReader = null;
				int hr;
				foreach (Thumbnail thumb in coll)
				{
					if (thumb.LoadImage() == null)
					{
						// The reader is opened at most once per item, and only when the first
						// missing image appears, so items whose thumbnails all load never open the
						// file.
						if (videoReader == null)
						{
							m_fio.GetIVideoReader(item.FullPath, out videoReader, out hr);
							// A negative hr marks failure: the reader is dropped, the item's
							// missing thumbnails stay without images, and progress is still
							// reported.
							if (hr < 0)
							{
								videoReader = null;
							}
						}
						if (videoReader != null)
						{
							thumb.GenerateImage(videoReader);
							thumb.SaveImage();
						}
					}
				}
				videoReader = null;


				ThumbnailWorkerProgressEventArgs progress = new ThumbnailWorkerProgressEventArgs();
				progress.ControlToUpdate = m_ControlToUpdate;
				progress.Item = item;
				progress.ThumbnailCollection = coll;
				base.DispatchProgressEvent(progress);

				item = m_Request.Next();
			}
			// No generic result is returned. WasCanceled reflects the cancel state at exit, so a
			// cancel arriving after the last item still marks the run canceled.
			WorkerCompleteEventArgs retVal = new WorkerCompleteEventArgs(null);
			retVal.WasCanceled = IsCancelRequested();
			return retVal;
		}
	} // class ThumbnailWorker

} // namespace Sony.RaldaVo.MediaMgr
