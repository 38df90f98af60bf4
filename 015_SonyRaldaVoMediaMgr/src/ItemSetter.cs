using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// This class allows the callers of the IFileIOHost.PopulateProperties method to set
	/// various properties on the exchange item.
	/// </summary>
	public class ItemSetter : IItemPropertySetter
	{
		private IItem m_item;
		private IItemMgr m_itemMgr;

		public ItemSetter(IItemMgr itemMgr, IItem item, bool includeUserDefinedProps, TagTreeNode newUserDefinedTreeNodes, System.Collections.IDictionary newUserDefinedPropTypes)
		{
			m_itemMgr = itemMgr;
			m_item = item;
			m_includeUserDefinedProps = includeUserDefinedProps;
			m_newUserDefinedTreeNodes = newUserDefinedTreeNodes;
			m_newUserDefinedPropertyTypes = newUserDefinedPropTypes;
			m_propFace = new PropertyFace();
		}

		/// <summary>
		/// Called to set a string-based property on an exchange item.
		/// </summary>
		public void SetString(PropertyTypeEnum type, [System.Runtime.InteropServices.MarshalAs  (System.Runtime.InteropServices.UnmanagedType.LPWStr)] string propertyValue)
		{
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, propertyValue);
			m_item.AddProperty(prop);
		}

		/// <summary>
		/// Called to set a Boolean-based property on an exchange item.
		/// </summary>
		public void SetBoolean(PropertyTypeEnum type, bool propertyValue)
		{
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, propertyValue);
			m_item.AddProperty(prop);
		}

		/// <summary>
		/// Called to set a DateTime-based property on an exchange item.
		/// </summary>
		public void SetDateTime(PropertyTypeEnum type, DateTime propertyValue)
		{
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, propertyValue);
			m_item.AddProperty(prop);
		}

		/// <summary>
		/// Called to set a double-based property on an exchange item.
		/// </summary>
		public void SetDouble(PropertyTypeEnum type, double propertyValue)
		{
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, propertyValue);
			m_item.AddProperty(prop);
		}

		/// <summary>
		/// Called to set a Int64-based property on an exchange item.
		/// </summary>
		public void SetInt64(PropertyTypeEnum type, long propertyValue)
		{
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, propertyValue);
			m_item.AddProperty(prop);
		}

		/// <summary>
		/// Called to set a enum-based property on an exchange item.
		/// </summary>
		public void SetEnum(PropertyTypeEnum type, int propertyValue)
		{
			object v;
			switch (type)
			{
				case PropertyTypeEnum.FileFormat:
					// Enum.ToObject does not validate, so out-of-range host values still come
					// through as enum values.
					v = Enum.ToObject(typeof(FileFormat), propertyValue);
					break;

				case PropertyTypeEnum.ACID_Type:
					v = Enum.ToObject(typeof(ACIDType), propertyValue);
					break;

				case PropertyTypeEnum.FieldOrder:
					v = Enum.ToObject(typeof(FieldOrder), propertyValue);
					break;

				case PropertyTypeEnum.AlphaChannelMode:
					v = Enum.ToObject(typeof(AlphaChannelMode), propertyValue);
					break;

				default:
					string msg = "ItemSetter needs support for new enumeration " + type.ToString();
					// Any enumerated property without a case here is rejected so that it is never
					// stored as a bare int.
					throw new MediaMgrException(msg);
			}
			PropertyType propType = m_itemMgr.FindPropertyType(type);
			Property prop = new Property(propType, v);
			m_item.AddProperty(prop);

			// A FileFormat always gets a readable FileFormatString property added alongside it.
			if (type == PropertyTypeEnum.FileFormat)
			{
				string strVal = m_propFace.GetDisplayNameForEnum((FileFormat)v);

				propType = m_itemMgr.FindPropertyType(PropertyTypeEnum.FileFormatString);
				prop = new Property(propType, strVal);
				m_item.AddProperty(prop);
			}
		}


		TagTreeNode m_newUserDefinedTreeNodes;
		System.Collections.IDictionary m_newUserDefinedPropertyTypes;
		bool m_includeUserDefinedProps;
		PropertyFace m_propFace;

		/// <summary>
		/// Called to set a user-defined property on an exchange item.
		/// </summary>
		public void SetUserDefined(UserDefinedProperty udp)
		{
			if (!m_includeUserDefinedProps)
			{
				// Skip it!
				return;
			}

			// Find the potentially existing user-defined property type.
			PropertyType ptUdp = m_itemMgr.FindUserDefinedPropertyType(udp.guid);
			// Lookup order is existing library types, then types created earlier in this same
			// populate call, then a new type; this keeps repeated guids from making duplicate
			// types.
			if (null == ptUdp)
			{
				// If it doesn't already exist, look among the new ones and create a new PropertyType if needed.
				ptUdp = (PropertyType)m_newUserDefinedPropertyTypes[udp.guid];
				if (null == ptUdp)
				{
					ptUdp = new PropertyType(udp.name, udp.valueType, udp.guid);
					ptUdp.ImageInternalId = udp.imageInternalId;

					// Keyed by guid; the lookup above ensures Add never sees a duplicate key.
					m_newUserDefinedPropertyTypes.Add(ptUdp.GUID, ptUdp);
				}
			}

			// Tags are placed into the tree of new user-defined nodes so the parent-child relationship is kept.
			if (udp.valueType == ValueType.Tag)
			{
				TagTreeNode newNode = new TagTreeNode(ptUdp);

				// If this udp has a parent then it is added under the parent's node.
				if (System.Guid.Empty != udp.parentProperty)
				{
					// The parent must already be in the new-node tree, so the host has to send
					// parents before children; otherwise parentNode is null.
					TagTreeNode parentNode = m_newUserDefinedTreeNodes.FindByPropertyTypeGuid(udp.parentProperty);
					parentNode.Nodes.Add(newNode);
				}
				else
				{
					m_newUserDefinedTreeNodes.Nodes.Add(newNode);
				}

				// Update the name if it's the original default name "Tag"
				newNode.RenameTagPropertyTypeIfNecessary();
			}

			// Add the property to the item so the value makes it into the .ex file. Per the spec, we don't add the value if the property
			// is a placeholder. The UDP will still make it into the user-defined House of Property's.
			if (!udp.isPlaceHolderProperty)
			{
				// Create the new user-defined property
				Property prop = new Property(ptUdp, udp.value);
				if (ptUdp.ValueType == ValueType.String && prop.Value == null)
				{
					// A string property never holds null.
					prop.Value = string.Empty;	// Use empty string rather than null where string types require non-null values
				}
				m_item.AddProperty(prop);
			}
		}
	}
}
