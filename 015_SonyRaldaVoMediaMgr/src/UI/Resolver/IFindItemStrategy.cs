namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    /// <summary> Strategy to find an offline item. </summary>
    public interface IFindItemStrategy
    {            
        /// <summary>Find the offline item and return its path.</summary>
        string FindOffLineItem(IItem offlineItem, IStrategyFeedback iFeedback);
    } // interface IFindItemStrategy
}//namespace Sony.RaldaVo.MediaMgr.UI.Resolver
