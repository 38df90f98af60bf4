using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Sony.Capture.Controls
{
   // A data structure defining a button control
   [Serializable]
   public class SlickButton : System.Windows.Forms.Button
   {
      // Events unique to SlickButton
      public event System.EventHandler DragStarting;
      public event System.EventHandler DragMove;
      public event System.EventHandler DragFinished;
      public event System.EventHandler CheckedChanged;

      /// <summary>
      /// Rebuilds myButtonState from scratch on every call, so flags from an earlier state never
      /// linger. Hover is not part of it.
      /// </summary>
      public virtual void RefreshLayout()
      {
         if (Enabled)
         {
            myButtonState = ButtonState.Normal;
         }
         else
         {
            myButtonState = ButtonState.Inactive;
         }

         if (myIsChecked)
         {
            myButtonState |= ButtonState.Checked;
         }

         if (myIsPressed)
         {
            myButtonState |=  ButtonState.Pushed;
         }
        
         Invalidate();
      }

      // Checked state of the button; raises CheckedChanged when it changes
      public bool Checked
      {
         get
         {
            return myIsChecked;
         }
         set
         {
            // Assigning the current value raises nothing.
            if (myIsChecked != value)
            {
               myIsChecked = value;
               RefreshLayout();
               // Refresh repaints at once, so the new look is on screen before CheckedChanged
               // handlers run.
               Refresh();
               OnCheckedChanged(System.EventArgs.Empty);
            }
         }
      }

      // Reports if the mouse is Hoverin in the confines of the button
      public bool Hot
      {
         get
         {
            return myIsHot;
         }
      }

      // Reports if the button is currently pushed.
      public bool Pressed
      {
         get
         {
            return myIsPressed;
         }
      }

      // Returns combination state properties.  These are not stored per item.
      public EButtonState State
      {
         // Disabled is tested first, so a disabled button reports Disabled or CheckedDisabled
         // whatever its hover or press. When hot and pressed together, Pressed wins.
         get
         {
            if (! Checked)
            {
               if (! Enabled)
               {
                  return EButtonState.Disabled;
               }
               else if (! Hot && ! Pressed)
               {
                  return EButtonState.Normal;
               }
               else if (Pressed)
               {
                  return EButtonState.Pressed;
               }
               else if (Hot)
               {
                  return EButtonState.Hot;
               }
            }
            else
            {
               if (! Enabled)
               {
                  return EButtonState.CheckedDisabled;
               }
               else if (! Hot && ! Pressed)
               {
                  return EButtonState.CheckedNormal;
               }
               else if (Pressed)
               {
                  return EButtonState.CheckedPressed;
               }
               else if (Hot)
               {
                  return EButtonState.CheckedHot;
               }
            }

            return EButtonState.Normal;
         }
      }


      // Enables or Disables the drag and drop capability
      public bool AllowDrag
      {
         get
         {
            return myAllowDrag;
         }
         set
         {
            // Only OnMouseMove reads this, so turning it off during a drag still lets mouse up
            // raise DragFinished.
            myAllowDrag = value;
         }
      }

      public Image BackdropImage {
         get { return backdropImage; }

         set {
            backdropImage = value;
            // Repaints at once. A null image makes OnPaint draw nothing.
            Refresh();
         }
      }

      #region Constructors
      // The Default constructor.
      public SlickButton() : base()
      {
         // Never allow the button to be set to the standard win style
         // Doing so physically changes it, and bad things happen when
         // we try to do luna and stuff
         SetStyle(ControlStyles.StandardClick, false);

         // Give us relativly blicky free drawing.
         this.SetStyle(ControlStyles.UserPaint | 
                       ControlStyles.AllPaintingInWmPaint |
                       ControlStyles.DoubleBuffer, true);

         // The updatestyles() docs say this is needed to ensure visual updates
         // so call it.
         UpdateStyles();
      }
      #endregion


      #region Event Handlers

      // handled global events
      protected override void OnMouseEnter(System.EventArgs e)
      {
         myIsHot = true;
         RefreshLayout();
         base.OnMouseEnter(e);
      }

      protected override void OnMouseLeave(System.EventArgs e)
      {
         myIsHot = false;
         RefreshLayout();
         base.OnMouseLeave(e);
      }

      protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
      {
         myIsPressed = true;
         RefreshLayout();
         base.OnMouseDown(e);
      }

      /// <summary>
      /// Only the right and bottom edges are tested, so a release to the left of or above the
      /// button still leaves it hot.
      /// </summary>
      protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
      {
         // Note: in the case of windows, this is handled for us (not sure why...)
         myIsPressed = false;
            
         // Note: This shortcut calcupation presumes the lower right coordanates are at window corner.
         // Its only here to let the pressing state disengage when the button is depressed outside the confines.
         // The useability of this is yet to be determined, but its an addition of mine so it appears here.

         if (e.X < Width && e.Y < Height)
         {
            myIsHot = true;
         }
         else
         {
            myIsHot = false;
         }
         
         // Trigger the drag finished event
         if (myIsDragging == true && System.Windows.Forms.MouseButtons.Left == e.Button)
         {
             // Only a left-button release ends a drag, and only a drag that OnDragStarting began.
             OnDragFinished(System.EventArgs.Empty);
         }

         RefreshLayout();
         
         base.OnMouseUp (e);
      }


      // Default implementation of the OnDragStarting event
      protected virtual void OnDragStarting(System.EventArgs args)
      {
         // Set before the handlers run so they see the drag as active.
         myIsDragging = true;
         if (DragStarting != null)
         {
            DragStarting (this, args);
         }
      }

      // Default implementation of the OnDragMove event
      protected virtual void OnDragMove(System.EventArgs args)
      {
         if (DragMove != null)
         {
            DragMove(this, args);
         }
      }

      // Default implementation of the OnDragFinished Event
      protected virtual void OnDragFinished(System.EventArgs args)
      {
         // Cleared before the handlers run so they see the drag as over.
         myIsDragging = false;
         if (DragFinished != null)
         {
            DragFinished(this, args);
         }
      }


      // NOTE: Our drag and drop logic is implemented entirely in ButtonItem.
      // however, as the eventual receipt of drop events is determined by the
      // Windows form set, there's not much we can do but initiate the drag here.
      // 
      // NOTE 2: It might be possible to place the logic for drag-drop in the base  control class
      // with a second of forwarding events.  However I'm not sure I want drag/drop capabilities in
      // every button.
      protected override void OnMouseMove(MouseEventArgs e)
      {
         // Called first so MouseMove subscribers run even when dragging is off or another button
         // is held.
         base.OnMouseMove(e);

         if (! myAllowDrag)
         {
            return;
         }

         if (e.Button != MouseButtons.Left)
         {
            return;
         }
         
         // The strict greater-than tests put column 0 and row 0 outside, so a move onto the left
         // or top edge counts as leaving the button.
         if (e.X < Width && e.Y < Height && e.X > 0 && e.Y > 0)
         {
            // Inside of the bounding rectangle
            if (e.Button == MouseButtons.Left)
            {
               // Inside moves raise DragMove even when no drag has started, as long as the left
               // button is held.
               OnDragMove(System.EventArgs.Empty);
            }
         }
         else
         {
            // outside of the bounding rectangle
            if (e.Button == MouseButtons.Left)
            {
               // A drag starts only on the first outside move while pressed. OnDragStarting sets
               // myIsDragging, so later outside moves raise DragMove instead.
               if (myIsPressed == true && myIsDragging == false)
               {
                  OnDragStarting(System.EventArgs.Empty);
               }
               else
               {
                  OnDragMove(System.EventArgs.Empty);
               }


               // Bring back to normal state
               RefreshLayout();
            }
         }
      }

      protected virtual void OnCheckedChanged(System.EventArgs e)
      {
         if (CheckedChanged != null)
         {
            CheckedChanged(this, e);
         }
      }

      protected override void OnVisibleChanged(EventArgs e)
      {
         base.OnVisibleChanged(e);
      }

      protected override void OnEnabledChanged(System.EventArgs e)
      {
         RefreshLayout();
         base.OnEnabledChanged(e);
      }

      protected override void OnHandleCreated(System.EventArgs e)
      {
         base.OnHandleCreated(e);
         // A new handle has not yet seen a mouse enter, so hover is cleared.
         myIsHot = false;
         RefreshLayout();
      }
      #endregion

      protected bool myIsChecked;
      protected bool myIsHot;
      protected bool myIsPressed;

      // Windows button state information is taked from windows.h
      protected System.Windows.Forms.ButtonState myButtonState;

      // Drag and Drop operation capability flag
      protected bool myAllowDrag;
      protected bool myIsDragging;



      public void DrawImage(Graphics graphics, Image img,
                            Rectangle destRect, 
                            ContentAlignment imageAlign,
                            ImageAttributes attributes) {

         // MICROSOFT BUG / INFO: When using image attributes with a metafile,
         // The positions of the source rectangle determine how much of the
         // drawn image will be visable.  I had to disgardd them to get the behavior I wanted.

         Int32 sourceX, sourceY;
         sourceX = sourceY = 0;
         Int32 sourceHeight, sourceWidth;
         sourceWidth = img.Size.Width;
         sourceHeight = img.Size.Height;

         // The whole image, taken from its origin, is stretched to fill destRect.
         graphics.DrawImage(img, destRect, 
            sourceX, sourceY, sourceWidth, sourceHeight,
             GraphicsUnit.Pixel, attributes);
      }

      /// <summary>
      /// Maps a colour byte to an offset centred on 127: 0 gives about -0.498, 127 gives 0, and 255
      /// gives about 0.502 (128/255).
      /// </summary>
      protected float MakeColorMatrixElement(Byte val) {
         return ((float)val - 127.0f) / 255.0f;
      }

      protected Color myControlColor = System.Drawing.SystemColors.Control;

      public Color ControlColor {
         get { return myControlColor; }

         set {
            // Both cached attribute sets are dropped so the next paint rebuilds them from the new
            // colour. The setter itself does not repaint.
            myControlColor = value;
            
            // Reset these, forcing them to be remade when we need them
            myImageAttributes = null;
            myFadedImageAttributes = null;
         }
      }

      /// <summary>
      /// Builds a matrix that scales R, G and B by s, leaves alpha as it is, and adds the control
      /// colour offset to each channel. For example, a control red of 200 gives an offset of
      /// (200-127)/255, about 0.286. A source red of 0.5 then becomes 0.786 at s = 1 and 0.661 at s
      /// = 0.75.
      /// </summary>
      protected ImageAttributes MakeImageAttributes(float s) {
         // Make a default color key.
         ImageAttributes attributes = new ImageAttributes();

         // These should always be the same as the default windows behavior look right

         float[][] colorCube = {
           new float[] {  s, 0, 0, 0, 0 },
           new float[] { 0, s, 0, 0, 0 },
           new float[] { 0, 0, s, 0, 0 },
           new float[] { 0, 0, 0, 1, 0 },
           new float[] { 
             MakeColorMatrixElement(myControlColor.R), 
             MakeColorMatrixElement(myControlColor.G),
             MakeColorMatrixElement(myControlColor.B), 0, 1 
           }
         };

         // The fifth row of a ColorMatrix is the translation added after the scaling rows.
         ColorMatrix cm = new ColorMatrix(colorCube);
         attributes.SetColorMatrix(cm);
         return attributes;
      }

      // Draws the image with the attributes that blend it properly with the background
      // Based on C# samples
      protected ImageAttributes GetImageAttributes() {
         if (myImageAttributes == null) {
            myImageAttributes = MakeImageAttributes(1f);
         }
         return myImageAttributes;
      }

      // propery faded buttons.  These don't use the alpha channel, because our drawing would otherwise require
      // us to prefade to the basecolor.
      protected ImageAttributes GetFadedImageAttributes() {
         if (myFadedImageAttributes == null) {
            myFadedImageAttributes = MakeImageAttributes(.75f);
         }
         return myFadedImageAttributes;
      }

      protected ImageAttributes myImageAttributes;
      protected ImageAttributes myFadedImageAttributes;

      public Boolean FadeImageWhenDisabled = true;

      protected Image backdropImage;
      protected void DrawButtonBackdrop(Graphics graphics, Rectangle rect) {
         if (backdropImage == null) {
            return;
         }

         ImageAttributes renderAttributes = null;

         // The faded set scales colours by 0.75 rather than lowering alpha.
         if (! Enabled && FadeImageWhenDisabled) {
            renderAttributes = GetFadedImageAttributes();
         }
         else {
            renderAttributes = GetImageAttributes();
         }

         DrawImage(graphics, backdropImage, rect, ImageAlign, renderAttributes); 
      }
      
      /// <summary>
      /// base.OnPaint is never called, so with UserPaint set only the background and the backdrop
      /// are drawn here. Without a backdrop, not even the background is painted.
      /// </summary>
      protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
         // Without a backdrop there is nothing to draw here
         if (backdropImage == null) {
            return;
         }


         // Now, this soulds really very nasty, but its actually the only realy meaningful
         // way to preclude graphics corruption when our (somewhat clever thought, but slow as hell) method
         // inevitabily
         InvokePaintBackground(this, e);

         // Fancier rendering is expensive, but if we're here we need it regardless.
         e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
         e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

         // This is the recomended for non-windowless controls in the documentation.
         e.Graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;

         // Draw the image behind the text
         DrawButtonBackdrop(e.Graphics, ClientRectangle);
 
      }


      protected override void Dispose(bool disposing)
      {
         base.Dispose( disposing );
      }
   }
}
