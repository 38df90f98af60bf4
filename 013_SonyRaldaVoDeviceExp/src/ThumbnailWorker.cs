// 013's form of part 019's ThumbnailWorker: the same loop over DeviceClips (013's Thumbnail and
// progress arguments are in ThumbThinker.cs), reading the clip's own file where 019's prefers the proxy.
using System;
using System.Runtime.InteropServices;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.XDCAMExp;

namespace Sony.RaldaVo.DeviceExp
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
			DeviceClip clip = m_Request.Next();
			while ( clip != null )
			{
				if ( IsCancelRequested() )
				{
					break;
				}

				ThumbnailCollection tc = m_thinker.GetShallowThumbnailCollection( clip );

				IVideoReader reader = null;
				int isStreamable;
				foreach ( Thumbnail theThumbnail in tc )
				{
					if ( theThumbnail.LoadImage() == null )
					{
						if ( reader == null )
						{
							m_fio.GetIVideoReader( clip.FilePath, out reader, out isStreamable );
							if ( isStreamable < 0 )
							{
								reader = null;
								m_log.Info( "Could not get reader for " + clip.FilePath + " hr is " + String.Format( "{0:x}", isStreamable ) );
							}
						}
						if ( reader != null )
						{
							theThumbnail.GenerateImage( reader );
							if ( theThumbnail.Image != null )
								theThumbnail.SaveImage();
						}
					}
				}
				if ( reader != null )
				{
					if (Marshal.IsComObject( reader )) Marshal.ReleaseComObject( reader );
					reader = null;
				}

				ThumbnailWorkerProgressEventArgs twpe = new ThumbnailWorkerProgressEventArgs();
				twpe.ControlToUpdate = m_ControlToUpdate;
				twpe.TheClip = clip;
				twpe.ThumbnailCollection = tc;
				DispatchProgressEvent( twpe );

				clip = m_Request.Next();
			}

			WorkerCompleteEventArgs wce = new WorkerCompleteEventArgs( null );
			wce.WasCanceled = IsCancelRequested();
			return wce;
		}
	}
}
