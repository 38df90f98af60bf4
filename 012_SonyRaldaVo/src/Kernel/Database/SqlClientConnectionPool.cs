using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Timers;
using Sony.RaldaVo.Tools;

namespace Sony.RaldaVo.Kernel.Database
{
	/// <summary>
	/// Represents a SqlClient connection pool.
	/// </summary>
	/// <remarks>
	/// This class was created after a series of traces revealed to be dramatically
	/// faster than the ADO.NET connection pooling mechanism.
	/// </remarks>
	/// 
	public class SqlClientConnectionPool : IDbConnectionPool, IDbConnectionPoolInternal, IDisposable
	{
        /// <summary>
        /// Indicates whether this object already had Dispose() called on it.
        /// </summary>
        private bool m_isDisposed;

		/// <summary>
		/// Maintains the connections currently in use from the pool.
		/// </summary>
		/// <see cref="IDictionary"/>
		/// <see cref="Hashtable"/>
		private IDictionary m_busyConnections;

		/// <summary>
		/// Maintains the connections available to be obtained from the pool.
		/// </summary>
		private IList m_freeConnections;

		/// <summary>
		/// The minimum number of connections to maintain within the pool.
		/// </summary>
		/// <remarks>
		/// Whenever a connection is requested and the pool has no free
		/// connections, the pool will create a connection.
		/// </remarks>
		private int m_min; // Minimum pool size.

        /// <summary>
        /// How long, in seconds, we'll let a connection go before killing it off.
        /// If we're at or below the minimum, we'll keep this connection alive indefintely.
        /// </summary>
		private int m_maxLifetimeSeconds;

		/// <summary>
        /// Used to set up newly created connections.
        /// <see cref="System.Data.IDbCommand.CommandTimeout"/>
		/// </summary>
        /// 
		private int m_defCommandTimeoutInSeconds;

		/// <summary>
		/// Used to periodically wake up the pool to prune 
		/// the number of connections.
		/// </summary>
		private Timer m_reaperTimer;

        /// <summary>
        /// Derived from IDbConnection used to create new connections from the pool.
        /// </summary>
		string m_connectionString;

        /// <summary>
        /// Creates a new pool.
        /// </summary>
        /// <remarks>
        /// Upon creation, the connections are not actually made.
        /// However, all settings, etc, are validated.
        /// </remarks>
        /// <param name="min">
        /// The minimum number of connections to pool.
        /// Further allowed to be 0.
        /// If this pool goes below the minimum, more are added.
        /// </param>
        /// <param name="maxLifetimeInSeconds">
        /// How many seconds a connection is allowed to
        /// be in the pool before being destroyed.
        /// Minimum is 15 seconds.
        /// </param>
        /// <param name="connectionString">
        /// A completely valid ADO.NET connection string.
		/// Must contain keyword Pooling=false. Else ArgumentException is thrown.
        /// </param>
        /// <param name="defaultCommandTimeoutInSeconds">
        /// A default value for the CommandTimeout property
        /// of commands created by this connection.  Minimum
        /// is 0 seconds.
        /// This allows you to change the timeouts for all ADO.NET client routines at once.
        /// </param>
        /// <exception cref="System.ArgumentException">
        /// The given arguments for the pool and choices made for
        /// the connections that pool manages are unacceptable.
        /// </exception>
        /// <exception cref="System.SystemException">
        /// Something unknown went wrong.
        /// </exception>
        /// 
        public SqlClientConnectionPool(int min, int maxLifetimeInSeconds, string connectionString, int defaultCommandTimeoutInSeconds)
        {
            m_isDisposed = false;
            // The finally block disposes when any validation or setup step below throws, so a
            // started timer is not left running.
            bool success = false;

            try
            {
                if (min < 0)
                {
                    throw new ArgumentException(ResourceFactory.UT("Minimum connections in pool cannot be negative."));
                }

                if (maxLifetimeInSeconds < 15)
                {
                    throw new ArgumentException(ResourceFactory.UT("Maximum connection lifetime for pool must be at least 15 seconds."));
                }

                if (connectionString == null)
                {
                    throw new ArgumentNullException(ResourceFactory.UT("A connection string is required for pool."));
                }

                if (defaultCommandTimeoutInSeconds < 0)
                {
                    throw new ArgumentException(ResourceFactory.UT("Minimum default command timeout is 0 seconds."));
                }

                m_defCommandTimeoutInSeconds = defaultCommandTimeoutInSeconds;

                // Case-insensitive substring test. With ADO.NET pooling left on, closing the
                // underlying SqlConnection would hand it to that pool instead of really closing
                // it.
                if (-1 == connectionString.ToLower().IndexOf("pooling=false"))
                {
                    throw new ArgumentException(ResourceFactory.UT("The connection string must contain Pooling=false to avoid contention with the ADO.NET connection pool."));
                }

                m_connectionString = connectionString;
                // With min 0 these start at capacity 0 and grow as needed.
                m_freeConnections = new ArrayList(min * 2);
                m_busyConnections = new Hashtable(min * 2);
                m_min = min;
                m_maxLifetimeSeconds = maxLifetimeInSeconds;
                m_reaperTimer = new Timer();
                m_reaperTimer.AutoReset = true;
                m_reaperTimer.Elapsed += new ElapsedEventHandler(OnReaperEvent);
                // Half the lifetime, capped at one minute. A lifetime of 30 s gives 15000 ms, and
                // 600 s gives 60000 ms. The 15 s lower bound keeps the interval at 7500 ms or
                // more.
                m_reaperTimer.Interval = Math.Min((maxLifetimeInSeconds * 1000) / 2, 60000);
                // All fields are set before Start because the Elapsed handler runs on another
                // thread and reads them under the same lock.
                m_reaperTimer.Start();

                // With min above 0 this builds SqlConnection objects, which parse the connection
                // string, so a malformed string fails here. None are opened.
                EnforceMinimumPoolSize();

                success = true;
            }
            finally
            {
                if (!success)
                {
                    // Dispose tolerates a half-built pool through its null checks on the free list
                    // and timer.
                    Dispose(); // Cleanup the timer if necessary.
                }
            }
        }

