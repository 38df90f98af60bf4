using System;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// A node of the in-memory tag tree. The root node has no property type; every other node
	/// holds the tag (a user defined PropertyType of ValueType.Tag) it stands for. ItemMgr loads
	/// the tree from, and saves it to, the nested-set rows of PropertyTypeTreeNode.
	/// Adding or removing a node marks the tree changed until RecursivelyResetChanged.
	/// </summary>
	public class TagTreeNode
	{
		/// <summary>
		/// The child list of a node; it keeps the children's Parent in step.
		/// </summary>
		private class TagTreeNodeList : ITagTreeNodeList
		{
			private TagTreeNode m_owner;
			private ArrayList m_nodes = new ArrayList();

			public TagTreeNodeList(TagTreeNode owner)
			{
				m_owner = owner;
			}

			public int Count
			{
				get { return m_nodes.Count; }
			}

			public void Add(TagTreeNode tn)
			{
				if (tn.m_parent != null)
					tn.m_parent.Nodes.Remove(tn);
				tn.m_parent = m_owner;
				m_nodes.Add(tn);
				m_owner.m_changed = true;
			}

			public void Remove(TagTreeNode tn)
			{
				if (m_nodes.Contains(tn))
				{
					m_nodes.Remove(tn);
					tn.m_parent = null;
					m_owner.m_changed = true;
				}
			}

			public void Clear()
			{
				foreach (TagTreeNode tn in m_nodes)
					tn.m_parent = null;
				if (m_nodes.Count > 0)
					m_owner.m_changed = true;
				m_nodes.Clear();
			}

			public bool Contains(TagTreeNode tn)
			{
				return m_nodes.Contains(tn);
			}

			public IEnumerator GetEnumerator()
			{
				return m_nodes.GetEnumerator();
			}
		}

		private PropertyType m_propertyType;
		private TagTreeNode m_parent;
		private TagTreeNodeList m_nodes;
		private bool m_changed;

		/// <summary>
		/// A node for the tag propertyType; null makes a root node.
		/// </summary>
		public TagTreeNode(PropertyType propertyType)
		{
			m_propertyType = propertyType;
			m_nodes = new TagTreeNodeList(this);
		}

		public PropertyType PropertyType
		{
			get { return m_propertyType; }
		}

		/// <summary>
		/// The parent node, null for the root or a node not in a tree.
		/// </summary>
		public TagTreeNode Parent
		{
			get { return m_parent; }
		}

		public ITagTreeNodeList Nodes
		{
			get { return m_nodes; }
		}

		/// <summary>
		/// True when a node was added to or removed from this node or any node below it.
		/// </summary>
		public bool Changed
		{
			get
			{
				if (m_changed)
					return true;
				foreach (TagTreeNode child in m_nodes)
				{
					if (child.Changed)
						return true;
				}
				return false;
			}
		}

		public void RecursivelyResetChanged()
		{
			m_changed = false;
			foreach (TagTreeNode child in m_nodes)
				child.RecursivelyResetChanged();
		}

		/// <summary>
		/// Finds the node of the tag with this guid in this node's subtree, or null.
		/// </summary>
		public TagTreeNode FindByPropertyTypeGuid(Guid guid)
		{
			if (m_propertyType != null && m_propertyType.GUID == guid)
				return this;
			foreach (TagTreeNode child in m_nodes)
			{
				TagTreeNode found = child.FindByPropertyTypeGuid(guid);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// Adds to this tree every node of sourceTree whose tag it does not hold yet, under the
		/// node of the same parent tag (or under this node when the parent is the source root).
		/// </summary>
		public void CopyTagsFromTree(TagTreeNode sourceTree)
		{
			if (sourceTree == null)
				return;
			CopyChildren(sourceTree, this);
		}

		private void CopyChildren(TagTreeNode sourceParent, TagTreeNode destParent)
		{
			foreach (TagTreeNode sourceChild in sourceParent.Nodes)
			{
				TagTreeNode destChild = FindByPropertyTypeGuid(sourceChild.PropertyType.GUID);
				if (destChild == null)
				{
					destChild = new TagTreeNode(sourceChild.PropertyType);
					destParent.Nodes.Add(destChild);
				}
				CopyChildren(sourceChild, destChild);
			}
		}

		/// <summary>
		/// Gives the tag a name its siblings don't use yet: the original name is numbered
		/// (see GenerateNewTagName), counting up from 1.
		/// </summary>
		public void RenameTagPropertyTypeIfNecessary()
		{
			if (m_propertyType == null || m_parent == null)
				return;

			string originalName = m_propertyType.DisplayName;
			int counter = 1;
			while (SiblingHasName(m_propertyType.DisplayName))
			{
				m_propertyType.DisplayName = GenerateNewTagName(originalName, counter);
				++counter;
			}
		}

		private bool SiblingHasName(string name)
		{
			foreach (TagTreeNode sibling in m_parent.Nodes)
			{
				if (sibling != this && sibling.PropertyType != null && sibling.PropertyType.DisplayName == name)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The name of the variantCount-th variant of a tag name, e.g. "Tag (2)".
		/// </summary>
		public static string GenerateNewTagName(string name, int variantCount)
		{
			return String.Format("{0} ({1})", name, variantCount);
		}

		public override string ToString()
		{
			return m_propertyType == null ? String.Empty : m_propertyType.DisplayName;
		}
	}
}
