/*
 * Kind of sample, as returned by GetSampleType on the buffer interfaces. Unknown is -1, so zero
 * means Stream.
 */
namespace Sony.RaldaVo
{
    public enum SampleType : int
    {
        Unknown     = -1,
        Stream      = 0x0,
        Sync        = 0x1,
        Predicted   = 0x2,
        Bidirectional = 0x3,
    }

}
