/*
 * Pairs an item's size in bytes with its rounded UTC last-modified time; either value may be null.
 */
namespace Sony.RaldaVo.MediaMgr.UI.Resolver
{
    using NullableTypes;

    public class ItemCompareAttributes
    {
        public NullableTypes.NullableInt64 SizeInBytes;
        public NullableTypes.NullableDateTime LastModifiedUtcRounded;
    }
}
