using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Returned by FindMediaObjects() in 
	/// MediaMgrController to indicate
	/// find results and results set truncation...
	/// </summary>
	public class FindResults
	{
	    //----------------- private members -----------------------------------
	    private bool m_resultsTruncated;
	    /// <summary>
	    /// Stored as given; null is not checked.
	    /// </summary>
	    private IOrderedSet m_orderedSet;
	   
	    //----------------- public methods --------------------------------
		public FindResults(IOrderedSet objects, bool truncated)
		{
            m_orderedSet=objects;
            // True when the find stopped at a limit, so Objects is only part of the matches.
            m_resultsTruncated=truncated;
		}
	    
	    //----------------- public properties -----------------------------
		public bool ResultsTruncated
		{
		    get
		    {
		        return (m_resultsTruncated);
		    }
		}
	    
		public IOrderedSet Objects
		{
		    get
		    {
		        return (m_orderedSet);
		    }
		}
	}
}
