using System;
using System.Data;
using System.Reflection;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	using ValueType = Sony.RaldaVo.MediaMgr.ValueType;

	/// <summary>
	/// Builds persistent objects from the current row of a reader. Every mapped class loads
	/// itself through its public constructor taking an IDataReader. A Property row also carries
	/// its value in the value column of its type (valueString, valueBool...), named by the
	/// valueType column that PropertyDbCommandFactory's selects join in; tags have no value.
	/// </summary>
	public class DbObjectFactory
	{
		private ClassMapper m_mapper;

		public DbObjectFactory( ClassMapper mapper )
		{
			m_mapper = mapper;
		}

		/// <summary>
		/// Creates an object of the mapped type from the row the reader points at.
		/// </summary>
		public object Create( Type objectType, IDataReader reader )
		{
			if ( m_mapper.GetTableName( objectType ) == null )
				throw new DataAccessException( "Class " + objectType.FullName + " is not mapped." );

			ConstructorInfo ci = objectType.GetConstructor( new Type[] { typeof( IDataReader ) } );
			if ( ci == null )
				throw new DataAccessException( "Class " + objectType.FullName + " has no IDataReader constructor." );

			object obj;
			try
			{
				obj = ci.Invoke( new object[] { reader } );
			}
			catch ( TargetInvocationException tie )
			{
				throw new DataAccessException( "Could not load " + objectType.FullName + " from the database.", tie.InnerException );
			}

			Property prop = obj as Property;
			if ( prop != null && HasColumn( reader, "valueType" ) )
			{
				ValueType vt = ( ValueType )Convert.ToInt32( reader[ "valueType" ] );
				if ( vt != ValueType.Tag )
				{
					object val = reader[ PropertyDbCommandFactory.GetPropertyColumnNameForValueType( vt ) ];
					prop.Value = ( val is DBNull ) ? null : val;
				}
			}
			return obj;
		}

		private static bool HasColumn( IDataReader reader, string name )
		{
			for ( int i = 0; i < reader.FieldCount; i++ )
			{
				if ( String.Compare( reader.GetName( i ), name, true ) == 0 )
					return true;
			}
			return false;
		}
	}
}
