namespace Sony.RaldaVo
{
    using System;

    /// <summary>
    /// All is the union of the two bits, so testing against All needs a full-mask compare, not just
    /// a nonzero check.
    /// </summary>
    [Flags]
    public enum ProgmanWorkerFlags
    {
        Plexiglass  = 0x00000001,
        Serialize   = 0x00000002,
        All         = 0x00000003,
        None        = 0x00000000
    }
}
