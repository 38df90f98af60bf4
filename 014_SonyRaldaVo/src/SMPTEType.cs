/*
 * Timecode formats, with aliases listed below the primary values so that several names share one
 * numeric value.
 */
namespace Sony.RaldaVo
{
    public enum SMPTEType
    {
        Unknown     = 0x0,
        NonDrop     = 0x1,
        Drop        = 0x2,
        EBU         = 0x3,
        FilmSync    = 0x4,
        NonDrop29   = 0x5,
        FilmSync_IVTC = 0x6,
        Film16      = 0x7,
        Smpte30     = 0x8,

        // Other names callers use for the same formats.
        None        = Unknown,
        /// <summary>
        /// Because aliases share values, Enum.ToString or Enum.GetName on 2 may return any of Drop,
        /// DropFrame, VideoDrop or NTSC, so compare values rather than names.
        /// </summary>
        Automatic   = Unknown,
        VideoNonDrop = NonDrop,
        DropFrame   = Drop,
        VideoDrop   = Drop,
        NTSC        = Drop,
        PAL         = EBU,
        SlowFps25   = EBU,
        Video25     = EBU,
        Film24      = FilmSync,
        FilmSyncIVTC = FilmSync_IVTC,
        Video24     = FilmSync_IVTC,
        NonDrop30   = Smpte30,
    }

}
