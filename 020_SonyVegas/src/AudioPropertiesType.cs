/*
 * Internal audio property kinds, numbered None zero through Stream three.
 */
namespace Sony.Vegas
{
    internal enum AudioPropertiesType
    {
        None = 0,
        Project = 1,
        Preview = 2,
        Stream = 3
    }
}
