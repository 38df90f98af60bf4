using System;

namespace Sony.RaldaVo.XDCAMExp
{
	/// <summary>
	/// VScrollBar subclass that can store the previous value of the control.
	/// </summary>
	public class VScrollBarWithHistory : System.Windows.Forms.VScrollBar
	{
		public VScrollBarWithHistory()
		{
			m_cachedCurrentValue = Value;
		}

		protected override void OnValueChanged(EventArgs e)
		{
			m_previousValue = m_cachedCurrentValue;
			m_cachedCurrentValue = Value;
			base.OnValueChanged(e);
		}

		public int PreviousValue
		{
			get { return m_previousValue; }
		}

		private int m_previousValue;
		private int m_cachedCurrentValue;
	}
}
