/*
 * Subclass of the Windows Forms MenuItem that adds no members or behaviour.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
	public class SonyMenuItem : System.Windows.Forms.MenuItem
	{
		public SonyMenuItem()
		{
		}
	}
}
