using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Resources;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;

#pragma warning disable 1591

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// This class reads the xml mapping file of the data persistency
	/// layer and builds the object to data table relationship mapping.
	/// </summary>
	public class ClassMapper
	{
		#region Internal Class FieldData
		
		/// <summary>
		/// This class represents a data field and its relationship
		/// to a column in a database table.
		/// </summary>
		public class FieldData
		{
			public string DbColumnName;
			public FieldInfo FieldInfo;
			public DbType	DbType;
			public SqlDbType SqlDbType;
			public bool Nullable;
			public bool IsPrimaryKey;
			public bool IsDbGenerated;
			public bool IsVersion;

			public FieldData(string colName, FieldInfo fi, DbType type,
				bool nullable, bool pkField, bool dbGenerated, bool version)
			{
				DbColumnName = colName;
				FieldInfo = fi;
				DbType = type;
				// The SqlDbType is derived once here from the DbType, so the two always describe
				// the same column type.
				SqlDbType = AdoHelper.ConvertToSqlDbType(type);
				Nullable = nullable;
				IsPrimaryKey = pkField; 
				IsDbGenerated = dbGenerated;
				IsVersion = version;
			}
		}

		#endregion

		#region Internal Class RelationshipData

		/// <summary>
		/// This class represents a relationship field to an object mapping.
		/// </summary>
		public class RelationshipData
		{
			public Type TargetType;
			public FieldData FkFieldData;
			public FieldInfo TargetFieldInfo;

			public RelationshipData(Type targetType, FieldInfo targetFieldInfo, FieldData fkData)
			{
				TargetType = targetType;
				TargetFieldInfo = targetFieldInfo;
				FkFieldData = fkData;
			}
		}

		#endregion

		#region Members

		private const string XML_MAPPING_RESOURCE_NAME = 
							"Sony.RaldaVo.MediaMgr.MediaLibMapping.xml";
		private ORMapping m_mapping;

		private IDictionary m_classFieldData;
		private IDictionary m_classRelationshipData;
		private IDictionary m_classPKFieldData;
		private IDictionary m_classVersionFieldData;

		private IDictionary m_tableNames;

		#endregion

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="conn">Open connection to database</param>
		public ClassMapper(IDbConnection conn)
		{
			// Create xml mapping object.
			m_mapping = CreateMappingObject();

			// Create date structures.
			this.m_classFieldData = new Hashtable();
			this.m_classRelationshipData = new Hashtable();
			this.m_classPKFieldData = new Hashtable();
			this.m_classVersionFieldData = new Hashtable();
			this.m_tableNames = new Hashtable();
					
			// Create system types for bindings.
			Type typeSystem = typeof(System.Data.DbType);
			
			// Create database info for each class element in the mapping file.
			try
			{
				// Each item is cast to ORMappingClass, so any other item type raises
				// InvalidCastException; that is caught below and wrapped like every other failure.
				foreach(ORMappingClass currClass in m_mapping.Items)
				{
					// Add class to table mapping.
					m_tableNames.Add(currClass.name, currClass.table);

					// Get a type object for the class so we can deal specifically with
					// its field data below:
					Type typeClass = Type.GetType(currClass.name);
					// Type.GetType without an assembly-qualified name only searches the calling
					// assembly and mscorlib, so the mapping names must be full type names that
					// resolve from there.
					if(typeClass == null)
					{
						throw new ClassMappingException("Could not get type information for class "
							+ currClass.name + ".");
					}

					// Create hash of field data to store data for all classes.
					IDictionary fieldTable = new System.Collections.Specialized.OrderedDictionary(currClass.@field.Length);
					FieldData pkFieldData = null;
					FieldData versionFieldData = null;
					bool foundPK = false;
					bool foundVersion = false;

					foreach(ORMappingClassField currField in currClass.@field)
					{
						// Private fields are included so persisted state need not be public;
						// static fields are never matched.
						FieldInfo fi = typeClass.GetField(currField.name,
							BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
						if(fi == null)
						{
							throw new ClassMappingException
								("Could not get field information for class " + currClass.name 
								+ " and field " + currField.name + ".");
						}

						// Determine if there is a database name mapping that is different
						// for the class field name:
						string colName = 
							(currField.dbcolumn == null) ? currField.name : currField.dbcolumn;

						// Create data field object.
						DbType dt = (DbType) Enum.Parse(typeSystem, currField.dbtype);
						FieldData fieldData = new FieldData(colName, fi, dt, 
							currField.nullable, currField.primarykey, currField.dbgenerated, 
							currField.version);
				
						// Store the data in the field.
						fieldTable.Add(currField.name, fieldData);

						// Determine if this is the primary key where dealing with other
						// data below...
						if(currField.primarykey == true)
						{
							// Check to make sure the integrity of the table is
							// not already set.
							if(foundPK != false)
							{
								throw new ClassMappingException("Class " + currClass.name
									+ " has two primarykey elements.");
							}

							pkFieldData = fieldData;
							foundPK = true;
						}

						// Check to see if this is the database lock/version column.
						if(currField.version == true)
						{
							if(foundVersion == true)
							{
								throw new ClassMappingException("Class " + currClass.name
									+ " has two version elements.");
							}
							versionFieldData = fieldData;
							foundVersion = true;

							//Verify that the data for this field is acceptable.
							if((versionFieldData.DbType != DbType.Int32)
								|| (versionFieldData.FieldInfo.FieldType != typeof(int)))
							{
								throw new ClassMappingException(
									"Class " + currClass.name + " has a version field that is not an int.");
							}
						}
					}

					// Verify that we have collected the data we need.
					if(foundPK != true)
					{
						throw new ClassMappingException("Class " + currClass.name 
							+ " does not have a primarykey element.");
					}

					// Create hash of relationship data to store data for all classes.
					IDictionary relTable = 
							new Hashtable((currClass.relationshipfield != null) 
							? currClass.relationshipfield.Length : 0);
					if(currClass.relationshipfield != null)
					{
						foreach(ORMappingClassRelationshipfield currRel in currClass.relationshipfield)
						{
							Type type = Type.GetType(currRel.type);
							if(type == null)
							{
								throw new ClassMappingException("Could not get target type of" +
									" relationship for class "	+ currClass.name + " and type " 
									+ currRel.type + ".");
							}

							FieldInfo fi = typeClass.GetField(currRel.name,
								BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
							if(fi == null)
							{
								throw new ClassMappingException
									("Could not get relationship field information for class " 
									 + currClass.name + " and field " + currRel.name + ".");
							}
						
							// The foreign key is looked up by its field name in this class's own
							// fields, so it must be listed among the class's field elements.
							FieldData fieldData = (FieldData) fieldTable[currRel.fkfieldname];
							if(fieldData == null)
							{
								throw new ClassMappingException("Could not find foreign key field " +
									"named " + currRel.fkfieldname + " for class " + currClass.name 
									+ ".");
							}

							// Create new relationship structure.
							RelationshipData relData = 
								new RelationshipData(type, fi, fieldData);
							relTable.Add(currRel.name, relData);
						}
					}
					// Add tables to the primary dictionaries.
					m_classFieldData.Add(currClass.name, fieldTable);
					m_classRelationshipData.Add(currClass.name, relTable);
					m_classPKFieldData.Add(currClass.name, pkFieldData);
					m_classVersionFieldData.Add(currClass.name, versionFieldData);
				}
			}
			// Catch and throw general exception here for all other exceptions.
			catch(Exception e)
			{
				throw new ClassMappingException("Unexpected fatal problem processing mapping.",
					e);
			}
		}

		#region Core Wrapper

		/// <summary>
		/// Create the mapping object for the database from the xml mapping file.
		/// </summary>
		/// <returns>Object created from the mapping file.</returns>
		private ORMapping CreateMappingObject()
		{
			ORMapping rval = null;
			// The cache is per user and is tried before the embedded resource; deleting it forces
			// a reload from the resource.
			String binFile = MediaMgrController.ConfigDirPerUser + @"\ORMapper2.dat";

			// try to load the cached copy first
			try
			{
				using(FileStream file = new FileStream(binFile, 
					FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					XmlReaderSettings settings = new XmlReaderSettings();
					// DTDs are refused and external resolution is off, so the cache cannot pull in
					// outside content.
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					using(XmlReader reader = XmlReader.Create(file, settings))
					{
						// No unknown-node handlers are attached here, so unknown elements in the
						// cache are ignored. Only the resource path below rejects them.
						XmlSerializer format = new XmlSerializer(typeof(ORMapping));
						rval = (ORMapping) format.Deserialize(reader);
					}
				}
			}
			catch(Exception)
			{}

			if(rval == null)
			{
				// fall back to loading the xml version
				try
				{
					XmlSerializer ser = new XmlSerializer(typeof(ORMapping));
					// These handlers throw on any element or attribute the ORMapping classes do
					// not declare, so a malformed resource is rejected rather than partly loaded.
					ser.UnknownNode += new XmlNodeEventHandler(UnknownNodeEventHandler);
					ser.UnknownAttribute += new XmlAttributeEventHandler(
						UnknownAttributeEventHandler);

					Assembly asm = Assembly.GetExecutingAssembly();
					using(Stream stream = asm.GetManifestResourceStream(XML_MAPPING_RESOURCE_NAME))
					{
						if(stream == null)
						{
							throw new ClassMappingException(
								ResourceFactory.UT("Could not find resource "
								+ "Sony.RaldaVo.MediaMgr.MediaLibMapping.xml."));
						}
					
						rval = (ORMapping) ser.Deserialize(stream);

						// write the cached copy
						try
						{
							using(FileStream file = new FileStream(binFile, 
								FileMode.Create, FileAccess.Write, FileShare.None))
							{
								XmlSerializer format = new XmlSerializer(typeof(ORMapping));
								format.Serialize(file, rval);
							}
						}
						catch(Exception)
						{}
					}
				}
				catch(Exception e)
				{
					throw new ClassMappingException("Could not deserialize " 
						+ "MediaLibMapping.xml mapping resource.", e);
				}
			}
			return(rval);
		}

		#endregion

		#region Public interface to mapping information

		/// <summary>
		/// This method returns the database table name corresponding to a
		/// class name stored in the object model.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <returns>Name of database table that corresponds to object model type.</returns>
		public string GetTableName(Type objectType)
		{
			// Returns null for a type that is not mapped; the GetFieldData and GetRelationshipData
			// lookups throw instead.
			return((string) m_tableNames[objectType.FullName]);
		}

		/// <summary>
		/// This method returns the primary key field information corresponding to the specified 
		/// class.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <returns>Field object.</returns>
		public ClassMapper.FieldData GetPKFieldData(Type objectType)
		{
			// Never null for a mapped class, because the constructor requires a primary key.
			return((ClassMapper.FieldData) m_classPKFieldData[objectType.FullName]);
		}
	
		/// <summary>
		/// This method returns the version field information corresponding to the specified 
		/// class.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <returns>Field object.</returns>
		public ClassMapper.FieldData GetVersionFieldData(Type objectType)
		{
			return((ClassMapper.FieldData) m_classVersionFieldData[objectType.FullName]);
		}

		/// <summary>
		/// This method returns a collection of FieldData objects that list all
		/// database properties for a specified object type stored in the object
		/// model.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <returns>Collection of FieldData object.</returns>
		public ICollection GetFieldData(Type objectType)
		{
			IDictionary dict = (IDictionary) m_classFieldData[objectType.FullName];
			if (dict != null)
			{
				// The values keep the order of the mapping file, which the IDataReader constructors read by.
				return dict.Values;
			}
			else
			{
				throw new ClassMappingException("Could not find any field data for class "
					+ objectType.FullName + ".");
			}
		}

		/// <summary>
		/// This method returns a specific field data file for an exact field name
		/// (specifically the "field" element "name" attribute) for an object as defined
		/// in the object model.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <param name="fieldName">Field name to look up.</param>
		/// <returns>FieldData object for specified field.</returns>
		public ClassMapper.FieldData GetFieldData(Type objectType, string fieldName)
		{
			IDictionary dict = (IDictionary) m_classFieldData[objectType.FullName];
			if (dict != null)
			{
				FieldData fieldData = (FieldData) dict[fieldName];
				if (fieldData != null)
				{
					return fieldData;
				}
			}
			// The same exception covers both an unknown class and an unknown field.
			throw new ClassMappingException("Field " + fieldName 
				+ " could not be found on class " + objectType.FullName + ".");
		}

		/// <summary>
		/// This method returns the collection of RelationshipData objects that define
		/// all relationship properties for an object as defined in the object model.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <returns>RelationshipData object collection.</returns>
		public ICollection GetRelationshipData(Type objectType)
		{
			IDictionary dict = (IDictionary) m_classRelationshipData[objectType.FullName];
			if (dict != null)
			{
				return dict.Values;
			}
			else
			{
				throw new ClassMappingException("Could not find any relationship data for class "
					+ objectType.FullName + ".");
			}
		}

		/// <summary>
		/// This method returns the relationship data for specified object relationship
		/// property as defined in the object model.
		/// </summary>
		/// <param name="objectType">Object type to look up.</param>
		/// <param name="name">Name of relationship property (KEY).</param>
		/// <returns>RelationshipData object.</returns>
		public ClassMapper.RelationshipData GetRelationshipData(Type objectType, 
			string name)
		{
			IDictionary dict = (IDictionary) m_classRelationshipData[objectType.FullName];
			if (dict != null)
			{
				RelationshipData relData = (RelationshipData) dict[name];
				if (relData != null)
				{
					return relData;
				}
			}
			throw new ClassMappingException("Relationship field " + name + 
				" could not be found on class " + objectType.FullName + ".");
		}

		#endregion

		#region Unknown Node / Attribute for Xml Serializer

		private void UnknownNodeEventHandler(object src, XmlNodeEventArgs e)
		{
			// This exception is raised inside XmlSerializer.Deserialize and reaches the
			// resource-load catch, which wraps it in a ClassMappingException.
			throw new DataAccessException("Unknown OR xml mapping node " + e.LocalName + " at line "
				+ e.LineNumber);
		}

		private void UnknownAttributeEventHandler(object src, XmlAttributeEventArgs e)
		{
			throw new DataAccessException("Unknown OR xml mapping attribute " + e.Attr + " at line "
				+ e.LineNumber);
		}

		#endregion
	}

	#pragma warning restore 1591
}
