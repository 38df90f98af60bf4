using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// Holds the (name, value, isUservalue) values that comprise a user defined property.
    /// </summary>
	[ComVisible(true), Guid("E6199307-0B04-4c2e-AFBB-C43A7388CE12")]
    public struct UserDefinedProperty
    {
        /// <summary>Name of the property.</summary>
        [MarshalAs( UnmanagedType.LPWStr)] 
        public string name;
        /// <summary>Id of the property.</summary>
        public Guid guid;
        /// <summary>Type of the value.</summary>
        public ValueType valueType;
        /// <summary>For image internal porpouses only</summary>
        public int imageInternalId;
        /// <summary>Is this a place holder property.</summary>
        [MarshalAs(UnmanagedType.VariantBool)]
        public bool isPlaceHolderProperty;
        /// <summary>Id of the parent property.</summary>
        public Guid parentProperty;
        /// <summary>Value of the property.</summary>
        [MarshalAs(UnmanagedType.Struct)]
        public object value;
    }
}