		/// <summary>
		/// Used to set up newly created connections.
		/// <see cref="System.Data.IDbCommand.CommandTimeout"/>
		/// </summary>
		/// 
		public int DefaultCommandTimeoutInSeconds
		{
			get	{ return m_defCommandTimeoutInSeconds; }
		}

        private void ThrowIfDisposedAlready()
        {
            string alreadyDispMsg = ResourceFactory.UT("SqlClientConnectionPool already disposed!");
            
            if (m_isDisposed)
            {
                throw new KernelException(alreadyDispMsg);
            }
        }

		/// <summary>
		/// Obtains a connection from the pool.
		/// </summary>
        /// <remarks>
		/// Connections are returned in an unopened state and
		/// should never be opened by the consumer.
		/// </remarks>
		/// <returns>
		/// An IDbConnection obtained from the pool.
		/// </returns>
		/// 
		public IDbConnection GetConnection()
		{
			// Every state change in the pool, including the timer callback and wrapper callbacks,
			// locks this same object.
			lock (this)
			{
 				ThrowIfDisposedAlready();

				DbConnectionWrapper newConn;

				// The pool has no upper bound. When no connection is free, a new unopened one is
				// created.
				if (m_freeConnections.Count == 0)
				{
					newConn = GetNewWrappedConnection();

					m_freeConnections.Add(newConn);
				}

				//1. Pop off a free connection.
				//
				DbConnectionWrapper conn = (DbConnectionWrapper) m_freeConnections[0];
				
				// Taken from the front while returns are appended at the back, so free connections
				// rotate first-in, first-out.
				m_freeConnections.RemoveAt(0);

				//2. Put it on the busy list.
				//
				m_busyConnections.Add(conn, conn);			
				
				//3. Return it to the caller.
				//
				return (conn);
			}
		}

