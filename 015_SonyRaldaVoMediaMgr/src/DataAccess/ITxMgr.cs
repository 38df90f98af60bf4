namespace Sony.RaldaVo.MediaMgr.DataAccess
{/// <summary>Transaction Manager</summary>
	/// <summary>
	/// Commit or roll back each transaction that was started; BeginTransactionAsNeeded starts one
	/// only when none is active.
	/// </summary>
	public interface ITxMgr
	{
        /// <summary>Begin a transaction as needed.</summary>
        void BeginTransactionAsNeeded();
        
        /// <summary>Require a new transaction.</summary>
        void RequireNewTransaction();
        
        /// <summary>Commit the transaction.</summary>
        void CommitTransaction();
        
        /// <summary>Roll back the transaction.</summary>
        void RollbackTransaction();
    } // interface ITxMgr
} // namespace Sony.RaldaVo.MediaMgr.DataAccess
