namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The host that is launching us.
    /// </summary>
    public enum HostProductNumber
    {
        /// <summary>
        /// ACID
        /// </summary>
        ACID5 = 1,

        /// <summary>
        /// Vegas 6
        /// </summary>
        Vegas6 = 554,

        /// <summary>
        /// Vegas 7
        /// </summary>
        Vegas7 = 558,

        /// <summary>
        /// ACID Pro 6
        /// </summary>
        ACIDPro6 = 250,
    }

}
