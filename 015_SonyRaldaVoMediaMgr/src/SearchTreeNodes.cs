using System;
using System.Resources;
using log4net;
using SyncMenuItem = Syncfusion.Windows.Forms.MenuItem;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
	[Serializable]
	public abstract class SearchNode
	{
		protected SearchNode()
		{
		}
	}

	[Serializable]
	public class LinkNode : SearchNode
	{
		/// <summary>
		/// A link node joins two subtrees with AND or OR; PredicateFactory always fills both
		/// children.
		/// </summary>
		public LinkOperator linkOperator;
		public SearchNode leftNode;
		public SearchNode rightNode;
	}

	[Serializable]
	public abstract class LeafNode : SearchNode
	{
		/// <summary>
		/// When set, the search keeps items that do not match this condition.
		/// </summary>
		public bool NegateSearch = false;

		protected LeafNode()
		{
		}
	}

	[Serializable]
	public class PropertyLeafNode : LeafNode
	{
		// Data path
		public PropertyType PropertyType;
		public Operator Operator;
		public object PropertyValue;

		// UI
		public string PropertyValueFace;
		/// <summary>
		/// Fields under UI are for redisplaying the condition; matching uses the data path fields.
		/// </summary>
		public LiteralRanges LiteralRanges;
	}

	[Serializable]
	public class TextLeafNode : LeafNode
	{
		// Data path
		public Operator Operator;
		public string Value;

		// UI
		public LiteralRanges LiteralRanges;
	}

	[Serializable]
	public class RelationLeafNode : LeafNode
	{
		// Data path
		public IItem SourceItem;
		/// <summary>
		/// The relation type also decides what kind of item TargetItem is.
		/// </summary>
		public RelationType RelationType;	// indicates target type
		public IItem TargetItem;
	}

	// Sort order of search results
	// List< SortOrder >: sort on each property, even if they are the same. (ie Order by Orders, Orders)
	// Abstracted from PropertyType so that QTA could be supported in subclasses.
	[Serializable]
	public class SortOrderNode
	{
		public PropertyType PropertyType;
		public bool IsAscending;

		public SortOrderNode(PropertyType pt, bool isAscending)
		{
			// A null property throws at once, so every sort node names a property.
			if (pt == null)
			{
				throw new MediaMgrException(
					"PropertyType is a required argument for SortOrderNode constructor.");
			}

			this.PropertyType = pt;
			this.IsAscending = isAscending;			
		}
	}
}
