using System;
using System.Collections;

using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr.DataAccess
{/// <summary>Data Access Manager interface.</summary>
	/// <summary>
	/// Implementations are bound to one owning thread through SetThreadOwner.
	/// </summary>
	public interface IDataAccessMgr : IDisposable
	{
        /// <summary>Set the thread owner to the current thread.</summary>
        void SetThreadOwner(uint threadId);


        /// <summary>Get the unit of work.</summary>
        IUnitOfWork GetUnitOfWork();

        /// <summary>Get Identity.</summary>
        object GetIdentity(object obj);

        /// <summary>Find Items Using Search Tree</summary>
        IOrderedSet FindItemsUsingSearchTree(SearchNode treeRoot, IList sortOrder, int maxItems, out IList newItems);



        /// <summary>Verify object version for upper level optimistic concurrency control.</summary>
        void VerifyObjectVersion(object obj);

        /// <summary>Find all objects of given type.</summary>
        IList FindAll(Type objectType, string sortFieldName, bool isSortAscending);
        /// <summary>Find all objects of given type w/a value list.</summary>
        IList FindAllWithFilter(Type objectType, string filterFieldName, object filterFieldValue, string sortFieldName, bool isSortAscending);
        /// <summary>Find object by primary key object.</summary>
        object FindByPK(Type objectType, object pk);
        

        /// <summary>Find user defined properties for an item</summary>
        ICollection FindPropertiesForItem(IItem item);
        
        /// <summary>Find user defined properties for a list of items.</summary>
        ICollection FindPropertiesForItems(IList items);


        /// <summary>Find item by item path</summary>
        IItem FindItem(string fullPath);

        /// <summary>Find chunk of item objects in our library.</summary>
        IList FindItems(int chunkSize, Guid previousUniqueId);
        /// <summary>Find a single item.</summary>
        IItem FindItem(Guid uniqueId);
        /// <summary>GetTotalItemCount.</summary>
        int GetTotalItemCount();


        /// <summary>FindSerializedObject</summary>
        SerializedObject FindSerializedObject(string typeName, string objectName);



        /// <summary>Insert object into the database if it does not already exists.</summary>
        void Insert(object obj);

        /// <summary>Update object in the database.</summary>
        void Update(object obj);

        /// <summary>
        /// Deletes dead object from the database.
        /// </summary>
        /// <param name="deadObject">The object to delete from the database.</param>
        void Delete(object deadObject);

        /// <summary>
        /// Must be called inside a transaction! This function executes SQL to do a bulk delete of a IList of RelationType values.
        /// </summary>
        /// <param name="relationTypes"></param>
        void BulkRelationDelete(params RelationType[] relationTypes);


        /// <summary>CompareDateTime</summary>
        int CompareDateTime(DateTime t1, DateTime t2);
     }
}
