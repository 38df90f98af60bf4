using System;
using System.Windows.Forms;

namespace Sony.RaldaVo.MediaMgr.UI
{
    /// <summary>
    /// Any application using this class needs to override the OnValueChanged
    /// method of this class.  This class differs from the base VScrolleBar in that
    /// it can keep a history of where the user has scrolled to.
    /// </summary>
    public class VScrollBarWithHistory : VScrollBar
    {
        /// <summary>
        /// Value as it was before the most recent change, or 0 if the value has never changed.
        /// </summary>
        private int m_previousValue;
        private int m_cachedCurrentValue;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public VScrollBarWithHistory()
        {
            m_cachedCurrentValue = this.Value;
        }

        /// <summary>
        /// Event triggered method
        /// </summary>
        /// <param name="e"></param>
        protected override void OnValueChanged(EventArgs e)
        {
            // The old cached value must be saved before the cache is overwritten, and both must be
            // set before the base call, so ValueChanged handlers already see the updated
            // PreviousValue.
            m_previousValue = m_cachedCurrentValue;
            m_cachedCurrentValue = this.Value;
            base.OnValueChanged(e);
        }

        /// <summary>
        /// Access the previous vlaue of this VScrollBar user control.
        /// </summary>
        public int PreviousValue
        {
            get { return m_previousValue; }
        }
    }
}
