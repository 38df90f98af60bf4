using System.Drawing;

namespace Sony.RaldaVo.MediaMgr
{
	/// <summary>
	/// A location paired with the index of the image to draw there.
	/// </summary>
	public class UIMiniAnimatePoint
	{
		/// <summary>
		/// Public mutable fields, so callers can move the point or swap the image after
		/// construction.
		/// </summary>
		public Point pt;
		public int imageIndex;

		public UIMiniAnimatePoint(Point pt, int imageIndex)
		{
			this.pt = pt;
			this.imageIndex = imageIndex;
		}
	}
}
