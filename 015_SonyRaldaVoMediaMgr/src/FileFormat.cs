using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// This enumeration of values is used to specify the format of a digital media file.
    /// </summary>
    [ComVisible(true), Guid("42932C26-989E-4573-96DC-BECB33E61934")]
    public enum FileFormat
    {
        /// <summary>
        /// User this for all formats we do not support
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Audio-Video Interleaved
        /// </summary>
        AVI = 1,

        /// <summary>
        /// Waveform Audio File Format
        /// </summary>
        WAV = 2,

        /// <summary>
        /// Wave 64 File Format
        /// </summary>
        WAV64 = 3,

        /// <summary>
        /// Mpeg 1 Layer 3
        /// </summary>
        MP3 = 4,

        /// <summary>
        /// Windows Media
        /// </summary>
        WindowsMedia = 5,

        /// <summary>
        /// Advanced Audio Codec
        /// </summary>
        AAC = 6,

        /// <summary>
        /// AC3
        /// </summary>
        AC3 = 7,

        /// <summary>
        /// Audio Interchange File Format (Mac)
        /// </summary>
        AIFF = 8,

        /// <summary>
        /// Digital Video
        /// </summary>
        DV = 9,

        /// <summary>
        /// Real Media
        /// </summary>
        RealMedia = 10,

        /// <summary>
        /// Ogg Vorbis
        /// </summary>
        OggVorbis = 11,

        /// <summary>
        /// Quicktime movie
        /// </summary>
        QuickTime = 12,

        /// <summary>
        /// Graphics Interchange Format
        /// </summary>
        GIF = 13,

        /// <summary>
        /// Portable Network Graphics
        /// </summary>
        PNG = 14,

        /// <summary>
        /// Tagged Image File Format
        /// </summary>
        TIFF = 15,

        /// <summary>
        /// Joint Photographic Experts Group
        /// </summary>
        JPEG = 16,

        /// <summary>
        /// Truevision
        /// </summary>
        Targa = 17,

        /// <summary>
        /// PhotoShop's native format
        /// </summary>
        Photoshop = 18,

        /// <summary>
        /// Windows bitmap
        /// </summary>
        BMP = 19,

        /// <summary>
        /// PCA
        /// </summary>
        PCA = 20,

        /// <summary>
        /// Mpeg 1
        /// </summary>
        MPEG1 = 21,

        /// <summary>
        /// Mpeg 2
        /// </summary>
        MPEG2 = 22,

        /// <summary>
        /// Musical Instrument Digital Interface
        /// </summary>
        MIDI = 23,

        /// <summary>
        /// ACID project
        /// </summary>
        ACID_Project = 24,

        /// <summary>
        /// ACID project archive
        /// </summary>
        ACID_Project_Archive = 25,

        /// <summary>
        /// CD audio
        /// </summary>
        CDAUDIO = 26,

        /// <summary>
        /// MacroMedia Flash Format
        /// </summary>
        SWF = 27,

        /// <summary>
        /// SFA
        /// </summary>
        SFA = 28,

        /// <summary>
        /// Vegas project format
        /// </summary>
        Vegas_Project = 29,

        /// <summary>
        /// Material Exchange Format (pro mpeg)
        /// </summary>
        MXF = 30,

        /// <summary>
        /// MPEG-4 Part 2 video
        /// </summary>
        MPEG4 = 31

    }
}
