/*
 * Generates and caches video thumbnails and drives media preview. ThumbnailManager keeps an
 * ordered queue of items and creates at most one ThumbnailWorker at a time. GetThumbnailsAsync
 * moves requests to the queue front, and Next hands items out under the same lock. Each progress
 * report stores a ThumbnailCollection in the in-memory cache and refreshes the control, and
 * completion either starts another worker or clears the queue. ThumbThinker picks one thumbnail
 * size per item, and Thumbnail renders pixels through a video reader and persists them through
 * file cache primitives. PreviewMgr keeps online preview candidates and a current index, and
 * starts, stops and cycles through them via the preview host.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

using log4net;


namespace Sony.RaldaVo.MediaMgr
{
	public class ThumbnailManager : IWorkItemRequest, IDisposable
	{
		private ILog								m_log = null;
		private ThumbnailCollectionCache			m_Cache = null;
		private ThumbnailFileCache					m_FileCache = null;
		private IFileIOHost2						m_fio = null;
		/// <summary>
		/// Queue of items still waiting for thumbnails, front first, guarded by lock(this);
		/// GetThumbnailsAsync removes an existing entry before reinserting it, so a repeated
		/// request moves the item forward instead of adding it twice.
		/// </summary>
		private IOrderedSet						m_CurrentItemsToWorkOn = null;
		private MediaMgrController					m_Controller = null;
		/// <summary>
		/// Non-null while a worker is pending; the null check in GetThumbnailsAsync and the reset
		/// in the Complete handler, both under lock(this), keep a second worker from being created
		/// alongside it.
		/// </summary>
		private ThumbnailWorker						m_worker = null;
		/// <summary>
		/// Latest refresh target; it is copied into a worker only when one is created, so a running
		/// worker keeps the target it started with.
		/// </summary>
		private IThumbRefresh						m_lastThumbRefreshObject = null;
		/// <summary>
		/// These three property types are looked up from the item manager and handed to every
		/// ThumbThinker and worker; RefreshPropertyTypes reloads them.
		/// </summary>
		private PropertyType						m_ptFrameWidth = null;
		private PropertyType						m_ptFrameHeight = null;
		private PropertyType						m_ptThumbIndex = null;

		public ThumbnailManager(IItemMgr itemMgr, IFileIOHost2 fio)
		{
			m_log = LogManager.GetLogger(this.GetType());
			m_Cache = new ThumbnailCollectionCache();
			m_FileCache = new ThumbnailFileCache();
			m_fio = fio;
			m_CurrentItemsToWorkOn = new LinkedHashSet();
			// Assigned only outside design mode, and the methods that queue workers go through
			// m_Controller.
			if(MediaMgrController.NotInVisualStudioDesignMode)
			{
				m_Controller = MediaMgrController.GetInstance();
			}
			RefreshPropertyTypes(itemMgr);
		}

		public void RefreshPropertyTypes(IItemMgr itemMgr)
		{
			m_ptFrameWidth = itemMgr.FindPropertyType(PropertyTypeEnum.FrameWidth);
			m_ptFrameHeight = itemMgr.FindPropertyType(PropertyTypeEnum.FrameHeight);
			m_ptThumbIndex = itemMgr.FindPropertyType(PropertyTypeEnum.ThumbnailFrameIndex);
		}
		
		/// <summary>
		/// Generates thumbnails synchronously on the calling thread and writes them through the
		/// file cache without touching the in-memory cache; if the reader cannot be opened (hr
		/// below zero), nothing is generated or saved.
		/// </summary>
		public void CreateThumbnail(IItem item)
		{
			ThumbThinker thumbThinker = new ThumbThinker(m_ptFrameWidth, m_ptFrameHeight, m_ptThumbIndex, m_FileCache);
			ThumbnailCollection tc = thumbThinker.GetShallowThumbnailCollection(item);
			int hr;
			IVideoReader reader;
            m_fio.GetIVideoReader( item.FullPath, out reader, out hr );

            if (hr >= 0)
            {
                foreach (Thumbnail thumbnail in tc)
                {
                    thumbnail.GenerateImage(reader);
                    thumbnail.SaveImage();
                }
            }

			reader = null;
		}

		/// <summary>
		/// Deletes stored images only for items that have a cached collection and then drops those
		/// cache entries; items with no cached collection are skipped.
		/// </summary>
		public void DestructThumbnails(IList items)
		{
			foreach(IItem item in items)
			{
				ThumbnailCollection tc = m_Cache.Get(item);
				if(tc != null)
				{
					foreach(Thumbnail thumbnail in tc)
					{
						thumbnail.DeleteImage();
					}
					m_Cache.Purge(item);
				}
			}
		}

        /// <summary>
        /// Queues a worker that empties the thumbnail file cache at the given path, then blocks in
        /// a modal progress dialog owned by the application frame; the using block disposes the
        /// dialog once ShowDialog returns.
        /// </summary>
        public void EmptyThumbnailFileCache(string fileCachePath)
        {
            StrategyBucketEmptyWorker worker = new StrategyBucketEmptyWorker(fileCachePath);
            ResourceFactory service = ResourceFactory.GetInstance();
            using (var progress = new Sony.RaldaVo.Dialogs.GenericProgress(worker, service.GetString("clearingCommonThumbnailCacheDescription"), service.GetString("emptyThumbnailCache.CancelButtonText")))
            {
                m_Controller.AddWorkerToQueue(worker, false, String.Empty);
                progress.ShowDialog( MediaMgrController.GetInstance().AppFrameWindow );
            }
        }


		// while creating thumbnails for the current item selected, we need to keep track 
		// of the control on which the image was loaded so that after creation, we can update 
		// that control.

		public void GetThumbnailsAsync(IList items, IThumbRefresh iRefresh)
		{
			lock(this)
			{
				m_lastThumbRefreshObject = iRefresh;
				// put all of these items to the front of our queue.
				for (int nIndex = items.Count - 1; nIndex >= 0; nIndex--)
				{
					// Walking backwards while inserting at index 0 leaves the batch in its
					// original order at the front: queue [X] with items [A,B] becomes [B,X], then
					// [A,B,X].
					IItem currentThumbnailItem = (IItem)items[nIndex];
					if(m_CurrentItemsToWorkOn.Contains(currentThumbnailItem))
					{
						m_CurrentItemsToWorkOn.Remove( currentThumbnailItem );
					}
					m_CurrentItemsToWorkOn.Insert(0, currentThumbnailItem);
				}

				// Start a new Thumbnail worker if there IS NOT one already executing
				if(m_worker == null)
				{
					CreateThumbnailWorker();
				}
			}
		}
		
		/// <summary>
		/// Call only under lock(this) with m_worker null; the worker receives this manager as its
		/// item source and the current refresh target, and is queued as an idle worker with a
		/// status caption.
		/// </summary>
		private void CreateThumbnailWorker()
		{
			m_worker = new ThumbnailWorker(m_fio, this , m_lastThumbRefreshObject, m_ptFrameWidth, m_ptFrameHeight, m_ptThumbIndex);
			// Both handlers are detached again in CreateThumbnailsWorker_Complete.
			m_worker.Progress += new WorkerProgressEventHandler(CreateThumbnailsWorker_Progress);
			m_worker.Complete += new WorkerCompleteEventHandler(CreateThumbnailsWorker_Complete);
			m_Controller.AddIdleWorkerToQueue(m_worker, ResourceFactory.ZZT("JWF", "Loading thumbnails..."));
		}

		/// <summary>
		/// Returns only what is already in the in-memory cache, or null, and never starts
		/// generation.
		/// </summary>
		public ThumbnailCollection GetThumbnailsFast(IItem item)
		{
			return m_Cache.Get(item);
		}

		/// <summary>
		/// Stores the collection in the cache before calling RefreshItem, so the control can read
		/// it through GetThumbnailsFast; no lock is taken here because the cache locks itself.
		/// </summary>
		private void CreateThumbnailsWorker_Progress(object sender, WorkerProgressEventArgs e)
		{
			ThumbnailWorkerProgressEventArgs args = (ThumbnailWorkerProgressEventArgs)e;
			ThumbnailCollection tc = args.ThumbnailCollection;
			IItem item = args.Item;
			m_Cache.Set(item, tc);
			IThumbRefresh iRefresh = (IThumbRefresh)args.ControlToUpdate;
			iRefresh.RefreshItem(item);
		}
		
		/// <summary>
		/// Clearing m_worker under the lock GetThumbnailsAsync uses means a request either sees the
		/// old worker and is picked up by the restart below, or sees null and creates its own
		/// worker.
		/// </summary>
		private void CreateThumbnailsWorker_Complete(object sender, WorkerCompleteEventArgs e)
		{
			lock(this)
			{
				WorkerBase worker = (WorkerBase)sender;
				// deregister
				worker.Progress -= new WorkerProgressEventHandler(CreateThumbnailsWorker_Progress);
				worker.Complete -= new WorkerCompleteEventHandler(CreateThumbnailsWorker_Complete);
				m_worker = null;
				// After a failure or a cancel, all pending requests are dropped; otherwise a new
				// worker starts only if items remain.
				if(e.WorkerException != null)
				{
					m_log.Error("ThumbnailWorker died from exception.", e.WorkerException);
					m_CurrentItemsToWorkOn.Clear();
				}
				else if (e.WasCanceled == true) 
				{
					m_CurrentItemsToWorkOn.Clear();
				}
				else if(m_CurrentItemsToWorkOn.Count > 0)
				{
					CreateThumbnailWorker();
				}
			}
		}

		#region IWorkItemRequest Members
		/// <summary>
		/// Returns and removes the queue front, or null when the queue is empty, under the same
		/// lock as the request side.
		/// </summary>
		public IItem Next()
		{
			IItem		retVal = null;

			lock(this)
			{
				if(m_CurrentItemsToWorkOn.Count > 0)
				{
					retVal = (IItem)m_CurrentItemsToWorkOn[0];
					m_CurrentItemsToWorkOn.RemoveAt(0);
				}
			}
			return retVal;
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Disposes cached images and clears the cache; queued items and any running worker are
		/// left as they are.
		/// </summary>
		public void Dispose()
		{
			m_Cache.Purge();
		}
		#endregion
	}

	public class ThumbThinker
	{
		private PropertyType m_ptFrameWidth = null;
		private PropertyType m_ptFrameHeight = null;
		private PropertyType m_ptThumbIndex = null;
		private IThumbnailFileCachePrimatives m_primative;

		public ThumbThinker(PropertyType ptFrameWidth, PropertyType ptFrameHeight, PropertyType ptThumbIndex, IThumbnailFileCachePrimatives primative)
		{
			m_ptFrameWidth = ptFrameWidth;
			m_ptFrameHeight = ptFrameHeight;
			m_ptThumbIndex = ptThumbIndex;
			m_primative = primative;
		}

		/// <summary>
		/// Decides, without reading the video, the single thumbnail an item should have; a missing
		/// width or height property gives an empty collection, and a missing index becomes -1,
		/// meaning the frame is picked later.
		/// </summary>
		public ThumbnailCollection GetShallowThumbnailCollection(IItem item)
		{
			ThumbnailCollection tc = new ThumbnailCollection();

			Property userFrameWidthProperty = item.GetProperty(m_ptFrameWidth);
			Property userFrameHeightProperty = item.GetProperty(m_ptFrameHeight);
			if(userFrameWidthProperty != null && userFrameHeightProperty != null)
			{
				Property thumbIndexProperty = item.GetProperty(m_ptThumbIndex);
				int userThumbIndex = (thumbIndexProperty != null) ? thumbIndexProperty.ValueAsInt : -1;
				int userFrameWidth = userFrameWidthProperty.ValueAsInt;
				int userFrameHeight = userFrameHeightProperty.ValueAsInt;
				Size size = Size.Empty;

				double scaleFactor = 1;
				try 
				{
					// The longer side becomes 194 pixels and the other side is divided by the same
					// factor and rounded. For 1920x1080 the factor is 1920/194 ≈ 9.897 and the
					// height is 1080/9.897 = 109.125, so the size is 194x109; a 1080x1920 frame
					// gives 109x194.
					if (userFrameWidth >= userFrameHeight)
					{
						size.Width = 194;
						scaleFactor = ((double)userFrameWidth) / ((double)size.Width);
						// Math.Max keeps a zero dimension from producing a zero-sized image.
						size.Height = Math.Max(1, Convert.ToInt32(((double)userFrameHeight) / ((double)scaleFactor)));
					}
					else
					{
						size.Height = 194;
						scaleFactor = ((double)userFrameHeight) / ((double)size.Height);
						size.Width = Math.Max(1, Convert.ToInt32(((double)userFrameWidth) / ((double)scaleFactor)));
					}
		 
					Thumbnail thumbnail = new Thumbnail(item, size, userThumbIndex, m_primative);
					tc.AddThumbnail(thumbnail);
				}
				catch (OverflowException e)
				{
					ILog log = LogManager.GetLogger(this.GetType());
					log.Error("Overflow exception trying to figure out thumbnail size for " + item.FullPath + "  scaleFactor was " + scaleFactor, e);
					tc = new ThumbnailCollection();
				}
			}

			return tc;
		}
	}

	/// <summary>
	/// Maps item UniqueId to ThumbnailCollection, with every method locking on the instance; two
	/// IItem objects with the same UniqueId share one entry.
	/// </summary>
	public class ThumbnailCollectionCache
	{
		private IDictionary m_hashTable;
		private LRUDictionary m_cache;
		private int m_targetCapacity;

		public ThumbnailCollectionCache()
		{
			m_hashTable = new Hashtable();
			m_cache = new LRUDictionary(m_hashTable);
			// Capacity is read once here, so later changes to the search limit do not resize this
			// cache.
			m_targetCapacity = MediaMgrController.GetInstance().UIState.ItemSearchLimit;
        }
        public ThumbnailCollection Get(IItem item)
        {
            ThumbnailCollection tc = null;
            lock (this)
            {
                tc = (ThumbnailCollection)m_cache[item.UniqueId];
            }
            return tc;
        }

        public void Set(IItem item, ThumbnailCollection tc)
        {
            lock (this)
            {
                m_cache[item.UniqueId] = tc;

                // After each insert, keys returned by GetOldestKey are removed until the count is
                // at most the capacity; a capacity of 0 empties the cache on every Set.
                while (m_cache.Count > m_targetCapacity)
                {
                    m_cache.Remove(m_cache.GetOldestKey());
                }
            }
        }

        public void Purge(IItem item)
        {
            lock (this)
            {
                // Get takes the same lock again; C# monitors are reentrant, so the nested lock
                // does not block.
                if (Get(item) != null)
                {
                    m_cache.Remove(item.UniqueId);
                }
            }
        }

        public void Purge()
        {
            lock (this)
            {
                // Only this full purge disposes images; Purge(item) just removes the entry.
                foreach (ThumbnailCollection tc in m_cache.Values)
                {
                    tc.Dispose();
                }
                m_cache.Clear();
            }
        }
	}

	/// <summary>
	/// Ordered list of thumbnails for one item; Dispose releases only the in-memory images, not
	/// stored files.
	/// </summary>
	public class ThumbnailCollection : IEnumerable, IDisposable
	{
		ArrayList m_Collection;

		public ThumbnailCollection()
		{
			m_Collection = new ArrayList();
		}

        public IEnumerator GetEnumerator()
        {
            return m_Collection.GetEnumerator();
        }

		public void Dispose()
		{
			foreach(Thumbnail thumbnail in m_Collection)
			{
				if(thumbnail.Image != null)
				{
					thumbnail.Image.Dispose();
					thumbnail.Image = null;
				}
			}
		}

		/// <summary>
		/// Among thumbnails at least as large as desiredSize in both dimensions, picks the one with
		/// the smallest width-plus-height excess, keeping the first on ties. For 100x60 with
		/// 194x109 (excess 143) and 120x70 (excess 30), it picks 120x70. If none is large enough,
		/// the last thumbnail is returned; an empty collection gives null.
		/// </summary>
		public Thumbnail GetClosestSize(Size desiredSize)
		{
			Thumbnail thumbnail = null;
			if(m_Collection.Count > 0)
			{
				int sizeDelta = int.MaxValue;
				foreach(Thumbnail currentThumbnail in m_Collection)
				{
					if(currentThumbnail.Size.Width >= desiredSize.Width &&
						currentThumbnail.Size.Height >= desiredSize.Height)
					{
						int currentSizeDelta = (currentThumbnail.Size.Width - desiredSize.Width) + (currentThumbnail.Size.Height - desiredSize.Height);
						if(currentSizeDelta < sizeDelta)
						{
							thumbnail = currentThumbnail;
							sizeDelta = currentSizeDelta;
						}
					}
				}
				
				if(thumbnail == null)
				{
					thumbnail = GetLargest();
				}
			}

			return thumbnail;
		}

		// this method assumes that thumbnails are stored in the collection in increasing sizes.
		public Thumbnail GetLargest()
		{
			Thumbnail thumbnail = null;
			if(m_Collection.Count > 0)
			{
				thumbnail = (Thumbnail)m_Collection[m_Collection.Count-1];
			}
			return thumbnail;
		}

		public void AddThumbnail(Thumbnail thumbNail)
		{
			m_Collection.Add(thumbNail);
		}

		public int Count
		{
			get
			{
				return m_Collection.Count;
			}
		}
	}

	/// <summary>
	/// One size and frame for an item plus its in-memory image; load, save and delete go through
	/// the file cache primitives given at construction.
	/// </summary>
	public class Thumbnail
	{
		private	IThumbnailFileCachePrimatives m_primative;
		public Size Size;
		public IItem Item;
		/// <summary>
		/// -1 asks GenerateImage to choose the frame, and GenerateImage then overwrites the -1 with
		/// the chosen index.
		/// </summary>
		public int Frame;
		/// <summary>
		/// Set only at construction, so it stays true after GenerateImage fills in the chosen
		/// frame.
		/// </summary>
		public bool AutoDetected;
		public Image Image;

		public Thumbnail(IItem item, Size size, int frame, IThumbnailFileCachePrimatives primative)
		{
			this.Item = item;
			Size = size;
			Frame = frame;
			AutoDetected = (frame == -1);
			Image = null;
			m_primative = primative;
		}

		/// <summary>
		/// Has the reader write straight into the locked pixel buffer of a 32-bit bitmap of Size.
		/// Image is replaced only when hr is non-negative; otherwise the previous Image is
		/// returned, which is null for a fresh thumbnail.
		/// </summary>
		public Image GenerateImage(IVideoReader reader)
		{
			ILog m_log = LogManager.GetLogger(this.GetType());
			m_log.Info("Thumbnail.GenerateImage trying to create thumbnail for " + Item.FullPath + " with size " + Size);

			int width = Size.Width;
			int height = Size.Height;
			PixelFormat pixelFormat = PixelFormat.Format32bppRgb;
			Bitmap bitmap = new Bitmap(width, height, pixelFormat);

			Rectangle rect = new Rectangle( 0, 0, width, height );
			BitmapData bitmapData = bitmap.LockBits( rect, ImageLockMode.ReadWrite, pixelFormat );
			int hr;
			
			if (Frame == -1)
			{
				int frame = 0;
				reader.GetBestThumb(out frame, bitmapData.Scan0, width, height, out hr);
				Frame = frame;
			}
			else
			{
				reader.GetThumbForIndex(Frame, bitmapData.Scan0, width, height, out hr);
			}
			// Keeps the reader reachable until the calls that wrote into Scan0 have returned.
			GC.KeepAlive(reader);
			// The pixels must be unlocked before the bitmap is used as an Image.
			bitmap.UnlockBits(bitmapData);
			if (hr >= 0)
			{

				Image = bitmap;
			}
			return Image;
		}

		public Image LoadImage()
		{
			DateTime dtLastLoadTime;
			// The last-load time reported by the primitive is discarded.
			Image = m_primative.Load( this, out dtLastLoadTime );
			return Image;
		}

		public void SaveImage()
		{
			m_primative.Save(this);
		}

		public void DeleteImage()
		{
			m_primative.Delete(this);
		}
	}

	/// <summary>
	/// Carries the item whose preview started; Start passes the resolved item, not the listed one.
	/// </summary>
	public class PreviewEventArgs : System.EventArgs
	{
		IItem m_item;

		public PreviewEventArgs(IItem item)
		{
			m_item = item;
		}

		public IItem Item
		{
			get
			{
				return m_item;
			}
		}
	}

	/// <summary>
	/// m_previewActiveFromMM is true only between a successful Start and the next Stop or
	/// PreviewStopped, and m_ixCurrentItem indexes m_itemList.
	/// </summary>
	public class PreviewMgr : IPreviewMgr, IPreviewAdapter
	{
		private int m_ixCurrentItem;
		private IList m_itemList;
		private bool m_previewActiveFromMM;

		public event PreviewEventHandler OnPreviewStart;
		public event EventHandler OnPreviewStop;

		public PreviewMgr()
		{
			m_itemList = new ArrayList();
		}

		/// <summary>
		/// Null unless a preview started here is running.
		/// </summary>
		public IItem PreviewingItem
		{
			get
			{
				IItem item = null;
				if (m_previewActiveFromMM && m_itemList.Count > 0)
				{
					item = (IItem)m_itemList[m_ixCurrentItem];
				}
				return item;
			}
		}

		/// <summary>
		/// Removes offline items from the caller's list in place and then keeps that same list
		/// object, not a copy.
		/// </summary>
		public void SetPreviewItems(IList itemList)
		{
			if (itemList == null)
			{
				throw new ArgumentNullException("Preview item list must exist, but can be empty.");
			}

			// remove offline items
			for (int nIndex = itemList.Count - 1; nIndex >= 0; nIndex--)
			{
				IItem item = (IItem)itemList[nIndex];
				if (item.IsOffline)
				{
					itemList.RemoveAt(nIndex);
				}
			}

			// just return, if the lists are identical.
			bool identicalLists = (m_itemList.Count == itemList.Count);
			if (identicalLists)
			{
				for (int nIndex = 0 ; nIndex < m_itemList.Count ; nIndex++)
				{
					if (!m_itemList[nIndex].Equals(itemList[nIndex]))
					{
						identicalLists = false;
						break;
					}
				}
			}

			if (!identicalLists)		// update only if not the same items
			{
				// Stays true when a new preview should be started, and becomes false only when the
				// running preview carries on with the new list.
				bool keepsCurrentItem = true;
				if (m_previewActiveFromMM)
				{
					IItem playingItem = (IItem)m_itemList[m_ixCurrentItem];
					int newIx = itemList.IndexOf(playingItem);

					bool wasMulti = m_itemList.Count > 1;
					bool isMulti = itemList.Count > 1;

					// The running item survives only if it is still present and the list stays
					// single or stays multi, since Start passes that flag to the host. Playing A
					// in [A,B] with new list [B,A] keeps playing at index 1; a new list [A] stops
					// playback and restarts at index 0 if auto preview is on.
					if (newIx != -1 && wasMulti == isMulti)
					{
						m_ixCurrentItem = newIx;					// still have that item in the list
						keepsCurrentItem = false;
					}
					else
					{
						Stop();
						m_ixCurrentItem = 0;
					}
				}
				else
				{
					m_ixCurrentItem = 0;
				}

				m_itemList = itemList;

				// start preview, if needed.
				MediaMgrController controller = MediaMgrController.GetInstance();
				if (controller.UIState.AutoPreviewEnabled)
				{
					if (keepsCurrentItem)
					{
						Start();
					}
				}
			}
		}

		/// <summary>
		/// Needs a host, a non-empty list, and a current item with a path that is online. The item
		/// goes through the offline media resolver and the first resolved item is played; the
		/// result is false otherwise or when the host refuses.
		/// </summary>
		public bool Start()
		{
			bool retVal = false;
			IPreviewHost previewHost = AssemblyLoad.GetInstance().IPreviewHost;

			if (previewHost != null && m_itemList.Count > 0)
			{
				IItem item = (IItem)m_itemList[m_ixCurrentItem];
				if (item.FullPath != null && !item.IsOffline)
				{
					bool isMultiPreview = m_itemList.Count > 1;

					// resolve offline media
					IList itemList = new ArrayList(1);
					itemList.Add(item);
					UI.Resolver.OfflineMediaResolver omr = new UI.Resolver.OfflineMediaResolver();
					itemList = omr.ResolveItems(itemList);
					if (itemList.Count > 0)
					{
						item = (IItem)itemList[0];

						retVal = previewHost.Start(item.FullPath, isMultiPreview);
						if (retVal)
						{
							m_previewActiveFromMM = true;
							if (OnPreviewStart != null)
							{
								OnPreviewStart(this, new PreviewEventArgs(item));
							}
						}
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Does nothing unless a preview started here is active; OnPreviewStop is raised after the
		/// host is told to stop.
		/// </summary>
		public void Stop()
		{
			IPreviewHost previewHost = AssemblyLoad.GetInstance().IPreviewHost;

			if (previewHost != null && m_previewActiveFromMM)
			{
				previewHost.Stop();
				m_previewActiveFromMM = false;
				if (OnPreviewStop != null)
				{
					OnPreviewStop(this, System.EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Handles a stop reported from outside. On end of media with more than one item, the index
		/// advances cyclically (index 2 of 3 wraps to 0) and the next item is started.
		/// </summary>
		public void PreviewStopped(PreviewStopReason reason)
		{
			if (m_previewActiveFromMM)
			{
				m_previewActiveFromMM = false;
				if (OnPreviewStop != null)
				{
					OnPreviewStop(this, System.EventArgs.Empty);
				}

				// multi item preview continues with the next item.
				if (reason == PreviewStopReason.EndOfMedia && m_itemList.Count > 1)
				{
					m_ixCurrentItem = (m_ixCurrentItem + 1) % m_itemList.Count;
					Start();
				}
			}
		}
	}
}
