using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// enum containing all the built-in metadata (property) names.
    /// </summary>
    /// <remarks>
    /// The values of these constants are now persisted, they were previously transient.
    /// </remarks>
    [ComVisible(true), Guid("9BC71BCF-8785-410e-A26E-C0FA674ABE16")]
    public enum PropertyTypeEnum
    {
        /// <summary>
        /// Values are persisted and members are numbered in order, so only append new members and
        /// never insert or reorder them.
        /// </summary>
        UserDefined = 1,
        /// <summary>
        /// icmt
        /// </summary>
        Comments,
        /// <summary>
        /// icop
        /// </summary>
        Copyright,
        /// <summary>
        /// ieng
        /// </summary>
        Engineer,
        /// <summary>
        /// iarl
        /// </summary>
        ArchivalLocation,
        /// <summary>
        /// iart
        /// </summary>
        Artist,
        /// <summary>
        /// icms
        /// </summary>
        Commissioned,
        /// <summary>
        /// ignr
        /// </summary>
        Genre,
        /// <summary>
        /// ikey
        /// </summary>
        Keywords,
        /// <summary>
        /// ISBJ
        /// </summary>
        Subject,
        /// <summary>
        /// INAM
        /// </summary>
        Title,
        /// <summary>
        /// The entries without tags below still take the next number in sequence, so their position
        /// is part of the stored value.
        /// </summary>
        FileFormat,
        TagSummary,
        DisplayName,
        FullPath,
        /// <summary>
        /// Boolean
        /// </summary>
        HasVideo,
        /// <summary>
        /// Int64
        /// </summary>
        BitRate,
        /// <summary>
        /// Boolean
        /// </summary>
        HasAudio,
        /// <summary>
        /// Int64
        /// </summary>
        Samplerate,
        /// <summary>
        /// Double
        /// </summary>
        Channels,
        /// <summary>
        /// Int64
        /// </summary>
        BitDepth,
        /// <summary>
        /// Boolean
        /// </summary>
        HasMIDI,
        /// <summary>
        /// Int64 (0-5)
        /// </summary>
        Rating,
        /// <summary>
        /// Boolean
        /// </summary>
        HasImage,
        LastModifiedUtc,
        CreatedUtc,
        /// <summary>
        /// Int64
        /// </summary>
        SizeInBytes,
        /// <summary>
        /// Enum: Loop, Oneshot, Both, Unknown from enum ACIDType
        /// </summary>
        ACID_Type,
        /// <summary>
        /// Int64
        /// </summary>
        ACID_BeatCount,
        /// <summary>
        /// Double
        /// </summary>
        ACID_Tempo,
        /// <summary>
        /// Enum
        /// </summary>
        ACID_RootNote,
        /// <summary>
        /// Int64
        /// </summary>
        TrackNumber,

        /// <summary>
        /// Current Disc Number
        /// </summary>
        DiscNumber,
         /// <summary>
        /// Int64
        /// </summary>
        Duration,
        /// <summary>
        /// Album, Composer and Year have no tag comment but keep their places in the persisted
        /// order.
        /// </summary>
        Album,
        Composer,
        Year,

        /// <summary>
        /// Stringize the enum - do not use in Media Library
        /// </summary>
        FileFormatString,
        FileExtension,
        IsOffline,
        FrameWidth,
        FrameHeight,
        TimecodeIn,
        TimecodeOut,
        TapeName,
        FrameRate,
        FieldOrder,
        AlphaChannelMode,
        /// <summary>
        /// no zero
        /// </summary>
        PixelAspectRatio,
        /// <summary>
        /// DateTime in UTC
        /// </summary>
        EXIF_DateOriginalUtc,
        /// <summary>
        /// Holds a persisted number so the ones after it keep their values; do not remove it or
        /// reuse it.
        /// </summary>
        _____unused_____ = EXIF_DateOriginalUtc + 1,
        EXIF_Make,
        EXIF_Model,
        EXIF_FlashFired,    // bool
        /// <summary>
        /// The comment gives the type; the number is persisted like every other member.
        /// </summary>
        ThumbnailFrameIndex,    // Int64 - frame index where the thumbnail was generated
        /// <summary>
        /// Append new properties after this one only.
        /// </summary>
        FrameCount
    }
}
