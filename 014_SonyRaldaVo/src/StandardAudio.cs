/*
 * Audio format code values, with a COM GUID attached to the enum type. FOURCC_PCM is a single
 * 32-bit constant.
 */
namespace Sony.RaldaVo
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("DAB4B214-4AE0-444b-AC55-BB06C178016E")]
    public enum StandardAudio
    {
        FOURCC_PCM = 0x414D4350
    }
}
