// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public enum NodePositions { Next, Previous }

    /// <summary>A node of a TreeViewAdv: text, tag, images, a three-state check and child nodes.</summary>
    public class TreeNodeAdv
    {
        private string text = string.Empty;
        private object tag;
        private readonly TreeNodeAdvCollection nodes;
        internal TreeNodeAdv parent;
        internal TreeViewAdv treeView; // set on the root only
        private CheckState checkState = CheckState.Unchecked;
        private int[] leftImageIndices = new int[0];
        private bool expanded;
        private bool themesEnabled = true;

        public TreeNodeAdv()
        {
            nodes = new TreeNodeAdvCollection(this);
        }

        public TreeNodeAdv(string text)
            : this()
        {
            this.text = text ?? string.Empty;
        }

        /// <summary>The tree the node is in (null while it is in none).</summary>
        public TreeViewAdv TreeView
        {
            get
            {
                TreeNodeAdv n = this;
                while (n.parent != null)
                    n = n.parent;
                return n.treeView;
            }
        }

        private void Changed(bool structure)
        {
            TreeViewAdv tv = TreeView;
            if (tv != null)
                tv.OnNodeChanged(structure);
        }

        public string Text
        {
            get { return text; }
            set { text = value ?? string.Empty; Changed(false); }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public TreeNodeAdvCollection Nodes { get { return nodes; } }

        /// <summary>The parent node; nodes at the top of a tree have the tree's Root as parent.</summary>
        public TreeNodeAdv Parent { get { return parent; } }

        public int Level
        {
            get
            {
                int level = -1;
                for (TreeNodeAdv n = parent; n != null; n = n.parent)
                    level++;
                return level;
            }
        }

        public int Index { get { return parent == null ? -1 : parent.nodes.IndexOf(this); } }

        public TreeNodeAdv NextNode
        {
            get
            {
                if (parent == null) return null;
                int i = parent.nodes.IndexOf(this);
                return i >= 0 && i + 1 < parent.nodes.Count ? parent.nodes[i + 1] : null;
            }
        }

        public TreeNodeAdv PrevNode
        {
            get
            {
                if (parent == null) return null;
                int i = parent.nodes.IndexOf(this);
                return i > 0 ? parent.nodes[i - 1] : null;
            }
        }

        public int[] LeftImageIndices
        {
            get { return leftImageIndices; }
            set { leftImageIndices = value ?? new int[0]; Changed(false); }
        }

        public bool ThemesEnabled
        {
            get { return themesEnabled; }
            set { themesEnabled = value; }
        }

        /// <summary>The check; a change raises the tree's BeforeCheck (which may cancel it) and AfterCheck.</summary>
        public CheckState CheckState
        {
            get { return checkState; }
            set
            {
                if (checkState == value)
                    return;
                TreeViewAdv tv = TreeView;
                if (tv != null && !tv.RaiseBeforeCheck(this, value))
                    return;
                checkState = value;
                Changed(false);
                if (tv != null)
                    tv.RaiseAfterCheck(this);
            }
        }

        public bool Checked
        {
            get { return checkState == CheckState.Checked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        public bool IsSelected
        {
            get
            {
                TreeViewAdv tv = TreeView;
                return tv != null && tv.SelectedNodes.Contains(this);
            }
        }

        /// <summary>The height of the node's row in its tree.</summary>
        public int Height
        {
            get
            {
                TreeViewAdv tv = TreeView;
                return tv != null ? tv.ItemHeight : 18;
            }
        }

        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded == value)
                    return;
                expanded = value;
                Changed(true);
            }
        }

        public void Expand()
        {
            Expanded = true;
        }

        public void Collapse()
        {
            Expanded = false;
        }

        public void ExpandAll()
        {
            Expanded = true;
            foreach (TreeNodeAdv n in nodes)
                n.ExpandAll();
        }

        public void CollapseAll()
        {
            foreach (TreeNodeAdv n in nodes)
                n.CollapseAll();
            Expanded = false;
        }

        /// <summary>Takes the node out of its parent's nodes.</summary>
        public void Remove()
        {
            if (parent != null)
                parent.nodes.Remove(this);
        }

        /// <summary>Moves the node (with its children) to the end of another collection.</summary>
        public void Move(TreeNodeAdvCollection destination)
        {
            Remove();
            destination.Add(this);
        }

        /// <summary>Moves the node (with its children) next to, or before, another node.</summary>
        public void Move(TreeNodeAdv destination, NodePositions position)
        {
            if (destination == this || destination.parent == null)
                return;
            Remove();
            TreeNodeAdvCollection target = destination.parent.nodes;
            int i = target.IndexOf(destination);
            target.Insert(position == NodePositions.Next ? i + 1 : i, this);
        }

        internal bool IsAncestorOf(TreeNodeAdv node)
        {
            for (TreeNodeAdv n = node.parent; n != null; n = n.parent)
                if (n == this)
                    return true;
            return false;
        }

        public override string ToString()
        {
            return "TreeNodeAdv: " + text;
        }
    }

    /// <summary>The child nodes of a node. Adding a node takes it out of the collection it was in.</summary>
    public class TreeNodeAdvCollection : ArrayList
    {
        private readonly TreeNodeAdv owner;

        internal TreeNodeAdvCollection(TreeNodeAdv owner)
        {
            this.owner = owner;
        }

        public TreeNodeAdv Owner { get { return owner; } }

        private void Attach(object value)
        {
            TreeNodeAdv node = value as TreeNodeAdv;
            if (node == null)
                throw new ArgumentException("Only TreeNodeAdv objects can be added.");
            if (node == owner || node.IsAncestorOf(owner))
                throw new ArgumentException("A node cannot be added below itself.");
            if (node.parent != null)
                node.parent.Nodes.Remove(node);
            node.parent = owner;
        }

        private void Changed()
        {
            TreeViewAdv tv = owner.TreeView;
            if (tv != null)
                tv.OnNodeChanged(true);
        }

        private void Detached(TreeNodeAdv node)
        {
            TreeViewAdv tv = owner.TreeView;
            node.parent = null;
            if (tv != null)
                tv.OnNodeRemoved(node);
        }

        public new TreeNodeAdv this[int index]
        {
            get { return (TreeNodeAdv)base[index]; }
            set { RemoveAt(index); Insert(index, value); }
        }

        public override int Add(object value)
        {
            Attach(value);
            int i = base.Add(value);
            Changed();
            return i;
        }

        public int Add(TreeNodeAdv node)
        {
            return Add((object)node);
        }

        public override void AddRange(ICollection c)
        {
            foreach (object o in new ArrayList(c))
                Add(o);
        }

        public void AddRange(TreeNodeAdv[] nodes)
        {
            AddRange((ICollection)nodes);
        }

        public override void Insert(int index, object value)
        {
            Attach(value);
            base.Insert(Math.Min(index, Count), value);
            Changed();
        }

        public void Insert(int index, TreeNodeAdv node)
        {
            Insert(index, (object)node);
        }

        public override void Remove(object obj)
        {
            int i = base.IndexOf(obj);
            if (i >= 0)
                RemoveAt(i);
        }

        public void Remove(TreeNodeAdv node)
        {
            Remove((object)node);
        }

        public override void RemoveAt(int index)
        {
            TreeNodeAdv node = (TreeNodeAdv)base[index];
            base.RemoveAt(index);
            Detached(node);
            Changed();
        }

        public override void Clear()
        {
            ArrayList old = new ArrayList(this);
            base.Clear();
            foreach (TreeNodeAdv n in old)
                Detached(n);
            Changed();
        }

        public int IndexOf(TreeNodeAdv node)
        {
            return base.IndexOf(node);
        }

        public bool Contains(TreeNodeAdv node)
        {
            return base.Contains(node);
        }
    }

    /// <summary>The selected nodes of a tree (changes through the ArrayList members also repaint the tree).</summary>
    public class SelectedNodesCollection : ArrayList
    {
        private readonly TreeViewAdv tree;

        internal SelectedNodesCollection(TreeViewAdv tree)
        {
            this.tree = tree;
        }

        public new TreeNodeAdv this[int index] { get { return (TreeNodeAdv)base[index]; } }

        public override int Add(object value)
        {
            if (!(value is TreeNodeAdv))
                throw new ArgumentException("Only TreeNodeAdv objects can be selected.");
            int i = base.IndexOf(value);
            if (i >= 0)
                return i;
            i = base.Add(value);
            tree.OnSelectionListChanged();
            return i;
        }

        public int Add(TreeNodeAdv node)
        {
            return Add((object)node);
        }

        public override void Insert(int index, object value)
        {
            if (!(value is TreeNodeAdv))
                throw new ArgumentException("Only TreeNodeAdv objects can be selected.");
            if (base.Contains(value))
                return;
            base.Insert(index, value);
            tree.OnSelectionListChanged();
        }

        public override void Remove(object obj)
        {
            int i = base.IndexOf(obj);
            if (i >= 0)
                RemoveAt(i);
        }

        public void Remove(TreeNodeAdv node)
        {
            Remove((object)node);
        }

        public override void RemoveAt(int index)
        {
            base.RemoveAt(index);
            tree.OnSelectionListChanged();
        }

        public override void Clear()
        {
            base.Clear();
            tree.OnSelectionListChanged();
        }

        public bool Contains(TreeNodeAdv node)
        {
            return base.Contains(node);
        }

        public int IndexOf(TreeNodeAdv node)
        {
            return base.IndexOf(node);
        }

        public new TreeNodeAdv[] ToArray()
        {
            return (TreeNodeAdv[])base.ToArray(typeof(TreeNodeAdv));
        }
    }

    /// <summary>Style options of tree nodes.</summary>
    public class TreeNodeAdvStyleInfo
    {
        public bool EnsureDefaultOptionedChild { get; set; }
        public bool ThemesEnabled { get; set; }
    }

    /// <summary>A named node style.</summary>
    public class StyleNamePair
    {
        private readonly string name;
        private readonly TreeNodeAdvStyleInfo style;

        public StyleNamePair(string name, TreeNodeAdvStyleInfo style)
        {
            this.name = name;
            this.style = style;
        }

        public string Name { get { return name; } }
        public TreeNodeAdvStyleInfo Style { get { return style; } }
    }

    public class StyleNamePairCollection : CollectionBase
    {
        public StyleNamePair this[int index] { get { return (StyleNamePair)List[index]; } }

        public void Add(StyleNamePair pair)
        {
            List.Add(pair);
        }

        public void AddRange(StyleNamePair[] pairs)
        {
            foreach (StyleNamePair p in pairs)
                Add(p);
        }
    }

    public enum TreeSelectionMode { Single, MultiSelect, MultiSelectAll, MultiSelectSameLevel }

    [Flags]
    public enum TreeViewDropPositions
    {
        None = 0,
        NewNodeBeforeRelativeNode = 1,
        NewNodeAfterRelativeNode = 2,
        NewNodeAsLastChild = 4,
        All = NewNodeBeforeRelativeNode | NewNodeAfterRelativeNode | NewNodeAsLastChild
    }

    public delegate void TreeNodeAdvEventHandler(object sender, TreeNodeAdvEventArgs e);
    public delegate void TreeViewAdvBeforeCheckEventHandler(object sender, TreeNodeAdvBeforeCheckEventArgs e);
    public delegate void TreeNodeAdvEditEventHandler(object sender, TreeNodeAdvEditEventArgs e);
    public delegate void TreeNodeAdvCancelableEditEventHandler(object sender, TreeNodeAdvCancelableEditEventArgs e);
    public delegate void TreeViewAdvBeforeEditEventHandler(object sender, TreeNodeAdvBeforeEditEventArgs e);
    public delegate void TreeViewAdvCancelableSelectionEventHandler(object sender, TreeViewAdvCancelableSelectionEventArgs e);
    public delegate void QueryAllowedPositionsEventHandler(object sender, QueryAllowedPositionsEventArgs e);

    public class TreeNodeAdvEventArgs : EventArgs
    {
        private readonly TreeNodeAdv node;

        public TreeNodeAdvEventArgs(TreeNodeAdv node)
        {
            this.node = node;
        }

        public TreeNodeAdv Node { get { return node; } }
    }

    public class TreeNodeAdvBeforeCheckEventArgs : CancelEventArgs
    {
        private readonly TreeNodeAdv node;
        private readonly CheckState newCheckState;

        public TreeNodeAdvBeforeCheckEventArgs(TreeNodeAdv node, CheckState newCheckState)
        {
            this.node = node;
            this.newCheckState = newCheckState;
        }

        public TreeNodeAdv Node { get { return node; } }
        public CheckState NewCheckState { get { return newCheckState; } }
    }

    public class TreeNodeAdvEditEventArgs : EventArgs
    {
        private readonly TreeNodeAdv node;
        private readonly string label;

        public TreeNodeAdvEditEventArgs(TreeNodeAdv node, string label)
        {
            this.node = node;
            this.label = label;
        }

        public TreeNodeAdv Node { get { return node; } }
        public string Label { get { return label; } }
    }

    public class TreeNodeAdvCancelableEditEventArgs : CancelEventArgs
    {
        private readonly TreeNodeAdv node;
        private string label;

        public TreeNodeAdvCancelableEditEventArgs(TreeNodeAdv node, string label)
        {
            this.node = node;
            this.label = label;
        }

        public TreeNodeAdv Node { get { return node; } }
        public string Label { get { return label; } set { label = value; } }
    }

    public class TreeNodeAdvBeforeEditEventArgs : CancelEventArgs
    {
        private readonly TreeNodeAdv node;

        public TreeNodeAdvBeforeEditEventArgs(TreeNodeAdv node)
        {
            this.node = node;
        }

        public TreeNodeAdv Node { get { return node; } }
    }

    public class TreeViewAdvSelectionEventArgs : EventArgs
    {
        private readonly TreeNodeAdv[] selectedNodes;

        public TreeViewAdvSelectionEventArgs(TreeNodeAdv[] selectedNodes)
        {
            this.selectedNodes = selectedNodes;
        }

        /// <summary>The nodes that will be (or are) selected.</summary>
        public TreeNodeAdv[] SelectedNodes { get { return selectedNodes; } }
    }

    public class TreeViewAdvCancelableSelectionEventArgs : TreeViewAdvSelectionEventArgs
    {
        private bool cancel;

        public TreeViewAdvCancelableSelectionEventArgs(TreeNodeAdv[] selectedNodes)
            : base(selectedNodes)
        {
        }

        public bool Cancel { get { return cancel; } set { cancel = value; } }
    }

    public class QueryAllowedPositionsEventArgs : EventArgs
    {
        private readonly TreeNodeAdv node;
        private TreeViewDropPositions newDropPosition;
        private TreeViewDropPositions allowedPositions = TreeViewDropPositions.All;
        private bool showSelectionHighlight = true;

        public QueryAllowedPositionsEventArgs(TreeNodeAdv node, TreeViewDropPositions newDropPosition)
        {
            this.node = node;
            this.newDropPosition = newDropPosition;
        }

        public TreeNodeAdv HighlightNode { get { return node; } }
        public TreeViewDropPositions NewDropPosition { get { return newDropPosition; } }
        public TreeViewDropPositions AllowedPositions { get { return allowedPositions; } set { allowedPositions = value; } }
        public bool ShowSelectionHighlight { get { return showSelectionHighlight; } set { showSelectionHighlight = value; } }
    }
}
