using System;
using System.Collections;

using Sony.RaldaVo.MediaMgr.DataAccess;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>Item manager interface.</summary>
    public interface IItemMgr : IDisposable
    {

        #region Provider Accessors

        /// <summary>
        /// Finds the type of a built-in property; user defined types are looked up by Guid below.
        /// </summary>
        PropertyType FindPropertyType(PropertyTypeEnum ptEnum);

        PropertyType FindUserDefinedPropertyType(Guid idGuid);

        IList FindAllUserDefinedPropertyTypes();

        ICollection FindAllPropertyTypes();

        TagTreeNode FindTagTree();

        void SaveTagTree(TagTreeNode rootNode);

        IList FindAllTagPalettes();

        void SaveTagPalette(TagPalette palette);

        void DeleteTagPalette(string tagPaletteName);

        void SaveStateData(string objectName, object stateObject);

        object LoadStateData(Type stateType, string objectName);

        ICollection FindAllVolumes();

        /// <summary>
        /// Also returns the path relative to the root of the volume it finds.
        /// </summary>
        IVolume MapPathToVolume(string fullPath, out string volumeRelativePath);
        #endregion

        #region Item Accessors

        /// <summary>
        /// Find and return a collection of items matching the current query.
        /// </summary>
        /// <param name="treeRoot">The root of the query</param>
        /// <param name="sortOrder">Item Properties ordered in the sorted fashion</param>
        /// <param name="maxItems">Max number of items to be found</param>
        /// <returns>Returns a FindResults object</returns>
        FindResults FindItems(SearchNode treeRoot, IList sortOrder, int maxItems);

        /// <summary>
        /// Find chunk of item objects in our library.
        /// </summary>
        /// <param name="chunkSize">Number of results required</param>
        /// <param name="previousUniqueId">If this is a continuation, specify the Guid of the last item in the previous list</param>
        /// <returns>List of Items</returns>
        IList FindNextChunkOfItems(int chunkSize, Guid previousUniqueId);

        /// <summary>Find a single item</summary>
        /// <param name="fullPath">The full path</param>
        /// <returns>The Item or null</returns>
        IItem FindItem(string fullPath);

        /// <summary>Find a single item</summary>
        /// <param name="uniqueId">Guid for the item</param>
        /// <returns>The Item or null</returns>
        IItem FindItem(Guid uniqueId);

        /// <summary>
        /// Register that a new IItem is to be saved, as well as all new IProperties.
        /// </summary>
        /// <param name="newItem">The Item</param>
        /// <param name="includeNewUserDefinedProps">If true include new user defined propsk</param>
        void RegisterNewItemAndAllProperties(IItem newItem, bool includeNewUserDefinedProps);

        /// <summary>
        /// Called by an IItem to change a property value when it is in use by a project.
        /// </summary>
        /// <param name="uow">The Unit Of Work</param>
        /// <param name="item">The Item</param>
        /// <param name="pt">The Property Type object for the Item</param>
        /// <param name="value">The New Property Value</param>
        void SetItemProperty(IUnitOfWork uow, IItem item, PropertyType pt, object value);

        /// <summary>
        /// Called by an IItem to delete a property when the Item is in use by a project.
        /// </summary>
        /// <param name="uow">The Unit Of Work</param>
        /// <param name="item">The Item</param>
        /// <param name="pt">The Property Type object for the Item</param>
        void DeleteItemProperty(IUnitOfWork uow, IItem item, PropertyType pt);

        /// <summary>
        /// Get Count of items in the Library
        /// </summary>
        int GetTotalItemCount();

        /// <summary>
        /// Applies tagToApply to the items found through the tags in tagsToCopyItemsFrom.
        /// </summary>
        void ApplyTags(PropertyType tagToApply, IList tagsToCopyItemsFrom);

        Product FindProductByTag(string tag);

        IList FindAllProducts();

        /// <summary>
        /// Compares the stored item with the one read from the file to decide whether it needs
        /// syncing again.
        /// </summary>
        bool HasFileItemChangedSinceLastSync(IItem dbItem, IItem fileItem);

        IList FindMissingOrChangedBuiltInProperties(IItem item1, IItem item2);

        /// <summary>
        /// Deletes all 'MediaUsageRelation' objects in the database for all items 
        /// that do not have a grandfathered long form duration builtin property value.
        /// </summary>
        void DeleteMediaUsageRelations();
        #endregion
    }
}
