/*
 * Menu item that can carry any object in a public Tag field.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class SNEMenuItem : MenuItem
	{
		public object Tag;
	}
}
