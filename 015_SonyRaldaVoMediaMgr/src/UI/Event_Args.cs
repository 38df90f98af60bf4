/*
 * Data carriers for the UI events: query requests, vector lookups, tag changes on items, item
 * removal and selection changes. Fields are public and are set by whoever raises the event;
 * handlers read them or fill the lists.
 */
using Sony.RaldaVo.MediaMgr;
using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr.UI
{
	#region Event Args

	public class QueryEventArgs : EventArgs
	{
		public SearchNode SearchNode;
		public int MaxItems;
	}

	public class VectorQueryEventArgs : EventArgs
	{
		public SearchNode SearchNode;
		/// <summary>
		/// Stays null unless the raiser supplies vector details.
		/// </summary>
		public VectorEventArgs VectorInfo = null;
	}

	public class VectorEventArgs
	{
		public SearchNode SearchNodeVector;
		public VectorEventInvoker VectorInvoker;
		public string VectorName;
		public PropertyType EditorPropertyType;
		public object EditorPropertyValue;

		public VectorEventArgs(PropertyType editorPropType, object editorPropValue, SearchNode searchNode, string name, VectorEventInvoker invoker)
		{
			EditorPropertyType = editorPropType;
			EditorPropertyValue= editorPropValue; 
			SearchNodeVector = searchNode;
			VectorInvoker = invoker;
			VectorName = name;
		}
	}
	
	public class ItemTagEventArgs : EventArgs
	{
		public TagOperation TagOperation;
		public IList TagPropertyTypes;
		public IList Items;
		public IList Paths;
		public IList SmartItems;

		/// <summary>
		/// All four lists start empty, so handlers can add to them without null checks.
		/// </summary>
		public ItemTagEventArgs(TagOperation operation)
		{
			this.TagOperation = operation;
			TagPropertyTypes = new ArrayList();
			Items = new ArrayList();
			Paths = new ArrayList();
			SmartItems = new ArrayList();
		}
	}

	/// <summary>
	/// Identifies one item by its GUID together with the media library that holds it.
	/// </summary>
	public class SmartItem
	{
		public Guid ItemUniqueID;
		//Medialibrary where item resides
		public string MediaLibraryUniqueID;
	}

	public class ItemRemoveEventArgs : EventArgs
	{
		public IList Items;

		public ItemRemoveEventArgs()
		{
			Items = new ArrayList();
		}
	}

	public class TagEventArgs : EventArgs
	{
		public TagOperation TagOperation;
		public IList TagPropertyTypes;

		public TagEventArgs(TagOperation operation)
		{
			this.TagOperation = operation;
			TagPropertyTypes = new ArrayList();
		}
	}

	public class SelectionChangedEventArgs : EventArgs
	{
		public IList ItemList;

		/// <summary>
		/// Stores the caller's list reference rather than a copy, so later changes to that list
		/// show through ItemList.
		/// </summary>
		public SelectionChangedEventArgs(IList items)
		{
			ItemList = items;
		}
	}


	#endregion

}
