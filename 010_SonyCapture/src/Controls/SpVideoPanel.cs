/*
 * Hosts a capture controller's video preview inside a WinForms control. When the window handle is
 * created, the panel hands that handle to the controller and takes the controller's video display.
 * The display then paints the video area itself, and the panel fills only the part it does not
 * cover with its back color. Size changes are passed to the display as the new client rectangle.
 * Once the handle is destroyed, the display is dropped and the panel paints like an ordinary
 * control.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Security;

using Sony.RaldaVo; // RECT
using Sony.RaldaVo.ExternalVideoDevice; // CaptureController, IVideoDisplay

namespace Sony.Capture.Controls { 
    [SuppressUnmanagedCodeSecurityAttribute()]
    public class SpVideoPanel : UserControl {
	
        CaptureController controller;
        IVideoDisplay display;
        
        public SpVideoPanel(CaptureController controller) {
            this.controller = controller;
            display = null;
            // Asks for the control to be created at once, so OnHandleCreated can attach the
            // preview window and display during construction.
            this.CreateControl();
        }

        protected override void OnPaint(PaintEventArgs e) {
            Region invalidateRegion = new Region(e.ClipRectangle);

            Rectangle displayRect = Rectangle.Empty;
            if (null != display) {
                RECT r;
                display.GetDisplayRect(out r);
                displayRect = r.Rectangle;
                // The video rectangle is cut out of the fill region, so the background color is
                // painted only around the video and never over it.
                invalidateRegion.Exclude(displayRect);
            }
            if (!invalidateRegion.IsEmpty(e.Graphics)) {
                e.Graphics.FillRegion(new SolidBrush(this.BackColor), invalidateRegion);
            }
            if (null != display && !(displayRect.IsEmpty)) {
                // The display draws into a raw device context, which has to be released again
                // before the Graphics object is used further; the clip rectangle limits it to the
                // area being repainted.
                IntPtr dc = e.Graphics.GetHdc();
                RECT r;
                r = new RECT(); r.Rectangle = e.ClipRectangle;
                display.Paint(dc, ref r);
                e.Graphics.ReleaseHdc(dc);
            }
        }

        /// <summary>
        /// While a display is attached, the normal background erase is skipped; OnPaint fills the
        /// area outside the video instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent) {
            if (null == display) {
                base.OnPaintBackground(pevent);
            }
        }

        protected override void OnSizeChanged(EventArgs e) {
            if (null != display) {
                RECT displayRect = new RECT();
                displayRect.Rectangle = this.ClientRectangle;

                display.OnSizeChanged(ref displayRect);
            }
            // The whole panel is repainted after a resize, because both the video rectangle and
            // the uncovered area around it may have changed.
            this.Invalidate();
            base.OnSizeChanged(e);
        }

        protected override void OnHandleCreated(EventArgs e) {
            if (null != controller) {
                controller.PreviewWindow = this.Handle;
                display = controller.VideoDisplay;
            }
            base.OnHandleCreated(e);
        }

        protected override void OnHandleDestroyed(EventArgs e) {
            if (null != display) {
                display = null;
            }
            base.OnHandleDestroyed(e);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            base.Dispose( disposing );
        }
    }
}
