using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.SfBdMuxCom
{
    #region Status Code
    [Guid("889745B8-A411-43f2-9B19-00C847D01910")]
    [ComVisible(true)]
    public enum SfBdMuxStatusCode
    {
        /********************/
        /** Success Codes  **/
        /********************/
        SFBDMUX_SN_S_SUCCESS = (0x00000000 << 24) + 0x000000,
        SFBDMUX_SN_S_PROC_TS = (0x00000000 << 24) + 0x000065,
        SFBDMUX_SN_S_PROC_DB = (0x00000000 << 24) + 0x000066,
        SFBDMUX_SN_S_PROC_FS = (0x00000000 << 24) + 0x000067,
        SFBDMUX_SN_S_DONE_TS = (0x00000000 << 24) + 0x000068,
        SFBDMUX_SN_S_DONE_DB = (0x00000000 << 24) + 0x000069,
        SFBDMUX_SN_S_DONE_FS = (0x00000000 << 24) + 0x00006A,
        SFBDMUX_SN_S_DONE    = (0x00000000 << 24) + 0x00006B,
        SFBDMUX_SN_S_EXECUTE_BUSY  = (0x00000000 << 24) + 0x00006C,

        /********************/
        /** Error Codes    **/
        /********************/        
        /** Common ***/
        SFBDMUX_SN_E_MUX_ACTIVE         = 0x00006D,
        SFBDMUX_SN_E_NO_MUX             = 0x00006E,
        SFBDMUX_SN_E_PAUSED             = 0x00006F,
        SFBDMUX_SN_E_NOT_PAUSED         = 0x000070,
        SFBDMUX_SN_E_ABORTED            = 0x000071,
        SFBDMUX_SN_E_MEM                = 0x000072,
        SFBDMUX_SN_E_IO                 = 0x000073,
        SFBDMUX_SN_E_INIT               = 0x000074,
        SFBDMUX_SN_E_INV_PARAM          = 0x000075,
        SFBDMUX_SN_E_INVALID_XML        = 0x000076,
        SFBDMUX_SN_E_XML_VALIDATION     = 0x000077,
        SFBDMUX_SN_E_XML_INVALID_ITEMCOUNT = 0x000078,
        SFBDMUX_SN_E_XML_INVALID_SELECT    = 0x000079,
        SFBDMUX_SN_E_XML_SCHEMA_VERSION    = 0x00007A,
        SFBDMUX_SN_E_EMPTY_FILENAME  = 0x00007B,
        SFBDMUX_SN_E_EXCEPTION       = 0x00007C,
        SFBDMUX_SN_E_INTERNAL        = 0x00007D,

        /** END TAG ***/
        SFBDMUX_SN_E_END       = 0x00007E,

        /*** CTRL **/
        SFBDMUX_SN_E_CTRL_START = 0x0001F5,
        SFBDMUX_SN_E_CTRL_XML_NOT_FOUND_CLIP_FILENAME   = 0x0001F6,
        SFBDMUX_SN_E_CTRL_XML_VALUE_DUPLICATE           = 0x0001F7,
        /** END TAG ***/
        SFBDMUX_SN_E_CTRL_END   = 0x0001F8,

        /** TS PROCESSING **/
        SFBDMUX_SN_E_TS_START = 0x0003E9,
        SFBDMUX_SN_E_TS_CREATE_M2TS_ERR             = 0x0003EA,
        SFBDMUX_SN_E_TS_INVALID_INPUT               = 0x0003EB,
        SFBDMUX_SN_E_TS_UNDERFLOW_ERR               = 0x0003EC,
        SFBDMUX_SN_E_TS_UNKNOW_ERR                  = 0x0003ED,
        SFBDMUX_SN_E_TS_PID_INVALID                 = 0x0003EE,
        SFBDMUX_SN_E_TS_START_PTS_IS_TOO_SMALL		= 0x0003EF,
        SFBDMUX_SN_E_TS_CREATE_EXTENT_INFO_ERR		= 0x0003F0,
        SFBDMUX_SN_E_TS_UNKNOWN_SC_STATUS		    = 0x0003F1,
        SFBDMUX_SN_E_TS_TOO_MANY_M2TS               = 0x0003F2,
        SFBDMUX_SN_E_TS_FILEPATH_TOO_LONG           = 0x0003F3,
        SFBDMUX_SN_E_TS_PROFILE_AND_LEVEL           = 0x0003F4,
        /** END TAG ***/
        SFBDMUX_SN_E_TS_END     = 0x0003F5,

        /** DB PROCESSING **/
        SFBDMUX_SN_E_DB_START = 0x0005DD,
        SFBDMUX_SN_E_DB_COARSETABLES_EXCEEDED_MAXIMUM   = 0x0005DE,
        SFBDMUX_SN_E_DB_FINETABLES_EXCEEDED_MAXIMUM     = 0x0005DF,
        SFBDMUX_SN_E_DB_NO_PTS_START                    = 0x0005E0,
        SFBDMUX_SN_E_DB_NUMSSQ                          = 0x0005E1,
        SFBDMUX_SN_E_DB_INVALID_ATCDELTA                = 0x0005E2,
        SFBDMUX_SN_E_DB_BS_STILLTIME                    = 0x0005E3,
        
        /** END TAG ***/
        SFBDMUX_SN_E_DB_END     = 0x0005E4,

        /** FS PROCESSING **/
        SFBDMUX_SN_E_FS_START = 0x0007D1,
        SFBDMUX_SN_E_FS_ALLOCATOR_ERROR_FAIL_ALLOCATE    = 0x0007D2,
        SFBDMUX_SN_E_FS_ERROR_FAIL_CREATE_IMAGE          = 0x0007D3,
        SFBDMUX_SN_E_FS_LAYER_SIZE_OVER                  = 0x0007D4,
        SFBDMUX_SN_E_FS_LAYER1_LARGER_LAYER0             = 0x0007D5,
        /** END TAG ***/
        SFBDMUX_SN_E_FS_END     = 0x0007D6,

        /*** Warning ***/
        /**** CTRL ****/
        SFBDMUX_SN_W_CTRL_START = 0x001195,
        SFBDMUX_SN_W_CTRL_NOT_REFERRED_CLIP             = 0x001196,
        /** END TAG ***/
        SFBDMUX_SN_W_CTRL_END   = 0x001197,

        /**** TS ****/
        SFBDMUX_SN_W_TS_START   = 0x001389,   
        /** END TAG ***/
        SFBDMUX_SN_W_TS_END     = 0x00138A,

        /**** DB ****/
        SFBDMUX_SN_W_DB_START = 0x00157D,
        SFBDMUX_SN_W_DB_ILLEGAL_EPMAP                   = 0x00157E,
        SFBDMUX_SN_W_DB_MAXIMUM_DATABASE_SIZE           = 0x00157F,
        /** END TAG ***/
        SFBDMUX_SN_W_DB_END    = 0x001580,

        /**** FS ****/
        SFBDMUX_SN_W_FS_START = 0x001771,
        SFBDMUX_SN_W_FS_VOLUME_SET_ID_SHORT              = 0x001772,
        /** END TAG ***/
        SFBDMUX_SN_W_FS_END    = 0x001773,

        /****** DO NOT EDIT BELOW THIS LINE ******/
        SFBDMUX_SN_TOTAL_NUM_OF_STATUS
        
    } // enum - SfBdMuxStatusCode

    #endregion

    #region Event information

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode), Guid("176E5D62-B5C1-4f00-AF56-7BBA1CE3794E")]
    [ComVisible(true)]
    public struct SfBdMuxStatusEvent
    {
        public const int BDMUX_MSG_MAXLEN = 512;                    // max of internal debug message
        public const int BDMUX_FILENAME_MAXLEN = 260;               // file name length
        public const int BDMUX_DETAILS_MAXLEN = 768;                // message details of result

        public SfBdMuxEventType  eType;                             // Event type
        public SfBdMuxStatusCode eStatusNum;                        // status error code
        [MarshalAs(UnmanagedType.LPWStr)]
        public string        strMsgStr;                             // message string
        [MarshalAs(UnmanagedType.LPWStr)]
        public string        strDetails;                            // error detailed message
        [MarshalAs(UnmanagedType.LPWStr)]
        public string        strFileName;                           // clip id, constraints or file name
        public float         dPerc;                                 // progress of process
        public bool          fDone;                                 // done flag
    } // struct - SfBdMuxStatusEvent

    #endregion
    
} // Sony.RaldaVo.SfBdMuxCom
