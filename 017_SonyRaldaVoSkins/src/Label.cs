using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.Skins
{
    public class Label : System.Windows.Forms.Label
    {
        /// <summary>
        /// Values reported by BackColor and ForeColor; with custom colors on they are stored but
        /// the control paints in theme colors.
        /// </summary>
        private System.Drawing.Color m_fakeBackColor = System.Drawing.SystemColors.Window;
        private System.Drawing.Color m_fakeForeColor = System.Drawing.SystemColors.WindowText;

        /// <summary>
        /// Background (fill) color of the control
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public new System.Drawing.Color BackColor
        {
            get { return m_fakeBackColor; }
            set 
            { 
                m_fakeBackColor = value; 
                // With custom colors on, the theme color set in the constructor stays in effect.
                if (!Skins.UsingCustomColors)
                    base.BackColor = value;
            }
        }

        /// <summary>
        /// Foreground (text) color of the control
        /// </summary>
        [Category("Appearance"), Browsable(true)]
        public new System.Drawing.Color ForeColor
        {
            get { return m_fakeForeColor; }
            set
            {
                m_fakeForeColor = value;
                if (!Skins.UsingCustomColors)
                    base.ForeColor = value;
            }
        }

        /// <summary>
        /// Does the non client painting for the control
        /// </summary>
        private void DoNCPaint()
        {
            if (this.Parent != null)
            {
                // Reading Handle creates the parent's window if it does not exist yet, so this
                // check does not skip painting for a parent without a window.
                if (this.Parent.Handle == System.IntPtr.Zero)
                    return;
            }
            else
                return;

            // This control uses the parent control's graphics
            System.IntPtr hdc = Win32.GetDCEx( this.Parent.Handle, IntPtr.Zero, 
                Win32.DeviceContextValues.ParentClip );
            // The parent's DC is in parent client coordinates, so Bounds (the label's rectangle
            // within its parent) is the area to draw on; ClientRectangle would place the border at
            // the parent's origin.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromHdc(hdc))
            {
                System.Drawing.Rectangle rClient = this.Bounds;
                switch (this.BorderStyle)
                {
                    case System.Windows.Forms.BorderStyle.Fixed3D:
                        Skins.DrawEditEdgeAnd1(g, rClient, this.Enabled);
                        break;
                    
                    case System.Windows.Forms.BorderStyle.FixedSingle:
                        Skins.DrawEditEdgeAnd1Flat(g, rClient, this.Enabled);
                        break;
                }
            }

            // The DC from GetDCEx must be released on the parent handle it came from, after the
            // Graphics is disposed.
            Win32.ReleaseDC(this.Parent.Handle, hdc);
            return;
        }

        /// <summary>
        /// Lets us process messages that go to a window
        /// </summary>
        /// <param name="m">The message posted to the window</param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                // With custom colors on, the skinned border is drawn after the base handler, over
                // the standard one.
                case Win32.WM_NCPAINT: // This is the handler for painting the border
                    base.WndProc(ref m);
                    if (Skins.UsingCustomColors)
                        DoNCPaint();
                    break;

                default: 
                    base.WndProc(ref m); 
                    break;
            }
        }

        #region Handling of drawing notification

        /// <summary>
        /// This function handles when the size of the control changes
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnSizeChanged(System.EventArgs e)
        {
            // Resizing moves the border, so it is redrawn before the base handling runs.
            if (Skins.UsingCustomColors)
                DoNCPaint();

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// This function handles when the enabled state of the control changes
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected override void OnEnabledChanged(System.EventArgs e)
        {
            // The background is reset to the theme's button face whenever the enabled state
            // changes, so the stored BackColor is not applied while custom colors are on.
            if (Skins.UsingCustomColors)
                base.BackColor = Skins.Colors.ButtonFace;
            
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Create a new hookable label control
        /// </summary>
        public Label()
        {
            if (Skins.UsingCustomColors)
            {
                base.BackColor = Skins.Colors.ButtonFace;
                base.ForeColor = Skins.Colors.ButtonText;
            }
        }
        #endregion Handling of drawing notification


    }
}
