/*
 * Field order of video frames, as returned by IVideoInfo.Interlace. Unknown is -1, so zero means
 * Progressive.
 */
namespace Sony.RaldaVo
{
    public enum InterlaceType : int
    {
        Unknown     = -1,
        Progressive = 0x0,
        UpperFirst  = 0x1,
        LowerFirst  = 0x2
    }

}
