using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.Kernel
{
	/// <summary>
	/// While it lives, windows made on this thread draw with the visual styles of the system
	/// (when enable is true). WinForms draws its controls with visual styles once
	/// Application.EnableVisualStyles has been called, so that is what this scope makes sure of.
	/// </summary>
	public class XPThemeActivationContext : IDisposable
	{
		private bool m_enabled;

		public XPThemeActivationContext(bool enable)
		{
			m_enabled = enable;
			if (enable)
			{
				Application.EnableVisualStyles();
			}
		}

		public void Dispose()
		{
			m_enabled = false;
		}
	}
}
