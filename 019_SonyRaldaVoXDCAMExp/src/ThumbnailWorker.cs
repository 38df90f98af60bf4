using System;
 
using System.Runtime.InteropServices;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// Generates thumbnails
	/// </summary>
	public class ThumbnailWorker : Sony.RaldaVo.Kernel.Threading.WorkerBase
	{
		private object m_ControlToUpdate;
		private IFileIOHost m_fio;
		private IWorkItemRequest m_Request;
		ThumbThinker m_thinker;
		ThumbnailFileCache m_FileCache;
		log4net.ILog m_log;

		public ThumbnailWorker( UIState state, IFileIOHost fio, IWorkItemRequest request, object controlToUpdate )
		{
			m_log = log4net.LogManager.GetLogger( this.GetType() );
			m_FileCache = new ThumbnailFileCache( state );
			m_fio = fio;
			m_Request = request;
			m_ControlToUpdate = controlToUpdate;
			m_thinker = new ThumbThinker( m_FileCache );
		}

		/// <summary>
		/// Work method to pull thumbnails from the file cache into memory,
		/// generating those that are not there yet.
		/// </summary>
		protected override WorkerCompleteEventArgs DoWork( bool cancelRequested, object genericArg )
		{
			// Keeps pulling markers from the shared queue, so markers added while this runs are
			// handled by the same worker.
			Marker marker = m_Request.Next();
			while ( marker != null )
			{
				if ( IsCancelRequested() )
				{
					break;
				}

				// The collection is rebuilt for each marker instead of being taken from the memory
				// cache, so each marker's images come from the file cache, or are generated again,
				// every time it is requested.
				ThumbnailCollection tc = m_thinker.GetShallowThumbnailCollection( marker );

				IVideoReader reader = null;
				int isStreamable;
				foreach ( Thumbnail theThumbnail in tc )
				{
					if ( theThumbnail.LoadImage() == null )
					{
						// no thumbnail, need to create one
						if ( reader == null )
						{
							// The first time we need it, get the Reader of the clip
							string fileToGrabBestThumb = marker.Clip.ProxyFullPath;
							// The proxy file is preferred when it exists; otherwise the frame is
							// taken from the full clip.
							if ( !System.IO.File.Exists( fileToGrabBestThumb ) )
							{
								fileToGrabBestThumb = marker.Clip.FullPath;
							}
							m_fio.GetIVideoReader( fileToGrabBestThumb, out reader, out isStreamable );
							// A negative status means no reader; those thumbnails then keep a null
							// image and are not saved.
							if ( isStreamable < 0 )
							{
								reader = null;
								m_log.Info( "Could not get reader for " + fileToGrabBestThumb + " hr is " + String.Format( "{0:x}", isStreamable ) );
							}
						}
						if ( reader != null )
						{
							theThumbnail.GenerateImage( reader );
							theThumbnail.SaveImage();
						}
					}
				}
				// The COM reader is released for each marker so no native handle stays open on the
				// clip across markers.
				if ( reader != null )
				{
					if (Marshal.IsComObject( reader )) Marshal.ReleaseComObject( reader );
					reader = null;
				}

				ThumbnailWorkerProgressEventArgs twpe = new ThumbnailWorkerProgressEventArgs();
				twpe.ControlToUpdate = m_ControlToUpdate;
				twpe.Marker = marker;
				twpe.ThumbnailCollection = tc;
				// A progress event is sent even if no image was made, so the UI still gets a
				// refresh for every marker.
				DispatchProgressEvent( twpe );

				marker = m_Request.Next();
			}//end loop, pulling more work off the queue

			{
				// A normal end also reports whether a cancel was requested, which tells the
				// manager whether to drop pending markers.
				WorkerCompleteEventArgs wce = new WorkerCompleteEventArgs( null );
				wce.WasCanceled = IsCancelRequested();
				return wce;
			}
		}
	}

	/// <summary>
	/// Extends WorkerProgressEventArgs with details specific for thumbnail management.
	/// </summary>
	public class ThumbnailWorkerProgressEventArgs : WorkerProgressEventArgs
	{
		private object m_ControlToUpdate;
		private Marker m_marker;
		private ThumbnailCollection m_ThumbCollection;

		public ThumbnailWorkerProgressEventArgs()
			: base()
		{
		}

		public ThumbnailWorkerProgressEventArgs( ThumbnailWorkerProgressEventArgs copy )
			: base( copy )
		{
			this.m_ControlToUpdate = copy.m_ControlToUpdate;
			this.m_marker = copy.m_marker;
			this.m_ThumbCollection = copy.m_ThumbCollection;
		}

		public Object ControlToUpdate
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

		/// <summary>
		/// Marker associated with this particular message.
		/// </summary>
		public Marker Marker
		{
			get
			{
				return m_marker;
			}
			set
			{
				m_marker = value;
			}
		}

		/// <summary>
		/// Get the thumbnail collection associated with the given marker.  This is the
		/// datum to display the thumbnails for a particular marker.
		/// </summary>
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
