/*
 * Signal standards as integer codes, where many names share a value; for example, HDV_HD1_60 and
 * MPEG_25000_60 are both 3.
 */
namespace Sony.RaldaVo
{
    public enum SignalType : int
    {
        Unknown     = -1,
        NTSC        = 0x0,
        PAL         = 0x1,
        DVHS        = 0x2,
        MPEG_25000_60 = 0x3,
        MPEG_12500_60 = 0x4,
        MPEG_06250_60 = 0x5,
        MPEG_25000_50 = 0x6,
        MPEG_12500_50 = 0x7,
        MPEG_06250_50 = 0x8,
        HDV_HD1_60 = 0x3, 
        HDV_HD1_50 = 0x6, 
        HDV_HD2_60 = 0x9,  
        HDV_HD2_50 = 0xA,  
        /// <summary>
        /// DV_SD_525_60 and DV_SD_625_50 reuse 0 and 1, so they equal NTSC and PAL and cannot be
        /// told apart from them once stored.
        /// </summary>
        DV_SD_525_60 = 0x0,  
        DV_SDL_525_60 = 0xB,  
        DV_HD_1125_60 = 0xC,  
        DV_SD_625_50 = 0x1,  
        DV_SDL_625_50 = 0xD,  
        DV_HD_1250_50 = 0xE  
    }
}
