/*
 * Bit flags, combined with OR, that describe how a worker runs.
 */
namespace Sony.RaldaVo
{
    using System;

    [Flags]
    public enum ProgmanWorkerFlags
    {
        Plexiglass  = 0x00000001,
        Serialize   = 0x00000002,
        /// <summary>
        /// All covers only Plexiglass and Serialize (1 | 2 = 3), not the flags from 0x4 upward.
        /// </summary>
        All         = 0x00000003,
        None        = 0x00000000,
        AllowProgmanThread  = 0x00000004,
        AllowStatusDlog     = 0x00000008,
        ParallellableWorker = 0x00000010,
        UncancelableWorker  = 0x00000020,
        PWF_BLOCK_USER_INPUT = Plexiglass,
        PWF_SERIALIZE_WORK   = Serialize,
    }
}
