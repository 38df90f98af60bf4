using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Kernel;

namespace Sony.RaldaVo.MediaMgr.UI
{
	/// <summary>
	/// TagDragContextMenu helps user decide what to do if files are dropped onto a playlist item with existing tags.
	/// </summary>
	public class TagDragContextMenu
	{
		private DragChoice		m_choice;
		/// <summary>
		/// A new menu is built on every Show call and replaces the previous one.
		/// </summary>
		private ContextMenu		m_menu;
		
		/// <summary>
		/// Enumeration which defines what the user wants to do when
		/// files are dropped onto a playlist.
		/// </summary>
		public enum DragChoice
		{
			/// <summary>
			/// User wants to add tags in the dropped files to the playlist
			/// </summary>
			Add = 0,

			/// <summary>
			/// User wants to remove tags in the dropped files from the playlist
			/// </summary>
			Remove = 1,

			/// <summary>
			/// User decided not to choose to make any changes to the playlist
			/// </summary>
			Cancel = 2
		}
		
		/// <summary>
		/// Shows the context menu for adding or removing tags of dropped files to or from the playlist.
		/// </summary>
		/// <param name="c">The owner control</param>
		/// <param name="ptClient">The point of the dragged item in client coordinates</param>
		/// <returns>A DragChoice value describing what to do</returns>
		public DragChoice Show( Control c, Point ptClient )
		{
			ResourceFactory resources = ResourceFactory.GetInstance();
			
			MenuItem menuItemAddTag = new MenuItem( resources.GetString( "tagDragContextMenu.Add" ) );
			MenuItem menuItemRemoveTag = new MenuItem( resources.GetString( "tagDragContextMenu.Remove" ) );
			// A caption of "-" is rendered as a separator line, not as a selectable item.
			MenuItem menuItemSeparator = new MenuItem( "-" );
			// Cancel has no Click handler. Choosing it leaves the preset Cancel value in place.
			MenuItem menuItemCancel = new MenuItem( resources.GetString( "tagDragContextMenu.Cancel" ) );
			
			menuItemAddTag.Click += new EventHandler( menuItemAddTag_Click );
			menuItemRemoveTag.Click += new EventHandler( menuItemRemoveTag_Click );
			
			menuItemAddTag.Enabled = true;
			menuItemAddTag.Visible = true;
			menuItemRemoveTag.Enabled = true;
			menuItemRemoveTag.Visible = true;
			
			m_menu = new ContextMenu();
			m_menu.MenuItems.Add( menuItemAddTag );
			m_menu.MenuItems.Add( menuItemRemoveTag );
			m_menu.MenuItems.Add( menuItemSeparator );
			m_menu.MenuItems.Add( menuItemCancel );
			
			// The choice is preset to Cancel, so dismissing the menu without a choice also returns
			// Cancel.
			m_choice = DragChoice.Cancel;
			// ContextMenu.Show blocks until the menu closes. DoEvents then processes the pending
			// click, so the handler can set m_choice before it is returned.
			m_menu.Show( c, ptClient );
			Application.DoEvents();
			return m_choice; // synchronous call to Show ensures we have a valid value only at this point
		}
		
		private void menuItemAddTag_Click( object sender, EventArgs e )
		{
			m_choice = DragChoice.Add;
		}
		
		private void menuItemRemoveTag_Click( object sender, EventArgs e )
		{
			m_choice = DragChoice.Remove;
		}
	}
}