        /// <summary>
        /// Disposes of all resources used by the pool.
        /// All connections are destroyed.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (!m_isDisposed) // Don't allow multiple disposal.
                {
                    if (m_freeConnections != null)
                    {
                        // Flush must run before m_isDisposed is set, because Flush throws once the
                        // pool is disposed. Busy connections are left with their callers, and
                        // their later Close throws KernelException.
                        Flush();
                    }

                    if (m_reaperTimer != null)
                    {
                        // An Elapsed event already queued may still run. KillOffOldConnections
                        // rechecks m_isDisposed under the lock.
                        m_reaperTimer.Stop();
                        m_reaperTimer.Dispose();
                        m_reaperTimer = null;
                    }

                    m_isDisposed = true;
                }
            }
        }

		private DbConnectionWrapper GetNewWrappedConnection()
		{
			IDbConnection newConn = new SqlConnection(m_connectionString);
			
			// The wrapper's age clock starts here, not at Open, so lifetime counts idle time in
			// the free list.
			return (new DbConnectionWrapper(newConn, this));
		}

		///<summary>
		///Flush all unused connections from this pool.
		///</summary>
		public void Flush()
		{
			lock (this)
			{
                ThrowIfDisposedAlready();

				// Close active connections.
				
				foreach (DbConnectionWrapper conn in m_freeConnections)
				{
					// Only free connections are closed. Busy ones are untouched, and the next
					// reaper tick refills to the minimum.
					conn.CloseWrappedConnection();
				}

				// Ditch all references to active connections.
				
				m_freeConnections.Clear();
			}
		}

        /// <summary>
		/// Callback from DbConnectionWrapper.Close().
        /// </summary>
        /// 
        public void OnConnectionClose(DbConnectionWrapper conn)
        {
            lock (this)
            {
                ThrowIfDisposedAlready();
                
                // The connection may not be in the pool because pool was auto-flushed or OnReaperEvent()
                //
                if (m_busyConnections.Contains(conn))
                {
                    // Returning does not close the underlying connection. It stays open for the
                    // next GetConnection, and a second Close or Dispose is harmless because the
                    // wrapper is no longer busy.
                    m_busyConnections.Remove(conn);
                    m_freeConnections.Add(conn);   
                }
            }
        }

		/// <summary>
		/// Called on intervals by a timer to periodically kill off old connections.
		/// </summary>
		/// 
		private void KillOffOldConnections()
		{
			lock (this)
			{
                if (!m_isDisposed) // Don't allow resize of pool when disposed!
                {
				    // 1. Identify connections we want to kill.
				    
				    IList connectionsToKill 
					    = new ArrayList(m_freeConnections.Count);

				    // 2. Obtain connection we are going to remove.
				    
				    foreach (DbConnectionWrapper conn in m_freeConnections)
				    {
					    // Only free connections age out. A busy one is checked after it is
					    // returned, and old ones are closed even when that drops the total below
					    // m_min.
					    if (conn.GetAgeInSeconds() >= m_maxLifetimeSeconds)
					    {
						    conn.CloseWrappedConnection();
						    // Removal happens in a second loop because changing m_freeConnections
						    // while enumerating it would throw InvalidOperationException.
						    connectionsToKill.Add(conn);
					    }
				    }

				    // 3. Remove connection from the current free listing.
				    
				    foreach (DbConnectionWrapper conn in connectionsToKill)
				    {				
					    m_freeConnections.Remove(conn);	
				    }

				    // 4. Add in more connections to satisfy the minimum pool requirement.
				    
				    EnforceMinimumPoolSize();
                }
			}
		}

		/// <summary>
		/// Creates connections within the pool until <strong>m_min</strong> is reached.
		/// </summary>
		/// 
		private void EnforceMinimumPoolSize()
		{
			lock (this)
			{
				// Busy connections count toward the minimum, so nothing is added while enough are
				// checked out. Replacements are created unopened.
				while( (m_freeConnections.Count + m_busyConnections.Count) < m_min)
				{					
					DbConnectionWrapper newConn = GetNewWrappedConnection();

					m_freeConnections.Add(newConn);
				}
			}
		}

		/// <summary>
		/// Called by the timer to initiate the pruning process.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		/// 
		private void OnReaperEvent(object sender, ElapsedEventArgs e)
		{
			KillOffOldConnections();
		}
	}

	/// <summary>
	/// Wraps an IDbConnection instance for maintainence within
	/// an SqlClientConnectionPool instance.
	/// </summary>
	/// 
	public class DbConnectionWrapper : IDbConnection
	{
        /// <summary>
        /// Usually a SqlConnection instance.
        /// </summary>
		private IDbConnection m_connDelegate;
        
        /// <summary>
        /// The pool that know about this instance.
        /// </summary>
		private IDbConnectionPoolInternal m_pool;
		
        /// <summary>
        /// Used to determine the age of this connection.
        /// </summary>
		private SimpleTimer m_timer;

        /// <summary>
        /// Tells us if it is time to close the underlying connection.
        /// </summary>
		private bool m_delegateOpen;
				
		/// <summary>
		/// Creates a new IDbConnectionWrapper instance.
		/// </summary>
		/// <param name="connDelegate">
        /// Navite ADO.NET object being wrapped.
		/// </param>
		/// <param name="pool">
        /// Pool that created this wrapper.
        /// <see cref="SqlClientConnectionPool"/>
		/// </param>
        /// 
		public DbConnectionWrapper(IDbConnection connDelegate, IDbConnectionPoolInternal pool)
		{
			// A new wrapper is closed and its age starts at zero.
			m_connDelegate = connDelegate;
			m_pool = pool;
			m_timer = new SimpleTimer();
			m_delegateOpen = false;
		}

		/// <summary>
		/// Retrieves the current age of the connection.
		/// </summary>
		/// <returns>
		/// Age in seconds.
		/// </returns>
		/// 
		public  int GetAgeInSeconds()
		{
			// Integer division truncates, e.g. 14999 ms reports 14 seconds.
			return (m_timer.GetElapsedMilliseconds() / 1000);
		}
		
		/// <summary>
		/// Closes the underlying IDbConnection instance.
		/// </summary>
		public void CloseWrappedConnection()
		{
			// The wrapper's own flag, not the delegate's State, decides whether Close is sent. A
			// wrapper that was never opened is skipped.
			if (m_delegateOpen) // may be in a free list, but not yet opened
			{
				m_connDelegate.Close();
				m_delegateOpen = false;
			}
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// <param name="il"></param>
		/// <returns></returns>
		/// 
		public IDbTransaction BeginTransaction(IsolationLevel il)
		{
			return (m_connDelegate.BeginTransaction(il));
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// <returns></returns>
		/// 
		public IDbTransaction BeginTransaction()
		{
			return (m_connDelegate.BeginTransaction());
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.  Sets the CommandTimeout
		/// property to the timeout that was provided when the pool was constructed.
		/// </summary>
		/// <returns></returns>
		/// 
		public IDbCommand CreateCommand()
		{
			IDbCommand cmd = m_connDelegate.CreateCommand();
			// Every command gets the pool-wide default, overriding the provider's own default
			// timeout.
			cmd.CommandTimeout = m_pool.DefaultCommandTimeoutInSeconds;

            return cmd;
		}

		/// <summary>
		/// Delegated to the IDbConnectionPoolInternal provided at construction to inform
		/// its pool that this connection is now available for reuse.		
		/// </summary>
		/// 
		public void Close()
		{
			// The delegate stays open so the next GetConnection reuses it. This throws
			// KernelException once the pool is disposed.
			m_pool.OnConnectionClose(this);
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// <param name="databaseName"></param>
		/// 
		public void ChangeDatabase(string databaseName)
		{
			m_connDelegate.ChangeDatabase(databaseName);
		}

		/// <summary>
		/// Opens the underlying connection unless it is already open.
		/// </summary>
		/// 
		public void Open()
		{
			// Open is idempotent, so a reused wrapper whose delegate is still open does not reopen
			// it.
			if (!m_delegateOpen) // may be in a free list, but not yet opened
			{
				m_connDelegate.Open();
				m_delegateOpen = true;
			}
		}

		/// <summary>
		/// Returns this connection to the pool, like Close().
		/// </summary>
		/// 
        public void Dispose()
        {
            // Same as Close, so a using block returns the connection to the pool rather than
            // destroying it.
            m_pool.OnConnectionClose(this);
        }

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// 
		public string ConnectionString
		{
			get	{ return m_connDelegate.ConnectionString; }
			// The change applies to the delegate, and with it to every later user of this pooled
			// connection.
			set	{ m_connDelegate.ConnectionString = value;}
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// 
		public int ConnectionTimeout
		{
			get	{ return m_connDelegate.ConnectionTimeout; }
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// 
		public string Database
		{
			get	{ return m_connDelegate.Database; }
		}

		/// <summary>
		/// Delegated to <i>m_connDelegate</i>.
		/// </summary>
		/// 
		public ConnectionState State
		{
			get	{ return m_connDelegate.State; }
		}

	}

}
