using System;
using System.IO;
using System.Collections;

using NullableTypes;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// Summary description for ItemFactory.
	/// </summary>
	public class ItemFactory
	{
		IItemMgr m_itemMgr;								// Each item factory is associated with an item manager
		log4net.ILog m_log;
		IList m_filterExtensions;		// Extensions of files that the item factory should ignore

		public ItemFactory(IItemMgr itemMgr)
		{
			m_log = log4net.LogManager.GetLogger(this.GetType());

			m_itemMgr = itemMgr;
			
			// These are the library's own data files; CreateFromFile returns null for them before
			// touching the file system.
			m_filterExtensions = new ArrayList();
			m_filterExtensions.Add(".sfk");
			m_filterExtensions.Add(".sfap");
			m_filterExtensions.Add(".sfl");
		}


		/// <summary>
		/// Creates an item that is not backed by a file.
		/// </summary>
		/// <param name="displayName"></param>
		/// <param name="uniqueId"></param>
		/// <returns></returns>
		public IItem CreateVirtualItem(string displayName, Guid uniqueId)
		{
			Item newItem = new Item(displayName, uniqueId);

			// The leading "*" marks a virtual item's path, and the guid keeps it unique, so it
			// cannot clash with a file path.
			newItem.FullPath = @"*" + uniqueId.ToString();
			
			return newItem;
		}



		/// <summary>
		/// .NET 1.1 contains a bug.
		/// http://lab.msdn.microsoft.com/ProductFeedback/viewFeedback.aspx?feedbackId=FDBK51983
		/// </summary>
		/// <param name="theDateTime"></param>
		/// <returns></returns>
		DateTime RangeCheckDateTime(DateTime theDateTime)
		{
			// Any value at or below MinValue, or at or above MaxValue, is replaced by the current
			// UTC time, so stored dates always fall strictly inside the DateTime range.
			if (theDateTime.CompareTo(DateTime.MinValue) <= 0)
			{
				theDateTime = DateTime.UtcNow;
			}
			else if (theDateTime.CompareTo(DateTime.MaxValue) >= 0)
			{
				theDateTime = DateTime.UtcNow;
			}
			return theDateTime;
		}

		/// <summary>
		/// Creates a new item from a file. Fulfills part of the idea that the ItemFactory is built for -- to create new items from a file.
		/// </summary>
		/// <param name="fullPath">File to create an item from</param>
		/// <param name="createParams">Stuff like whether or not mp3s should be included, .ex files, etc.</param>
		/// <returns>The new item, or null if the item isn't supposed to be included based on the createParams</returns>

		public IItem CreateFromFile(string fullPath, ItemFactoryCreateParams createParams, out TagTreeNode newUserDefinedTreeNodes, out IDictionary newUserDefinedPropTypes)
		{
			// Both out values are always non-null, even when null is returned, so callers can read
			// them without a check.
			newUserDefinedTreeNodes = new TagTreeNode(null);
			newUserDefinedPropTypes = new System.Collections.Specialized.HybridDictionary();

			// OK, before we parse anything let's try to filter out any files with extensions we ignore
			string ext = Path.GetExtension(fullPath);
			foreach (string filterExt in m_filterExtensions)
			{
				// See http://msdn.microsoft.com/library/en-us/vblr7/html/vabsestring_compare.asp
				if (0 == String.Compare(ext, 0, filterExt, 0, filterExt.Length, true))
				{
					return null;
				}
			}

			// Get the detail corresponding to the file system directly
			FileInfo fileInfo = new FileInfo(fullPath);

			// Create the exchange item
			Item exchangeItem = new Item(fileInfo.Name);
			
			string remoteBase;
			// The volume comes from the item manager; remoteBase is ignored here.
			exchangeItem.Volume = m_itemMgr.MapPathToVolume(fullPath, out remoteBase);

			exchangeItem.FullPath = fullPath;
			exchangeItem.SizeInBytes = fileInfo.Length;
			try
			{
				// The property is assigned first and read back through .Value, so the range check
				// sees the value as the setter stored it.
				exchangeItem.CreatedUtcRounded = fileInfo.CreationTimeUtc;
				exchangeItem.CreatedUtcRounded = RangeCheckDateTime(exchangeItem.CreatedUtcRounded.Value); 
			}
			catch (System.ArgumentOutOfRangeException ex)
			{
				// Working around .NET 1.1 bug
				m_log.Warn("Working around .NET 1.1 bug on file creation time for " + fullPath, ex);
				// If reading the file time throws, the current time is used, so the item is still
				// created.
				exchangeItem.CreatedUtcRounded = DateTime.UtcNow;
			}
			try
			{
				exchangeItem.LastModifiedUtcRounded = fileInfo.LastWriteTimeUtc;
				exchangeItem.LastModifiedUtcRounded = RangeCheckDateTime(exchangeItem.LastModifiedUtcRounded.Value);
			}
			catch (System.ArgumentOutOfRangeException ex)
			{
				// Working around .NET 1.1 bug
				m_log.Warn("Working around .NET 1.1 bug on file last write time for " + fullPath, ex);
				exchangeItem.LastModifiedUtcRounded = DateTime.UtcNow;
			}

			IFileIOHost fileIOHost = AssemblyLoad.GetInstance().IFileIOHost;

			if (fileIOHost != null)
			{
				ItemSetter itemSetter = new ItemSetter(m_itemMgr, exchangeItem, createParams.IncludeUserDefinedProps, newUserDefinedTreeNodes, newUserDefinedPropTypes);

				// Populate the properties in the item by calling into the handler. Eventually the active handler may set
				// additional user-defined properties. Those user-defined properties need to get added to the user-defined
				// property pool first before we add the item to the list.

				try
				{
					if (m_log.IsInfoEnabled)
					{
						m_log.Info("About to populate props on " + fullPath);
					}
					int propsPopulatedCount = 0;
					// A negative count means the host rejected the file; the item is dropped
					// rather than kept with partial properties.
					fileIOHost.PopulateProperties(fullPath, itemSetter, out propsPopulatedCount);
					if (propsPopulatedCount < 0)
					{
						exchangeItem = null;
					}
				}
				catch (System.Exception x)
				{
					m_log.Error("Exception trying to create Item from file " + fullPath, x);
					// Any exception from the host also drops the item. Properties types collected
					// by the setter may already be in the out collections.
					exchangeItem = null;
				}
				GC.KeepAlive(itemSetter);	// Keep this so the compiler won't complain about assignment with out use
				GC.KeepAlive(fullPath);		// Keep this so the compiler won't complain about assignment with out use
			}

			// Make sure the file is of a media type the user requested
			if (exchangeItem != null && !createParams.AllowUnknownFormat)
			{
				bool filterItemOut = true;
				PropertyType propType;
				Property property;
				
				propType = m_itemMgr.FindPropertyType(PropertyTypeEnum.HasAudio);
				property = exchangeItem.GetProperty(propType);
				if (property != null && property.ValueAsBool == true && createParams.AllowAudio == true)
				{
					filterItemOut = false;
				}

				propType = m_itemMgr.FindPropertyType(PropertyTypeEnum.HasVideo);
				property = exchangeItem.GetProperty(propType);
				if (property != null && property.ValueAsBool == true && createParams.AllowVideo == true)
				{
					filterItemOut = false;
				}

				propType = m_itemMgr.FindPropertyType(PropertyTypeEnum.HasImage);
				property = exchangeItem.GetProperty(propType);
				if (property != null && property.ValueAsBool == true && createParams.AllowImage == true)
				{
					filterItemOut = false;
				}

				propType = m_itemMgr.FindPropertyType(PropertyTypeEnum.HasMIDI);
				property = exchangeItem.GetProperty(propType);
				if (property != null && property.ValueAsBool == true && createParams.AllowMIDI == true)
				{
					filterItemOut = false;
				}

				if (filterItemOut == true)
				{
					exchangeItem = null;
				}
			}

			// Now couple value types to the property types via the flat racks
			if (exchangeItem != null)
			{
				// This runs only on items that are kept, after filtering, so dropped files never
				// get fields created.
				exchangeItem.CreatePropertiesStoredAsFields(m_itemMgr);
			}

			return exchangeItem;
		}
	}
}
