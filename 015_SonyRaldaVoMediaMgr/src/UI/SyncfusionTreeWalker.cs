/*
 * Walks a TreeNodeAdv tree depth-first, visiting each node before its children, and ends the
 * entire walk once any visit returns false.
 */
using System.Collections;
using System.Windows.Forms;

using Syncfusion.Windows.Forms.Tools;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class SyncfusionTreeWalker
	{
		/// <summary>
		/// cookie is passed unchanged to every visit.
		/// </summary>
		public delegate bool NodeVisitor(TreeNodeAdv node, object cookie);

		public static bool RecursiveWalk(TreeNodeAdv node, NodeVisitor visitor, object cookie)
		{
			bool bKeepWalking = visitor(node, cookie);
			if(bKeepWalking)
			{
				foreach(TreeNodeAdv childNode in (ArrayList)node.Nodes)
				{
					bKeepWalking = RecursiveWalk(childNode, visitor, cookie);
					if(!bKeepWalking)
					{
						break;
					}
				}
			}
			return bKeepWalking;
		}
	}
}
