/*
 * Video color slots numbered zero to five, from Project to ErrFill.
 */
namespace Sony.Vegas
{
    public enum VideoColorType
    {
        Project = 0,
        Track = 1,
        Event = 2,
        FadeTop = 3,
        FadeBottom = 4,
        ErrFill = 5
    }
}
