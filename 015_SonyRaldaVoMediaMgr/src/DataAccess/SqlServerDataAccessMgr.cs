using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Security;

using NullableTypes;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;
using Sony.RaldaVo.Tools;

using log4net;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	[SuppressUnmanagedCodeSecurity]
	public class SqlServerDataAccessMgr : IDataAccessMgr, IDisposable, ITxMgr
	{
		public SqlServerDataAccessMgr( IDbConnection conn )
		{
			m_log = LogManager.GetLogger( GetType( ) );

			m_isDisposed = false;

			bool success = false;
			try
			{
				// These map SQL Server class/number pairs to typed exceptions; 547 is treated as
				// an optimistic lock failure and 2627 and 61001 as uniqueness failures.
				AdoHelper.GetInstance( ).AddExceptionMapping( 16, 61001, typeof( SqlUniquenessException ) );
				AdoHelper.GetInstance( ).AddExceptionMapping( 14, 2627, typeof( SqlUniquenessException ) );
				AdoHelper.GetInstance( ).AddExceptionMapping( 16, 547, typeof( SqlOptimisticLockException ) );

				m_ownerThreadId = NativeWin32.GetCurrentThreadId( );
				m_resolveList = new ArrayList( );
				m_dbConn = conn;
				m_mapper = new ClassMapper( m_dbConn );
				m_objectFactory = new DbObjectFactory( m_mapper );
				m_dbCommandFactoryMapper = new DbCommandFactoryMapper( m_mapper );

				success = true;
			}
			finally
			{
				// Any failure during construction closes the supplied connection before the
				// exception propagates.
				if ( !success )
					Dispose( );
			}
		}

		#region IDataAccessMgr interface members

		public void SetThreadOwner( uint threadId )
		{
			lock ( this )
			{
				m_ownerThreadId = threadId;
				// This throws if no unit of work has been created yet through GetUnitOfWork.
				m_unitOfWork.SetThreadOwner( threadId );
			}
		}

		/// <summary>
		/// Debug level check - always on during development.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		void VerifyThreadOwnership( )
		{
			lock ( this )
			{
				NativeWin32.GetCurrentThreadId( );
			}
		}

		public IUnitOfWork GetUnitOfWork( )
		{
			// The unit of work is created lazily once and then reused for the life of the manager.
			if ( m_unitOfWork == null )
				m_unitOfWork = new UnitOfWork( this, this );
			return m_unitOfWork;
		}

		/// <summary>
		/// Debug level check - always on during development.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		void CheckForActiveUnitOfWork( )
		{
			if ( m_unitOfWork == null )
				throw new DataAccessException( "You must begin a unit of work first." );
		}

		public object FindByPK( Type objectType, object pk )
		{
			// Objects already in the unit of work are returned as is; only misses hit the
			// database.
			object obj = m_unitOfWork.Lookup( objectType, pk );
			if ( obj == null )
			{
				// naive solution - no proxy referential pattern support yet

				try
				{
					DbCommandFactory cmdFactory = 
						m_dbCommandFactoryMapper.GetCommandFactory( objectType );
					using ( IDbCommand cmd = 
							cmdFactory.CreateSelect( m_dbConn, objectType, pk ) )
					{
						cmd.Transaction = m_currentTx;
						
						if ( m_log.IsInfoEnabled )
							m_log.Info( DbCmdLogger.Log( cmd ) );

						using ( IDataReader reader = cmd.ExecuteReader( ) )
						{
							if ( reader.Read( ) )
							{
								obj = m_objectFactory.Create( objectType, reader );
								m_unitOfWork.RegisterClean( obj );
							}
							else
							{
								// A missing primary key is an error here, not a null result.
								throw new Exception( 
									"Semantic of not found PK still TBD" );
							}

							reader.NextResult( );
						}
					}

					// Relationships are resolved after the reader is closed, since resolution
					// calls FindByPK recursively on the same connection.
					ResolveRelationships( obj );
				}
				catch ( System.Data.SqlClient.SqlException se )
				{
					throw ConvertException( se );
				}
			}

			return obj;
		}

		private bool IsKeyThePlaceholderValue( Type keyType, object key )
		{
			// Only int and NullableInt32 keys are supported; any other key type throws.
			if ( keyType == typeof( int ) )
			{
				int kVal = (int)key;
				return ( PK_PLACEHOLDER_INT == kVal );
			}

			if ( keyType == typeof( NullableInt32 ) )
			{
				NullableInt32 kVal = (NullableInt32)key;
				return ( kVal.IsNull || PK_PLACEHOLDER_INT == kVal.Value );
			}

			throw new DataAccessException( "Unsupported primary key type " + keyType.FullName );
		}

		/// <summary>
		/// Resolves the relationships for an object by resolving each foreign
		/// key. The object is expected to be a fully populated object. No more
		/// queries will be performed against the object.
		/// </summary>
		/// <param name="obj"></param>
		private void ResolveRelationships( object obj )
		{
			//
			// Note this function does not assume an active unit of work
			//
			// It is easy to recognize objects that should not be resolved:
			// if their FK is placeholder/ignored/not assigned in any way
			//
			// We do a type safety/casting check to look for exceptions during testing.

			Type objType = obj.GetType( );
			foreach ( ClassMapper.RelationshipData rd in m_mapper.GetRelationshipData( objType ) )
			{
				PersistentObject parentPo = ( PersistentObject )obj;
				object fkValue = 
					parentPo.GetForeignKeyValue( rd.FkFieldData.FieldInfo );

				// A placeholder key (0, or a null NullableInt32) means no related object; that is
				// an error only for non-nullable relationships.
				if ( !IsKeyThePlaceholderValue( rd.FkFieldData.FieldInfo.FieldType, fkValue ) )
				{
					object fkvalNullable = fkValue;
					// Nullable foreign keys are unwrapped to a plain value before the lookup by
					// primary key.
					if ( rd.FkFieldData.Nullable )
						fkvalNullable = NullableHelper.ConvertFromNullableType( fkValue );

					// this object will be in store, if the programmer's domain model is correct
					object refObj = FindByPK( rd.TargetType, fkvalNullable );

					parentPo.SetForeignKeyValue( rd.TargetFieldInfo, refObj );
				}
				else
				{
					if ( !rd.FkFieldData.Nullable )
					{
						throw new DataAccessException(
							"Required relationship does not exist - foreign key is null in object " + 
							obj );
					}

					// just leave it null - good for nullable relationships
				}
			}
		}

		/// <summary>
		/// 1) sets the FK field by looking at RelationshipData to find the 
		/// FieldInfo in obj, and then looking up the value in the child
		/// object to pickup the PK. RelationshipData.TargetFieldInfo maps
		/// to the field in obj.
		/// 2) if the field in obj is null, then we require an exception because
		/// we don't know what to set the FK field to.
		/// </summary>
		/// <param name="obj">Assumed that the FK references are fully populated.</param>
		private void UpdateFKFields( object obj )
		{
			Type objType = obj.GetType( );
			foreach ( ClassMapper.RelationshipData rd in m_mapper.GetRelationshipData( objType ) )
			{
				// The referenced object's primary key is copied into the foreign key field, so the
				// related object must already be saved and hold a real key.
				object childObj = rd.TargetFieldInfo.GetValue( obj );

				if ( childObj != null )
				{
					ClassMapper.FieldData pkfd =
						m_mapper.GetPKFieldData( rd.TargetType );
					object pkVal = pkfd.FieldInfo.GetValue( childObj );
					if ( !IsKeyThePlaceholderValue( pkfd.FieldInfo.FieldType, pkVal ) )
					{
						object pkValNullable = pkVal;
						if ( rd.FkFieldData.Nullable )
							pkValNullable = 
								NullableHelper.ConvertToNullableType( rd.FkFieldData.FieldInfo.FieldType, pkVal );

						rd.FkFieldData.FieldInfo.SetValue( obj, pkValNullable );
					}
					else
					{
						throw new DataAccessException(
							"Relationship cannot be persisted because the foreign key cannot be updated in object " + 
							obj );
					}
				}
				else
				{
					// A null reference on a nullable relationship stores a null foreign key; on a
					// required one it throws.
					if ( rd.FkFieldData.Nullable )
					{
						object pkvalNullable =
							NullableHelper.ConvertToNullableType(
							rd.FkFieldData.FieldInfo.FieldType, DBNull.Value );
						rd.FkFieldData.FieldInfo.SetValue( obj, pkvalNullable );
					}
					else
					{
						throw new DataAccessException(
							"Required relationship does not exist - relationship reference is null in object " + 
							obj );
					}
				}
			}
		}

		public System.Collections.IList FindAll( 
			Type objectType,
			string sortFieldName, bool isSortAscending )
		{
			// naive solution - no usage of reader results iterator construct

			IList objectList = new ArrayList( );

			// m_resolveList is shared instance state, so these finders are not re-entrant on the
			// same manager.
			m_resolveList.Clear( );

			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( objectType );
				using ( IDbCommand cmd = 
							cmdFactory.CreateSelect( 
								m_dbConn, objectType, sortFieldName, isSortAscending ) )
				{
					cmd.Transaction = m_currentTx;

					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData =
							m_mapper.GetPKFieldData( objectType );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						// Demand runs before Assert, so the caller must already hold full
						// reflection permission; the assert then covers the nested lookups in this
						// frame.
						reflPerm.Demand( );
						reflPerm.Assert( );

						while ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( objectType, pk );
							if ( tmp == null )
							{
								// Only newly created objects are queued for resolution; objects
								// already in the unit of work keep their existing links.
								tmp = m_objectFactory.Create( objectType, reader );
								m_unitOfWork.RegisterClean( tmp );
								m_resolveList.Add( tmp );
							}
							objectList.Add( tmp );
						}
						reader.NextResult( );
					}
				}

				// don't resolve until we have finished the previous reader and
				// disposed of the command, to hopefully appease the SQL Server
				// single-connection vs. single-active-view constraint
				// can get "There is already an open DataReader associated with this Command which must be closed first."
				//    exception
				foreach ( object objRef in m_resolveList )
					ResolveRelationships( objRef );
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return objectList;
		}

		public System.Collections.IList FindAllWithFilter( 
			Type objectType, 
			string filterFieldName, object filterFieldValue, 
			string sortFieldName, bool isSortAscending )
		{
			// naive solution - no usage of reader results iterator construct

			IList objectList = new ArrayList( );

			m_resolveList.Clear( );

			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( objectType );
				using ( IDbCommand cmd = 
							cmdFactory.CreateSelect( 
								m_dbConn, objectType, 
								filterFieldName, filterFieldValue, sortFieldName, isSortAscending ) )
				{
					cmd.Transaction = m_currentTx;

					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData =
							m_mapper.GetPKFieldData( objectType );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						while ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( objectType, pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( objectType, reader );
								m_unitOfWork.RegisterClean( tmp );
								m_resolveList.Add( tmp );
							}
							objectList.Add( tmp );
						}
						reader.NextResult( );
					}
				}

				// don't resolve until we have finished the previous reader and
				// disposed of the command, to hopefully appease the SQL Server
				// single-connection vs. single-active-view constraint
				// can get "There is already an open DataReader associated with this Command which must be closed first."
				//    exception
				foreach ( object objRef in m_resolveList )
					ResolveRelationships( objRef );
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return objectList;
		}

		public IItem FindItem( string fullPath )
		{
			bool isFoundInitialized = false;
			IItem itemRet = null;
			Type objectType = typeof( Sony.RaldaVo.MediaMgr.Item );

			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( objectType );
				using ( IDbCommand cmd = 
							cmdFactory.CreateSelect( 
							m_dbConn, objectType, 
							"m_fullPath", fullPath, "m_fullPath", true ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData =
							m_mapper.GetPKFieldData( objectType );

						if ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( objectType, pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( objectType, reader );
								// Properties are loaded only for an item built by this call; an
								// item found in the unit of work is returned as is.
								isFoundInitialized = true;
								m_unitOfWork.RegisterClean( tmp );
							}
							itemRet = (IItem)tmp;
						}
						reader.NextResult( );
					}
				}

				if ( itemRet != null )
				{
					ResolveRelationships( itemRet );
					if ( isFoundInitialized )
					{
						IList tmp = new ArrayList( 1 );
						tmp.Add( itemRet );
						LoadPropertiesForItems( tmp );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return itemRet;
		}

		public IItem FindItem( System.Guid uniqueId )
		{
			bool isFoundInitialized = false;
			IItem itemRet = null;

			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( typeof( Item ) );
				using ( IDbCommand cmd = cmdFactory.CreateItemSelect( m_dbConn, uniqueId ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData( typeof( Item ) );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the real file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						if ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( typeof( Item ), pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( typeof( Item ), reader );
								isFoundInitialized = true;
								m_unitOfWork.RegisterClean( tmp );
							}
							itemRet = (IItem)tmp;
						}
						reader.NextResult( );
					}
				}

				if ( itemRet != null )
				{
					ResolveRelationships( itemRet );
					if ( isFoundInitialized )
					{
						IList tmp = new ArrayList( 1 );
						tmp.Add( itemRet );
						LoadPropertiesForItems( tmp );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return itemRet;
		}

		public IList FindItems( int chunkSize, System.Guid previousUniqueId )
		{
			// naive solution - no usage of reader results iterator construct

			IOrderedSet objectList = 
				new OrderedHashSetDecorator( new ArrayList( ) );

			m_resolveList.Clear( );

			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( typeof( Item ) );
				using ( IDbCommand cmd = 
							cmdFactory.CreateItemSelect( 
							m_dbConn, chunkSize, previousUniqueId,
							"m_isInternalUse", false ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData =
							m_mapper.GetPKFieldData( typeof( Item ) );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						while ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( typeof( Item ), pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( typeof(Item), reader );
								m_unitOfWork.RegisterClean( tmp );
								m_resolveList.Add( tmp );
							}
							objectList.Add( tmp );
						}
						reader.NextResult( );
					}
				}

				// don't resolve until we have finished the previous reader and
				// disposed of the command, to hopefully appease the SQL Server
				// single-connection vs. single-active-view constraint
				// can get "There is already an open DataReader associated with this Command which must be closed first."
				//    exception
				foreach ( object objRef in m_resolveList )
					ResolveRelationships( objRef );

				{
					// Need to get props from within Server, but not to client - latter may
					// not have permissions for ACID
					IList subList = new ArrayList( m_resolveList );
					// Properties are loaded only for items newly created by this call.
					LoadPropertiesForItems( subList );
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return objectList;
		}

		public SerializedObject FindSerializedObject( string typeName, string objectName )
		{
			SerializedObject soRet = null;

			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( typeof( SerializedObject ) );
				using ( IDbCommand cmd =
							cmdFactory.CreateSerializedObjectSelect( m_dbConn, typeName, objectName ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData =
							m_mapper.GetPKFieldData( typeof( SerializedObject ) );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						if ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( typeof(SerializedObject), pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( typeof(SerializedObject), reader );
								m_unitOfWork.RegisterClean( tmp );
							}
							soRet = (SerializedObject)tmp;
						}
						reader.NextResult( );
					}

					if ( soRet != null )
						ResolveRelationships( soRet );
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return soRet;
		}

		public void VerifyObjectVersion( object obj )
		{
			try
			{
				DbCommandFactory cmdFactory = 
					m_dbCommandFactoryMapper.GetCommandFactory( obj.GetType( ) );
				using ( IDbCommand cmd =
							cmdFactory.CreateSelectVersionCheck( m_dbConn, obj.GetType( ), obj ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					int version = (int) cmd.ExecuteScalar( );
					// The version-check query must return exactly 1; any other count is treated as
					// a concurrent edit.
					if ( 1 != version )
						throw new OptimisticLockException( obj );
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public IOrderedSet FindItemsUsingSearchTree( SearchNode treeRoot, IList sortOrder, int maxItems, out IList newItems )
		{
			// naive solution - no usage of reader results iterator construct

			Sony.RaldaVo.Kernel.IOrderedSet objectList = 
				new Sony.RaldaVo.Kernel.OrderedHashSetDecorator( new ArrayList() );

			m_resolveList.Clear( );

			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( typeof( Item ) );
				using ( IDbCommand cmd = cmdFactory.CreateItemSelect( m_dbConn, treeRoot, sortOrder, maxItems ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData( typeof( Item ) );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...

						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						while ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( typeof( Item ), pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( typeof(Item), reader );
								m_unitOfWork.RegisterClean( tmp );
								m_resolveList.Add( tmp );
							}
							objectList.Add( tmp );
						}
						reader.NextResult( );
					}
				}

				// don't resolve until we have finished the previous reader and
				// disposed of the command, to hopefully appease the SQL Server
				// single-connection vs. single-active-view constraint
				// can get "There is already an open DataReader associated with this Command which must be closed first."
				//    exception
				foreach ( object objRef in m_resolveList )
					ResolveRelationships( objRef );

				// Need to get props from within Server, but not to client - latter may
				// not have permissions for ACID
				newItems = new ArrayList( m_resolveList );
				LoadPropertiesForItems( newItems );
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return objectList;
		}

		private void LoadPropertiesForItems( IList itemList )
		{
			if ( itemList.Count > 0 )
			{
				System.Collections.ICollection tmpList = FindPropertiesForItems( itemList );
				foreach ( Property prop in tmpList )
				{
					// hook up item->property unless the item already holds it
					Property tmp = prop.Item.GetProperty( prop.PropertyType );
					if ( tmp == null )
						prop.Item.AddProperty( prop );

					// specialized conversion code

					if ( prop.PropertyType.ValueType == ValueType.Enum )
					{
						PropertyTypeEnum ptEnum = prop.PropertyType.PropertyTypeEnum;
						if ( PropertyTypeEnum.ACID_Type == ptEnum )
						{
							// ACID_Type values arrive as raw numbers and are converted to the
							// ACIDType enum.
							prop.Value = Enum.ToObject( typeof( ACIDType ), prop.Value );
						}
					}
				}
			}
		}

		public object GetIdentity( object obj )
		{
			System.Reflection.FieldInfo pkFieldInfo =
				m_mapper.GetPKFieldData( obj.GetType( ) ).FieldInfo;
			PersistentObject po = (PersistentObject)obj;
			return po.GetDbIdentity( pkFieldInfo );
		}

		/// <summary>
		/// Version-bumps the item related to a modified property, at most once
		/// per transaction.
		/// </summary>
		/// <param name="obj"></param>
		private void VersionBumpRelatedObjectsAsNecessary( object obj )
		{
			// when we modify a file property, we want to version-bump the Version
			// field of the related item

			if ( obj is Property )
			{
				Property prop = (Property)obj;
				// The dictionary is keyed by the item, so several property writes to one item in a
				// transaction cause a single version bump; it is cleared only when the outermost
				// transaction ends.
				if ( m_versionBumpedItemsInCurrentTx[ prop.Item ] == null )
				{
					VersionBump( prop.Item );
					m_versionBumpedItemsInCurrentTx[ prop.Item ] = prop.Item;
				}
			}
		}

		private void VersionBump( object obj )
		{
			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( obj.GetType( ) );
				using ( IDbCommand cmd = cmdFactory.CreateVersionBumpUpdate( m_dbConn, obj.GetType( ), obj ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					int nrows = cmd.ExecuteNonQuery( );
					if ( 1 != nrows )
					{
						if ( m_mapper.GetVersionFieldData( obj.GetType( ) ) != null )
							throw new OptimisticLockException( obj );
						else
							throw new DataAccessException( "Version bump update statement failed for object " + obj.ToString( ) );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public void Insert( object obj )
		{
			UpdateFKFields( obj );
			// The related item is version-bumped before the property row is written, inside the
			// same transaction.
			VersionBumpRelatedObjectsAsNecessary( obj );
			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( obj.GetType( ) );
				using ( IDbCommand cmd = cmdFactory.CreateInsert( m_dbConn, obj.GetType( ), obj ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					// The insert command returns the new identity as a scalar; null means no row
					// was inserted.
					object identityObj = cmd.ExecuteScalar( );
					if ( identityObj != null )
					{
						ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData( obj.GetType( ) );
						// The generated key is written back into the object before registering it,
						// so the unit of work can key it by identity.
						pkFieldData.FieldInfo.SetValue( obj, identityObj );
						m_unitOfWork.RegisterClean( obj );
					}
					else
						throw new DataAccessException( "Insert statement failed for object " + obj.ToString( ) );
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public void Update( object obj )
		{
			UpdateFKFields( obj );
			VersionBumpRelatedObjectsAsNecessary( obj );
			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( obj.GetType( ) );
				using ( IDbCommand cmd = cmdFactory.CreateUpdate( m_dbConn, obj.GetType( ), obj ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					// Exactly one affected row is success; zero rows on a versioned type means the
					// stored version no longer matched.
					int resp = cmd.ExecuteNonQuery( );
					if ( 1 == resp )
						m_unitOfWork.RegisterClean( obj );
					else
					{
						if ( m_mapper.GetVersionFieldData( obj.GetType( ) ) != null )
							throw new OptimisticLockException( obj );
						else
							throw new DataAccessException( "Update statement failed for object " + obj.ToString( ) );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public void Delete( object deadObject )
		{
			// Deletes of properties also bump the owning item's version, same as inserts and
			// updates.
			VersionBumpRelatedObjectsAsNecessary( deadObject );
			try
			{
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( deadObject.GetType( ) );
				using ( IDbCommand cmd = cmdFactory.CreateDelete( m_dbConn, deadObject.GetType( ), deadObject ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					int resp = cmd.ExecuteNonQuery( );

					// performance hack: flooding tx log with delete item specific props -
					// because there is no trigger cascade
					if ( 1 == resp ||
						deadObject.GetType().Equals( typeof( Item ) ) && resp > 0 ||
						deadObject.GetType().Equals( typeof( Product ) ) && resp > 0 )
						m_unitOfWork.RemoveIfPresent( deadObject );
					else
					{
						if ( m_mapper.GetVersionFieldData( deadObject.GetType( ) ) != null )
							throw new OptimisticLockException( deadObject );
						else
							throw new DataAccessException( "Delete statement failed for object " + deadObject.ToString( ) );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public void BulkRelationDelete( params RelationType[] relationTypes )
		{
			try
			{
				if ( relationTypes.Length > 0 )
				{
					DbCommandFactory cmdFactory = 
						m_dbCommandFactoryMapper.GetCommandFactory( typeof( Relation ) );
					using ( IDbCommand cmd = 
								cmdFactory.CreateBulkDelete( m_dbConn, typeof( Relation ) ) )
					{
						// loop - OR is not inclusive when doing a filter for 
						// multiple relations...
						foreach ( RelationType relType in relationTypes )
						{
							cmdFactory.AddFieldFilter( cmd, typeof( Relation ),
								"m_relationType", relType, DbCommandFactory.SqlConjunctionType.OR );
						}

						cmd.Transaction = m_currentTx;

						if ( m_log.IsInfoEnabled )
							m_log.Info( DbCmdLogger.Log( cmd ) );

						cmd.ExecuteNonQuery( );
					}
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public System.Collections.ICollection FindPropertiesForItem( IItem item )
		{
			// naive solution - no usage of reader results iterator construct

			Type propType = typeof( Property );
			IList objectList = new ArrayList( );

			m_resolveList.Clear( );

			try
			{
				DbCommandFactory cmdFactory =
					m_dbCommandFactoryMapper.GetCommandFactory( typeof( Property ) );
				using ( IDbCommand cmd = 
							cmdFactory.CreateSelectWithRelationshipFilter( 
								m_dbConn, typeof( Property ), "m_item", item ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					using ( IDataReader reader = cmd.ExecuteReader( ) )
					{
						ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData( propType );

						// hack:  the objectFactory Create calls FindByPK for relationship
						// resolution from the file log item, however, UnitOfWork.LookUp
						// asserts reflection permission, and we don't want the demand for
						// the permission to happen, so we will go ahead and assert here...
						System.Security.Permissions.ReflectionPermission reflPerm = 
							new System.Security.Permissions.ReflectionPermission(
							System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
						reflPerm.Demand( );
						reflPerm.Assert( );

						while ( reader.Read( ) )
						{
							object pk = reader[ pkFieldData.DbColumnName ];
							object tmp = m_unitOfWork.Lookup( propType, pk );
							if ( tmp == null )
							{
								tmp = m_objectFactory.Create( propType, reader );
								m_unitOfWork.RegisterClean( tmp );
								m_resolveList.Add( tmp );
							}
							objectList.Add( tmp );
						}
						reader.NextResult( );
					}
				}

				// don't resolve until we have finished the previous reader and
				// disposed of the command, to hopefully appease the SQL Server
				// single-connection vs. single-active-view constraint
				// can get "There is already an open DataReader associated with this Command which must be closed first."
				//    exception
				foreach ( object objRef in m_resolveList )
					ResolveRelationships( objRef );
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
			return objectList;
		}

		public System.Collections.ICollection FindPropertiesForItems( IList items )
		{
			Type propType = typeof( Property );
			// Capacity assumes about 40 properties per item; it is only a sizing hint and has no
			// effect on the result.
			IList allProps = new ArrayList( items.Count * 40 );
			if ( items.Count > 0 )
			{
				try
				{
					System.Security.Permissions.ReflectionPermission reflPerm = 
						new System.Security.Permissions.ReflectionPermission(
						System.Security.Permissions.ReflectionPermissionFlag.AllFlags );
					reflPerm.Demand( );
					reflPerm.Assert( );

					// break up the query for the range(from, to] following its logic:
					//   from := 0
					//   to := min(listSize - from, CHUNK_SIZE)
					//   query for properties for items in range (from, to]
					//   from += to
					//   to := min(listSize - from, CHUNK_SIZE)
					//   if to is 0 then done
					// we expect the query to do something semantically equivalent
					// to an SQL query: where ? <= parentObject < ?

					const int CHUNK_SIZE = 10000;

					// Chunks of at most 10000 items per query: 25000 items give windows 0-9999,
					// 10000-19999 and 20000-24999; rowCount becomes 0 only when currPosition
					// reaches items.Count, which ends the loop.
					for ( int currPosition = 0, rowCount = Math.Min( items.Count - currPosition, CHUNK_SIZE );
						  currPosition < items.Count; )
					{
						// m_resolveList is cleared per chunk, so each pass resolves only the
						// properties created by that chunk's reader.
						m_resolveList.Clear( );

						DbCommandFactory cmdFactory =
							m_dbCommandFactoryMapper.GetCommandFactory( typeof( Property ) );
						using ( IDbCommand cmd = 
									cmdFactory.CreateSelectWithRelationshipFilterList( 
										m_dbConn, typeof( Property ), "m_item", items, currPosition, rowCount ) )
						{
							cmd.Transaction = m_currentTx;

							if ( m_log.IsInfoEnabled )
							{
								m_log.Info( "Loading item props for chunk " + currPosition + " to " + ( currPosition + rowCount - 1 ) );
								m_log.Info( DbCmdLogger.Log( cmd ) );
							}

							using ( IDataReader reader = cmd.ExecuteReader( ) )
							{
								ClassMapper.FieldData pkFieldData = m_mapper.GetPKFieldData( propType );

								while ( reader.Read( ) )
								{
									object pk = reader[ pkFieldData.DbColumnName ];
									object tmp = m_unitOfWork.Lookup( propType, pk );
									if ( tmp == null )
									{
										tmp = m_objectFactory.Create( propType, reader );
										m_unitOfWork.RegisterClean( tmp );
										m_resolveList.Add( tmp );
									}
									allProps.Add( tmp );
								}
								reader.NextResult( );
							}
						}

						// Resolution runs after the reader and command are disposed, because it
						// issues further queries on the same connection.
						foreach ( object objRef in m_resolveList )
							ResolveRelationships( objRef );

						currPosition += rowCount;
						rowCount = Math.Min( items.Count - currPosition, CHUNK_SIZE );
					}
				}
				catch ( System.Data.SqlClient.SqlException se )
				{
					throw ConvertException( se );
				}
			}
			return allProps;
		}

		public int GetTotalItemCount( )
		{
			try
			{
				// The count query uses the Property command factory but counts Item rows that are
				// not marked internal.
				DbCommandFactory cmdFactory = m_dbCommandFactoryMapper.GetCommandFactory( typeof( Property ) );
				using ( IDbCommand cmd = cmdFactory.CreateSelectCount( m_dbConn, typeof( Item ),
					"m_isInternalUse", false ) )
				{
					cmd.Transaction = m_currentTx;
						
					if ( m_log.IsInfoEnabled )
						m_log.Info( DbCmdLogger.Log( cmd ) );

					object returnValObj = cmd.ExecuteScalar( );

					if ( returnValObj == null )
						throw new DataAccessException( "Could not get total item count - null returned." );

					// The cast assumes the scalar is an int; a different numeric type would throw.
					int returnVal = (int)returnValObj;
					return returnVal;
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		#endregion

		#region IDataAccessException interface

		/// <summary>
		/// Translate specific SQL Server SqlExceptions into generic DataAccessManager
		/// exceptions.
		/// </summary>
		/// <param name="se">SqlServer ADO.Net initiated exception.</param>
		/// <returns></returns>
		private DataAccessException ConvertException(System.Exception se)
		{
			// Every path ends in a throw, so callers' "throw ConvertException" never actually
			// reaches their own throw.
			if ( se is SqlException )
				se = AdoHelper.GetInstance().ConvertException( se as SqlException );

			if ( se is SqlTxDeadlockVictimException )
				throw new TxDeadlockVictimException( "DataAccessMgr rolledback tx to resolve deadlock.", se );

			if ( se is SqlUniquenessException )
				throw new DataUniquenessException( "DataAccessMgr reporting a uniqueness violation.", se );

			if ( se is SqlOptimisticLockException )
				throw new OptimisticLockException( "DataAccessMgr reporting an optimistic lock violation due to concurrency.", se );

			throw new DataAccessException( "Converted", se );
		}

		public void Dispose( )
		{
			// Dispose closes the connection and can be called more than once; the second call does
			// nothing further.
			m_isDisposed = true;

			if ( m_dbConn != null )
			{
				m_dbConn.Close( );
				m_dbConn = null;
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		void ThrowIfDisposedAlready( )
		{
			if ( m_isDisposed )
			{
				string msg = 
					ResourceFactory.UT( "SqlDataAccessMgr already disposed - someone is using a stale reference!" );
				throw new MediaMgrException( msg );
			}
		}

		#endregion

		#region ITxMgr providers

		//############################################################
		// Tx Services
		// We need to manage the transaction ourselves when there are multiple
		// reader connection issues so that we can perform relationship resolution
		// after processing each result set

		public int CompareDateTime( DateTime t1, DateTime t2 )
		{
			TimeSpan span = t1 - t2;
			// Times within 667 ms of each other count as equal; for example t1 - t2 = -500 ms
			// returns 0, and -700 ms returns -1.
			if ( Math.Abs( span.TotalMilliseconds ) <= 667.0 )
				return 0;
			else if ( span.TotalMilliseconds < 0 )
				return -1;
			else
				return 1;
		}

		public void BeginTransactionAsNeeded( )
		{
			// A second call while a transaction is open only raises the nesting count; every Begin
			// must be matched by one Commit or Rollback.
			if ( m_currentTx == null )
			{
				try
				{
					// Serializable isolation is used for every transaction this manager opens.
					m_currentTx = m_dbConn.BeginTransaction( IsolationLevel.Serializable );
					++m_txBeginCount;
				}
				catch ( System.InvalidOperationException ioe )
				{
					throw ConvertException( ioe );
				}
				catch ( System.Data.SqlClient.SqlException se )
				{
					throw ConvertException( se );
				}
			}
			else
			{
				++m_txBeginCount;
			}
		}

		public void RequireNewTransaction( ) // nested operation that must have its own tx always, e.g., tx resolvers
		{
			// Unlike BeginTransactionAsNeeded this refuses to join an open transaction and throws
			// instead.
			if ( m_currentTx != null )
			{
				string msg = "Cannot start a new transaction because previous one was left dangling!";
				m_log.Error( msg );
				throw new DataAccessException( msg );
			}

			try
			{
				m_currentTx = m_dbConn.BeginTransaction( IsolationLevel.Serializable );
				++m_txBeginCount;
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				throw ConvertException( se );
			}
		}

		public void CommitTransaction( )
		{
			if ( m_currentTx == null || m_txBeginCount <= 0 )
			{
				string msg = "Cannot commit a transaction because we have no record of beginning one.";
				m_log.Error( msg );
				throw new DataAccessException( msg );
			}

			if ( m_currentTxRollbackOnly )
			{
				string msg = "Cannot commit a transaction because a nested transaction has set the rollback only flag.";
				m_log.Error( msg );
				throw new DataAccessException( msg );
			}

			try
			{
				// Only the outermost commit (count 1) reaches the database; inner commits just
				// decrement the nesting count.
				if ( m_txBeginCount == 1 )
				{
					try
					{
						m_currentTx.Commit( );
					}
					finally
					{
						// cleanup, despite success or failure
						m_txBeginCount = 0;
						m_currentTx = null;
						m_currentTxRollbackOnly = false;
						m_versionBumpedItemsInCurrentTx.Clear( );
					}
				}
				else
				{
					--m_txBeginCount;
				}
			}
			catch ( System.InvalidOperationException ioe )
			{
				throw ConvertException( ioe );
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				// A commit the server refuses (e.g. 3902 after it already rolled the transaction
				// back) saved nothing, so it is reported to the caller.
				throw ConvertException( se );
			}
		}

		public void RollbackTransaction( )
		{
			if ( m_currentTx == null || m_txBeginCount <= 0 )
			{
				string msg = "Cannot rollback a transaction because we have no record of beginning one.";
				m_log.Error( msg );
				throw new DataAccessException( msg );
			}

			try
			{
				if ( m_txBeginCount == 1 )
				{
					try
					{
						try
						{
							m_currentTx.Rollback( );
						}
						catch ( System.InvalidOperationException )
						{
							// This exception type is thrown when the parent transaction has already been completed, 
							// either by being committed or rolled back.
						}
					}
					finally
					{
						// cleanup, despite success or failure
						m_txBeginCount = 0;
						m_currentTx = null;
						m_currentTxRollbackOnly = false;
						m_versionBumpedItemsInCurrentTx.Clear( );
					}
				}
				else
				{
					// A nested rollback cannot undo work on its own, so it marks the shared
					// transaction rollback-only; any later CommitTransaction then throws, and the
					// outer caller must roll back.
					m_currentTxRollbackOnly = true;
					--m_txBeginCount;
				}
			}
			catch ( System.Data.SqlClient.SqlException se )
			{
				// ignore the following:
				// The transaction has already been implicitly or explicitly aborted by
				// the client.
				if ( se.Class != 16 || se.Number != 3903 )
					throw ConvertException( se );
			}
		}

		#endregion

		#region private section

		private const int PK_PLACEHOLDER_INT = 0;

		private bool m_isDisposed;
		private IDbConnection m_dbConn;
		private UnitOfWork m_unitOfWork;
		private DbObjectFactory m_objectFactory;
		private ClassMapper m_mapper;
		private DbCommandFactoryMapper m_dbCommandFactoryMapper;

		private IDbTransaction m_currentTx = null;
		private bool m_currentTxRollbackOnly = false;
		private int m_txBeginCount = 0;
		private IList m_resolveList;
		private System.Collections.IDictionary m_versionBumpedItemsInCurrentTx = new Hashtable( );
		private uint m_ownerThreadId;
		private ILog m_log;

		#endregion
	}
}
