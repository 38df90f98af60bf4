using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// The possible data types, which limits the possible 'Operator' types
    /// </summary>
    [Guid("B9702102-8367-41b1-A760-D2F13184964E"), ComVisible(true)]
    public enum ValueType
    {
        /// <summary>
        /// Starts at 1 and is persisted in UserDefinedProperty.valueType across COM, so do not
        /// reorder.
        /// </summary>
        String=1,
        Boolean,
        DateTime,
        Double,
        Int64,
        Enum,
        Tag
    }
}
