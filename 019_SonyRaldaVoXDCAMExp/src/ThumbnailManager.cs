using System;
using System.Windows.Forms;
using System.Collections;
using System.Drawing.Imaging;
 
 
 
 
 
 

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

using Sony.RaldaVo.Dialogs;


namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// The ThumbnailManager manages the generation and management in memory
	/// of the collections of images associated to each marker.
	///
	/// The ThumbnailManager implements the IWorkItemRequest interface, which
	/// is passed into the ThumbnailWorker object, and is the mechanism for
	/// feeding the worker objects with work to do.
	///
	/// The ThumbnailManager, being the manager that it is, ceates and destroys
	/// worker objects for generating thumbnails.  Individual worker objects
	/// will terminate after they've done their work, and the ThumbnailManager
	/// creates more as necessary based on the request of the UI.
	///
	/// The overall goal is to make it as fast as possible to display and update
	/// the thumbnail UI.  When the UI knows it is going to display the thumbnails
	/// for a particular marker (such as the first time the user selects a marker)
	/// it will do a bulk request to the ThumbnailManager - in which case the
	/// ThumbnailManager will generate thumbs as fast as possible, and respond
	/// to the UI through an event to indicate it has done another thumb.
	/// </summary>
	public class ThumbnailManager : IWorkItemRequest, IDisposable
	{
		log4net.ILog m_log;
 
		//The cache of thumbnail collections for markers:
		ThumbnailCollectionCache<Marker, ThumbnailCollection> m_Cache;

		ThumbnailFileCache m_FileCache;

		IFileIOHost m_fio;

		/// <summary>
		/// The markers for which we are still trying to create thumbnails.
		/// For performance, it is ordered so markers recieve work in the
		/// reverse order in which they are added - giving preference to the
		/// markers which will be rendered on the screen first.
		/// </summary>
		IOrderedSet m_CurrentMarkersToWorkOn;

		/// <summary>
		/// The current ThumbnailWorker.
		/// </summary>
		ThumbnailWorker m_worker;

		IThumbRefresh m_lastThumbRefreshObject;

		Controller m_controller;

		public ThumbnailManager( Controller c )
		{
			m_log = log4net.LogManager.GetLogger( GetType() );
			m_controller = c;
			m_Cache = new ThumbnailCollectionCache<Marker, ThumbnailCollection>();
			m_FileCache = new ThumbnailFileCache( m_controller.UIState );
			m_fio = m_controller.FileIOHost;
			m_CurrentMarkersToWorkOn = new LinkedHashSet();
		}

		#region Cache Management

		/// <summary>
		/// Deletes the file-cache image of every cached thumbnail for these markers and drops them
		/// from memory; a marker that is not cached is skipped, so its file-cache images are left
		/// alone.
		/// </summary>
		public void DestructThumbnails( IList markers )
		{
			foreach ( Marker m in markers )
			{
				ThumbnailCollection tc = m_Cache.Get( m );
				if ( tc != null )
				{
					foreach ( Thumbnail thumb in tc )
					{
						thumb.DeleteImage();
					}

					m_Cache.Purge( m );
				}
			}
		}

		/// <summary>
		/// Empty the ThumbnailFileCache so all thumbnails are forceably re-generated.
		/// 
		/// A dialog must be given to monitor this operation because it can take a
		/// long time (because Windows is slow deleting lots of files).
		/// </summary>
		public void EmptyThumbnailFileCache( string fileCachePath )
		{
			StrategyBucketEmptyWorker emptyWorker = new StrategyBucketEmptyWorker( m_controller.UIState, fileCachePath );
			ResourceFactory rf = ResourceFactory.GetInstance();
			using ( GenericProgress g = new GenericProgress( emptyWorker, rf.GetString( "clearingCommonThumbnailCacheDescription" ), rf.GetString( "emptyThumbnailCache.CancelButtonText" ) ) )
			{
				// The worker is queued before the modal dialog is shown, because ShowDialog blocks
				// until the dialog closes.
				m_controller.AddWorkerToQueue( emptyWorker, false, String.Empty );
				g.ShowDialog( m_controller.AppFrameWindow );
			}
		}
		#endregion

		#region Thumbnail Generation

		/// <summary>
		/// The UI calls this method to request that the thumbnails for each of
		/// the passed in list of markers are generated, highest priority first.
		/// </summary>
		public void GetThumbnailsAsync( IList markers, IThumbRefresh iRefresh )
		{
			lock ( this )
			{
				// Only the latest refresh target is kept; a running worker still reports to the
				// target it was created with, and only a worker created later uses this one.
				m_lastThumbRefreshObject = iRefresh;
				// Walking the list backwards while inserting each marker at the front leaves the
				// set in the caller's order, so markers[0] is handed out first by Next and any
				// older pending markers move behind all of these.
				for ( int i = markers.Count - 1 ; i >= 0 ; i-- )
				{
					Marker m = (Marker)markers[i];

					// If the marker we're inserting is already in the list -
					// remove it first.
					if ( m_CurrentMarkersToWorkOn.Contains( m ) )
					{
						m_CurrentMarkersToWorkOn.Remove( m );
					}

					m_CurrentMarkersToWorkOn.Insert( 0, m );
				}

				// At most one worker runs at a time; while one is alive it keeps pulling from the
				// shared set through Next, so new markers only need adding here.
				if ( m_worker == null )
				{
					// Create the first ThumbnailWorker.
					CreateThumbnailWorker();
				}
			}
		}

		private void CreateThumbnailWorker()
		{
			m_worker = new ThumbnailWorker( m_controller.UIState, m_fio, this, m_lastThumbRefreshObject );
			m_worker.Progress += new WorkerProgressEventHandler( CreateThumbnailsWorker_Progress );
			m_worker.Complete += new WorkerCompleteEventHandler( CreateThumbnailsWorker_Complete );
			m_controller.StartIdleWorker( m_worker, ResourceFactory.GetInstance().GetString( "loadingThumbnailStatusLine" ) );
		}

		/// <summary>
		/// Called from the UI, returns only from the cache and does not attempt
		/// to create a thumbnail.  Appropriate for painting and stuff like that.
		/// </summary>
		public ThumbnailCollection GetThumbnailsFast( Marker marker )
		{
			return m_Cache.Get( marker );
		}

		/// <summary>
		/// When the time comes, this method performs the UI update protocol for
		/// thumbnail generation.
		/// </summary>
		private void CreateThumbnailsWorker_Progress( Object sender, WorkerProgressEventArgs e )
		{
			ThumbnailWorkerProgressEventArgs tpeArgs = (ThumbnailWorkerProgressEventArgs)e;

			ThumbnailCollection tc = tpeArgs.ThumbnailCollection;
			Marker m = tpeArgs.Marker;
			// The cache takes the collection before the repaint, so a paint that calls
			// GetThumbnailsFast during RefreshMarker finds it.
			m_Cache.Set( m, tc );

			// Execute the UI callback to repaint the specific item...
			IThumbRefresh iTRefresh = (IThumbRefresh)tpeArgs.ControlToUpdate;
			iTRefresh.RefreshMarker( m );
		}

		/// <summary>
		/// Called when the worker object is done.
		/// </summary>
		private void CreateThumbnailsWorker_Complete( Object sender, WorkerCompleteEventArgs e )
		{
			// Taking the same lock as GetThumbnailsAsync and Next means a request that arrives
			// while the worker is finishing either sees m_worker still set and is picked up by the
			// check below, or sees null and starts its own worker.
			lock ( this )
			{
				WorkerBase w = (WorkerBase)sender;

				w.Progress -= new WorkerProgressEventHandler( CreateThumbnailsWorker_Progress );
				w.Complete -= new WorkerCompleteEventHandler( CreateThumbnailsWorker_Complete );

				m_worker = null;

				// After an exception or a cancel, every pending marker is dropped, so the UI has
				// to request them again to get thumbnails.
				if ( e.WorkerException != null )
				{
					m_log.Error( "ThumbnailWorker died from exception.", e.WorkerException );
					m_CurrentMarkersToWorkOn.Clear();
				}
				else if ( e.WasCanceled )
				{
					m_CurrentMarkersToWorkOn.Clear();
				}
				else
				{
					// Covers markers queued after the worker's last call to Next returned null.
					if ( m_CurrentMarkersToWorkOn.Count > 0 )
					{
						// More markers to do, so recreate another worker...
						CreateThumbnailWorker();
					}
				}
			}
		}

		#endregion

		#region IWorkItemRequest Implementation

		/// <summary>
		/// This method, call by the worker thread, gives it the next marker to work on.
		/// </summary>
		public Marker Next()
		{
			// Returns null once the set is empty, which is what ends the worker's loop.
			Marker m = null;
			lock ( this )
			{
				if ( m_CurrentMarkersToWorkOn.Count > 0 )
				{
					m = (Marker)m_CurrentMarkersToWorkOn[0];
					m_CurrentMarkersToWorkOn.RemoveAt( 0 );
				}
			}
			return m;
		}

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			m_Cache.Purge();
		}

		#endregion
	}
}
