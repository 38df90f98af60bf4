/*
 * Internal media bin entry kinds, with Unknown as the zero default.
 */
namespace Sony.Vegas
{
    internal enum MediaBinType
    {
        Unknown = 0,
        Bin = 1,
        Ref = 2
    }
}
