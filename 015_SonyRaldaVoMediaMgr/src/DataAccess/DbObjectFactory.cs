using System;
using System.Data;
using System.Reflection;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// Builds persistent objects from the current row of a reader. Every mapped class loads
	/// itself through its public constructor taking an IDataReader.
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

			try
			{
				return ci.Invoke( new object[] { reader } );
			}
			catch ( TargetInvocationException tie )
			{
				throw new DataAccessException( "Could not load " + objectType.FullName + " from the database.", tie.InnerException );
			}
		}
	}
}
