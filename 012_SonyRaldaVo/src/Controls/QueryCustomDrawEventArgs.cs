/*
 * Holds a View from the constructor, which can be replaced later, and two settable flags, Inform
 * and Subitems, which stay false until set.
 */
using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.Controls
{
	public class QueryCustomDrawEventArgs : EventArgs
	{
		public QueryCustomDrawEventArgs(View vw) 
		{
			_view = vw;
		}

		private View _view;
		public View View 
		{
			get { return _view; }
			set { _view  = value; }
		}


		private bool _Inform;

		public bool Inform 
		{
			get { return _Inform; }
			set { _Inform = value; }
		}

		private bool _subitems;

		public bool Subitems 
		{
			get { return _subitems; }
			set { _subitems  = value; }
		}

	}
}
