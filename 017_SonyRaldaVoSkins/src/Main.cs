/*
 * Declares an empty public class whose constructor does nothing and holds no state.
 */
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
	public class Main
	{
		public Main()
		{
		}
	}
}
