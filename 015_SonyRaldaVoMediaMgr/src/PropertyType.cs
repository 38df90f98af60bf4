using System;

using NullableTypes;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// This is a thin layer over what is stored in the database, sort of a cache
	/// </summary>
	[Serializable]	// Required for .NET Remoting
	public class PropertyType : PersistentObject {
	
		public const int MAX_DISPLAYNAME_LENGTH = 80;

		/// <summary>
		/// Magic value recognized by ACID and Vegas for no root note.
		/// </summary>
		public const string ACID_RootNote_Not_Pitched = "NP";

		public const int Rating_Unrated = -1;
		public const int Rating_Max = 5;

		[NonSerialized]
		// The db primary key for the property type. Only valid for object that got loaded from the db.
		int m_dbPrimaryKey;

		/// <summary>
		/// This is used to cache the dbPK for the image item so we can be keep from looking it up over and over
		/// </summary>
		[NonSerialized]
		NullableInt32 m_dbImageItemId;

		[NonSerialized]
		// The db version for the property type. This is so concurrency checking can occur.
		int m_dbVersion;

		PropertyTypeEnum m_ptNameEnum;
		string m_displayName;
		ValueType m_valueType;
		bool m_isReadOnly;
		NullableInt32	m_imageInternalId;
		NullableInt32 m_maxLength;

		/// <summary>
		/// This method is never called, but its lines are compiled. 
		/// I did this so that the compiler won't issue warnings about the
		/// variables never being used.
		/// </summary>
		/// <param name="ii"></param>
		/// <param name="bb"></param>
		void BogusMethodToShutupWarningCS0169(ref int ii, ref bool bb)
		{
			m_dbPrimaryKey = ii;		// To suppress warning CS0169 on unused field
			m_dbImageItemId = ii;
			m_dbVersion = ii;
			m_maxLength = ii;
			throw new System.Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
		}


		/// <summary>
		/// Globally Unique identifier that is immutable and can be used to compare property types.
		/// </summary>
		System.Guid m_idGuid = System.Guid.Empty;
	
		public PropertyType(System.Data.IDataReader dataReader)
		{
			object val = null;
			object valAsEnum = null;
			// Columns are read by position, so the query's select order must match this sequence:
			// guid, value type, version, display name, read-only, max length, image id, primary
			// key, name enum.
			val = dataReader[0];
			// A DBNull guid goes through the nullable conversion first; the cast to Guid that
			// follows expects a real Guid.
			val = NullableHelper.ConvertToNullableType(typeof(System.Guid), val);
			m_idGuid = (System.Guid)val;
			val = dataReader[1];
			// Enum.ToObject accepts any integer, even one with no named ValueType member, so an
			// unknown stored value passes without an exception.
			valAsEnum = System.Enum.ToObject(typeof(ValueType), val);
			m_valueType = (ValueType)valAsEnum;
			val = dataReader[2];
			m_dbVersion = (int)val;
			val = dataReader[3];
			m_displayName = (string)val;
			val = dataReader[4];
			m_isReadOnly = (bool)val;
			val = dataReader[5];
			val = NullableHelper.ConvertToNullableType(typeof(NullableInt32), val);
			m_maxLength = (NullableInt32)val;
			val  = dataReader[6];
			val = NullableHelper.ConvertToNullableType(typeof(NullableInt32), val);
			m_imageInternalId = (NullableInt32)val;
			val = dataReader[7];
			m_dbPrimaryKey = (int)val;
			val = dataReader[8];
			// Any integer is accepted here too; an unrecognised stored name value still becomes a
			// PropertyTypeEnum.
			valAsEnum = System.Enum.ToObject(typeof(PropertyTypeEnum), val);
			m_ptNameEnum = (PropertyTypeEnum)valAsEnum;
		}

		/// <summary>
		/// Creates a property type for a user-defined property
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="valueType"></param>
		public PropertyType(string displayName, ValueType valueType)
		{
			m_ptNameEnum = PropertyTypeEnum.UserDefined;
			m_displayName = displayName;
			m_valueType = valueType;
			m_isReadOnly = false;	// user-defined property types are never read only

			// Every new user-defined type gets a fresh identity, so two types with the same
			// display name and value type are still different types.
			m_idGuid = System.Guid.NewGuid();

			if (valueType == ValueType.Tag)
			{
				// Tags start on image 0, the default tag icon, rather than on no image.
				m_imageInternalId = 0;
			}
			if (valueType == ValueType.String)
			{
				// Assign a default max length to all user-defined string property types.
				m_maxLength = 450;
			}
		}

		/// <summary>
		/// Creates a property type for a user-defined property
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="valueType"></param>
		/// <param name="guid"></param>
		public PropertyType(string displayName, ValueType valueType, System.Guid guid) : this(displayName, valueType)
		{
			// The base constructor has already assigned a new guid; it is replaced so the type
			// keeps the identity it came with.
			m_idGuid = guid;
		}

		/// <summary>
		/// Makes exact member-wise copies
		/// </summary>
		/// <param name="pt">Property Type to copy</param>
		public PropertyType(PropertyType pt)
		{
			// The primary key, version and cached image item id are not copied, so the copy acts
			// as a type that was never loaded from the db.
			m_displayName = pt.m_displayName;
			m_valueType = pt.m_valueType;
			m_ptNameEnum = pt.m_ptNameEnum;
			m_isReadOnly = pt.m_isReadOnly;
			m_imageInternalId = pt.m_imageInternalId;
			m_maxLength = pt.m_maxLength;
			m_idGuid = pt.m_idGuid;
		}


		/// <summary>
		/// This is not a valid copy constructor - you're only supposed to use it 
		/// when someone wants to create a new UDP with the same value type as an existing UDP
		/// but does not want to share the same flat rack. The new instance getts assigned a new GUID.
		/// </summary>
		/// <param name="pt"></param>
		/// <returns></returns>
		public static PropertyType CreateCopyWithNewGUID(PropertyType pt)
		{
			PropertyType copy = new PropertyType(pt);
			// Only the identity changes; name, value type, image and max length all stay the same
			// as the source.
			copy.m_idGuid = System.Guid.NewGuid();
			return copy;
		}

		/// <summary>
		/// Property name enum. This could be something or
		/// be NotEnumerated if this PropertyType is meant to reflect 
		/// a user-defined (non-enumerated) property.
		/// </summary>
		public PropertyTypeEnum PropertyTypeEnum 
		{
			get 
			{ 
				return m_ptNameEnum;
			}
		}

		/// <summary>
		/// Display Name is the name of the property as it should appear to the user, for example "Creation date" or "Comment"
		/// </summary>
		public string DisplayName 
		{
			get 
			{ 
				return m_displayName;
			}
			set
			{
				m_displayName = value;
			}
		}

		/// <summary>
		/// This is user-defined property types, but not for real properties like Volume, Folder, etc.
		/// </summary>
		public bool IsUserDefined 
		{
			get 
			{
				return (m_ptNameEnum == PropertyTypeEnum.UserDefined);
			}
		}

		/// <summary>
		/// Some properties can be modified by the user. This is the internal way of saying that.
		/// </summary>
		public bool IsReadOnly 
		{
			get 
			{
				return m_isReadOnly;
			}
		}

		/// <summary>
		/// When the value type is a string, this tells us what the max length is.
		/// </summary>
		public NullableInt32 MaxLength
		{
			get 
			{
				return m_maxLength;
			}
		}

		/// <summary>
		/// Property value type.
		/// </summary>
		public ValueType ValueType 
		{
			get 
			{ 
				return m_valueType;
			}
		}


		/// <summary>
		/// Globally Unique identifier that is immutable and can be used to compare property types.
		/// </summary>
		public System.Guid GUID
		{
			get 
			{ 
				return m_idGuid;
			}
		}

		/// <summary>
		/// This is the internal image ID if the PropertyType is at tag.
		/// -1 means there is no image
		/// 0 means use the default (tags).
		/// Any other another number means the ID of the specific image
		/// </summary>
		public NullableInt32 ImageInternalId
		{
			get 
			{
				// A tag with no stored image reports 0, so callers never get null for a tag,
				// though the field itself stays null.
				if (this.ValueType == ValueType.Tag && m_imageInternalId.IsNull)
				{
					return 0;	// 0 is the default icon for tags. It's a Tags icon.
				}
				return m_imageInternalId; 
			}
			set
			{
				m_imageInternalId = value;
			}
		}

		/// <summary>
		/// This is the display name that appears to the user in options dialogs, etc.
		/// This is used for debugging purposes to indicate which display name we're talking about.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if ((m_displayName != null) && (m_displayName.Length > 0))
			{
				return "PropertyType " + m_displayName;
			}
			else
			{
				return base.ToString ();
			}
		}

		public override object GetDbIdentity(System.Reflection.FieldInfo fieldInfo)
		{
			// This is only meaningful for a type loaded through the IDataReader constructor;
			// otherwise it returns the field's default of 0.
			return m_dbPrimaryKey;
		}
	}
}
