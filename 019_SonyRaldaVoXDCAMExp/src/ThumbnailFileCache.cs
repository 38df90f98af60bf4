/*
 * Hands thumbnail loads, saves and deletes to a FileCacheStategyBucket built from the UI state,
 * which keeps thumbnails as files under the common cache location.
 */
using System;
using System.Drawing;
using Sony.RaldaVo.XDCAMExp;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.XDCAMExp
{
	public class ThumbnailFileCache: IThumbnailFileCachePrimatives
	{
		public ThumbnailFileCache( UIState state )
		{
      // store the ui state
      m_state = state;
      m_StrategyBucket = new FileCacheStategyBucket(m_state);
		}

    public Image Load(Thumbnail tb, out DateTime created)
    {
      // The caller gets the time of this call, not the cached file's creation time, which the
      // bucket returns in dt and is then dropped.
      created = DateTime.Now;
      DateTime dt;
      return m_StrategyBucket.Load( tb, out dt );
    }

    public void Save(Thumbnail tb)
    {
      m_StrategyBucket.Save( tb );
    }

    public void Delete(Thumbnail tb)
    {
      m_StrategyBucket.Delete( tb );
    }

    private FileCacheStategyBucket m_StrategyBucket;
    private UIState m_state;
	}
}
