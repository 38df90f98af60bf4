using System;
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// The thumbnail file cache: keeps thumbnails beside the media file and/or in the common
	/// bucket folder, as the user's thumbnail preferences (UIState) choose.
	/// </summary>
	public class ThumbnailFileCache : IThumbnailFileCachePrimatives
	{
		private FileCacheStategyAlongSide m_StrategyAlongSide;
		private FileCacheStategyBucket m_StrategyBucket;

		public ThumbnailFileCache()
		{
			m_StrategyAlongSide = new FileCacheStategyAlongSide();
			m_StrategyBucket = new FileCacheStategyBucket();
		}

		/// <summary>
		/// Side file first, then the common bucket; null when neither holds the thumbnail.
		/// </summary>
		public Image Load(Thumbnail tb, out DateTime created)
		{
			created = DateTime.Now;
			UIState state = MediaMgrController.GetInstance().UIState;
			Image image = null;
			if (state.StoreThumbnailsAsSideFile)
				image = m_StrategyAlongSide.Load(tb, out created);
			if (image == null && state.StoreThumbnailsInCommonLocation)
				image = m_StrategyBucket.Load(tb, out created);
			return image;
		}

		public void Save(Thumbnail tb)
		{
			UIState state = MediaMgrController.GetInstance().UIState;
			if (state.StoreThumbnailsAsSideFile)
				m_StrategyAlongSide.Save(tb);
			else if (state.StoreThumbnailsInCommonLocation)
				m_StrategyBucket.Save(tb);
		}

		public void Delete(Thumbnail tb)
		{
			m_StrategyAlongSide.Delete(tb);
			m_StrategyBucket.Delete(tb);
		}
	}
}
