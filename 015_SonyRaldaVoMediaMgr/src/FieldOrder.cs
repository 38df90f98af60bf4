using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Lower, Upper, progressive, one field, one field doubled
    /// </summary>
    [ComVisible(true), Guid("729C4A51-FB7D-4dd8-B4C5-BA819192DFA1")]
    public enum FieldOrder
    {
        /// <summary>
        /// Starts at 1, so a zero value is outside the enum; later members count up from here and
        /// cross COM.
        /// </summary>
        Progressive = 1,

        LowerFieldFirst,

        UpperFieldFirst,

        OneField,

        OneFieldDoubled
    }
}
