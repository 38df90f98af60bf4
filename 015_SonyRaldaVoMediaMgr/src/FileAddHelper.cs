using System;
using System.Collections;
using Sony.RaldaVo.Kernel.Threading;
using Sony.RaldaVo.MediaMgr.DataAccess;
using Sony.RaldaVo.Kernel;
using Sony.RaldaVo.MediaMgr.UI;
using NullableTypes;
using log4net;

namespace Sony.RaldaVo.MediaMgr
{
	public class FileAddHelper
	{
		private IItemMgr m_ItemMgr;
		private IItemMgr m_RefItemMgr;
		private IUnitOfWork m_UnitOfWork;
		private PropertyType m_batchTag;
		private TagTreeNode m_refRootTagTreeNode;
		private QueryOverwriteResults m_queryOverwriteResults = null;

		public FileAddHelper(IUnitOfWork unitOfWork, IItemMgr itemMgr)
		{
			m_UnitOfWork = unitOfWork;
			m_ItemMgr = itemMgr;
		}

		public FileAddHelper(IUnitOfWork unitOfWork, IItemMgr itemMgr, IItemMgr refItemMgr)
			: this(unitOfWork, itemMgr)
		{
			m_RefItemMgr = refItemMgr;
			if (m_RefItemMgr != null)
			{
				m_refRootTagTreeNode = m_RefItemMgr.FindTagTree();
			}
		}

		public FileAddHelper(IUnitOfWork unitOfWork, IItemMgr itemMgr, IItemMgr refItemMgr, PropertyType batchTag)
			: this(unitOfWork, itemMgr, refItemMgr)
		{
			m_batchTag = batchTag;
		}

		/// <summary>
		/// A null dbItem is first looked up by path, and newFile is true when that lookup also
		/// finds nothing. With onlyAddNewFiles set, items already in the library are left
		/// unchanged. The shared tag tree is saved when rootTagTreeNode reports a change.
		/// </summary>
		public void AddOrUpdateFile(IItem dbItem, IItem fileItem, 
			bool onlyAddNewFiles, 
			bool includeUserDefinedProps,
			bool autoTagFiles,
			TagTreeNode rootTagTreeNode, 
			TagTreeNode newTreeNodes,
			IDictionary newUserDefinedPropTypes,
			ref MediaLibraryChanges changes,
			out bool newFile)
		{
			if (dbItem == null)
			{
				dbItem = m_ItemMgr.FindItem(fileItem.FullPath);
			}
			newFile = (dbItem == null);

			IList referenceItems = null;
			IList autoTags = null;
			if (newFile || !onlyAddNewFiles)
			{
				referenceItems = LookupReferenceItems(fileItem);
				if (includeUserDefinedProps)
				{
					// Every pending user-defined type is registered again on each call, and a
					// change is recorded for each one.
					foreach (PropertyType addedPropType in newUserDefinedPropTypes.Values)
					{
						changes.Add(LibraryChange.UserDefinedPropertyTypes);
						m_UnitOfWork.RegisterNew(addedPropType);
					}

					rootTagTreeNode.CopyTagsFromTree(newTreeNodes);
				}
				if (autoTagFiles)
				{
					autoTags = ParseFilePathForTags(fileItem.FullPath);
				}
			}


			if (newFile)
			{
				changes.Add(LibraryChange.ItemsAdded);
				// register the new item and all of its properties
				m_ItemMgr.RegisterNewItemAndAllProperties(fileItem, includeUserDefinedProps);
				
				// Update Rating property
				if(fileItem.Rating == -1)
				{
					PropertyType propType = m_ItemMgr.FindPropertyType(PropertyTypeEnum.Rating);
					m_ItemMgr.SetItemProperty(m_UnitOfWork, fileItem, propType, 0);				
				}
						
				if (m_batchTag != null)
				{
					m_ItemMgr.SetItemProperty(m_UnitOfWork, fileItem, m_batchTag, null);
				}

				if (autoTags != null)
				{
					foreach (PropertyType autoTag in autoTags)
					{
						m_ItemMgr.SetItemProperty(m_UnitOfWork, fileItem, autoTag, null);
					}
				}
			}
			else if (!onlyAddNewFiles)
			{
				changes.Add(LibraryChange.ItemProperties);
				if (m_batchTag != null)
				{
					m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, m_batchTag, null);
				}

				if (autoTags != null)
				{
					foreach (PropertyType autoTag in autoTags)
					{
						m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, autoTag, null);
					}
				}

				// update the last synchronized time
				dbItem.LastSynchronizedUtcRounded = System.DateTime.UtcNow;
				m_UnitOfWork.RegisterDirty(dbItem);

