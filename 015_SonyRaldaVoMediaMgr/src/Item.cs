using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

using NullableTypes;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
	
	/// <summary>
	/// A logical found thing, such as a file-backed asset (an MXF file), or a
	/// marker-backed clip (an MP4 backed by a marker file).
	/// </summary>
	/// <remarks>
	/// <para>
	/// Each Item is associated with a distributed unique ID that is stable over
	/// time, and also a (per database) simple primary key.  We use
	/// two identifiers because one or the other is necessary and convenient
	/// for various use cases.
	/// </para>
	/// <para>
	/// By design, a new Item() object is created with null displayName, Guid.Empty for
	/// uniqueId, etc.  We decided not to autogenerate either one.
	/// </para>
	/// </remarks>
	[Serializable]
	public class Item : PersistentObject, IItem, ISerializable
	{
		/// <summary>
		/// The properties stored as fields can't get created before we have the ItemMgr
		/// available.  Thus, they might get created after the parse in MediaMgrParser.
		/// </summary>
		private static PropertyTypeEnum[] fieldProps = new PropertyTypeEnum[]
			{
				PropertyTypeEnum.HasAudio,      PropertyTypeEnum.HasVideo,
				PropertyTypeEnum.HasImage,      PropertyTypeEnum.HasMIDI,	
				PropertyTypeEnum.DisplayName,	PropertyTypeEnum.LastModifiedUtc,
				PropertyTypeEnum.CreatedUtc,	PropertyTypeEnum.SizeInBytes,
				PropertyTypeEnum.Rating,		PropertyTypeEnum.FileExtension,
				PropertyTypeEnum.FileFormatString,	PropertyTypeEnum.FileFormat,
				PropertyTypeEnum.FullPath,			PropertyTypeEnum.IsOffline
			};

		private int      m_dbPrimaryKey  = 0;
		private int      m_dbVersion     = 0;
		private Guid     m_uniqueId      = Guid.Empty;
		private bool     m_isFileBacked  = false;
		private bool     m_isOffline     = false;

		private bool m_isAudio = false;
		private bool m_isVideo = false;
		private bool m_isImage = false;
		private bool m_isMidi  = false;

		private bool     m_isInternalUse = false;

		private DateTime m_lastSynchronizedUtc;

		// These values are opportunistic, in that they don't have to be set
		// if they're not known.  That's why they're nullable.  Please try to
		// set them when you can.
		private NullableDateTime m_createdUtc;		// assumes existence of ctime--or something
		private NullableDateTime m_lastModifiedUtc;	// modification land
		private string           m_displayName;     // e.g. "capchmty.mxf"
		private string           m_fullPath;        //  the actual full path, like "c:\temp1\test.mxf"
		private NullableInt64    m_sizeInBytes;

		private NullableInt32 m_dbVolumeId;
		private IVolume       m_volume;
		private IDictionary   m_props;
		bool m_fieldPropsCreated = false;

		private NullableInt32 m_dbProductId;
		private Product       m_product;
		
		private int m_rating;							// rating with HH mark: 0-3, or -1

		// Extension is optimistic, but want to record it even if full path has it removed
		private string m_fileExtension;
		private string m_fileFormat; // length is free form
		private FileFormat m_fileFormatEnum;

		private string m_tagSummary; // computed, not serialized

		// The following code is not being used other than to shut up the compiler.
		// The fields are kept in case they are used through serialization or reflection.
		private void BogusMethodToShutupWarningCS0169( ref int ii, ref bool bb)
		{
			m_dbPrimaryKey = ii;
			m_dbVersion = ii;
			m_dbVolumeId = ii;
			m_dbProductId = ii;
			m_isAudio = bb;  m_isVideo = bb;  m_isImage = bb;  m_isMidi = bb;
			m_isFileBacked = bb;                                              
            
			throw new Exception("BogusMethodToShutupWarningCS0169 is never meant to be called!");
		}

		/// <summary>
		/// Create empty item. This may be a new item or serve as a temporary object
		/// for obtaining the dataReader.
		/// </summary>
		public Item() : base()
		{
			m_props = new Hashtable();

			m_lastSynchronizedUtc = DateTime.UtcNow;
			// -1 marks no rating; other valid values are 0 through 3.
			m_rating = -1;
		}


		/// <summary>
		/// Create a wrapper item to hold one from db using known column order
		/// This is used in blazing fast queries, where the minimium stuff needed
		/// for item display (fields only) are materialized at once. After that
		/// its all lazy materialization.
		/// </summary>
		/// <param name="dataReader"></param>
		public Item(IDataReader dataReader) : this()
		{
			// Column order is fixed: index N must match the query's Nth selected column. Value
			// columns are cast directly, so a DBNull there throws InvalidCastException; only
			// columns 3, 10, 14, 16, 18, 20 and 21 pass through NullableHelper first.
			object fieldAry;
			object result=null;
			fieldAry = dataReader[0];
			m_isInternalUse = (bool)fieldAry;
			fieldAry = dataReader[1];
			m_isImage = (bool)fieldAry;
			fieldAry = dataReader[2];
			m_rating = (int)fieldAry;
			fieldAry = dataReader[3];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(String), fieldAry );
			m_fileExtension = (string)fieldAry;
			fieldAry = dataReader[4];
			m_uniqueId = (System.Guid)fieldAry;
			fieldAry = dataReader[5];
			m_isAudio = (bool)fieldAry;
			fieldAry = dataReader[6];
			m_isFileBacked = (bool)fieldAry;
			fieldAry = dataReader[7];
			m_lastSynchronizedUtc = (DateTime)fieldAry;
			fieldAry = dataReader[8];
			m_dbPrimaryKey = (int)fieldAry;
			fieldAry = dataReader[9];
			m_displayName = (string)fieldAry;
			fieldAry = dataReader[10];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(NullableInt32), fieldAry );
			m_dbProductId = (NullableInt32)fieldAry;
			fieldAry = dataReader[11];
			m_isOffline = (bool)fieldAry;
			fieldAry = dataReader[12];
			m_dbVersion = (int)fieldAry;
			fieldAry = dataReader[13];
			m_fullPath = (string)fieldAry;
			fieldAry = dataReader[14];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(NullableInt32), fieldAry );
			m_dbVolumeId = (NullableInt32)fieldAry;
			fieldAry = dataReader[15];
			m_isMidi = (bool)fieldAry;
			fieldAry = dataReader[16];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(NullableDateTime), fieldAry );
			m_lastModifiedUtc = (NullableDateTime)fieldAry;
			fieldAry = dataReader[17];
			m_isVideo = (bool)fieldAry;
			fieldAry = dataReader[18];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(NullableDateTime), fieldAry );
			m_createdUtc = (NullableDateTime)fieldAry;
			fieldAry = dataReader[19];
			// Enum.ToObject accepts any integer, so a stored value with no matching FileFormat
			// member still loads without error.
			result = Enum.ToObject(typeof(FileFormat),fieldAry);
			m_fileFormatEnum = (FileFormat) result;
			fieldAry = dataReader[20];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(String), fieldAry );
			m_fileFormat = (string)fieldAry;
			fieldAry = dataReader[21];
			fieldAry = NullableHelper.ConvertToNullableType( typeof(NullableInt64), fieldAry );
			m_sizeInBytes = (NullableInt64)fieldAry;

		}

		/// <summary>
		/// Create new item. unique guid is allocated.
		/// </summary>
		/// <param name="displayName"></param>
		public Item(string displayName) : this()
		{
			m_displayName = displayName;
			m_uniqueId = Guid.NewGuid();
		}

		/// <summary>
		/// Create new item with given guid. This works because guids are world-unique.
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="uniqueId"></param>
		public Item(string displayName, Guid uniqueId) : this(displayName)
		{
			m_uniqueId = uniqueId;
		}

		public Guid UniqueId { get { return m_uniqueId; } }

		public string DisplayName
		{
			get { return m_displayName; }
			set { m_displayName=value; }
		}

		public bool IsOffline
		{
			get { return m_isOffline; }
			set
			{
				m_isOffline = value;

				// Same field-to-Property sync as FullPath; if no IsOffline Property exists yet,
				// only the field changes.
				foreach( Property property in m_props.Values )
				{
					if( property.PropertyType.PropertyTypeEnum == PropertyTypeEnum.IsOffline )
					{
						property.Value = m_isOffline;
						break;
					}
				}
			}
		}

		public bool IsFileBacked { get { return m_isFileBacked; } }
		public bool IsInternalUse { get { return m_isInternalUse; } set { m_isInternalUse = value; } }

		public bool HasAudio { get { return m_isAudio; } }
		public bool HasVideo { get { return m_isVideo; } }
		public bool HasImage { get { return m_isImage; } }
		public bool HasMIDI  { get { return m_isMidi;  } }


		/// <summary>
		/// Unlike IsOffline and FullPath, this setter does not update the matching Property object,
		/// so use SetPropertyStoredAsField when both must agree.
		/// </summary>
		public int Rating
		{
			get { return m_rating; }
			set { m_rating = value; }
		}

		public IVolume Volume
		{
			get { return m_volume; }
			set { m_volume = value; }
		}


		/// <summary>
		/// Retrieve a comma-seprated summary of the item's tags.
		/// </summary>
		/// <remarks>
		/// This summary is computed on demand, then cached for later
		/// use.  All added or deleted tag properties set the cached
		/// value to null, causing a recomputation the next time it
		/// is asked for.
		/// </remarks>
		public string TagSummary
		{
			get
			{
				// Cached until AddProperty, RemoveProperty or InvalidateSummaryProperties sets it
				// to null; an item with no tags caches "" and is not recomputed.
				if( m_tagSummary == null )
				{
					ArrayList displayNames = new ArrayList( 32 );

					foreach( Property property in m_props.Values )
					{
						if( property.PropertyType.ValueType == ValueType.Tag )
							displayNames.Add( property.PropertyType.DisplayName );
					}

					// Sorted case-insensitively so "alpha, Beta" orders regardless of case; e.g.
					// tags "b","A" give "A, b".
					displayNames.Sort( CaseInsensitiveComparer.Default );

					StringBuilder builder = new StringBuilder( 150 );

					foreach( string displayName in displayNames )
					{
						builder.Append( displayName );
						builder.Append( ", " );
					}

					// Empty builder means no tags, so nothing is trimmed and the result is "".
					if( builder.Length > 0 )
						builder.Length -= 2;	// Remove final ", ".

					m_tagSummary = builder.ToString();
				}

				return m_tagSummary;
			}
		}


		public string FullPath
		{
			get { return m_fullPath; }
			set
			{
				m_fullPath = value;

				if( m_fullPath != null )
				{
					// Path.GetExtension returns the dot, e.g. "c:\temp1\test.mxf" gives ".mxf",
					// stored as "mxf"; a path with no extension gives "", kept as "".
					m_fileExtension = Path.GetExtension( value );

					if( m_fileExtension.Length > 0 )
						m_fileExtension = m_fileExtension.Substring( 1 );
				}
				else
				{
					m_fileExtension = null;
				}

				// Keeps the FullPath Property object in step with the field; only the first match
				// is updated, since m_props is keyed by PropertyType and holds at most one per
				// type.
				foreach( Property property in m_props.Values )
				{
					if( property.PropertyType.PropertyTypeEnum == PropertyTypeEnum.FullPath )
					{
						property.Value = m_fullPath;	// Could be null.
						break;
					}
				}
			}
		}

		string FileExtension
		{
			get { return m_fileExtension; }
		}

		/// <summary>
		/// Set/retrieve when item was last refreshed from the disk.
		/// </summary>
		public DateTime LastSynchronizedUtcRounded
		{
			get { return m_lastSynchronizedUtc; }
			set { m_lastSynchronizedUtc = value; }
		}

		public NullableInt64 SizeInBytes
		{
			get { return m_sizeInBytes; }
			set { m_sizeInBytes = value; }
		}

		public NullableDateTime LastModifiedUtcRounded
		{
			get { return m_lastModifiedUtc; }
			set { m_lastModifiedUtc = value; }
		}

		public NullableDateTime CreatedUtcRounded
		{
			get { return m_createdUtc; }
			set { m_createdUtc = value; }
		}

		public Product Product
		{
			get { return m_product; }
			set { m_product = value; }
		}


		public Property GetProperty( PropertyType pt )
		{
			return (Property)m_props[ pt ];
		}

		/// <summary>
		/// Sets the value of this property, which is stored both
		/// in a field (e.g. displayName) and in a Property object.
		/// </summary>
		/// <remarks>
		/// In addition to setting the field value, we modify its
		/// associated Property object, or create one if none exists.
		/// </remarks>
		public void SetPropertyStoredAsField( PropertyType pt, object value )
		{
			// Field is set first so an invalid cast throws before the Property object is touched
			// or added.
			SetField( pt, value );

			if( m_props.Contains( pt ) )
			{
				Property property = (Property)m_props[ pt ];
				property.Value = value;
			}
			else
			{
				Property property = new Property( pt, value );
				property.Item = this;
				m_props.Add( property.PropertyType, property );
			}
		}


		private void SetField( PropertyType pt, object value )
		{
			// Every entry in fieldProps needs a case here; a listed type without one reaches the
			// default and throws.
			switch( pt.PropertyTypeEnum )
			{
				case PropertyTypeEnum.HasAudio:	 m_isAudio = (bool)value;				break;
				case PropertyTypeEnum.HasVideo:	 m_isVideo = (bool)value;				break;
				case PropertyTypeEnum.HasImage:	 m_isImage = (bool)value;				break;
				case PropertyTypeEnum.HasMIDI:	 m_isMidi = (bool)value;				break;
				case PropertyTypeEnum.DisplayName:      m_displayName = (string)value;		break;
				case PropertyTypeEnum.LastModifiedUtc:  m_lastModifiedUtc =	(NullableDateTime)value; break;
				case PropertyTypeEnum.CreatedUtc:       m_createdUtc = (NullableDateTime)value;	break;
				case PropertyTypeEnum.SizeInBytes:      m_sizeInBytes = (NullableInt64)value;	break;
				// Convert.ToInt32 lets boxed long, short or numeric strings through, where other
				// cases require the exact boxed type.
				case PropertyTypeEnum.Rating:           m_rating = Convert.ToInt32 (value);		break;
				case PropertyTypeEnum.FileExtension:    m_fileExtension = (string)value;		break;
				case PropertyTypeEnum.FileFormatString: m_fileFormat = (string)value;	break;
				case PropertyTypeEnum.FileFormat:		m_fileFormatEnum = (FileFormat)value;	break;
				case PropertyTypeEnum.IsOffline:        m_isOffline = (bool)value;				break;
				// Goes through the property setter so the file extension is recomputed from the
				// path.
				case PropertyTypeEnum.FullPath:         FullPath = (string)value;				break;

				default:
					string msg = "The Item.fieldProps array is inconsistent with Item.SetField() method.";
					throw new MediaMgrException( msg );
			}
		}


		public void AddProperty( Property property )
		{
			// If it's backed by a field we must set it, not add it (just because
			// it's a field doesn't mean it doesn't have a property--it means we
			// have to adjust independently the field and this item's properties):
			if( m_props.Contains( property.PropertyType ) )
			{
				string msg = "Item " + m_displayName + " already has a property" +
					" of type " + property.PropertyType.DisplayName + ".";
				throw new MediaMgrException( msg );
			}

			// For field-backed types the field is updated before the Property is stored, so a bad
			// value type throws here and nothing is added.
			if( IsPropertyStoredAsField( property.PropertyType.PropertyTypeEnum ) )
				SetField( property.PropertyType, property.Value );

			property.Item = this;
			m_props.Add( property.PropertyType, property );

			// Only tag changes invalidate the cached summary; other property changes leave it
			// valid.
			if( property.PropertyType.ValueType == ValueType.Tag )
				m_tagSummary = null;	// force recomputation of tag summary.
		}

		public void RemoveProperty( Property property )
		{
			// Someone could be giving you the wrong one!
			if( this != property.Item )
			{
				throw new MediaMgrException("Trying to remove a property from an item that does not have it.");
			}

			// The cached summary is cleared only for tags, matching AddProperty.
			m_props.Remove( property.PropertyType );

			if( property.PropertyType.ValueType == ValueType.Tag )
				m_tagSummary = null;	// force recomputation of tag summary.
		}

		/// <summary>
		/// NOTE: do not iterate over collection and modify it.
		/// If you must modify may want to get a copy of it.
		/// Call ToArray for this purpose.
		/// </summary>
		public ICollection GetAllProperties()
		{
			// Returns the live Hashtable value collection; adding or removing a property while
			// enumerating it throws InvalidOperationException.
			return m_props.Values;
		}


		/// <summary>
		/// Provide a sublist of the Properties list that contains only
		/// UDPs.
		/// </summary>
		/// <remarks>
		/// NOTE!!! All the Property objects just returned are still connected
		/// to this Item object.
		/// </remarks>
		public IList GetUserDefinedProperties()
		{
			// A new list each call, but the Property objects in it are shared with this item.
			ArrayList udpList = new ArrayList();

			foreach( Property property in m_props.Values )
			{
				if( property.PropertyType.IsUserDefined )
					udpList.Add( property );
			}

			return udpList;
		}

		public Property GetUserDefinedProperty(Guid guid)
		{
		    foreach( Property property in m_props.Values )
			{
				if( property.PropertyType.IsUserDefined && property.PropertyType.GUID == guid)
					return property;
			}

			return null;
		}

		/// <summary>
		/// Ultra dependent on topology of fields.
		/// Be sure to add new single valued properties here too or not!
		/// </summary>
		/// <param name="ptname"></param>
		/// <returns></returns>
		public static bool IsPropertyStoredAsField( PropertyTypeEnum ptname )
		{
			// Linear scan over 14 entries; order of fieldProps does not matter.
			for( int ix = 0; ix < fieldProps.Length; ix++ )
			{
				if( fieldProps[ix] == ptname )
					return true;
			}

			return false;
		}

		public void CreatePropertiesStoredAsFields(IItemMgr itemMgr)
		{
			// Runs once per item; later field changes are not reflected here, only by the setters
			// and SetField.
			if (!m_fieldPropsCreated)
			{
				PropertyType pt = itemMgr.FindPropertyType( PropertyTypeEnum.HasAudio );
				// Existing Property objects, e.g. from AddProperty during parsing, are kept and
				// not overwritten with field values.
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_isAudio );
					p.Item = this;
					m_props.Add (pt, p);
				}
                
				pt = itemMgr.FindPropertyType( PropertyTypeEnum.HasVideo );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_isVideo );
					p.Item = this;
					m_props.Add (pt, p);
				}
				
				pt = itemMgr.FindPropertyType( PropertyTypeEnum.HasImage );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_isImage );
					p.Item = this;
					m_props.Add (pt, p);
				}

				pt = itemMgr.FindPropertyType( PropertyTypeEnum.HasMIDI );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_isMidi );
					p.Item = this;
					m_props.Add (pt, p);
				}
				
				pt = itemMgr.FindPropertyType( PropertyTypeEnum.DisplayName );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_displayName );
					p.Item = this;
					m_props.Add (pt, p);
				}

				// Nullable fields and null strings get no Property, so a later GetProperty for
				// these types returns null; bools, rating and format always get one.
				if( !m_lastModifiedUtc.IsNull )
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.LastModifiedUtc );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_lastModifiedUtc );
						p.Item = this;
						m_props.Add (pt, p);
					}
				}

				if( !m_createdUtc.IsNull)
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.CreatedUtc );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_createdUtc);
						p.Item = this;
						m_props.Add (pt, p);
					}
				}

				if( !m_sizeInBytes.IsNull)
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.SizeInBytes );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_sizeInBytes);
						p.Item = this;
						m_props.Add (pt, p);
					}
				}

				// Rating defaults to -1 from the constructor, so an unrated item still gets a
				// Rating Property of -1.
				pt = itemMgr.FindPropertyType( PropertyTypeEnum.Rating );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_rating);
					p.Item = this;
					m_props.Add (pt, p);
				}

				if (m_fileExtension != null)
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.FileExtension );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_fileExtension);
						p.Item = this;
						m_props.Add (pt, p);
					}
				}

				if (null != m_fileFormat)
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.FileFormatString );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_fileFormat);
						p.Item = this;
						m_props.Add (pt, p);
					}
				}

				pt = itemMgr.FindPropertyType( PropertyTypeEnum.FileFormat );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_fileFormatEnum);
					p.Item = this;
					m_props.Add (pt, p);
				}

				pt = itemMgr.FindPropertyType( PropertyTypeEnum.IsOffline );
				if (!m_props.Contains (pt))
				{
					Property p = new Property( pt, m_isOffline);
					p.Item = this;
					m_props.Add (pt, p);
				}

				if (null != m_fullPath)
				{
					pt = itemMgr.FindPropertyType( PropertyTypeEnum.FullPath );
					if (!m_props.Contains (pt))
					{
						Property p = new Property( pt, m_fullPath);
						p.Item = this;
						m_props.Add (pt, p);
					}
					
				}
				// Set even if FindPropertyType returns types already present, so a second call
				// never adds properties for fields set afterwards.
				m_fieldPropsCreated = true;
			}
		}

		public void InvalidateSummaryProperties()
		{
			m_tagSummary = null;
		}



		#region Serialization stuff

		/// <summary>
		/// Only the unique id is serialized.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			// Only the unique id crosses serialization; all other state is rebuilt by the
			// receiver.
			info.AddValue( "uniqueId", m_uniqueId );
		}

		protected Item( SerializationInfo info, StreamingContext sc )
		{
			// Does not chain to this(), so m_props is null and m_rating is 0 on a deserialized
			// item; property or IsOffline/FullPath access throws until it is reloaded.
			m_uniqueId = (Guid)info.GetValue( "uniqueId", typeof( Guid ) );
		}

		public override object GetForeignKeyValue( System.Reflection.FieldInfo fieldInfo )
		{
			// Names must match the private field names exactly; renaming these fields breaks
			// foreign key mapping silently by falling to the base class.
			if( fieldInfo.Name == "m_dbVolumeId" )
				return m_dbVolumeId;
			else if( fieldInfo.Name == "m_dbProductId" )
				return m_dbProductId;
			else
				return base.GetForeignKeyValue(fieldInfo);
		}

		public override void SetForeignKeyValue( FieldInfo fieldInfo, Object relatedObj )
		{
			if( fieldInfo.Name == "m_volume" )
				m_volume = (IVolume) relatedObj;
			else if( fieldInfo.Name == "m_product" )
				m_product = (Product) relatedObj;
			else
				base.SetForeignKeyValue(fieldInfo, relatedObj);
		}

		public override Object GetDbIdentity( FieldInfo fieldInfo )
		{
			// Same key for every field asked about; fieldInfo is ignored.
			return m_dbPrimaryKey;
		}

		#endregion

	}

}
