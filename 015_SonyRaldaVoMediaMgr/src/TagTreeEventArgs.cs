/*
 * Event data for tag tree actions, naming the operation along with a parent node and a list of
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Sony.RaldaVo.MediaMgr {
	public class TagTreeEventArgs : EventArgs {
		public enum TreeOperation { SaveTagTree, NewNodes};
		public TreeOperation Operation;
		public TagTreeNode ParentNode;
		public IList NewNodes;

	}
}
