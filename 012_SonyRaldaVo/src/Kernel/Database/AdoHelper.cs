/*
 * Turns SQL Server failures into typed exceptions that derive from GenericSqlException, maps
 * DbType values to SqlDbType, checks whether a database exists, and formats commands for logging.
 * One shared AdoHelper holds a table keyed first by severity class and then by error number. Its
 * constructor fills this table, and AddExceptionMapping can add more entries at any time.
 * ConvertException reads the table to choose which exception type to build. DoesDatabaseExist
 * relies on that result to tell a missing database apart from other errors.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Data.SqlClient;

namespace Sony.RaldaVo.Kernel.Database
{
    /// <summary>
    /// This project uses sql 2000 error codes, not 2005, but the concept
    /// should work the same.
    /// </summary>
    /// 
	public class AdoHelper
	{
		// Singleton
		//
		static AdoHelper singleton;
		private static readonly object padlock = new object();

		public static AdoHelper GetInstance()
		{
			// The lock is taken on every call, not only on the first one, so no two threads can
			// each construct an instance.
			lock (padlock)
			{
				if (singleton == null)
				{
					singleton = new AdoHelper();
				}

				return (singleton);
			}
		}

		/// <summary>
		/// There is one slot for each possible byte severity class (0 to 255), so indexing by a
		/// severity value can never go out of range. A slot stays null until a mapping for that
		/// class is added.
		/// </summary>
		IDictionary [] m_numberToExceptionTypeMaps = new IDictionary [256];

        private AdoHelper()
        {
            // Severity 11 (0x0B) - Specified database object not found.
            // Severity 16 (0x10) - Missing parameter or invalid parameter specified.
            // Severity 20 (0x14) - Fatal error in process.

            AddExceptionMapping(11/*0x0B*/,     4060, typeof(SqlDbServerLoginException));
            // A lookup succeeds only when both the severity and the number match. Error 911 raised
            // at any class other than 16 falls back to GenericSqlException. DoesDatabaseExist
            // depends on this entry.
            AddExceptionMapping(16/*0x10*/,      911, typeof(SqlNonExistantDatabaseException));
            AddExceptionMapping(20/*0x14*/,        6, typeof(SqlNonExistantDbServerException));
            AddExceptionMapping(20/*0x14*/,       11, typeof(SqlNetworkException)); // Requires server configuration change.

            AddExceptionMapping(13/*0x0D*/,     1205, typeof(SqlTxDeadlockVictimException));
            
            // Run-time Errors - Category 3 - Server Resource problems.
            AddExceptionMapping(16/*0x10*/,     3202, typeof(SqlDiskSpaceException));
            // Several error numbers may share one exception type, because each number is a
            // separate key.
            AddExceptionMapping(16/*0x10*/,     3257, typeof(SqlDiskSpaceException));
            AddExceptionMapping(16/*0x10*/,     5149, typeof(SqlDiskSpaceException));
        }

        /// <summary>
        /// Convert a DbType to the SQL Server type representation.
        /// </summary>
        /// <param name="t">DbType - t</param>
        /// <returns>SqlDbType - corresponding SQL Server type representation.</returns>
        /// 
        public static SqlDbType ConvertToSqlDbType(DbType t)
        {
            // Only the listed DbType values are supported. Any other value, such as DbType.Decimal
            // or DbType.Int16, reaches the default branch and throws.
            switch (t)
            {
                case DbType.AnsiString: return SqlDbType.VarChar;
                case DbType.AnsiStringFixedLength: return SqlDbType.Char;

                case DbType.Binary: return SqlDbType.Binary;
                case DbType.Guid: return SqlDbType.UniqueIdentifier;
                case DbType.Boolean: return SqlDbType.Bit;
                case DbType.Byte: return SqlDbType.TinyInt;

                case DbType.DateTime: return SqlDbType.DateTime;
                case DbType.Double: return SqlDbType.Float;
                case DbType.Int32: return SqlDbType.Int;
                case DbType.Int64: return SqlDbType.BigInt;
                case DbType.String: return SqlDbType.NVarChar;
                case DbType.Object: return SqlDbType.Image;
                default: throw new Exception("Unsupported System.Data.DbType " + t);
            }
        }
        
        /// <summary>
        /// Tell the AdoHelper how to convert a specific SqlException into a specific System.ApplicationException subclass.
        /// </summary>
        /// <param name="severityClass">byte - severityClass - SQL Server Severity Class. Valid values are range from 0 to 255.</param>
        /// <param name="number">int - number - SQL Server Error number. Valid values are range from 0 to 32767.</param>
        /// <param name="exceptionType">Type - exceptionType - the type of the exception with which you want to provide mapping.</param>
        /// 
        public void AddExceptionMapping(byte severityClass, int number, Type exceptionType)
        {
            // Run time checks to ensure that type-safety that we can't obtain at compile time.
            //
            lock (m_numberToExceptionTypeMaps)
            {
                if (!exceptionType.IsClass)
                {
                    throw new ArgumentException("Can only map SqlExceptions to a class.");
                }

                Type t = exceptionType;

                // This walks the base-type chain up to GenericSqlException. That type itself is
                // accepted, because the loop stops on it at once.
                while (t != null && !t.Equals(typeof(GenericSqlException)))
                {
                    t = t.BaseType;
                }

                if (null == t)
                {
                    throw new ArgumentException("Can only map SqlExceptions to a class derived from GenericSqlException.");
                }

                if (m_numberToExceptionTypeMaps[severityClass] == null)
                {
                    // The inner dictionary is created lazily, the first time a severity class
                    // receives a mapping.
                    m_numberToExceptionTypeMaps[severityClass] = new HybridDictionary(1);
                }

                Type mappedExceptionClass = (Type) m_numberToExceptionTypeMaps[severityClass][number];

                if (null == mappedExceptionClass)
                {
                    m_numberToExceptionTypeMaps[severityClass].Add(number, exceptionType);
                }
                else
                {
                    // Registering the same pair with the same type again does nothing. Registering
                    // it with a different type throws, so the first mapping is never silently
                    // replaced.
                    if (!mappedExceptionClass.Equals(exceptionType))
                    {
                        throw new ArgumentException("Conflicting SqlException mappings for class " + severityClass + " number " + number + ".");
                    }
                }
            }
        }

        public GenericSqlException ConvertException(SqlException se)
        {
            Type resultType;

            lock (m_numberToExceptionTypeMaps)
            {
                resultType = null;

                // Only the first error in the collection decides the result. Any later errors in
                // the same exception are not used for the lookup.
                IDictionary innerSevClass = m_numberToExceptionTypeMaps[se.Errors[0].Class];

                if (innerSevClass != null)
                {
                    resultType = (Type)innerSevClass[se.Errors[0].Number];
                }

                if (null == resultType)
                {
                    // An unmapped class and number pair still produces a GenericSqlException, so
                    // callers always get a non-null result.
                    resultType = typeof(GenericSqlException);
                }

                // Create the type using the ResultType(string msg, SqlException se) constructor.
                //
                return (GenericSqlException)Activator.CreateInstance(resultType, new object[] { se.Message, se });
            }
        }

        public bool DoesDatabaseExist(string connectionStr, string databaseName)
        {
            try
            {
                // The check is case-insensitive and matches "database" anywhere in the string,
                // including inside values.
                int dbKwd = connectionStr.ToLower().IndexOf("database");

                if (dbKwd != -1)
                {
                    throw new GenericSqlException("Connection string for DoesDatabaseExit cannot contain database argument.");
                }

                using (SqlConnection sqlConn = new SqlConnection(connectionStr))
                {
                    sqlConn.Open();

                    try
                    {
                        // The connection opens without naming a database, so switching to the
                        // named one tests whether it exists. A SqlException that maps to
                        // SqlNonExistantDatabaseException means "no".
                        sqlConn.ChangeDatabase(databaseName);
                        return (true);
                    }
                    catch (SqlException e)
                    {
                        GenericSqlException ge = ConvertException(e);

                        if (ge is SqlNonExistantDatabaseException)
                        {
                            return (false);
                        }

                        // Any other failure is rethrown as its converted type. It leaves through
                        // the using block, so the connection is still disposed.
                        throw ge;
                    }
                }
            }
            catch (SqlException e)
            {
                // This catches SqlExceptions thrown by Open and by ChangeDatabase, and rethrows
                // them converted. Converted exceptions thrown from inside the block are not
                // SqlExceptions, so they pass through this handler unchanged.
                throw ConvertException(e);
            }
        }
    }

    public class DbCmdLogger
    {
        public static string Log(IDbCommand cmd)
        {
            if (cmd.CommandText != null)
            {
                // The builder starts with 1024 characters of room beyond the text. This is only a
                // capacity hint, and longer output still grows the builder.
                System.Text.StringBuilder sb = new System.Text.StringBuilder(cmd.CommandText.Length + 1024);

                sb.Append(cmd.CommandText);

                if (cmd.Parameters != null && cmd.Parameters.Count > 0)
                {
                    sb.Append(" | ");

                    foreach (IDataParameter param in cmd.Parameters)
                    {
                        if (param.ParameterName != null)
                        {
                            sb.Append(param.ParameterName);
                        }
                        else
                        {
                            sb.Append("Null Parameter Name");
                        }

                        sb.Append("=");

                        if (param.Value != null)
                        {
                            // A DBNull value prints as an empty string here, not as "null".
                            sb.Append(param.Value.ToString());
                        }
                        else
                        {
                            sb.Append("null");
                        }

                        sb.Append(",");
                    }

                    // Removes the comma after the last parameter. This is reached only when at
                    // least one parameter exists, so there is always a comma to drop.
                    sb.Length = sb.Length - 1;
                }

                sb.Append(" | CommandTimeout=");
                sb.Append(cmd.CommandTimeout);
                sb.Append(" seconds");

                return (sb.ToString());
            }
            else
            {
                // A null CommandText returns this marker string, and the parameters and timeout
                // are not logged.
                return ("IDbCommand.CommandText was null!");
            }
        }

    }
}
