namespace Sony.RaldaVo
{
    /// <summary>
    /// Zero is Unknown, so a default-initialised field reads as Unknown.
    /// </summary>
    public enum SMPTEType
    {
        Unknown     = 0x0,
        NonDrop     = 0x1,
        Drop        = 0x2,
        EBU         = 0x3,
        FilmSync    = 0x4,
        NonDrop29   = 0x5,
        FilmSync_IVTC = 0x6,
    }

}
