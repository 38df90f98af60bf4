/*
 * A slider built on SlickButton that keeps an integer value between Minimum and Maximum and places
 * an optional thumb button along its client area in proportion to that value. The mouse wheel,
 * keys pressed on the control or on the thumb, left-button clicks and drags on the track, and the
 * thumb's DragMove event all work out a new value, clamp it to the range and assign Value.
 * Assigning a changed Value calls OnValueChanged, which moves the thumb before notifying
 * ValueChanged subscribers; within this class Scroll is raised only by the wheel. Orientation,
 * thumb, size and handle changes each recompute the thumb position through UpdateLayout.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Sony.RaldaVo.Skins;


namespace Sony.Capture.Controls
{
    public class ShuttleControl : SlickButton
    {
        #region Basic Scroll control code

        private System.Windows.Forms.Orientation orientation;
        private SlickButton thumbButton;

        // holds the value to maintain, of course
        protected int val;
        private int largeChange = 10;   // page up/down big increment
        private int smallChange = 1;    // arrow/wheel small increment

        /// <summary>
        /// Minimum and Maximum are not checked against each other; when max &lt;= min,
        /// UpdateThumbLocation leaves the thumb where it is.
        /// </summary>
        private int min; // inclusive
        private int max = 100; // inclusive

        #region Events

        /// <summary>
        /// The events keep explicit backing delegates so OnScroll and OnValueChanged can invoke
        /// them directly; a null field means no subscribers.
        /// </summary>
        private EventHandler onScroll, onValueChanged;
        public event System.EventHandler Scroll
        {
            add { onScroll = (EventHandler)Delegate.Combine(onScroll, value); }
            remove { onScroll = (EventHandler)Delegate.Remove(onScroll, value); }
        }

        public event System.EventHandler ValueChanged
        {
            add { onValueChanged = (EventHandler)Delegate.Combine(onValueChanged, value); }
            remove { onValueChanged = (EventHandler)Delegate.Remove(onValueChanged, value); }
        }

        #endregion

        public ShuttleControl()
        {
            // User painting with double buffering lets OnPaint draw the whole control off screen
            // in one pass, which avoids flicker while dragging.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.UpdateStyles();
            FadeImageWhenDisabled = false;
            // No thumb exists yet, so this only invalidates; a thumb assigned later is positioned
            // by the Thumb setter.
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            UpdateThumbLocation(this.Value);
            Invalidate();
        }

        public int Value
        {
            get { return val; }
            set
            {
                // The comparison uses the requested value, before clamping. An out-of-range
                // assignment leaves val at the nearest bound and throws before ValueChanged is
                // raised, so every caller in this class clamps first.
                bool changed = (this.val != value);

                this.val = value;
                if (this.val > Maximum)
                {
                    this.val = Maximum;
                    throw new Exception("ShuttleControl value out of range");
                }

                if (this.val < Minimum)
                {
                    this.val = Minimum;
                    throw new Exception("ShuttleControl value out of range");
                }

                if (changed)
                {
                    OnValueChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        public int Minimum
        {
            get { return min; }
            set
            {
                // Changing a bound does not re-clamp val or move the thumb.
                min = value;
            }
        }

        public int Maximum
        {
            get { return max; }
            set
            {
                max = value;
            }
        }

        public Orientation Orientation
        {
            get { return orientation; }
            set
            {
                // The thumb moves because the axis it slides along and the axis it is centred on
                // swap.
                orientation = value;
                UpdateLayout();
            }
        }

        public SlickButton Thumb
        {
            get { return thumbButton; }
            set
            {
                // The old thumb is unhooked and removed as a child first, so it no longer drives
                // this control once replaced.
                if (thumbButton != null)
                {
                    thumbButton.DragMove -= new EventHandler(this.ThumbDrag);
                    thumbButton.KeyDown -= new KeyEventHandler(this.ThumbKeyDown);
                    Controls.Remove(thumbButton);
                }
                thumbButton = value;
                if (thumbButton != null)
                {
                    // The new thumb becomes a child control; its drag events feed ThumbDrag, and
                    // its KeyDown goes through ProcessKeyDown so keys still work while the thumb
                    // has focus.
                    Controls.Add(thumbButton);
                    thumbButton.DragMove += new EventHandler(this.ThumbDrag);
                    thumbButton.KeyDown += new KeyEventHandler(this.ThumbKeyDown);
                }
                UpdateLayout();
            }
        }

        // this is done to update the thumb location when the control is created.
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            UpdateLayout();
        }

        public int LargeChange
        {
            get { return largeChange; }
            set { largeChange = value; }
        }

        public int SmallChange
        {
            get { return smallChange; }
            set { smallChange = value; }
        }

        /// <summary>
        /// Minimum is set before Maximum, and the current value is neither re-clamped nor re-laid
        /// out here; only a repaint is requested.
        /// </summary>
        public void SetRange(int minValue, int maxValue)
        {
            this.Minimum = minValue;
            this.Maximum = maxValue;

            Invalidate();
        }

        #region virtual functions and event generators

        protected virtual void OnScroll(EventArgs e)
        {
            if (onScroll != null) { onScroll(this, e); }
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            // The thumb is moved before subscribers run, so a handler that reads the thumb's
            // Location sees the new position.
            UpdateThumbLocation(this.val);
            if (onValueChanged != null) { onValueChanged(this, e); }
        }

        #endregion

        #region mouse and key handlers

        /// <summary>
        /// Moves the value by one small change per wheel event.
        /// </summary>
        /// <param name="e">MouseEventArgs.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Only the sign of Delta counts, so one event moves one SmallChange however far the
            // wheel turned. For example, with val 50, SmallChange 1 and Delta -120, the new value
            // is 49.
            if (e.Delta != 0)
            {
                int newval = this.val;
                newval += Math.Sign(e.Delta) * this.SmallChange;
                newval = Math.Min(newval, this.Maximum);
                newval = Math.Max(newval, this.Minimum);
                Value = newval;
                // Scroll is raised even when the value is already at a limit and does not change.
                OnScroll(e);
            }
            base.OnMouseWheel(e);
        }

        #region keyboard handling

        private void ProcessKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            if (!Enabled) { return; }
            int newval = this.val;

            // KeyData includes modifier keys, so Shift+Home or Ctrl+Right match no case and leave
            // the value unchanged.
            switch (e.KeyData)
            {
                case Keys.Home:
                    newval = this.Minimum;
                    e.Handled = true;
                    break;
                case Keys.End:
                    newval = this.Maximum;
                    e.Handled = true;
                    break;
                // PageUp and the Up or Left arrows lower the value. This matches
                // UpdateThumbLocation, which puts Minimum at the top or left edge.
                case Keys.PageUp:
                    newval -= this.LargeChange;
                    e.Handled = true;
                    break;
                case Keys.PageDown:
                    newval += this.LargeChange;
                    e.Handled = true;
                    break;
                case Keys.Up:
                    // Arrow keys act only along the control's own axis; keys on the other axis
                    // stay unhandled and pass on.
                    if (Orientation == Orientation.Vertical)
                    {
                        newval -= this.SmallChange;
                        e.Handled = true;
                    }
                    break;
                case Keys.Left:
                    if (Orientation == Orientation.Horizontal)
                    {
                        newval -= this.SmallChange;
                        e.Handled = true;
                    }
                    break;
                case Keys.Down:
                    if (Orientation == Orientation.Vertical)
                    {
                        newval += this.SmallChange;
                        e.Handled = true;
                    }
                    break;
                case Keys.Right:
                    if (Orientation == Orientation.Horizontal)
                    {
                        newval += this.SmallChange;
                        e.Handled = true;
                    }
                    break;
            }

            // Clamping here keeps the Value setter from throwing. A key that matched no case
            // reassigns the current value, which raises no event.
            newval = Math.Min(newval, this.Maximum);
            newval = Math.Max(newval, this.Minimum);
            Value = newval;
        }

        private void ThumbKeyDown(Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            ProcessKeyDown(e);
        }

        protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
        {
            ProcessKeyDown(e);

            base.OnKeyDown(e);
        }

        #endregion

        #region Dragging

        /// <summary>
        /// Maps val linearly onto the free span, which is the client extent minus the thumb extent,
        /// and centres the thumb on the other axis. For example, with range 0..100, height 200,
        /// thumb height 20 and val 50, y = 50 * 180 / 100 = 90. The multiplication happens before
        /// the integer division.
        /// </summary>
        private void UpdateThumbLocation(int val)
        {
            if (thumbButton == null) { return; } // no thumb - no worry

            int pixrange = (Maximum - Minimum);
            if (pixrange <= 0) { return; }
            int x, y;

            if (Orientation == Orientation.Vertical)
            {
                x = (ClientRectangle.Width - thumbButton.Width) / 2;
                y = (val - Minimum) * (ClientRectangle.Height - thumbButton.Height) / pixrange;
            }
            else
            {
                x = (val - Minimum) * (ClientRectangle.Width - thumbButton.Width) / pixrange;
                y = (ClientRectangle.Height - thumbButton.Height) / 2;
            }

            thumbButton.Location = new Point(x, y);
        }

        /// <summary>
        /// Converts a client point into a clamped value. The branch depends only on whether a thumb
        /// is set, not on which handler calls it.
        /// </summary>
        private int ProcessDrag(Point p)
        {
            double pct;

            if (thumbButton != null)
            {
                // This is the actual drag handler.
                if (Orientation == Orientation.Vertical)
                {
                    // Subtracting half the thumb makes the point stand for the thumb's centre. For
                    // example, with width 220, thumb width 20 and p.X 110, pct = (110 - 10) / 200
                    // = 0.5, which gives 50 on a 0..100 range.
                    pct = (p.Y - thumbButton.Height / 2) /
                            (double)(ClientSize.Height - thumbButton.Height);
                }
                else
                {
                    pct = (p.X - thumbButton.Width / 2) /
                            (double)(ClientSize.Width - thumbButton.Width);
                }
            }
            else
            {
                // This is the track handler, dragging away from the thumb's grapple point.
                if (Orientation == Orientation.Vertical)
                {
                    // With no thumb, the whole client extent maps onto the range.
                    pct = p.Y / (double)ClientSize.Height;
                }
                else
                {
                    pct = p.X / (double)ClientSize.Width;
                }
            }

            // Adding 0.5 before the cast rounds positive results to the nearest step. Points
            // before the track give a negative pct, and the next lines clamp the result to
            // Minimum.
            int newval = Minimum + (int)((pct * (Maximum - Minimum)) + 0.5);

            newval = Math.Min(newval, this.Maximum);
            newval = Math.Max(newval, this.Minimum);

            return newval;
        }

        private void ThumbDrag(object sender, EventArgs args)
        {
            Point p;

            // get mouse pos relative to this window
            Point mousePosition = Control.MousePosition;

            // The screen position of the cursor is converted to this control's client coordinates,
            // because ProcessDrag works in those.
            p = new Point(mousePosition.X, Control.MousePosition.Y);
            p = PointToClient(p);
            Value = ProcessDrag(p);
            // Refresh repaints at once instead of waiting for the queued Invalidate, so the drag
            // tracks the cursor.
            this.Refresh();
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (this.Enabled)
            {
                if (e.Button == MouseButtons.Left)
                {
                    // Capturing the mouse makes OnMouseMove keep receiving positions even outside
                    // the control, and the click itself jumps the value to the pressed point.
                    this.Capture = true;
                    Value = ProcessDrag(new Point(e.X, e.Y));
                    this.Focus();
                    this.Refresh();
                }
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.Enabled)
            {
                // Capture is set only by a left press while enabled, so moving without a press
                // changes nothing.
                if (this.Capture)
                {
                    Value = ProcessDrag(new Point(e.X, e.Y));
                    this.Refresh();
                }
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.Capture = false; // must be called after others
        }

        #endregion

        #endregion

        #endregion

        #region Size changes

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The free span that UpdateThumbLocation divides depends on the client size, so the
            // thumb must be placed again.
            UpdateLayout();
        }

        #endregion

        #region Control paint / dispose

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The background is drawn before the backdrop image, which is composited over it with
            // SourceOver.
            InvokePaintBackground(this, e);

            // Select Graphic drawing quality setting
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            e.Graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

            RenderBackdrop(e.Graphics, this.ClientRectangle);
        }

        protected void RenderBackdrop(Graphics graphics, Rectangle rect)
        {
            // With no backdrop image only the background shows; the thumb paints itself as a child
            // control.
            if (BackdropImage != null)
            {
                DrawImage(graphics, BackdropImage, rect, this.ImageAlign, GetImageAttributes());
            }
        }

        #endregion
    }
}
