using System;
using System.Windows.Forms;
using System.Drawing;

namespace Sony.RaldaVo.Controls
{
    public class PromptTextBox : TextBox
    {
        private bool    m_prompting;
        private Color   m_originalTextColor;

        private string  m_promptText = string.Empty;
        private Color   m_promptTextColor = Color.FromArgb(172, 168, 153);
        
        public PromptTextBox()
        {
            m_originalTextColor = this.ForeColor;
            EnablePromptAppearance();
        }

        // public properties

        public string PromptText {
            get { return m_promptText; }
            set {
                m_promptText = value;
                // Refreshes a prompt that is already on screen so the new wording shows at once.
                if (m_prompting) {
                    base.Text = m_promptText;
                }
            }
        }

        public Color PromptColor {
            get { return m_promptTextColor; }
            set {
                    m_promptTextColor = value;
                    if (m_prompting)
                    {
                        this.ForeColor = m_promptTextColor;
                    }
            }
        }


        // private methods

        private void EnablePromptAppearance()
        {
            // The guard makes repeat calls harmless. The current ForeColor is captured here, so a
            // colour change made while not prompting is the one restored later.
            if (!m_prompting)
            {
                m_originalTextColor = this.ForeColor;
                m_prompting = true;
                base.Text = m_promptText;
                this.ForeColor = m_promptTextColor;
            }
        }

        private void DisablePromptAppearance()
        {
            if (m_prompting)
            {

                // Cleared before Text is emptied, so anything reacting to the change already sees
                // the box as not prompting.
                m_prompting = false;
                this.Text = string.Empty;
                this.ForeColor = m_originalTextColor;
            }
        }

        // override OnEnter behavior
        protected override void OnEnter(EventArgs e)
        {
            // disable the prompting text (if it was on)
            // this allows the text to reflect in the .Text property
            base.OnEnter(e);
            // OnGotFocus does the same; the guard in DisablePromptAppearance makes the second call
            // a no-op.
            DisablePromptAppearance();

        }

        // override OnLeave behavior
        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);
            // Text reads as empty while prompting, so this is also true when the prompt already
            // shows. The guard then skips re-enabling.
            if (this.Text.Length == 0)
            {
                EnablePromptAppearance();
            }

        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            DisablePromptAppearance();

        }

        protected override void OnLostFocus(EventArgs e)
        {
            // re-enable the prompting text if there is no
            // text in the box
            base.OnLostFocus(e);
            if (this.Text.Length == 0)
            {
                EnablePromptAppearance();
            }

        }
        /// <summary>
        /// Kept in step with Text, so a visible prompt counts as zero characters.
        /// </summary>
        public override int TextLength
        {
            get
            {
                if (m_prompting)
                {
                    return 0;
                }
                else
                {
                    return base.TextLength;
                }
            }
        }

        /// <summary>
        /// While the prompt shows, callers read an empty string, so the prompt never leaks into
        /// saved or validated input. Setting a non-empty value ends prompting; an empty value keeps the prompt.
        /// </summary>
        public override string Text
        {
            get
            {
                if (m_prompting)
                {
                    return String.Empty;
                }
                else
                {
                    return base.Text;
                }
            }
            set
            {
                if (m_prompting)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        return;
                    }
                    m_prompting = false;
                    this.ForeColor = m_originalTextColor;
                }
                base.Text = value;
            }
        }

        /// <summary>
        /// Show the prompt if it is not already shown.
        /// </summary>
        public void Blank()
        {
            // Overwrites whatever the user typed, even while the box has focus.
            this.EnablePromptAppearance();
        }

    }
}
