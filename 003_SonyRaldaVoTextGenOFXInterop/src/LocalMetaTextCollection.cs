using System;
using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.OFXInterop
{
	/// <summary>
	/// A built-in text animation with the resource ID its description was looked up by.
	/// </summary>
	public class LocalMetaTextCollectionItem
	{
		public LocalMetaTextCollectionItem(string id, MetaTextCollectionItem item)
		{
			ID = id;
			Item = item;
		}

		public string ID { get; private set; }
		public MetaTextCollectionItem Item { get; private set; }

		public string Description
		{
			get { return Item.Description; }
		}
	}

	/// <summary>
	/// The text animations offered to the host: the built-in ones (from the CoreGraphics
	/// "MetaTextCollections." resources, keeping the resource ID of each so the host can ask for
	/// it by ID) and the user's custom ones of MetaTextCollection.
	/// </summary>
	public class LocalMetaTextCollection
	{
		private class StaticConstructor
		{
			internal static readonly LocalMetaTextCollection Instance = new LocalMetaTextCollection();
		}

		private List<LocalMetaTextCollectionItem> items = new List<LocalMetaTextCollectionItem>();

		private LocalMetaTextCollection()
		{
			Type space = typeof(MetaTextCollection);
			string prefix = ResManager.ResourcePath(space, string.Empty) + "MetaTextCollections.";

			foreach (string name in ResManager.GetResourceNames(space))
			{
				if (name.StartsWith(prefix))
				{
					try
					{
						MetaTextCollectionItem item = (MetaTextCollectionItem)SerializerCache.Deserialize(
							space, "MetaTextCollections." + name.Substring(prefix.Length), typeof(MetaTextCollectionItem));

						string id = item.Description;
						if (!string.IsNullOrEmpty(id) && id.StartsWith("_"))
						{
							item.Description = ResManager.GetDisplayString(typeof(MetaTextCollectionItem), id);
						}
						items.Add(new LocalMetaTextCollectionItem(id, item));
					}
					catch (Exception)
					{
					}
				}
			}
			items.Sort((a, b) => string.Compare(a.Description, b.Description));
		}

		public static LocalMetaTextCollection Instance
		{
			get { return StaticConstructor.Instance; }
		}

		public List<LocalMetaTextCollectionItem> Items
		{
			get { return items; }
		}

		public List<MetaTextCollectionItem> CustomItems
		{
			get { return MetaTextCollection.Instance.CustomItems; }
		}
	}
}
