using System;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
	/// <summary>
	/// OptimisticLockException is thrown when a PersistableData class detects that another person has modified the row in the database 
	/// since they have loaded that row of data.
	/// A typical scenario under which we expect this exception to be thrown is that you load an object, modify it, then try to save it.
	/// </summary>
	[System.Serializable]
	public class OptimisticLockException : DataAccessException
	{
		/// <summary>
		/// This may be null. Message only appends the object when one is set.
		/// </summary>
		private object m_obj; //object that caused us to have the optimistic lock fail

		/// <summary>
		/// Constructor which will default an explicit message.
		/// </summary>
		/// <param name="obj">
		/// The object that is the subject of this optimistic lock
		/// violation.
		/// </param>
		public OptimisticLockException( object obj )
			: base( "Optimistic lock violation in the data access layer." )
		{
			//saving the object will allow exception handlers to know what type of object
			//we were working with when the optimistic lock exception came up.
			m_obj = obj;
		}

		/// <summary>
		/// Constructor that passes a string to the super exception that describes
		/// why the exception was thrown.
		/// </summary>
		/// <param name="msg">The message that helps diagnose the problem</param>
		/// <param name="obj">
		/// The object that is the subject of this optimistic lock
		/// violation.
		/// </param>
		public OptimisticLockException( string msg, object obj )
			: base( msg )
		{
			m_obj = obj;
		}

		/// <summary>
		/// Obtains the message for this exception for diagnostic and logging
		/// purposes.
		/// </summary>
		public override string Message
		{
			get
			{
				if ( null != m_obj )
				{
					// This calls ToString on the subject object, so for a Product the message
					// shows its title.
					return base.Message + " - object was " + m_obj.ToString();
				}
				else
				{
					return base.Message;
				}
			}
		}

		/// <summary>
		/// Returns m_obj, the object that was the subject of this optimistic lock
		/// violation.
		/// </summary>
		/// <value>
		/// See above.
		/// </value>
		public object PersistentObject
		{
			get
			{
				return m_obj;
			}
		}  
	}

	/// <summary>
	/// This exception is thrown when the data access layer tries to access
	/// a file which it does not find on disk.
	/// </summary>
	[System.Serializable]
	public class DbFileNotFoundException : DataAccessException
	{
		/// <summary>
		/// A fully qualified filepath to the file that was not found.
		/// </summary>
		private string m_filePath;
		
		/// <summary>
		/// Constructor that passes a string to the super exception that describes
		/// why the exception was thrown.  Also remembers which file path was not
		/// found on disk.
		/// </summary>
		/// <param name="filePath">A string containing a fully qualified path to the
		/// file which is missing from disk.</param>
		/// <param name="msg">The message that helps diagnose the problem</param>
		public DbFileNotFoundException( string filePath, string msg )
			: base( msg )
		{
			m_filePath = filePath;
		}
		
		/// <summary>
		/// Constructor that passes a string to the super exception that describes
		/// why the exception was thrown.  Also remembers which file path was not
		/// found on disk.
		/// </summary>
		/// <param name="filePath">A string containing a fully qualified path to the
		/// file which is missing from disk.</param>
		/// <param name="msg">The message that helps diagnose the problem</param>
		/// <param name="cause">What caused this exception to be thrown</param>
		public DbFileNotFoundException( string filePath, string msg, Exception cause )
			: base( msg, cause )
		{
			m_filePath = filePath;
		}

		/// <summary>
		/// Read only property that returns the file path that we were unable to find.
		/// </summary>
		public string FilePath
		{
			get
			{
				return m_filePath;
			}
		}

		/// <summary>
		/// Obtains the message for this exception for diagnostic and logging
		/// purposes.  The base exception message is also included.
		/// </summary>
		public override string Message
		{
			get
			{
				if ( null != m_filePath )
				{
					// A null path leaves the base message unchanged.
					return base.Message + " - missing file: " + m_filePath;
				}
				else
				{
					return base.Message;
				}
			}
		}
	}
}
