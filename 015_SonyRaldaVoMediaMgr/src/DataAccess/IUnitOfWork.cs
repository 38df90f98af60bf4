using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{
    /// <summary>Unit of Work commit feedback</summary>
    public delegate void UnitOfWorkCommitFeedback(int progress, int total, int commitAttempt);

    /// <summary>Unit of Work interface.</summary>
    public interface IUnitOfWork
    {
        /// <summary>Commit all objects.</summary>
        void Commit();
        /// <summary>Commit all objects.</summary>
        void Commit(UnitOfWorkCommitFeedback feedbackDelegate);
        /// <summary>Rollback.</summary>
        void Rollback();


        /// <summary>Register New Object.</summary>
        void RegisterNew(object obj);

        /// <summary>Register Dirty Object.</summary>
        void RegisterDirty(object obj);

        /// <summary>Register Clean Object.</summary>
        void RegisterClean(object obj);

        /// <summary>Register Deleted Object.</summary>
        void RegisterDeleted(object obj);

        /// <summary>Total objects in the object set.</summary>
        int TotalObjects {  get;}


        /// <summary>Flush out committed objects of all type which are not dirty, new or deleted</summary>
        void FlushClean();

        /// <summary>Flush out committed objects of a given type which are not dirty, new or deleted</summary>
        void FlushClean(Type flushType);

        /// <summary>Flush out committed objects of all type.</summary>
        void FlushAll();
        
        /// <summary>Get object enumerator</summary>
        /// <param name="enumType">Type to act as a filter. Pass null to get all objects enumerator.</param>
        IEnumerator GetEnumerator(Type enumType);
    }
}
