/*
 * DV format code values stored as 32-bit constants, with a GUID attribute on the enum type for
 * COM.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("0BECDD86-C28E-4f71-A290-11CCF439897A")]
    public enum StandardDV
    {
        FOURCC_dvsd = 0x64737664,
        FOURCC_DVAudio = 0x55415644
    }
}
