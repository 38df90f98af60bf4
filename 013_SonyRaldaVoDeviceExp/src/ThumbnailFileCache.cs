// 013's copy of part 019's ThumbnailFileCache, over 013's Thumbnail, UIState and FileCacheStategyBucket.
using System;
using System.Drawing;
using Sony.RaldaVo.Tools;
using Sony.RaldaVo.Kernel.Threading;

namespace Sony.RaldaVo.DeviceExp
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
      // The created time from the strategy goes into dt and is thrown away; callers always get the
      // current time.
      created = DateTime.Now;
      DateTime dt;
      Image image = m_StrategyBucket.Load( tb, out dt );
      return image;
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
