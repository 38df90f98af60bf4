/*
 * Builds a search tree one node at a time, folding to the left so that all earlier nodes form one
 * subtree.
 */
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr
{
    public class PredicateFactory
	{
		private SearchNode rootNode;

		#region ControllerFactoryInterface Members

		public PredicateFactory()
		{
			this.rootNode = null;
		}

		public void AddLeaf(SearchNode newNode, LinkOperator linkOperator)
		{
			// The first node becomes the root as it is, and its linkOperator is ignored. For
			// example, adding A, then B with AND, then C with OR gives (A AND B) OR C.
			if (rootNode == null)
			{
				rootNode = newNode;
				return;
			}

			LinkNode linkNode = new LinkNode();

			linkNode.leftNode = rootNode;
			linkNode.rightNode = newNode;
			linkNode.linkOperator = linkOperator;
			rootNode = linkNode;
		}

		public SearchNode Root
		{
			get
			{
				return rootNode;
			}
		}

		#endregion
	}
}
