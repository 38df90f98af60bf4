using System;
using System.Data;
using System.Collections;

using log4net;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.Kernel.Database;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// Provides connection pool for the given tie-timeout
	/// </summary>
	public class SqlConnectionFactory : IDisposable
	{
		/// <summary>
		/// Is the SqlConnectionFactory disposed 
		/// </summary>
		private bool m_isDisposed = false;
		/// <summary>
		/// Pool objects
		/// </summary>
		private IDictionary m_pools;
		/// <summary>
		/// Connection timeout in seconds
		/// </summary>
		private int m_connectTimeoutInSeconds;
		/// <summary>
		/// Command timeout in seconds
		/// </summary>
		private int m_commandTimeoutInSeconds;
		/// <summary>
		/// logger instance
		/// </summary>
		private ILog m_log;

		/// <summary>
		/// Creates an instance of the connection factory
		/// </summary>
		public SqlConnectionFactory(int connectTimeoutInSeconds, int commandTimeoutInSeconds)     
		{
			m_log = LogManager.GetLogger(GetType());
			m_isDisposed = false;
			m_connectTimeoutInSeconds = connectTimeoutInSeconds;
			m_commandTimeoutInSeconds = commandTimeoutInSeconds;

			bool success = false;
			try
			{
				// Pools are keyed by full connection string, so each server, instance and timeout
				// combination gets its own pool.
				m_pools = new Hashtable();
				success = true;
			}
			finally
			{
				if (!success)
					this.Dispose();
			}
		}


		/// <summary>
		/// Dispose all connection pools managed this connection factory.
		/// </summary>
		public void Dispose()
		{
			// Dispose takes the same lock as CreateConnection and FlushPools, and a second call
			// does nothing.
			lock(this)
			{
				// Do nothing if the object is already disposed
				if (!m_isDisposed)                    
				{
					if (m_pools!=null)
					{
						foreach (IDbConnectionPool connectionPool in m_pools.Values)
						{
							connectionPool.Dispose();
						}
						m_pools = null;
					}
					
					m_isDisposed = true;
				}
			}
		}

		/// <summary>
		/// Gete a specific connection pool based on supplied connect string 
		/// </summary>
		/// <param name="connectionString">the connection string the pool serves</param>
		/// <returns>the connection pool</returns>
		private IDbConnectionPool GetPool(string connectionString)
		{
			IDbConnectionPool connectionPool = (IDbConnectionPool)m_pools[connectionString];
			if (connectionPool==null)
			{
				// The arguments 2 and 5 * 60 are passed to the pool together with the command
				// timeout; the pool is created on first use of a connection string.
				connectionPool = new SqlClientConnectionPool(2, 5 * 60, connectionString, m_commandTimeoutInSeconds);
				m_pools[connectionString] = connectionPool;
			}
			return connectionPool;
		}


		/// <summary>
		/// Connections are pooled by this factory, so ADO.NET's own pooling is switched off in the
		/// string.
		/// </summary>
		private static string UNPOOLED_CONNECTION_OPTION = ";Pooling=false";

		/// <summary>
		/// Create a new connection from connection-pool based on the supplied connect string.
		/// </summary>
		/// <param name="serverHostName">machine name where the sql server is running</param>
		/// <param name="serverInstanceName">Instance name of SQL Server</param>
		/// <returns>a connection for transaction</returns>
		public IDbConnection CreateConnection(
			string serverHostName,
			string serverInstanceName)
		{
			lock(this)
			{
				ThrowIfDisposedAlready();

				string connectTimeoutString = m_connectTimeoutInSeconds.ToString();
				// Integrated Security means no password appears in the string, so logging it below
				// exposes only the server name and settings.
				string connectionString = 
					"Application Name=MediaMgr;" +
					(Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER") ?? ("Network Library=dbmslpcn;" +
					"Server=" + serverHostName + "\\" + serverInstanceName + ";" +					
					"Integrated Security=true")) + ";" + 
					"Connect Timeout=" + connectTimeoutString;

				connectionString += UNPOOLED_CONNECTION_OPTION;

				IDbConnection connection = GetPool(connectionString).GetConnection();

				bool success = false;
				try
				{
					if (m_log.IsInfoEnabled)
					{
						m_log.Info("Database connection string: " + connectionString);
					}

					// If Open throws, the connection is disposed in the finally block before the
					// exception reaches the caller.
					connection.Open();
					success = true;
					return connection;
				}
				finally
				{
					if (!success)
					{
						connection.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Create a new connection from connection-pool based on the supplied connect string.
		/// </summary>
		/// <param name="lib">Pertinant library info</param>
		/// <returns>a connection for transaction</returns>
		public IDbConnection CreateConnection(
			MediaLibrary lib)
		{
			lock(this)
			{
				ThrowIfDisposedAlready();

				string connectTimeoutString = m_connectTimeoutInSeconds.ToString();
				string connectionString = 
					"Application Name=MediaMgr;" +
					(Environment.GetEnvironmentVariable("MEDIAMGR_SQLSERVER") ?? ("Network Library=dbmslpcn;" +
					"Server=" + lib.ServerHostName + "\\" + lib.ServerInstanceName + ";"  +
					"Integrated Security=true")) + ";" + 
					"Connect Timeout=" + connectTimeoutString;

				connectionString += UNPOOLED_CONNECTION_OPTION;

				IDbConnection connection = GetPool(connectionString).GetConnection();

				if (m_log.IsInfoEnabled)
				{
					m_log.Info("Database connection string: " + connectionString);
					m_log.Info("Database name: " + lib.Name);
				}

				bool success = false;
				try
				{
					connection.Open();
					success = true;
				}
				finally
				{
					if (!success)
					{
						connection.Dispose();
					}
				}

				return connection;
			}
		}

		/// <summary>
		/// Flush all pools, i.e. remove all pooled connections
		/// This is useful when SQL Server configuration (along with connection settings) changes
		/// </summary>      
		public void FlushPools()
		{
			lock(this)
			{
				// Throws after Dispose, because m_pools is then null.
				ThrowIfDisposedAlready();

				foreach (IDbConnectionPool pool in m_pools.Values)
				{
					pool.Flush();
				}
			}     
		}

		/// <summary>
		/// Throws exception if this object is already disposed
		/// </summary>
		private void ThrowIfDisposedAlready()
		{
			if (m_isDisposed)
			{
				string msg = ResourceFactory.UT("SqlConnectionFactory already disposed!");
				throw new MediaMgrException(msg);
			}
		}

	}
}
