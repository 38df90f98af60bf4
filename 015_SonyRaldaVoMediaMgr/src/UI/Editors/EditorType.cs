using System;

namespace Sony.RaldaVo.MediaMgr.UI.Editors
{
    /// <summary>Editor types</summary>
    public enum EditorType
    {
        /// <summary>The Text Editor</summary>
        Text = 1,
        /// <summary>The Boolian Editor</summary>
        Radio,
        /// <summary>The Category Editor</summary>
        Combo,
        /// <summary>The Editor Label</summary>
        Label,
        /// <summary>The Range Editor</summary>
        Range,
        /// <summary>The Enum editor</summary>
        Enum,
        /// <summary>The Rating Editor</summary>
        Rating,
        /// <summary>The DataTime Editor</summary>
        MonthCalendar
    }
}
