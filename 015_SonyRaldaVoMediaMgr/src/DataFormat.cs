namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Given a media file how do you want to read the data? NOT mediaInfo!
    /// </summary>
    public enum DataFormat
    {
        /// <summary>
        /// Just return a null / blank item
        /// </summary>
        Null = 1,

        /// <summary>
        /// Read the data as JPEG
        /// </summary>
        JPEG = 2,
    }
}
