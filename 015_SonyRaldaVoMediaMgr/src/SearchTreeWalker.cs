namespace Sony.RaldaVo.MediaMgr
{
	// SearchTree nodes have two distinct types:
	//
	// Leaf nodes are instances of LeafNode. They represent comparisons of two objects and always
	// evaluate to true or false.
	//
	// Link nodes are instances of LinkNode. They have Left and Right child nodes and a LinkOperator
	// that identifies their operation, ie AND or OR. LinkNodes always evaluate to true or false.
    public class SearchTreeWalker
    {
		// Return false from the visitor to abort the traversal. 
		public delegate bool NodeVisitor(LeafNode leafNode, object cookie);
		
		// We only visit LeafNodes per the definition above. Visitor may abort the visitation
		// of the tree.
		public static bool PostFixTraverse(SearchNode node, NodeVisitor visitor, object cookie)
		{
			bool keepVisiting;
			LinkNode linkNode = node as LinkNode;
			// Negation nodes are unwrapped, so the visitor sees the leaf inside and not the
			// negation itself.
			NegationNode negationNode = node as NegationNode;

			if (negationNode != null)
			{
				keepVisiting = PostFixTraverse(negationNode.child, visitor, cookie);
			}
			else if (linkNode != null)
			{
				keepVisiting = PostFixTraverse(linkNode.leftNode, visitor, cookie);
				// The right subtree is skipped once the visitor returns false, so that false
				// travels back up to the top call.
				if (keepVisiting == true)
				{
					keepVisiting = PostFixTraverse(linkNode.rightNode, visitor, cookie);
				}
			}
			else
			{
				// Any node that is not a link or a negation goes to the visitor; a non-leaf node
				// arrives as null.
				keepVisiting = visitor(node as LeafNode, cookie);
			}

			return keepVisiting;
		}
    }
}
