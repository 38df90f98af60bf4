/*
 * Bit flags for a property page status, stored in a 64-bit value. Each PROPPAGESTATUS_ name is an
 * alias with the same bit as its short name.
 */
namespace Sony.RaldaVo
{
    using System;

    [Flags]
    public enum PROPPAGESTATUS : ulong
    {
        DIRTY       = 1UL,
        VALIDATE    = 2UL,
        CLEAN       = 4UL,
        PROPPAGESTATUS_DIRTY    = DIRTY,
        PROPPAGESTATUS_VALIDATE = VALIDATE,
        PROPPAGESTATUS_CLEAN    = CLEAN
    }
}
