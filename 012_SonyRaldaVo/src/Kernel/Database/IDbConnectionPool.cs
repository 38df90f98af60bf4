using System;
using System.Data;

namespace Sony.RaldaVo.Kernel.Database
{
	public interface IDbConnectionPool : IDisposable
	{
		IDbConnection GetConnection();
		void Flush();
	}

	/// <summary>
	/// What a pooled connection wrapper tells its pool.
	/// </summary>
	public interface IDbConnectionPoolInternal
	{
		void OnConnectionClose(DbConnectionWrapper conn);
		int DefaultCommandTimeoutInSeconds { get; }
	}
}
