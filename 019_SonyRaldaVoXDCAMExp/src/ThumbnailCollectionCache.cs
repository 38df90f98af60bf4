using System.Collections;
 
 

using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.XDCAMExp
{
	public class ThumbnailCollectionCache<TKey, TCollection> where TCollection : class, System.IDisposable
	{
		IDictionary m_hashTable;
		LRUDictionary m_cache;
		int m_targetCapacity;

		// I expect that during a typical thumbnail display action, we will access
		// about 250 thumbnails. Say we keep 350 in the cache at a time, and we
		// use an LRU approach so that the last 350 thumbs we have used are in
		// the cache. 

		public ThumbnailCollectionCache()
		{
			m_hashTable = new Hashtable();
			m_cache = new LRUDictionary( m_hashTable );
			m_targetCapacity = 350;
		}

		public TCollection Get( TKey marker )
		{
			TCollection tc = null;
			lock ( this )
			{
				tc = (TCollection)m_cache[ marker ];
			}
			return tc;
		}

		public void Set( TKey marker, TCollection tc )
		{
			lock ( this )
			{
				m_cache[ marker ] = tc;
				// A while loop rather than a single removal, so the count is brought back to the
				// target capacity whatever it was.
				while ( m_cache.Count > m_targetCapacity )
				{
					m_cache.Remove( m_cache.GetOldestKey() );
				}
			}
		}

		public void Purge( TKey marker )
		{
			lock ( this )
			{
				// Calls Get while already holding the lock; C# locks are reentrant, so this does
				// not deadlock.
				if ( Get( marker ) != null )
					m_cache.Remove( marker );
			}
		}

		public void Purge()
		{
			lock ( this )
			{
				// Disposes the images before clearing, since Purge(marker) removes entries without
				// disposing them.
				foreach ( TCollection tc in m_cache.Values )
				{
					tc.Dispose();
				}
				m_cache.Clear();
			}
		}
	}
}
