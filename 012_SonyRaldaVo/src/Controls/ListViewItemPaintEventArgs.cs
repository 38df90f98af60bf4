/*
 * Carries what a handler needs to paint one list view item or subitem: the Graphics, item, bounds,
 * subitem index, offset and view given at construction, plus DrawSubItems and DoDefault, which
 * start false and only change through their setters.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Sony.RaldaVo.Controls
{
	public class ListViewItemPaintEventArgs : EventArgs
	{
		public ListViewItemPaintEventArgs(Graphics gr, ListViewItem i, Rectangle rc, int subItem, bool issub, View vw, int itemOffset) 
		{
			_graphics = gr;
			_item = i;
			_itemRect = rc;
			_subItemIndex = subItem;
			_isSubItem = issub;
			_view = vw;
			_itemOffset = itemOffset;
		}

		/// <summary>
		/// Leaves every field at its default: null Graphics and item, an empty rectangle, zero
		/// index and offset, and false flags.
		/// </summary>
		protected ListViewItemPaintEventArgs () 
		{
		}

		private int _itemOffset;

		public int ItemOffset 
		{
			get { return _itemOffset; }
			set { _itemOffset = value; }
		}

		private Graphics _graphics;

		public Graphics Graphics 
		{
			get { return _graphics; }
			set { _graphics = value; }
		}

		private Rectangle _itemRect;

		public Rectangle ItemRect 
		{
			get { return _itemRect; }
		}

		private ListViewItem _item;

		public ListViewItem Item 
		{
			get { return _item; }
		}

		private int _subItemIndex;

		public int SubItemIndex 
		{
			get { return _subItemIndex; }
			set { _subItemIndex = value; }
		}

		private bool _isSubItem;

		public bool IsSubItem 
		{
			get { return _isSubItem; }
		}

		private bool _drawSubItems;

		public bool DrawSubItems 
		{
			get { return _drawSubItems; }
			set { _drawSubItems = value; }
		}

		private View _view;
		public View View 
		{
			get { return _view; }
		}

		/// <summary>
		/// Set to false explicitly here, and neither constructor assigns it.
		/// </summary>
		private bool _doDefault = false;

		public bool DoDefault 
		{
			get { return _doDefault; }
			set { _doDefault = value; }
		}

	}
}
