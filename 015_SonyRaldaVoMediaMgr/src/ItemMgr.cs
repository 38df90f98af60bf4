using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using NullableTypes;
using log4net;

using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Serialization;
using Sony.RaldaVo.Kernel;


namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// ItemMgr - manages items and their properties in a media database.
	/// 
	/// Thread Safety: ItemMgr instances are not thread safe and may not be shared across threads.
	/// </summary>
    public class ItemMgr : IItemMgr, IDisposable
    {
        #region public

		#region constructors

        public ItemMgr(IDataAccessMgr dataAccessMgr, ITxMgr txMgr)
		{
			m_log		= LogManager.GetLogger(GetType());
            m_isDisposed = false;										// object is not yet disposed
            m_dam = dataAccessMgr;
            m_txMgr = txMgr;
			// The unit of work is taken once here. Every RegisterNew, RegisterDirty and
			// RegisterDeleted call in this manager uses it unless the caller passes another.
			m_unitOfWork = m_dam.GetUnitOfWork();

			// Both caches are built once, each in its own transaction, and are read on later
			// calls.
			CreateVolumeCache();										// prefetch cache info
			CreatePropertyTypeCache();									// prefetch cache info
		}

		#endregion constructors

		#region interface IItemMgr

        /// <summary>
        /// Find all the items that match the given search tree "exactly".  This is contrast to a simple property between
        /// item search that will match partial values (e.g. foo will partially match foobar) . 
        /// </summary>
        /// <param name="treeRoot">boolean search tree root node</param>
        /// <param name="maxItems">maximum number of items to return.  use -1 for unlimited</param>
		/// <param name="sortOrder">an optional list of IColumnSortOrder objects specifying the item property sort order</param>
		/// <returns>an IFindResults object that contains the matching items</returns>
		public FindResults FindItems(SearchNode treeRoot, IList sortOrder, int maxItems)
		{
			// Every public method starts with this check, because Dispose only sets a flag and
			// releases nothing.
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                ObjectVersion treeVersion = (ObjectVersion)m_dam.FindByPK(typeof(ObjectVersion), "tagTree");
                m_dam.VerifyObjectVersion(treeVersion);

                IList extraFetchUpdateList = null;
                // One more item than requested is fetched so the caller can tell whether more
                // matches exist. With maxItems 50, 51 are fetched; if all 51 come back, the last
                // is dropped and foundMaxItems is set.
                int numItemsToFetch = maxItems;
                if (numItemsToFetch != -1)
                {
                    // make sure we can return to caller an idea if there are more items to fetch.
                    // So fetch one more item than the caller wants to know if there are any more
                    // items to fetch from the db.
                    numItemsToFetch += 1;
                }
                IOrderedSet itemList = m_dam.FindItemsUsingSearchTree(treeRoot, sortOrder, numItemsToFetch, out extraFetchUpdateList);

                // The commit comes before the list is trimmed and fields are built, so the finally
                // block rolls back only when the query itself failed.
                m_txMgr.CommitTransaction();
                txSuccess = true;

                // remove the dummy last item from the list if necessary
                bool foundMaxItems = false;
                if (maxItems != -1 && itemList.Count == numItemsToFetch)
                {
                    // remove dummy last item
                    foundMaxItems = true;
                    itemList.RemoveAt(itemList.Count - 1);
                }

                // Create the properties stored as fields for the items returned by the search.
                foreach (Item item in extraFetchUpdateList)
                    item.CreatePropertiesStoredAsFields(this);

                FindResults results = new FindResults(itemList, foundMaxItems);
                return results;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		/// <summary>
		/// Find a property type with the specified well known type enum
		/// </summary>
		/// <returns>IPropertyType or null if not found</returns>
		public PropertyType FindPropertyType(PropertyTypeEnum ptEnum)
		{
			ThrowIfDisposedAlready();

			// The index is the enum's integer value, which CreatePropertyTypeCache has checked
			// fits the array. Returns null for UserDefined and for types absent from the database
			// when the cache was built.
			return m_wellKnownPropTypes[(int)ptEnum];
		}

		/// <summary>
		/// Find all property types that exist in the database.
		/// </summary>
		public System.Collections.ICollection FindAllPropertyTypes()
		{
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                // Ordered by display name.
                IList propTypeList = m_dam.FindAll(typeof(PropertyType), "m_displayName", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
                return propTypeList;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		public PropertyType FindUserDefinedPropertyType(Guid idGuid)
		{
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {

                IList propTypeList = m_dam.FindAllWithFilter(typeof(PropertyType), "m_idGuid", idGuid, "m_displayName", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;

                // If several types share the GUID, the first by display name is returned.
                if (propTypeList.Count > 0)
                    return (PropertyType)propTypeList[0];

                return null;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		public IList FindAllUserDefinedPropertyTypes()
		{
			ThrowIfDisposedAlready();

            IList allPropTypeList = null;

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                allPropTypeList = m_dam.FindAll(typeof(PropertyType), "m_displayName", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

			// Filtering happens after the commit and keeps the display-name order of the query.
			IList userDataPropTypeList = new ArrayList(allPropTypeList.Count);
			foreach (PropertyType pt in allPropTypeList)
			{
				if (pt.IsUserDefined)
					userDataPropTypeList.Add(pt);
			}

			return userDataPropTypeList;
		}

		/// <summary>
		/// Returns all volumes contained in the database.
		/// </summary>
		public System.Collections.ICollection FindAllVolumes()
		{
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
			    // Ordered by root path.
			    IList volumeList = m_dam.FindAll(typeof(Volume), "m_rootPath", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;

			    return volumeList;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		/// <summary>
		/// Returns the volume that the given absolute path maps to.  A volume is automatically created if needed.
		/// </summary>
		public IVolume MapPathToVolume(string fullPath, out string relativePath)
		{ 
			ThrowIfDisposedAlready();
			bool uncPath = false;

			string rootPath = System.IO.Path.GetPathRoot(fullPath);
			string normalizedRootPath = rootPath;

			// Check for UNC based paths - UNC root paths are of the form \\servername
			if (rootPath.Length > 3 && rootPath.StartsWith("\\"))
			{
				uncPath = true;

				// append a trailing slash so path concat will work correctly below
				if (!rootPath.EndsWith("\\"))
					normalizedRootPath = rootPath + "\\";
			}

			// The cache key is the lower-cased root with a trailing backslash, so lookups ignore
			// case.
			string lowerRoot = normalizedRootPath.ToLower();

			// Check the cache to see if we have this volume
			IVolume volume = (IVolume)m_volumeMapByRootPath[lowerRoot];
			if (volume == null)
			{
				// if we are registering new volumes with the db manager we need to refresh the cache
				CreateVolumeCache();
				volume = (IVolume)m_volumeMapByRootPath[lowerRoot];
			}

			// Otherwise we need to create one
			if (volume == null)
			{
				if (uncPath == true)
				{
					// UNC volumes get serial number 0; only drive-letter volumes are identified
					// through GetVolumeInfo.
					volume = new Volume(rootPath, 0, rootPath, false);
				}
				else
				{
					// determine if the volume is a local drive or a CD drive
					FileSystemUtils fsUtils = new FileSystemUtils();					
					VolumeInfo vi = fsUtils.GetVolumeInfo(rootPath);
					if (vi != null)
					{
						volume = new Volume(vi.name, vi.serialNumber, vi.name, false);
					}
					else
					{
						throw new MediaMgrException("Paths must be either drive letter or UNC based (" + fullPath + ").");
					}
				}

				// RootPath is overwritten with the normalized form so that the Substring below
				// strips the separator too.
				volume.RootPath = normalizedRootPath;
				
				// Save it to the db
				m_unitOfWork.RegisterNew(volume);

				// Update the cache
				m_volumeMapByRootPath.Add(lowerRoot, volume);
			}

			// For "\\server\share\a.wav" the root is "\\server\share\" and relativePath is
			// "a.wav".
			relativePath = fullPath.Substring(volume.RootPath.Length);

			return volume;
		}

		/// <summary>
		/// Find an existing item in the database that has tracked properties.
		/// </summary>
		/// <returns> null if item couldn't be found </returns>
		public IItem FindItem(string fullPath)
		{
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                IItem item = m_dam.FindItem(fullPath);

                m_txMgr.CommitTransaction();
                txSuccess = true;

                if (item != null)
                    ((Item)item).CreatePropertiesStoredAsFields(this);

                return item;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		/// <summary>
		/// Find an item from the database that has tracked properties based upon its uid.
		/// </summary>
		/// <returns> null if item couldn't be found </returns>
		public IItem FindItem(Guid uniqueId)
		{
			ThrowIfDisposedAlready();
			
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                IItem item = m_dam.FindItem(uniqueId);

                m_txMgr.CommitTransaction();
                txSuccess = true;

                if (item != null)
                    ((Item)item).CreatePropertiesStoredAsFields(this);

                return item;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		/// <summary>
		/// Find the next chunk of items. Good to support paging over a large amount of items by limiting the amount returned.
		/// </summary>
		/// <param name="chunkSize">Max number of items to return in this "chunk"</param>
		/// <param name="previousUniqueId">Guid for the last item in the last chunk or Guid.Empty if its the first chunk.</param>
		/// <returns>IList of IItem objects from the database sorted by the unique identifier</returns>
		/// <remarks>Don't use this code to find a user specified group of items, instead we should build a FindItems interface.</remarks>
		public IList FindNextChunkOfItems(int chunkSize, Guid previousUniqueId)
		{
			ThrowIfDisposedAlready();
			
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                IList itemList = m_dam.FindItems(chunkSize, previousUniqueId);

                m_txMgr.CommitTransaction();
                txSuccess = true;

                foreach (Item item in itemList)
                    item.CreatePropertiesStoredAsFields(this);

                return itemList;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

		/// <summary>
		/// Get the total count of all file items.
		/// </summary>
		public int GetTotalItemCount()
		{
			ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                int count = m_dam.GetTotalItemCount();

                m_txMgr.CommitTransaction();
                txSuccess = true;

                return count;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
		}

        public void RegisterNewItemAndAllProperties(IItem newItem, bool includeUserDefinedProps)
        {
            ThrowIfDisposedAlready();

            // mgr create item so register for adds
            m_unitOfWork.RegisterNew(newItem);

            // create copy of properties to allow changing original collection while we iterate
            ArrayList itemProps = new ArrayList(newItem.GetAllProperties());

            for (int i = 0; i < itemProps.Count; ++i)
            {
                Property prop = (Property)itemProps[i];

                // Now we are saving the known types as a denormalized field to speed up the searching.
                if (Item.IsPropertyStoredAsField(prop.PropertyType.PropertyTypeEnum))
                    continue;

                if (prop.PropertyType.PropertyTypeEnum == PropertyTypeEnum.UserDefined)
                {
                    // if including user defined props in save, check for new type before saving property
                    if (includeUserDefinedProps)
                    {
                        // This runs its own transaction, and a user-defined type is registered as
                        // new only when no type with its GUID exists yet.
                        PropertyType pt = FindUserDefinedPropertyType(prop.PropertyType.GUID);

                        if (pt == null)
                            m_unitOfWork.RegisterNew(prop.PropertyType);

                        m_unitOfWork.RegisterNew(prop);
                    }
                    else
                        newItem.RemoveProperty(prop); // remove user data prop from new item
                }
                else
                    m_unitOfWork.RegisterNew(prop);
            }
        }

        /// <summary>
        /// Deletes an item property.
        /// </summary>
        /// <param name="uow">Unit of work that will track the delete operation for this object.</param>
        /// <param name="item">The parent object to delete this property from.</param>
        /// <param name="pt">The definition of the property to delete, i.e. raw versus tag and its name.</param>
        public void DeleteItemProperty(IUnitOfWork uow, IItem item, PropertyType pt)
        {
            ThrowIfDisposedAlready();
            // Field-stored properties have no row of their own to delete, so deleting them is
            // refused.
            if (Item.IsPropertyStoredAsField(pt.PropertyTypeEnum))
                throw new MediaMgrException("Cannot delete properties stored as fields - " + pt.DisplayName);

            Property prop = item.GetProperty(pt);
            if (prop != null)
            {
                item.RemoveProperty(prop);
                uow.RegisterDeleted(prop);
            }
        }

        /// <summary>
        /// Sets an item property.
        /// </summary>
        /// <param name="uow">Unit of work that will track the changes for this object.</param>
        /// <param name="item">The parent object to set this property on.</param>
        /// <param name="pt">The definition of the property to set, i.e. raw versus tag and its name.</param>
        public void SetItemProperty(IUnitOfWork uow, IItem item, PropertyType pt, object value)
        {
            ThrowIfDisposedAlready();
            Item itemImpl = (Item)item;

            // Now we are saving the known types as a denormalized field to speed up the searching.
            if (Item.IsPropertyStoredAsField(pt.PropertyTypeEnum))
            {
                itemImpl.SetPropertyStoredAsField(pt, value);
                uow.RegisterDirty(item);
            }
            else
            {
                Property prop = item.GetProperty(pt);
                // An existing property is updated in place. Otherwise a new one is added and
                // registered as new.
                if (prop != null)
                {
                    prop.Value = value;
                    uow.RegisterDirty(prop);
                }
                else
                {
                    prop = new Property(pt, value);
                    item.AddProperty(prop);
                    uow.RegisterNew(prop);
                }
            }
        }

        public TagTreeNode FindTagTree()
        {
            ThrowIfDisposedAlready();

            IList treeNodeList = null;

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                ObjectVersion treeVersion = (ObjectVersion)m_dam.FindByPK(typeof(ObjectVersion), "tagTree");
                // The version and the nodes are read in one transaction, so only nodes written for
                // the current tree version are loaded.
                treeNodeList = m_dam.FindAllWithFilter(typeof(PropertyTypeTreeNode), "m_treeVersion", treeVersion.Version, "m_leftValue", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            TagTreeNode rootNode = new TagTreeNode(null);

            Stack walkStack = new Stack();
            // This sentinel's Int32.MaxValue right value encloses every node, so it is never
            // popped and Peek never sees an empty stack.
            walkStack.Push(new WalkState(Int32.MaxValue, rootNode));
            foreach (PropertyTypeTreeNode currTreeNode in treeNodeList)
            {
                TagTreeNode currUINode = new TagTreeNode(currTreeNode.PropertyType);

                WalkState topWalkState = (WalkState)walkStack.Peek();
                // Nodes arrive in ascending left value, so the stack holds the chain of open
                // ancestors. A node whose right value is larger than the top's right value is not
                // inside it, so the top is popped until an enclosing node is found. For A(1,6),
                // B(2,3), C(4,5), C pops B and is added under A.
                while (currTreeNode.RightValue > topWalkState.RightValue)
                {
                    walkStack.Pop();
                    topWalkState = (WalkState)walkStack.Peek();
                }
                topWalkState.Node.Nodes.Add(currUINode);

                walkStack.Push(new WalkState(currTreeNode.RightValue, currUINode));
            }

            rootNode.RecursivelyResetChanged();

            return rootNode;
        }

        public void SaveTagTree(TagTreeNode rootNode)
        {
            ThrowIfDisposedAlready();

            ObjectVersion treeVersion = null;
            IList nodeList = null;

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                treeVersion = (ObjectVersion)m_dam.FindByPK(typeof(ObjectVersion), "tagTree");
                nodeList = m_dam.FindAllWithFilter(typeof(PropertyTypeTreeNode), "m_treeVersion", treeVersion.Version, "m_leftValue", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            foreach (PropertyTypeTreeNode currTreeNode in nodeList)
            {
                m_unitOfWork.RegisterDeleted(currTreeNode);
            }

            // The version is raised before the new nodes are numbered, so they carry the new
            // version and the old nodes, registered for deletion above, no longer match it.
            treeVersion.Version++;
            m_unitOfWork.RegisterDirty(treeVersion);

            {
                // Do nested preorder walk, assigning left and right values to each node
                Stack walkStack = new Stack();
                walkStack.Push(rootNode.Nodes.GetEnumerator());
                Stack visitedParentStack = new Stack();

                // Left values are given when a node is visited and right values when its children
                // run out. A root child A with one child B gets A(1,4) and B(2,3). The root node
                // itself is never stored.
                int indexCounter = 1;
                while (walkStack.Count > 0)
                {
                    IEnumerator iter = (IEnumerator)walkStack.Pop();

                    while (iter.MoveNext())
                    {
                        TagTreeNode node = (TagTreeNode)iter.Current;

                        // Visit node
                        PropertyTypeTreeNode dbTagTreeNode = new PropertyTypeTreeNode(node.PropertyType);
                        dbTagTreeNode.LeftValue = indexCounter++;
                        visitedParentStack.Push(dbTagTreeNode);

                        // Traverse node
                        walkStack.Push(iter);
                        iter = node.Nodes.GetEnumerator();
                    }

                    // This pops the node whose child enumerator has just been exhausted. The node
                    // is registered only once its right value is set, so nodes are registered
                    // children-first.
                    if (visitedParentStack.Count > 0)
                    {
                        PropertyTypeTreeNode dbTagTreeNode = (PropertyTypeTreeNode)visitedParentStack.Pop();

                        dbTagTreeNode.RightValue = indexCounter++;
                        dbTagTreeNode.TreeVersion = treeVersion.Version;

                        m_unitOfWork.RegisterNew(dbTagTreeNode);
                    }
                }

                rootNode.RecursivelyResetChanged();
            }
        }

        /// <summary>
        /// Applies tags to the local set of tagsToCopyItemsFrom
        /// </summary>
        /// <param name="tagToApply">the tag to apply</param>
        /// <param name="tagsToCopyItemsFrom">the set of tags that refer to items that will have tagToApply added to them</param>
        public void ApplyTags(PropertyType tagToApply, IList tagsToCopyItemsFrom)
        {
            ThrowIfDisposedAlready();
            if (tagToApply == null
                || tagsToCopyItemsFrom == null)
                throw new ArgumentException("ApplyTags needs a tag to apply and tags that refer to items.");

            PredicateFactory factory = new PredicateFactory();
            // Builds an OR of HasTag leaves, so an item carrying any one of the source tags
            // matches.
            for (int i = 0; i < tagsToCopyItemsFrom.Count; ++i)
            {
                PropertyLeafNode leaf = new PropertyLeafNode();
                leaf.PropertyType = (PropertyType)tagsToCopyItemsFrom[i];
                leaf.Operator = Operator.HasTag;
                leaf.PropertyValue = null;

                factory.AddLeaf(leaf, LinkOperator.OR);
            }

            // -1 means no limit, so every matching item receives the tag.
            FindResults results = FindItems(factory.Root, null, -1);
            foreach (IItem item in results.Objects)
            {
                // Changes are registered with this manager's own unit of work and are not written
                // to the database here.
                SetItemProperty(m_unitOfWork, item, tagToApply, null);
            }
        }

        public Product FindProductByTag(string tag)
        {
            ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                IList products = m_dam.FindAllWithFilter(typeof(Product), "m_tag", tag, "m_title", true);
                m_txMgr.CommitTransaction();
                txSuccess = true;

                if (products.Count > 0)
                    return (Product)products[0];

                return null;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
        }

        public IList FindAllProducts()
        {
            ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                IList products = m_dam.FindAll(typeof(Product), "m_title", true);
                m_txMgr.CommitTransaction();
                txSuccess = true;

                return products;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }
        }

        public bool HasFileItemChangedSinceLastSync(IItem dbItem, IItem fileItem)
        {
            ThrowIfDisposedAlready();

            NullableDateTime lastModified = fileItem.LastModifiedUtcRounded;
            // A file with no modification time is always reported as unchanged.
            if (lastModified.IsNull)
                return false;
            // Counts as changed only when the last sync time is strictly earlier than the file's
            // modification time.
            bool changed = m_dam.CompareDateTime(dbItem.LastSynchronizedUtcRounded, fileItem.LastModifiedUtcRounded.Value) < 0;
            return changed;
        }

        public IList FindMissingOrChangedBuiltInProperties(IItem item1, IItem item2)
        {
            ThrowIfDisposedAlready();
            IList diffPropList = new ArrayList();

            // Only item1's built-in properties are checked, and its values are returned.
            // Properties found only on item2 are never reported.
            foreach (Property prop1 in item1.GetAllProperties())
            {
                if (prop1.PropertyType.IsUserDefined == false)
                {
                    Property prop2 = item2.GetProperty(prop1.PropertyType);
                    if (prop2 == null)
                    {
                        diffPropList.Add(prop1);
                    }
                    else if (Property.ArePropertyValuesEqual(prop1, prop2) == false)
                    {
                        diffPropList.Add(prop1);
                    }
                }
            }

            return diffPropList;
        }

        public IList FindAllTagPalettes()
        {
            ThrowIfDisposedAlready();

            IList tagPaletteList = new ArrayList();
            
            string tagPaletteTypeName = typeof(TagPalette).FullName;

            IList serializedObjectList = null;
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                serializedObjectList = m_dam.FindAllWithFilter(typeof(SerializedObject), "m_typeName", tagPaletteTypeName, "m_objectName", true);
                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            SonyXmlSerializer serializer = SonyXmlSerializer.Create(typeof(TagPalette));
            XmlSerializer fallbackSerializer = null;

            foreach (SerializedObject so in serializedObjectList)
            {
                TagPalette tagPalette = null;
                try
                {
                    using (StringReader sr = new StringReader(so.XmlText))
                    {
                        tagPalette = (TagPalette)serializer.Deserialize(sr);
                    }
                }
                catch (SerializationException)
                {
                    // fall back to the standard xml serialization format and resave
                    if (fallbackSerializer == null)
                        fallbackSerializer = new XmlSerializer(typeof(TagPalette));

                    using (StringReader sr = new StringReader(so.XmlText))
                    {
                        tagPalette = (TagPalette)fallbackSerializer.Deserialize(sr);
                    }

                    // A record read through the fallback is saved again in the primary format, so
                    // later loads do not need the fallback.
                    if (tagPalette != null)
                        SaveTagPalette(tagPalette);
                }

                tagPaletteList.Add(tagPalette);
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(SerializedObject));

            return tagPaletteList;
        }

        public void SaveTagPalette(TagPalette palette)
        {
            ThrowIfDisposedAlready();

            // Serialization happens before the transaction starts, so a serializer error never
            // leaves a transaction open.
            using (StringWriter sw = new StringWriter())
            {
                SonyXmlSerializer xmlSerializer = SonyXmlSerializer.Create(typeof(TagPalette));
                xmlSerializer.Serialize(sw, palette);

                bool txSuccess = false;
                m_txMgr.BeginTransactionAsNeeded();
                try
                {
                    // Records are keyed by type full name plus object name, so saving again under
                    // the same name overwrites.
                    SerializedObject so = m_dam.FindSerializedObject(typeof(TagPalette).FullName, palette.Name);
                    if (so == null)
                    {
                        so = new SerializedObject();
                        so.TypeName = typeof(TagPalette).FullName;
                        so.ObjectName = palette.Name;
                        so.XmlText = sw.GetStringBuilder().ToString();

                        m_dam.Insert(so);
                    }
                    else
                    {
                        so.XmlText = sw.GetStringBuilder().ToString();
                        m_dam.Update(so);
                    }

                    m_txMgr.CommitTransaction();
                    txSuccess = true;
                }
                finally
                {
                    if (!txSuccess)
                        m_txMgr.RollbackTransaction();
                }
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(SerializedObject));
        }

        public void DeleteTagPalette(string tagPaletteName)
        {
            ThrowIfDisposedAlready();
            
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                SerializedObject so = m_dam.FindSerializedObject(typeof(TagPalette).FullName, tagPaletteName);
                if (so != null)
                    m_dam.Delete(so);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(SerializedObject));
        }

        /// <summary>
        /// Deletes all relations between a source and destination that have a media usage types that relate to items
        /// being used in a project.  Should be called when a project is deleted to remove all media usage relations.
        /// </summary>
        public void DeleteMediaUsageRelations()
        {
            ThrowIfDisposedAlready();

            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                // Only relations of these five types are removed; relations of other types are
                // kept.
                m_dam.BulkRelationDelete(RelationType.UsedInProject,
                                         RelationType.ACIDChoppedToNew,
                                         RelationType.ACIDMixedToNew,
                                         RelationType.PreviewedInProject,
                                         RelationType.RenderedTo);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(Relation));
        }

        public void SaveStateData(string objectName, object stateObject)
        {
            ThrowIfDisposedAlready();

            // The record is keyed by the object's runtime type name, so LoadStateData must be
            // given that same type to find it.
            string stateObjectTypeName = stateObject.GetType().FullName;

            using (StringWriter sw = new StringWriter())
            {
                SonyXmlSerializer xmlSerializer = SonyXmlSerializer.Create(stateObject.GetType());
                xmlSerializer.Serialize(sw, stateObject);

                bool txSuccess = false;
                m_txMgr.BeginTransactionAsNeeded();
                try
                {
                    SerializedObject so = m_dam.FindSerializedObject(stateObjectTypeName, objectName);
                    if (so == null)
                    {
                        so = new SerializedObject();
                        so.TypeName = stateObjectTypeName;
                        so.ObjectName = objectName;
                        so.XmlText = sw.GetStringBuilder().ToString();

                        m_dam.Insert(so);
                    }
                    else
                    {
                        so.XmlText = sw.GetStringBuilder().ToString();
                        m_dam.Update(so);
                    }

                    m_txMgr.CommitTransaction();
                    txSuccess = true;
                }
                finally
                {
                    if (!txSuccess)
                        m_txMgr.RollbackTransaction();
                }
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(SerializedObject));
        }

        public object LoadStateData(Type stateType, string objectName)
        {
            ThrowIfDisposedAlready();

            object deserstateObject = null;
            string stateTypeName = stateType.FullName;

            SerializedObject so = null;
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                so = m_dam.FindSerializedObject(stateTypeName, objectName);
                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

            if (so != null)
            {
                try
                {
                    SonyXmlSerializer xmlSerializer = SonyXmlSerializer.Create(stateType);
                    XmlSerializer fallbackSerializer = null;

                    try
                    {
                        using (StringReader sr = new StringReader(so.XmlText))
                        {
                            deserstateObject = xmlSerializer.Deserialize(sr);
                        }
                    }
                    catch (SerializationException)
                    {
                        if (fallbackSerializer == null)
                            fallbackSerializer = new XmlSerializer(stateType);

                        using (StringReader sr = new StringReader(so.XmlText))
                        {
                            deserstateObject = fallbackSerializer.Deserialize(sr);
                        }

                        // A successful fallback read is saved again in the primary format.
                        // SaveStateData opens its own transaction.
                        if (deserstateObject != null)
                            SaveStateData(objectName, deserstateObject);
                    }
                }
                catch (Exception exp)
                {
                    m_log.Warn("ItemMgr.LoadStateData could not deserialize type=" + stateType.FullName + ", object name=" + objectName, exp);
                    so = null;
                }
            }

            m_dam.GetUnitOfWork().FlushClean(typeof(SerializedObject));

            return deserstateObject;
        }

        public void Dispose()
        {
            m_isDisposed = true;
        }

        #endregion interface IItemMgr


        #endregion public

        #region private

        #region fields

        struct WalkState
        {
            public int RightValue;
            public TagTreeNode Node;

            public WalkState(int rightValue, TagTreeNode node)
            {
                RightValue = rightValue;
                Node = node;
            }
        }
       
        bool            m_isDisposed						= false;		// bool to indicate object is disposed of, since we can't rely on IDisposable
        IDataAccessMgr  m_dam                               = null;         // remember our data access manager
        IUnitOfWork     m_unitOfWork						= null;
        IDictionary     m_volumeMapByRootPath				= null;
		PropertyType[]	m_wellKnownPropTypes				= null;
        ITxMgr          m_txMgr                             = null;         // remember transaction manager
		ILog m_log;

        #endregion fields

		#region methods

        /// <summary>
        /// Throw an exception if we are disposed already
        /// </summary>
        private void ThrowIfDisposedAlready()
        {
            // if we are disposed already, then we can't be used anymore
            if (m_isDisposed)
            {
                string msg = ResourceFactory.UT("ItemMgr already disposed - someone is using a stale reference!");
                throw new MediaMgrException(msg);
            }
        }

		/// <summary>
		/// Creates cache of well known property types, which are the ones
		/// that have integer values in the xml schema.
		/// </summary>
		private void CreatePropertyTypeCache()
		{
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            IList allPropTypeList = null;
            try
            {
                // Cache all prop types -- it's a small set
                allPropTypeList = m_dam.FindAll(typeof(PropertyType), "m_displayName", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

			// ICK - this is some tight coupling, but we can't give the property type enumerations
			// more descriptive names because of our need to match definitions from the media database schema -
			// This coding corner keeps building once it's started, so the tight coupling should
			// be breakable if the Enum definitions ever start having names instead of just values
			if (Enum.GetUnderlyingType(typeof(PropertyTypeEnum)).Name != "Int32")
				throw new MediaMgrException("The ItemMgr strategy for fast property type access will not work anymore.");

			// Check that the well known property range is <= the number of friendly values for that Enum.
			Array enumArray = Enum.GetValues(typeof(PropertyTypeEnum));
			for ( int i = 0; i < enumArray.Length; ++i )
			{
				// The lookup array has Length + 1 slots, so every enum value must lie in
				// 0..Length. With 10 enum values there are 11 slots and the largest value allowed
				// is 10.
				if ( (int)enumArray.GetValue(i) > enumArray.Length )
					throw new MediaMgrException("The ItemMgr strategy for fast property type access will not work anymore.");
			}
            
			// Create a strongly typed lookup array
			m_wellKnownPropTypes = new PropertyType[ enumArray.Length + 1];
			
			// Add well-known types, which have a fixed integer value list in the database, and are not dynamic/runtime modifiable.
			foreach (PropertyType pt in allPropTypeList)
			{
                // UserDefined types share one enum value, so they are never cached here. Their
                // slot stays null.
                if (pt.PropertyTypeEnum != PropertyTypeEnum.UserDefined)
				    m_wellKnownPropTypes[(int)pt.PropertyTypeEnum] = pt;
			}
		}

		/// <summary>
		/// Creates a cache of volume objects
		/// </summary>
		private void CreateVolumeCache()
		{
			// The map is replaced, not merged. Volumes with no root path are skipped, and
			// Hashtable.Add throws if two roots differ only by case.
			m_volumeMapByRootPath = new Hashtable();

            IList volumeList = null;
            bool txSuccess = false;
            m_txMgr.BeginTransactionAsNeeded();
            try
            {
                volumeList = m_dam.FindAll(typeof(Volume), "m_rootPath", true);

                m_txMgr.CommitTransaction();
                txSuccess = true;
            }
            finally
            {
                if (!txSuccess)
                    m_txMgr.RollbackTransaction();
            }

			foreach (IVolume volume in volumeList)
			{
				if (volume.RootPath != null)
					m_volumeMapByRootPath.Add(volume.RootPath.ToLower(), volume);
			}
		}

		#endregion methods

        #endregion private
    }
}
