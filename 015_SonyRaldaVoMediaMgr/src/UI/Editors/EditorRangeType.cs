using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary> EditorRange type.</summary>
    public enum EditorRangeType
    {
        /// <summary>Int64 Editor Range</summary>
        Int64 = 1,
        /// <summary>Enum Editor Range</summary>
        Enum,
        /// <summary>MonthCalendar Editor Range</summary>
        MonthCalendar
    }
}
