namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    /// <summary> Strategy Feedback interface. </summary>
    public interface IStrategyFeedback
    {
        /// <summary>Has the user canceled.</summary>
        bool HasCanceled();
        /// <summary>Report the progress.</summary>
        void DispatchProgress(string offlineFile, string currentDirectory);
    }
} // namespace Sony.RaldaVo.MediaMgr.UI.Resolver
