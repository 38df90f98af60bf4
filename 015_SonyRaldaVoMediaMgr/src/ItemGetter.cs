using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
	public class ItemGetter : IItemPropertyGetter
	{
		IItem m_item;
		IItemMgr m_itemMgr;	// This will really only be needed for user-defined properties
		IList m_udps;		// List of serializable UDP structs

		public ItemGetter(IItemMgr itemMgr, IItem item, TagTreeNode rootNode)
		{
			m_itemMgr = itemMgr;
			m_item = item;
			m_udps = BuildUserDefinedPropertyList(rootNode);
		}
		
		public bool GetString(PropertyTypeEnum type, out string propertyValue)
		{
			// Out values get defaults even when the property is missing; callers should check the
			// return value first.
			propertyValue = String.Empty;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = prop.ValueAsString;
			}
			return (null != prop); // Returns false if doesn't exist
		}

		public bool GetBoolean(PropertyTypeEnum type, out bool propertyValue)
		{
			propertyValue = false;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = prop.ValueAsBool;
			}
			return (null != prop); // Returns false if doesn't exist
		}

		public bool GetDateTime(PropertyTypeEnum type, out DateTime propertyValue)
		{
			propertyValue = DateTime.Now;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = (DateTime)(prop.Value);
			}
			return (null != prop); // Returns false if doesn't exist
		}

		public bool GetDouble(PropertyTypeEnum type, out double propertyValue)
		{
			propertyValue = 0.0;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = prop.ValueAsDouble;
			}
			return (null != prop); // Returns false if doesn't exist
		}

		public bool GetInt64(PropertyTypeEnum type, out Int64 propertyValue)
		{
			propertyValue = 0;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = Convert.ToInt64(prop.Value);
			}
			return (null != prop); // Returns false if doesn't exist
		}

		public bool GetEnum(PropertyTypeEnum type, out int propertyValue)
		{
			propertyValue = 0;
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = m_item.GetProperty(propType);
			if (prop != null)
			{
				propertyValue = prop.ValueAsInt;
			}
			return (null != prop); // Returns false if doesn't exist
		}
		
		public void GetUserDefinedCount(out int count)
		{
			count = m_udps.Count;
		}
		
		public void GetUserDefined(int index, out UserDefinedProperty udp)
		{
			if (index < 0 || index >= m_udps.Count)
			{
				// Negative indexes are rejected too, even though the message says too large.
				throw new System.ArgumentOutOfRangeException("Index value of " + index + " is too large.");
			}

			udp = (UserDefinedProperty)m_udps[index];
		}

		IList BuildUserDefinedPropertyList(TagTreeNode rootNode)
		{
			IList unsupportedSoftValues = m_item.GetUserDefinedProperties();

			// Resize the memory for the UDP list to contain twice as many entries as the list has so we don't need to
			// reallocate the memory later
			IList udps = new ArrayList(unsupportedSoftValues.Count * 2) ;

			foreach (Property property in unsupportedSoftValues)
			{
				// Each tag also brings in its ancestor tags as placeholders, so the receiver can
				// rebuild the hierarchy.
				if (property.PropertyType.ValueType == ValueType.Tag)
				{
					// We've got to add placeholder props
					TagTreeNode node = rootNode.FindByPropertyTypeGuid(property.PropertyType.GUID);

					// Push these guys into a stack, so we can pop them off one by one
					Stack nodeVisitor = new Stack();
					// This node must be in rootNode's tree; a missing guid makes node null and
					// this line throws.
					nodeVisitor.Push(node.PropertyType);

					// Push on the parent propoerty types, if the are treenodes that have PropertyTypes associated with them.
					while (node.Parent != null)
					{
						node = node.Parent;
						if (node.PropertyType != null)
						{
							nodeVisitor.Push(node.PropertyType);
						}
					}

					// Add the items, if they're not already in the list, including placeholder items, starting from the root at the bottom level in the tree.
					System.Guid parentGuid = Guid.Empty;
					// Pop returns the root-most ancestor first, so every parentGuid refers to an
					// entry added earlier. Example: for A > B > C, the entries added are A
					// (placeholder), B (placeholder, parent A), then C (real, parent B).
					while (nodeVisitor.Count > 0)
					{
						PropertyType pt = (PropertyType)nodeVisitor.Pop();

						bool alreadyInList = false;

						for (int i = 0; i < udps.Count; ++i)
						{
							UserDefinedProperty udp = (UserDefinedProperty)udps[i];
							if (udp.guid == pt.GUID)
							{
								alreadyInList = true;
								// Only the last popped type is the tag the item actually has, so
								// only it turns an earlier placeholder into a real entry;
								// ancestors found again keep their existing state.
								if (nodeVisitor.Count == 0)
								{
									// We want to replace the placeholder property with the real property so we get the value
									udp.isPlaceHolderProperty = false;
									// UserDefinedProperty is copied out of the list as a value, so
									// the change has to be written back.
									udps[i] = udp;
								}
								break;
							}
						}

						if (!alreadyInList)
						{
							UserDefinedProperty udp = new UserDefinedProperty();
							udp.guid = pt.GUID;
							udp.name = pt.DisplayName;
							// A null image becomes -1, which means no image.
							udp.imageInternalId = pt.ImageInternalId.IsNull ? -1 : pt.ImageInternalId.Value;
							udp.valueType = pt.ValueType;
							udp.parentProperty = parentGuid;

							// if there's more to go then we're done with placeholders
							udp.isPlaceHolderProperty = (nodeVisitor.Count > 0);
							
							udps.Add(udp);
						}

						parentGuid = pt.GUID;
					}
				}
				else
				{
					UserDefinedProperty udp = new UserDefinedProperty();

					udp.guid = property.PropertyType.GUID;
					udp.name = property.PropertyType.DisplayName;
					udp.imageInternalId = property.PropertyType.ImageInternalId.IsNull ? -1 : property.PropertyType.ImageInternalId.Value;
					udp.valueType = property.PropertyType.ValueType;
					udp.value = property.Value;
					udp.parentProperty = System.Guid.Empty;
					udp.isPlaceHolderProperty = false;

					// Non-tag values go to the front, so they come before all tag entries, in
					// reverse of the order they were read.
					udps.Insert(0, udp);
				}
				
			}

			return udps;
		}
	}
}
