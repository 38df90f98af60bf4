using System;
using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// What the thumbnail zoomer shows for the item under the pointer: its image, where the
	/// thumbnail's centre lies on screen and how the thumbnail is drawn in the results view.
	/// </summary>
	public class ThumbnailZoomManagerItem
	{
		public IItem Item;
		public Image Image;
		public Point ScreenCenter;
		public bool IsSelected;
		public Color SelectionColor;
		public bool DisplayDetails;
		public bool MediaTypeImage;
		public bool IsOffline;

		public ThumbnailZoomManagerItem(IItem item, Image image, Point screenCenter, bool isSelected,
			Color selectionColor, bool displayDetails, bool mediaTypeImage, bool isOffline)
		{
			Item = item;
			Image = image;
			ScreenCenter = screenCenter;
			IsSelected = isSelected;
			SelectionColor = selectionColor;
			DisplayDetails = displayDetails;
			MediaTypeImage = mediaTypeImage;
			IsOffline = isOffline;
		}
	}
}
