using System;
using System.Data;
using System.Reflection;

using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Kernel;
using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Property is a value object representation of a row from the Property database table
	/// If the PropertyType's value type is a ref (meaning that the PropertyType has references to a set of referenced
	/// Properties), this object will be the one that references those referenced Properties.
	/// The Value property stores the actual value of the property.
	/// </summary>
	public class Property : PersistentObject
	{
		/// <summary>
		/// One logger is shared by every Property; it is used only to warn when a string value is
		/// truncated.
		/// </summary>
		private static ILog				log					= LogManager.GetLogger(typeof(Property));
		
		/// <summary>
		/// Primary key.
		/// </summary>
		private int						m_dbPrimaryKey;
		/// <summary>
		/// Foreign key to the Item table for the Item that owns this property.
		/// Whenever a Property is loaded, we'll immediately attach a reference to
		/// the appropriate Item object if you specified the relationship in
		/// ORMapping.xml.  The foreign key value m_dbItemId is still useful
		/// though, so we load and store it in addition to the reference to
		/// the Item object.
		/// </summary>
		private int						m_dbItemId;
		/// <summary>
		/// Reference to the Item object that owns this Property.
		/// </summary>
		private IItem					m_item;
		/// <summary>
		/// Foreign key to the PropertyType table for the PropertyType of the Property.
		/// Whenever a Property is loaded, we'll immediately attach a reference to
		/// the appropriate PropertyType object if you specified the relationship in
		/// ORMapping.xml.  The foreign key value m_dbPropTypeId is still useful
		/// though, so we load and store it in addition to the reference to
		/// the PropertyType object. 
		/// </summary>
		private int						m_dbPropTypeId;
		/// <summary>
		/// Reference to the PropertyType object that whose instance this Property is.
		/// </summary>
		private PropertyType			m_propType;
		/// <summary>
		/// Stores whether or not the property should be displayed as read only property.
		/// </summary>
		private bool					m_isReadOnly;
		/// <summary>
		/// The value of the property.
		/// </summary>
		/// <remarks>
		/// Unlike the rest of the properties in this class, we don't actually want to 
		/// label this as being database backed.  This is because the m_dbColumn and 
		/// m_dbTable are statically set in the ORMapping.xml file, but we need those to
		/// be dynamically set.  In order to do this, the data access layer has the 
		/// ability to dynamically switch the locations that it will load and save a 
		/// data field for a given property.  This is based off the PropertyType that
		/// is passed in as part of the Property constructor.  Each PropertyType
		/// instance has a reference to the correct PropertyValueSchema object.  From
		/// the PropertyValueSchema (what could be considered metadata of the PropertyValue
		/// instance), we can look up the correct database column and table for
		/// our specific value of the PropertyValueEnum.  Thus, if one instance of
		/// PropertyValueEnum.Offset is saved to Media.ProductionTitle and it's 
		/// heterogenous property is a master file, loading that property will load
		/// the master file's offset, not the production title item's offset. 
		/// </remarks>
		private object					m_propValue;

		private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb )
		{
			//the only thing this method does is use the unused member variables 
			//to prevent a useless warning that they are never accessed.
			m_dbPrimaryKey = ii;
			m_dbItemId = ii;
			m_dbPropTypeId = ii;
			m_isReadOnly = bb;
			
			throw new Exception( "BogusMethodToShutupWarningCS0169 is never meant to be called!" );
		}

		// PersistableData needs this constructor
		// That's why it's public
		/// <summary>
		/// This constructor is called by the data access layer when it loads
		/// properties from the db.  Because we explicitly use database indexes
		/// (read, NOT column names) in the bodies of this constructor to ensure
		/// the correct members are loaded with the value from the correct db
		/// columns, we require that you load a predetermined set of columns here.
		/// The column names aren't important, but the order is and that column
		/// LoadQualifiedColumnNames are listed in property.mapping is.
		/// To load the data properly in this constructor:
		/// Column index   Property name
		///     0          m_dbItemId
		///     1          m_isReadOnly
		///     2          m_dbPropTypeId
		///     3          m_dbPrimaryKey
		/// </summary>
		/// <param name="dataReader">that is pointing at the current row to load</param>
		public Property( System.Data.IDataReader dataReader )
		{
			// Columns are read by position, not by name, so the column list in the mapping must
			// keep this exact order. Each cast is a direct unbox, so a DBNull or a different
			// numeric type in any of these four columns throws InvalidCastException. None of them
			// may be null.
			object val = null;
			
			val = dataReader[ 0 ];
			m_dbItemId = ( int ) val;
			
			val = dataReader[ 1 ];
			m_isReadOnly = ( bool ) val;
			
			val = dataReader[ 2 ];
			m_dbPropTypeId = ( int ) val;
			
			val = dataReader[ 3 ];
			m_dbPrimaryKey = ( int ) val;
		}

		/// <summary>
		/// Used to create a property where it's type is not PropertyValueEnum.Tag.
		/// Tag properties are different in that they are defined only by the
		/// PropertyType, not their vlaue.  Use this constructor for all other
		/// types of Properties.  If you are creating an instance of Tag properties
		/// use the other constructor.
		/// </summary>
		/// <param name="propType">The PropertyType for this property.</param>
		/// <param name="value">The value of this property.  Must be of the native
		/// value type for the PropertyType.</param>
		public Property( PropertyType propType, object value )
		{
			// propType is dereferenced just below, so a null propType throws
			// NullReferenceException.
			m_propType = propType;
			m_propValue = value;

			// Truncate the value of this property if it's a string.
			
			if ( ( value != null ) && ( m_propType.ValueType == ValueType.String ) )
			{
				// If the value type is String but the value is not a string, this cast throws
				// InvalidCastException.
				string s = ( string ) value;
				
				// MaxLength.Value is read for every non-null string value, so string property
				// types must carry a max length.
				if ( s.Length > m_propType.MaxLength.Value )
				{
					log.Warn( "Truncating property value length to "
					        + m_propType.MaxLength.Value
					        + " characters for property type "
					        + m_propType.DisplayName
					        + "." );
					// Worked example: with MaxLength 10, a 15-character string is stored as its
					// first 9 characters.
					m_propValue = s.Substring( 0, m_propType.MaxLength.Value - 1 );
				}
			}
		}
		
		/// <summary>
		/// Used to create a property only where the value type of the property type is PropertyValueEnum.Tag.
		/// Creating tags is inherantly different because there is no value and a static PropertyType
		/// describes an equivalent tag, so they are treated greatly differently.  For all other properties,
		/// use the other constructor where you must specify a PropertyType as well as the value.
		/// </summary>
		/// <param name="propType">The PropertyType of this property.  Must be a user defined property type
		/// with a value type of ValueType.Tag.</param>
		public Property( PropertyType propType )
		{
			m_propType = propType;
			m_propValue = null;			// no value
			
			//Must be a tag - so check that property type as well
			if ( ! ( m_propType.IsUserDefined && ( m_propType.ValueType == ValueType.Tag == true ) ) )
			{
				// This throws for any type that is not both user defined and a Tag type.
				throw new MediaMgrException( "Cannot create a property without a value unless the property type is a tag.  Attempted property type was " + propType.ToString() );
			}
		}
		
		/// <summary>
		/// Read only property that returns the PropertyType of this
		/// Property object.
		/// </summary>
		public PropertyType PropertyType
		{
			get
			{
				return m_propType;
			}
		}
		
		/// <summary>
		/// The value of the property.  Typecast this value accordingly
		/// to what the PropertyType's PropertyValueEnum dictates it's type should be.
		/// Properties that have a PropertyValueEnum type of PropertyValueEnum.Tag are
		/// the only exception because tags have no specific value (!).  Thus, a null value
		/// is expected and will be returned.
		/// </summary>
		public object Value
		{
			get
			{
				return m_propValue;
			}
			set
			{
				m_propValue = value;
			}
		}
		
		/// <summary>
		/// Property access for when this Property represents an unambiguous bool.
		/// If you are not sure whether this Property is representing a bool, do not
		/// use this method.  If you attempt to access a property value whose type cannot
		/// be correctly represented as another type, you will either receive an exception
		/// or you will get the wrong value.  For example, accessing an Int64 property
		/// value as a String will throw an exception.  However, accessing an Int64 as
		/// a bool might return true incorrectly.  The rule of thumb is, if the value
		/// cannot be supressed or expressed as a bool without loss, expect an exception or
		/// odd behavior.
		/// </summary>
		/// <returns>The value of this Property</returns>
		public bool ValueAsBool
		{
			get
			{
				// A null value gives false. A string other than "True" or "False" throws
				// FormatException.
				return Convert.ToBoolean( m_propValue );
			}
		}
		
		/// <summary>
		/// Property access for when this Property represents an unambiguous Int32.
		/// If you are not sure whether this Property is representing an Int32, do not
		/// use this method.  If you attempt to access a property value whose type cannot
		/// be correctly represented as another type, you will either receive an exception
		/// or you will get the wrong value.  For example, accessing an Int64 property
		/// value as a Int32 might cause underflow or overflow.  The rule of thumb is,
		/// if the value cannot be supressed or expressed as a int without loss, expect an
		/// exception or odd behavior.
		/// </summary>
		/// <returns>The value of this Property</returns>
		public int ValueAsInt
		{
			get
			{
				// A null value gives 0. Values outside the Int32 range throw OverflowException.
				return Convert.ToInt32( m_propValue );
			}
		}
		
		/// <summary>
		/// Property access for when this Property represents an unambiguous string.
		/// If you are not sure whether this Property is representing a string, do not
		/// use this method.  If the value is not a string, null is returned.
		/// </summary>
		/// <returns>The value of this Property</returns>
		public string ValueAsString
		{
			get
			{
				// Any non-string value gives null, including boxed numbers and NullableTypes
				// wrappers.
				return m_propValue as string;
			}
		}
		
		/// <summary>
		/// Property access for when this Property represents an unambiguous double.
		/// If you are not sure whether this Property is representing a double, do not
		/// use this method.  If you attempt to access a property value whose type cannot
		/// be correctly represented as another type, you will either receive an exception
		/// or you will get the wrong value.  For example, accessing an long property
		/// value as a double will not fit into a Double.  The rule of thumb is,
		/// if the value cannot be supressed or expressed as a double without loss, expect an
		/// exception or odd behavior.
		/// </summary>
		/// <returns>The value of this Property</returns>
		public double ValueAsDouble
		{
			get
			{
				// A null value gives 0.0.
				return Convert.ToDouble( m_propValue );
			}
		}

		/// <summary>
		/// The Item that this property describes/belongs to
		/// </summary>
		public IItem Item
		{
			get
			{
				return m_item;
			}
			set
			{
				m_item = value;
			}
		}
		
		/// <summary>
		/// Returns a string by calling m_propValue.ToString() unless
		/// this object has no value.  If there is no value, return the value
		/// of calling base.ToString();
		/// </summary>
		/// <returns>The value of this Property as a string</returns>
		public override string ToString()
		{
			// Tag properties hold no value, so they print the type name instead.
			return ( m_propValue != null ) ? m_propValue.ToString() : base.ToString();
		}
	
		/// <summary>
		/// Determines if two properties can be considered semantically equivelant
		/// by some definition for a Property which doesn't have all fields equal but
		/// which can be treated as equal.  Essentially this method just compares the
		/// values of property A and property B, but it takes into account tolerances
		/// allowed for date and time values.
		/// </summary>
		/// <param name="a">property a</param>
		/// <param name="b">property b</param>
		/// <returns>true if the properties can be considered semantically equivelant, false otherwise</returns>
		public static bool ArePropertyValuesEqual(Property a, Property b)
		{
			// The result stays false when either argument is null or the two property types
			// differ, so null input never throws.
			bool bEquals = false;
			
			// First check the property types and property values
			// 1) Validate that both properties are non-null
			// 2) Validate that the property type enums, value types and GUIDs are all the same
			if ((a != null) && 
				(b != null) &&
				(a.PropertyType.PropertyTypeEnum == b.PropertyType.PropertyTypeEnum) &&
				(a.PropertyType.ValueType == b.PropertyType.ValueType) &&
				(a.PropertyType.GUID == b.PropertyType.GUID))
			{
				// Special consideration here for type DateTime
				//  - Compare with a tolerance of 8 msec
				if ((a.Value is NullableTypes.NullableDateTime) && (b.Value is NullableTypes.NullableDateTime))
				{
					// The tolerance applies only when both values are NullableDateTime. A plain
					// DateTime on either side falls through to object.Equals or the Int64 path.
					NullableTypes.NullableDateTime dtA = ((NullableTypes.NullableDateTime)a.Value);
					NullableTypes.NullableDateTime dtB = ((NullableTypes.NullableDateTime)b.Value);
					if ((false == dtA.IsNull) && (false == dtB.IsNull))
					{
						// Test tolerance of 8 msec
						TimeSpan tsDiff = dtA.Value.Subtract(dtB.Value);
						// The difference is taken as an absolute value, so the order of the
						// arguments does not matter. For example, 12:00:00.000 and 12:00:00.008
						// are equal, but 12:00:00.009 is not.
						if (8 >= Math.Abs(tsDiff.TotalMilliseconds))
						{
							bEquals = true;
						}
					}
					else
					{
						// Two null dates are equal. A null date paired with a set date is not.
						bEquals = (dtA.IsNull == dtB.IsNull);
					}
				}
				else
				{
					// Special consideration for Int64
					if (a.PropertyType.ValueType == ValueType.Int64)
					{
						if ((a.Value is NullableTypes.NullableInt64) &&
						    (b.Value is NullableTypes.NullableInt64))
						{
							bEquals = a.Value.Equals(b.Value);
						}
						else if (a.Value is NullableTypes.NullableInt64)
						{
							NullableTypes.NullableInt64 nullableA = ((NullableTypes.NullableInt64)a.Value);
							if (false == nullableA.IsNull)
							{
								// A NullableInt64 holding null never equals anything here. Because
								// Convert.ToInt64(null) is 0, a set value of 0 equals a plain null
								// on the other side.
								bEquals = (nullableA.Value == (long)Convert.ToInt64(b.Value));
							}
							/* else bEquals already false and not modified */
						}
						else if (b.Value is NullableTypes.NullableInt64)
						{
							NullableTypes.NullableInt64 nullableB = ((NullableTypes.NullableInt64)b.Value);
							if (false == nullableB.IsNull)
							{
								// This is the mirror of the branch above, with the same null and
								// zero rules.
								bEquals = (nullableB.Value == (long)Convert.ToInt64(a.Value));
							}
							/* else bEquals already false and not modified */
						}
						else
						{
							// Both values go through Convert.ToInt64, so two null values compare
							// equal (0 == 0), and values of mixed numeric types such as int and
							// long compare by value.
							bEquals = ((long)Convert.ToInt64(a.Value) == (long)Convert.ToInt64(b.Value));
						}
					}
					else
					{
						// compare the values
						bEquals = object.Equals(a.Value, b.Value);
					}
				}
			}
			
			return bEquals;
		}
				
		/// <summary>
		/// property  : gets called when the PersistableData needs to find the foreign key for
		///             the Property object.  A Property object has a foreign key of the item
		///             that owns it and of its PropertyType, and the data access layer needs to
		///             know how to load these references when we load the Property object.
		///             From the fieldInfo that is passed in, it looks up the field name and sees if it
		///             matches any of its known foreign keys.  If so, it returns the foreign key value,
		///             otherwise the base implementation is asked.
		/// </summary>
		/// <param name="fieldInfo">A FieldInfo object that describes the field that is the foreign key</param>
		/// <returns>An object that is the foreign key value of the passed object</returns>
		public override object GetForeignKeyValue( FieldInfo fieldInfo )
		{
			// Property objects are always associated with one Item and one PropertyType.
			// Thus, we override the main method that handles the foreign key cross reference objects
			// and provide our one implementation that handles this.

			//handles the Item matchup
			if ( fieldInfo.Name == "m_dbItemId" )
			{
				// The data layer matches on the field name string, so renaming m_dbItemId or
				// m_dbPropTypeId breaks this lookup without a compile error.
				return m_dbItemId;
			}
			//handles the PropertyType matchup
			if ( fieldInfo.Name == "m_dbPropTypeId" )
			{
				return m_dbPropTypeId;
			}

			return base.GetForeignKeyValue( fieldInfo );
		}

		/// <summary>
		/// Called by the data access layer when it has loaded up a
		/// target object that this Property object should point to.
		/// </summary>
		/// <remarks>Note that this call should do the exact opposite of
		/// the call above, GetForeignKeyValue.</remarks>
		/// <param name="fieldInfo">
		/// The field object from the ORMapping xml file describing the meta-data
		/// about the foreign key field that was loaded.
		/// </param>
		/// <param name="relatedObj">
		/// The actual object this Property points to
		/// </param>
		public override void SetForeignKeyValue( FieldInfo fieldInfo, object relatedObj )
		{
			//handle any new foreign key additions / related object loading that we added
			//above in GetForeignKeyValue here.
			if ( fieldInfo.Name == "m_item" )
			{
				// This method matches on the reference field names (m_item, m_propType), while
				// GetForeignKeyValue matches on the key field names. Both sets must match the
				// names used in the mapping.
				m_item = ( IItem ) relatedObj;
			}
			else if ( fieldInfo.Name == "m_propType" )
			{
				m_propType = ( PropertyType ) relatedObj;
			}
			else
			{
				//if this object isn't explicitly handled, send it down the chain to
				//PersistableData for further consideration
				base.SetForeignKeyValue( fieldInfo, relatedObj );
			}
		}
		
		/// <summary>
		/// gets the primary key m_dbPrimaryKey of this object for saves and updates
		/// </summary>
		/// <param name="fieldInfo">metadata for the property for which we wish to obtain the primary key</param>
		/// <returns>the primary key</returns>
		public override object GetDbIdentity( FieldInfo fieldInfo )
		{
			// fieldInfo is ignored, because the single primary key is returned for any field.
			return m_dbPrimaryKey;
		}
	}
}
