/*
 * A COM interface through which property values are read, one typed getter for each value type,
 * keyed by PropertyTypeEnum. Each getter returns a bool alongside its out value.
 */
using System;
using System.Runtime.InteropServices;


namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Used by objects that read item properties.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("9601ED63-2B9E-4dea-8181-9F64A1045483")]
    public interface IItemPropertyGetter
    {
        /// <summary>
        /// The string crosses as a null-terminated UTF-16 pointer.
        /// </summary>
        bool GetString(PropertyTypeEnum type, [MarshalAs(UnmanagedType.LPWStr)] out string propertyValue);
        bool GetBoolean(PropertyTypeEnum type, out bool propertyValue);
        bool GetDateTime(PropertyTypeEnum type, out DateTime propertyValue);
        bool GetDouble(PropertyTypeEnum type, out double propertyValue);
        bool GetInt64(PropertyTypeEnum type, out Int64 propertyValue);
        bool GetEnum(PropertyTypeEnum type,out int propertyValue );
        void GetUserDefinedCount(out int count);
        /// <summary>
        /// User-defined entries are fetched by index rather than by type, alongside the count
        /// reported above.
        /// </summary>
        void GetUserDefined(int index, out UserDefinedProperty udp);
    }
}