				foreach (Property fileProp in fileItem.GetAllProperties())
				{
					Property dbProp = dbItem.GetProperty(fileProp.PropertyType);
					if (dbProp != null)
					{
						// NOTE:
						// The code below is specially constructed to allow for a rather
						// complicated set of rules which are desribed in CR2 for PureVideo 
						// Browser - Import / Refresh settings.
						// The tricky part is that, based on the user's desired action, a
						// popup may or may not appear.  Try not to reorganize the order of these
						// operations!
						// 
						// If the file_value == db_value, 
						//		do nothing
						// else if the file property for rating is -1 [and popup is asked for and not disabled]
						//		do nothing
						// else if the db_property is read only (including MGP_IsOffline)
						//		copy the file_value into the db_value
						// else (the actions by the user on the referenced file will apply)
						//		ask the user first (unless disabled)
						//		if the user says to skip importing the file, handle it accordingly (assumed aborting the worker thread)
						//		
						//		if the user says the media library value should override,  [or no popup is asked for]
						//			do nothing
						//		else if the user says the file value should override,
						//			copy the file value into the media library value
						//
						if (dbProp.PropertyType.ValueType != ValueType.Tag
							&& !Property.ArePropertyValuesEqual(dbProp, fileProp)
							&& (fileProp.PropertyType.PropertyTypeEnum != PropertyTypeEnum.Rating || fileItem.Rating != -1))
						{
							// Read-only and IsOffline values always take the file's value and
							// never prompt the user.
							bool handleTypeAsReadOnly = fileProp.PropertyType.IsReadOnly || fileProp.PropertyType.PropertyTypeEnum == PropertyTypeEnum.IsOffline;
							if (!handleTypeAsReadOnly)
							{
								// Once the user picks DoNotAskAgain, the stored decision is reused
								// for every later property and every later file handled by this
								// helper.
								if (m_queryOverwriteResults == null || !m_queryOverwriteResults.DoNotAskAgain)
								{
									// On a worker thread the dialog has to run through DoUIInvoke
									// on the UI thread. The worker is found through the
									// "CurrentWorker" thread data slot.
									WorkerBase worker = (WorkerBase)System.Threading.Thread.GetData(System.Threading.Thread.GetNamedDataSlot("CurrentWorker"));
									if (worker != null)
									{
										m_queryOverwriteResults = (QueryOverwriteResults)worker.DoUIInvoke(new QueryUserForOverwriteDelegate(QueryUserForOverwrite), new object[] { fileItem.FullPath, dbProp, fileProp });
										if (m_queryOverwriteResults.Stop)
										{
											worker.RequestCancel();
										}
									}
									else
									{
										m_queryOverwriteResults = QueryUserForOverwrite(fileItem.FullPath, dbProp, fileProp);
									}
								}

								// don't process any more properties
								if (m_queryOverwriteResults.Stop)
								{
									break;
								}

								if (m_queryOverwriteResults.UserDecision == QueryOverwriteResults.Decision.UseMediaLibraryValue)
								{
									// don't do anything
								}
								else if (m_queryOverwriteResults.UserDecision == QueryOverwriteResults.Decision.UseFileValue)
								{
									m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, fileProp.PropertyType, fileProp.Value);
								}
							}
							else
							{
								m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, fileProp.PropertyType, fileProp.Value);
							}
						}
					}
					else
					{
						PropertyType foundPropType = null;
						if (fileProp.PropertyType.IsUserDefined)
						{
							if (includeUserDefinedProps)
							{
								foundPropType = m_ItemMgr.FindUserDefinedPropertyType(fileProp.PropertyType.GUID);
								if (foundPropType == null)
								{
									foundPropType = (PropertyType)newUserDefinedPropTypes[fileProp.PropertyType.GUID];
									if (foundPropType == null)
									{
										foundPropType = new PropertyType(fileProp.PropertyType);
										m_UnitOfWork.RegisterNew(foundPropType);
										newUserDefinedPropTypes.Add(foundPropType.GUID, foundPropType);
									}
								}
								if (foundPropType != null)
								{
									m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, foundPropType, fileProp.Value);
								}
							}
						}
						else
						{
							foundPropType = m_ItemMgr.FindPropertyType(fileProp.PropertyType.PropertyTypeEnum);
							if (foundPropType != null)
							{
								m_ItemMgr.SetItemProperty(m_UnitOfWork, dbItem, foundPropType, fileProp.Value);
							}
						}
					}

					// Stop also ends the loop over the remaining properties after a
					// missing-property branch.
					if (m_queryOverwriteResults != null && m_queryOverwriteResults.Stop)
					{
						break;
					}
				}
			}

			if (referenceItems != null)
			{
				foreach (IItem refItem in referenceItems)
				{
					// A new file gets the reference values on fileItem itself, because there is no
					// dbItem for it.
					if (newFile)
					{
						CopyPropertiesFromReferenceItem(fileItem, rootTagTreeNode, refItem, newUserDefinedPropTypes);
					}
					else
					{
						CopyPropertiesFromReferenceItem(dbItem, rootTagTreeNode, refItem, newUserDefinedPropTypes);
					}
				}
			}

			// if the tag tree changed as a result of the file being a part of 
			// this library, then replace the old tree with the new one
			if (rootTagTreeNode.Changed)
			{
				changes.Add(LibraryChange.TagTreeOther);
				m_ItemMgr.SaveTagTree(rootTagTreeNode);
			}
		}

		/// <summary>
		/// Returns null when there is no reference library, and an empty list when nothing matches.
		/// A match needs the same display name and the same known size. Example: sizes 1000 and
		/// 1000 match, while a null size never matches.
		/// </summary>
		private IList LookupReferenceItems(IItem fileItem)
		{
			IList retVal = null;
			if (m_RefItemMgr != null)
			{
				retVal = new ArrayList();

				PropertyLeafNode dnPropNode = new PropertyLeafNode();
				dnPropNode.PropertyType = m_RefItemMgr.FindPropertyType(PropertyTypeEnum.DisplayName);
				dnPropNode.Operator = Operator.Equals;
				dnPropNode.PropertyValue = fileItem.DisplayName;

				FindResults results = m_RefItemMgr.FindItems(dnPropNode, null, -1);
				foreach (IItem item in results.Objects)
				{
					// assume that any file found in the reference library that has the same display name
					// and the same file size refers to the same file in the older version of the library.
					//
					// The reference item may have a null file size if it is offline.
					// The new item may have an unknown file size or a new incorrect one.
					// If the two items have file size then they are the same item.
					if (!fileItem.SizeInBytes.IsNull && !item.SizeInBytes.IsNull && fileItem.SizeInBytes.Value == item.SizeInBytes.Value)
					{
						retVal.Add(item);
					}
				}
			}
			return retVal;
		}

		private void CopyPropertiesFromReferenceItem(IItem item, TagTreeNode rootTagTreeNode, 
			IItem refItem, IDictionary newUserDefinedProps)
		{
			// for each property of item that is to be copied from another library...
			foreach (Property refProp in refItem.GetAllProperties())
			{
				if (refProp.PropertyType.IsUserDefined)
				{
					if (refProp.PropertyType.ValueType == ValueType.Tag)
					{
						// This assumes the reference tree contains the tag's node. A missing node
						// would throw when its Parent is read.
						TagTreeNode refTreeNode = m_refRootTagTreeNode.FindByPropertyTypeGuid(refProp.PropertyType.GUID);

						// treeNodeHierarchy contains the hierarchy of tag tree nodes 
						// that must be added to this library
						Stack treeNodeHierarchy = new Stack();

						// add the actual tag that's being copied
						treeNodeHierarchy.Push(refTreeNode);

						// walk up the tree, adding parents to the treeNodeHierarchy
						// up until the root node
						while (refTreeNode.Parent != m_refRootTagTreeNode)
						{
							refTreeNode = refTreeNode.Parent;
							treeNodeHierarchy.Push(refTreeNode);
						}

						// walk back down the hierarchy, adding missing tag tree nodes
						// to this media library
						TagTreeNode bottomNodeForTag = null;
						// Nodes are popped root-first, so each parent is already in this library's
						// tree before its child is added under it.
						while (treeNodeHierarchy.Count > 0)
						{
							TagTreeNode currNodeInTree = (TagTreeNode)treeNodeHierarchy.Pop();
							PropertyType currPropType = CreateUserDefinedPropertyIfNeeded(currNodeInTree.PropertyType, newUserDefinedProps);
							TagTreeNode foundNode = rootTagTreeNode.FindByPropertyTypeGuid(currNodeInTree.PropertyType.GUID);
							if (foundNode == null)
							{
								foundNode = new TagTreeNode(currPropType);
								if (currNodeInTree.Parent != null && !object.ReferenceEquals(m_refRootTagTreeNode, currNodeInTree.Parent))
								{
									TagTreeNode foundParentNode = rootTagTreeNode.FindByPropertyTypeGuid(currNodeInTree.Parent.PropertyType.GUID);
									foundParentNode.Nodes.Add(foundNode);
								}
								else
								{
									rootTagTreeNode.Nodes.Add(foundNode);
								}
								foundNode.RenameTagPropertyTypeIfNecessary();
							}
							bottomNodeForTag = foundNode;
						}

						// add the corresponding tag property type to the item
						// if the item doesn't already have that tag

						// (first we must check to see if it already has the proper tag,
						// since we're copying according to the element's display name)
						if (item.GetProperty(bottomNodeForTag.PropertyType) == null)
						{
							m_ItemMgr.SetItemProperty(m_UnitOfWork, item, bottomNodeForTag.PropertyType, null);
						}
					}
					else
					{
						// The property is skipped if the item already has it, so importing from a
						// second folder does not add a duplicate value.
						PropertyType foundPropType = CreateUserDefinedPropertyIfNeeded(refProp.PropertyType, newUserDefinedProps);

						// finally, create the new propery. Why: If a file is added to a second watch folder 
						// that has different user-defined property "DimGray" then the first time we will import  
						// the "DimGray" property... the second time we must not import the same property otherwise 
						// the item will have two "DimGray" properties
						if (item.GetProperty(foundPropType) == null)
						{
							m_ItemMgr.SetItemProperty(m_UnitOfWork, item, foundPropType, refProp.Value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks first in the library, then among the types created earlier in this batch, keyed by
		/// GUID. A new copy is registered only once per GUID.
		/// </summary>
		private PropertyType CreateUserDefinedPropertyIfNeeded(PropertyType otherPropType, IDictionary newUserDefinedProps)
		{
			PropertyType retVal = m_ItemMgr.FindUserDefinedPropertyType(otherPropType.GUID);
			if (retVal == null)
			{
				retVal = (PropertyType)newUserDefinedProps[otherPropType.GUID];
				if (retVal == null)
				{
					retVal = new PropertyType(otherPropType);
					m_UnitOfWork.RegisterNew(retVal);
					newUserDefinedProps.Add(retVal.GUID, retVal);
				}
			}
			return retVal;
		}

		private IList ParseFilePathForTags(string filePath)
		{
			IList allUserDefinedPropTypes = m_ItemMgr.FindAllUserDefinedPropertyTypes();
			IList retVal = new ArrayList();
			TagMatcher tagMatcher = MediaMgrController.GetInstance().TagMatcher;

			AddMatchingTagsToList(tagMatcher, allUserDefinedPropTypes, filePath, retVal);

			string[] tokens = FileSystemUtils.Split(filePath);
			for (int ii = 0; ii < tokens.Length; ii++)
			{
				AddMatchingTagsToList(tagMatcher, allUserDefinedPropTypes, tokens[ii], retVal);
			}

			// now check to see if any of the tokens are directories which start with a tag name.
			for (int ii = 0; ii < tokens.Length; ii++)
			{
				foreach (PropertyType propType in allUserDefinedPropTypes)
				{
					if (propType.ValueType == ValueType.Tag && tokens[ii].ToLower().StartsWith(propType.DisplayName.ToLower()))
					{
						if (!retVal.Contains(propType))
						{
							retVal.Add(propType);
						}
					}
				}
			}

			return retVal;
		}

		private void AddMatchingTagsToList(TagMatcher matcher, IList propTypes, string text, IList tagList)
		{
			IList matches = matcher.FindMatchingTags(text);
			foreach (AutoTagPatternEntry entry in matches)
			{
				foreach (PropertyType propType in propTypes)
				{
					bool foundMatch = false;
					// An entry that carries a tag GUID is matched by GUID. Without a GUID it is
					// matched by display name, ignoring case. At most one property type is taken
					// per entry.
					if (entry.TagGuid != Guid.Empty)
					{
						foundMatch = (propType.GUID == entry.TagGuid);
					}
					else
					{
						foundMatch = (String.Compare(propType.DisplayName, entry.TagName, true) == 0);
					}

					if (foundMatch)
					{
						if (tagList.Contains(propType))
						{
							break;	// tag has already been set for this file
						}
						else
						{
							tagList.Add(propType);
							break;
						}
					}
				}
			}
		}

		private delegate QueryOverwriteResults QueryUserForOverwriteDelegate(string filePath, Property dbProp, Property fileProp);

		private QueryOverwriteResults QueryUserForOverwrite(string filePath, Property dbProp, Property fileProp)
		{
			MediaMgrController mgrController = MediaMgrController.GetInstance();
			using (UIQueryOverwriteProperty dialog = new UIQueryOverwriteProperty(filePath, dbProp, fileProp))
			{
				dialog.ShowDialog(mgrController.AppFrameWindow);
				return dialog.Results;
			}
		}
	}
}
