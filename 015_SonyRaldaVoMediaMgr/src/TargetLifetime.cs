namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>enum for target lifetimes</summary>
    public enum TargetLifetime
    {
        /// <summary>The owner needs to release the target to allow disposal.</summary>
        Dependent = 1,
        /// <summary>The owner object can be disposed without releasing the target.</summary>
        Independent
    }
}
