/*
 * A COM interface, handed to IFileIOHost.PopulateProperties, through which property values are
 * pushed with the setter that matches their type, keyed by PropertyTypeEnum.
 */
using System;
using System.Runtime.InteropServices;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Used by objects that can populate properties (files for now)
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("AEBA9D4A-E554-40b0-9638-59B2F32A617A")]
    public interface IItemPropertySetter
    {
        void SetString(PropertyTypeEnum type, [MarshalAs(UnmanagedType.LPWStr)] string propertyValue);
        void SetBoolean(PropertyTypeEnum type, bool propertyValue);
        void SetDateTime(PropertyTypeEnum type, DateTime propertyValue);
        void SetDouble(PropertyTypeEnum type, double propertyValue);
        void SetInt64(PropertyTypeEnum type, Int64 propertyValue);
        /// <summary>
        /// Enum values cross as a plain Int32, so the receiver interprets them by the property
        /// type.
        /// </summary>
        void SetEnum(PropertyTypeEnum type, Int32 propertyValue);
        /// <summary>
        /// User-defined properties carry their own name and guid in the struct instead of a
        /// PropertyTypeEnum key.
        /// </summary>
        void SetUserDefined(UserDefinedProperty udp);
    }
}
