using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.DeviceExp {
	/// <summary>
	/// VScrollBar subclass that can store the previous value of the control.
	/// </summary>
	public class VScrollBarWithHistory : VScrollBar {
		/// <summary>
		/// The current value is cached at construction so the first change has a real value to
		/// record as the previous one.
		/// </summary>
		public VScrollBarWithHistory() {
			m_cachedCurrentValue = Value;
		}
		protected override void OnValueChanged(EventArgs e) {
			// This must run before the cache is updated, or PreviousValue would equal Value.
			m_previousValue = m_cachedCurrentValue;
			m_cachedCurrentValue = Value;
			base.OnValueChanged (e);
		}
		public int PreviousValue {
			get {
				return m_previousValue;
			}
		}
		private int m_previousValue;
		private int m_cachedCurrentValue;
	}
}
