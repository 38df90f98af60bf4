using System.Collections;

namespace Sony.RaldaVo.MediaMgr
{
    /// <summary>
    /// A list of tag tree nodes.
    /// </summary>
    public interface ITagTreeNodeList
    {
        /// <summary>Number of nodes in the list.</summary>
        int Count { get; }

        /// <summary>Add a node.</summary>
        void Add(TagTreeNode tn);

        /// <summary>Remove a node.</summary>
        void Remove(TagTreeNode tn);

        /// <summary>Remove all nodes.</summary>
        void Clear();

        /// <summary>Is the node in the list.</summary>
        bool Contains(TagTreeNode tn);

        /// <summary>Get the enumerator of the nodes.</summary>
        IEnumerator GetEnumerator();
    }
}
