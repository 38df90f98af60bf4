/*
 * Builds grayscale masks in normalized 0–1 image coordinates and multiplies them into an image
 * through native routines. SimpleMask is the filter shown to users: setting its Type calls
 * MaskDefinition.Create to build a matching mask subclass, and its process callback either passes
 * the image to that mask or renders the mask alone over opaque black. Each mask subclass registers
 * a callback in its constructor. That callback draws white-on-black into a temporary 32-bit PArgb
 * image, using a shape node or a GDI+ linear gradient, optionally blurs it, and then calls
 * MaskMultiply. MaskMultiply chooses one of two native functions based on AlphaMask.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Drawing2D;

using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
  /// <summary>
  /// XmlSerializer needs these so that a member typed as MaskDefinition, such as SimpleMask.Mask,
  /// can hold and round-trip any of the four concrete subclasses.
  /// </summary>
  [XmlInclude(typeof(RectangleMask)), XmlInclude(typeof(EllipseMask)), XmlInclude(typeof(BarMask)), XmlInclude(typeof(WipeMask))]
  public class MaskDefinition : StandardFilter
  {
    /// <summary>
    /// Each value corresponds to exactly one subclass in Create, so adding a mask kind means
    /// extending both this enum and that switch.
    /// </summary>
    public enum Type
    {
      [DisplayAttribute("_Rectangle")]
      Rectangle = 0,

      [DisplayAttribute("_Bar")]
      Bar,

      [DisplayAttribute("_Wipe")]
      Wipe,

      [DisplayAttribute("_Ellipse")]
      Ellipse,
    }

    /// <summary>
    /// Decides which native routine MaskMultiply calls. It is false unless AlphaMask is set.
    /// </summary>
    private bool alphamask;

    [DllImport("CoreGraphics.Native.dll", EntryPoint = "MaskMultiply")]
    protected static extern bool MaskMultiplyNative(IntPtr ptr, Int32 cbScan, Int32 cbPixel, IntPtr ptrMask, Int32 cbScanMask, Int32 width, Int32 height, Int32 ixChannel, double maskScale, double maskOffset);

    /// <summary>
    /// Unlike MaskMultiplyNative, this takes one channel index for the target image and another for
    /// the mask.
    /// </summary>
    [DllImport("CoreGraphics.Native.dll", EntryPoint = "MultiplyChannel")]
    protected static extern bool MultiplyChannelNative(IntPtr ptr, Int32 cbScan, Int32 cbPixel, Int32 ixChannel, IntPtr ptrMask, Int32 cbScanMask, Int32 ixChannelMask, Int32 width, Int32 height, double maskScale, double maskOffset);

    /// <summary>
    /// Initializes a new instance of the MaskDefinition class.
    /// </summary>
    public MaskDefinition()
    {
      // Subclasses inherit this through the base constructor, so every mask advertises float
      // support. This is why the inverted paths check for PArgbFloat.
      FloatProcessingCapable = true;
    }

    public bool AlphaMask
    {
      get { return alphamask; }
      set { alphamask = value; }
    }

    /// <summary>
    /// Both branches read the mask through the caller's pointer and row stride, so the pointer may
    /// start inside a larger canvas. Width and height always come from the image, and the mask must
    /// cover at least that many pixels from the pointer.
    /// </summary>
    protected void MaskMultiply( ImageLock image, IntPtr ptrMask, int cbScanMask, int ixChannel, double maskScale, double maskOffset )
    {
      if ( alphamask )
      {
        // The image channel index is fixed at 3, which is the alpha byte of a 4-byte pixel in GDI+
        // BGRA memory order. ixChannel selects which mask byte is used.
        MultiplyChannelNative( image.Scan0, image.Stride, image.BytesPerPixel, 3, ptrMask, cbScanMask, ixChannel, image.Width, image.Height, maskScale, maskOffset );
      }
      else
      {
        MaskMultiplyNative( image.Scan0, image.Stride, image.BytesPerPixel, ptrMask, cbScanMask, image.Width, image.Height, ixChannel, maskScale, maskOffset );
      }
    }

    /// <summary>
    /// Creates the specified mask type.
    /// </summary>
    /// <param name="type">The type.</param>
    public static MaskDefinition Create( Type type )
    {
      // A value outside the four named members, such as a cast integer, reaches the default case
      // and yields null.
      switch ( type )
      {
        case Type.Rectangle:
          return new RectangleMask();

        case Type.Bar:
          return new BarMask();

        case Type.Wipe:
          return new WipeMask();

        case Type.Ellipse:
          return new EllipseMask();

        default:
          return null;
      }
    }
  }
  
  public class EllipseMask : MaskDefinition
  {
    /// <summary>
    /// A value above zero does two things: it enlarges the mask canvas and it becomes the
    /// GaussianBlur radius in both directions.
    /// </summary>
    private double blur;

    /// <summary>
    /// Width, height and position are fractions of the image size, with position at the ellipse
    /// centre. The defaults give a half-size ellipse centred in the frame.
    /// </summary>
    private double width = 0.5;
    private double height = 0.5;
    private double xpos = 0.5;
    private double ypos = 0.5;

    [DisplayAttribute("_Softness", 0), NumberAttribute(0, 0.7, 0, 0, 100)]
    public double Blur
    {
      get { return blur; }
      set { blur = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Width",1)]
    public double Width
    {
      get { return width; }
      set { width = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Height",2)]
    public double Height
    {
      get { return height; }
      set { height = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_X_position",3)]
    public double XPosition
    {
      get { return xpos; }
      set { xpos = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Y_position",4)]
    public double YPos
    {
      get { return ypos; }
      set { ypos = value; }
    }

    private bool inverted;
    public bool Inverted
    {
      get { return inverted; }
      set { inverted = value; }
    }


    public EllipseMask()
    {
      // The base filter invokes this callback with the image to modify in place and the pixel
      // aspect ratio.
      InplaceProcessCore += new InplaceProcessCallback( this.EllipseMask_ProcessCore );
    }

    private void EllipseMask_ProcessCore( ImageLock imageSrc, double pixelaspect )
    {
      Color blackcolor = Color.FromArgb( 0, 0, 0, 0 );
      Color whitecolor = Color.FromArgb( 255, 255, 255, 255 );
      int imgWidth = imageSrc.Width;
      int imgHeight = imageSrc.Height;

      // The 25% margin gives the blur room beyond the frame edges, so a softened edge near the
      // border still fades instead of being clipped. For example, 1000×800 becomes 1250×1000.
      if ( blur > 0.0 )
      {
        imgWidth = (int)( imageSrc.Width * 1.25 );
        imgHeight = (int)( imageSrc.Height * 1.25 );
      }

      // The canvas starts transparent black, which means a mask value of zero everywhere the
      // ellipse is not drawn.
      ImageLock imgMask = ImageManager.Instance.GetFilledImageLock( imgWidth, imgHeight, PixelFormat.PArgb32bpp, blackcolor );
      {
        EllipseNode node = new EllipseNode();
        node.Visible = true;
        // The centre and size are turned into a top-left corner. For example, xpos 0.5 and width
        // 0.5 give a left edge of 0.25.
        node.RectangleF = new RectangleF( (float)( xpos - width / 2.0 ), (float)( ypos - height / 2.0 ), (float)width, (float)height );
        node.Style = new ShapeNodeStyle( whitecolor, Color.Empty, 0.0f );

        Matrix2D mtxTransform = new Matrix2D();
        // Together these steps map unit coordinates so that (0.5, 0.5) falls on the canvas centre
        // and one unit spans the source width and height. The source-sized area therefore sits
        // centred in a larger canvas.
        mtxTransform.Translate( imgWidth / 2.0f, imgHeight / 2.0f );
        mtxTransform.Scale( imageSrc.Width, imageSrc.Height );
        mtxTransform.Translate( -0.5f, -0.5f );
        node.DrawTo( imgMask, mtxTransform );
      }

      if ( blur > 0.0 )
      {
        // Only the blue channel is blurred, which is enough because the mask is later read through
        // channel index 0, the blue byte of a PArgb32bpp pixel.
        GaussianBlur gaussianBlur = new GaussianBlur( blur, blur, ColorChannel.Blue );
        imgMask = gaussianBlur.Process( imgMask, pixelaspect );
      }

      // This is the margin on each side of the centred source area. A 1250-pixel canvas around a
      // 1000-pixel image gives 125, and without blur both values are zero.
      int offsetX = ( imgWidth - imageSrc.Width ) / 2;
      int offsetY = ( imgHeight - imageSrc.Height ) / 2;

      // The pointer is advanced by offsetY rows and offsetX 4-byte pixels so that mask reading
      // starts at the source's top-left corner. The canvas stride still steps between rows.
      IntPtr ptrB = new IntPtr( imgMask.Scan0.ToInt64() + offsetY * imgMask.Stride + offsetX * 4 );

      double scale = 1.0;
      double adjust = 0.0;

      // The offset is the full-scale value of the image's range, 1.0 for float pixels and 255 for
      // 8-bit pixels, paired with a scale of −1.
      if ( inverted )
      {
        scale = -1.0;
        adjust = imageSrc.PixelFormat == PixelFormat.PArgbFloat ? 1.0 : 255.0;
      }

      MaskMultiply( imageSrc, ptrB, imgMask.Stride, 0, scale, adjust );

      // The mask is temporary and is released once it has been multiplied in.
      imgMask.Dispose();
    }
  }


  public class RectangleMask : MaskDefinition
  {
    private double blur;

    private double width = 0.5;
    private double height = 0.5;
    private double corner;
    private double xpos = 0.5;
    private double ypos = 0.5;

    [NumberAttribute(0, 0.5, 0, 0, 100), DisplayAttribute("_Softness", 0)]
    public double Blur
    {
      get { return blur; }
      set { blur = value; }
    }


    [DisplayAttribute("_Width",1), NumberAttribute(0, 1, 0.5, 0, 100)]
    public double Width
    {
      get { return width; }
      set { width = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Height",2)]
    public double Height
    {
      get { return height; }
      set { height = value; }
    }


    [DisplayAttribute("_Corner_radius",3), NumberAttribute(0, 1, 0.0, 0, 100)]
    public double CornerRadius
    {
      get { return corner; }
      set { corner = value; }
    }

    [DisplayAttribute("_X_position",4), NumberAttribute(0, 1, 0.5, 0, 100)]
    public double XPosition
    {
      get { return xpos; }
      set { xpos = value; }
    }


    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Y_position",5)]
    public double YPos
    {
      get { return ypos; }
      set { ypos = value; }
    }

    private bool inverted;
    public bool Inverted
    {
      get { return inverted; }
      set { inverted = value; }
    }

    public RectangleMask()
    {
      InplaceProcessCore += new InplaceProcessCallback( this.RectangleMask_ProcessCore );
    }

    private void RectangleMask_ProcessCore( ImageLock imageSrc, double pixelaspect )
    {
      Color blackcolor = Color.FromArgb( 0, 0, 0, 0 );
      Color whitecolor = Color.FromArgb( 255, 255, 255, 255 );
      int imgWidth = imageSrc.Width;
      int imgHeight = imageSrc.Height;

      if ( blur > 0 )
      {
        imgWidth = (int)( imageSrc.Width * 1.25 );
        imgHeight = (int)( imageSrc.Height * 1.25 );
      }

      ImageLock imgMask = ImageManager.Instance.GetFilledImageLock( imgWidth, imgHeight, PixelFormat.PArgb32bpp, blackcolor );
      {
        RectangleNode node = new RectangleNode();
        node.Visible = true;
        node.RectangleF = new RectangleF( (float)( xpos - width / 2.0 ), (float)( ypos - height / 2.0 ), (float)width, (float)height );

        // With a width or height of almost zero, nothing is drawn, so the image is fully masked
        // out, or left as it was when inverted.
        if ( width > 0.00001 && height > 0.00001 )
        {
          node.Style = new ShapeNodeStyle( whitecolor, Color.Empty, 0.0f );

          // This is width over height of the source, used to turn a single corner value into equal
          // pixel radii on both axes.
          double aspectRatio = (double)imageSrc.Width / (double)imageSrc.Height;

          // Example: for 1920×1080 with square pixels and corner 0.3, YRadius is 0.1 (108 px once
          // scaled by 1080) and XRadius is 0.05625 (108 px once scaled by 1920).
          node.XRadius = (float)( corner / pixelaspect / 3.0 / aspectRatio );
          node.YRadius = (float)( corner / 3.0 );

          Matrix2D mtxTransform = new Matrix2D();
          mtxTransform.Translate( imgWidth / 2.0f, imgHeight / 2.0f );
          mtxTransform.Scale( imageSrc.Width, imageSrc.Height );
          mtxTransform.Translate( -0.5f, -0.5f );
          node.DrawTo( imgMask, mtxTransform );

          // Blurring happens only after a shape has been drawn, so the branch for a near-zero size
          // never blurs.
          if ( blur > 0.0 )
          {
            GaussianBlur gaussianBlur = new GaussianBlur( blur, blur, ColorChannel.Blue );
            imgMask = gaussianBlur.Process( imgMask, pixelaspect );
          }

          int offsetX = ( imgWidth - imageSrc.Width ) / 2;
          int offsetY = ( imgHeight - imageSrc.Height ) / 2;

          IntPtr ptrB = new IntPtr( imgMask.Scan0.ToInt64() + offsetY * imgMask.Stride + offsetX * 4 );

          double scale = 1.0;
          double adjust = 0.0;

          if ( inverted )
          {
            scale = -1.0;
            adjust = imageSrc.PixelFormat == PixelFormat.PArgbFloat ? 1.0 : 255.0;
          }

          MaskMultiply( imageSrc, ptrB, imgMask.Stride, 0, scale, adjust );
        }
        else if ( !inverted )
        {
          // The canvas is uniformly black here, so reading from its origin gives the same all-zero
          // mask with no offset arithmetic.
          MaskMultiply( imageSrc, imgMask.Scan0, imgMask.Stride, 0, 1.0, 0.0 );
        }
      }

      imgMask.Dispose();
    }
  }

  public class BarMask : MaskDefinition
  {
    private double falloff;
    private double angle;
    private double leading;
    private double trailing;
    private double progress = 0.5;
    private double width = 0.2;

    [DisplayAttribute("_Progress",0), NumberAttribute(0, 1, 0.5, 0, 100)]
    public double Progress
    {
      get { return progress; }
      set { progress = value; }
    }


    [NumberAttribute(0, 1, 0.2, 0, 100), DisplayAttribute("_Width", 1)]
    public double Width
    {
      get { return width; }
      set { width = value; }
    }


    [DisplayAttribute("_Falloff",2), NumberAttribute(0, 0.25, 0, 0, 100)]
    public double Falloff
    {
      get { return falloff; }
      set { falloff = value; }
    }


    [DisplayAttribute("_Angle",3), NumberAttribute(0, 360, 0, 0, 1)]
    public double Angle
    {
      get { return angle; }
      set { angle = value; }
    }


    [DisplayAttribute("_Leading_region",4), NumberAttribute(0, 1, 0, 0, 100)]
    public double LeadingRegion
    {
      get { return leading; }
      set { leading = value; }
    }


    [DisplayAttribute("_Trailing_region",5), NumberAttribute(0, 1, 0, 0, 100)]
    public double TrailingRegion
    {
      get { return trailing; }
      set { trailing = value; }
    }


    public BarMask()
    {
      InplaceProcessCore += new InplaceProcessCallback( this.BarMask_ProcessCore );
    }

    /// <summary>
    /// This returns the signed perpendicular distance from pt to the line through pt0 and pt1,
    /// using the line equation divided by the segment length. The callers pass a unit direction,
    /// which makes the divisor 1.
    /// </summary>
    private double ShortestDistance( PointD pt0, PointD pt1, PointD pt )
    {
      PointD vecNormal = pt1 - pt0;
      double result = ( ( pt0.Y - pt1.Y ) * pt.X + ( pt1.X - pt0.X ) * pt.Y + ( pt0.X * pt1.Y - pt1.X * pt0.Y ) ) / vecNormal.Magnitude;

      return result;
    }

    private void BarMask_ProcessCore( ImageLock imageSrc, double pixelaspect )
    {
      using ( ImageLock imgMask = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, PixelFormat.PArgb32bpp, Color.FromArgb( 0, 0, 0, 0 ) ) )
      {
        float eps = 0.001f;

        // The clamp keeps falloff from being exactly zero, so the gradient blend positions still
        // progress across the bar edges.
        float falloffRB = System.Math.Max( (float)falloff, eps );

        // The unit square is padded by the bar's full extent, both falloffs plus the width, so the
        // bar can move completely off-frame at progress 0 and 1.
        float adjWidth = System.Math.Max( (float)( falloffRB * 2.0f + width ), eps );

        Matrix2D transform = new Matrix2D();
        transform.Rotate( (float)angle );

        // This is the unit "up" vector rotated by the angle. The gradient runs perpendicular to
        // it, which turns the bar's stripes to follow the angle.
        PointD vecDir = PointD.FromPointF( transform.TransformVector( new PointF( 0.0f, -1.0f ) ) );

        PointD p0;
        PointD p1;

        // The angle quadrant decides which padded corner the gradient starts from (p0) and which
        // opposite corner it must reach (p1). This way the gradient covers the whole frame for any
        // angle in that range.
        if ( angle < 90.0 )
        {
          p0 = PointD.FromXY( 0.0 - adjWidth, 0.0 - adjWidth );
          p1 = PointD.FromXY( 1.0 + adjWidth, 1.0 + adjWidth );
        }
        else if ( angle < 180.0 )
        {
          p0 = PointD.FromXY( 1.0 + adjWidth, 0.0 - adjWidth );
          p1 = PointD.FromXY( 0.0 - adjWidth, 1.0 + adjWidth );
        }
        else if ( angle < 270.0 )
        {
          p0 = PointD.FromXY( 1.0 + adjWidth, 1.0 + adjWidth );
          p1 = PointD.FromXY( 0.0 - adjWidth, 0.0 - adjWidth );
        }
        else
        {
          p0 = PointD.FromXY( 0.0 - adjWidth, 1.0 + adjWidth );
          p1 = PointD.FromXY( 1.0 + adjWidth, 0.0 - adjWidth );
        }

        p0.Scale( imageSrc.Width, imageSrc.Height );
        p1.Scale( imageSrc.Width, imageSrc.Height );

        // Example at angle 0: vecDir is (0, −1), dist equals p1.X − p0.X = width·(1 + 2·adjWidth),
        // and endPt lies level with p0 at the far padded edge. The gradient therefore runs left to
        // right.
        double dist = ShortestDistance( p0, ( p0 + vecDir ), p1 );
        PointD endPt = p0 + PointD.FromXY( -vecDir.Y, vecDir.X ) * dist;

        // In a GDI+ Blend, each factor is the fraction of the end colour (white) at that position.
        // Factor 1 therefore keeps the image and factor 0 blanks it.
        using ( LinearGradientBrush lgBrush = new LinearGradientBrush( p0.PointFloat, endPt.PointFloat, Color.Black, Color.White ) )
        {
          Blend blend = new Blend();

          // val is the padded span in image-size units, and padR is the fraction of the gradient
          // that lies in the leading padding.
          float val = 1.0f + 2.0f * adjWidth;
          float padR = adjWidth / val;
          // Progress moves the start of the falloff from 0 to 1 − padR. At progress 1, x3 works
          // out to 1, because (2·falloffRB + width)/val equals padR.
          float padRB = (float)( progress * ( 1.0f - padR ) );

          // Example with falloff 0, width 0.2 and progress 0.5: adjWidth is 0.202, val is 1.404,
          // padRB is about 0.428, x1 is about 0.4288, x2 is about 0.5713 and x3 is about 0.572.
          float x1 = padRB + falloffRB / val;
          float x2 = x1 + (float)width / val;
          float x3 = x2 + falloffRB / val;

          // Trailing applies before the bar, a full white plateau covers x1 to x2, and leading
          // applies after the bar. Ramps fill the falloff gaps in between.
          if ( padRB > 0.0f )
          {
            blend.Factors = new float[] { (float)trailing, (float)trailing, 1.0f, 1.0f, (float)leading, (float)leading };
            blend.Positions = new float[] { 0.0f, padRB, x1, x2, x3, 1 };
          }
          else
          {
            // With progress at or below zero, the whole frame takes the leading value and no bar
            // appears.
            blend.Factors = new float[] { (float)leading, (float)leading };
            blend.Positions = new float[] { 0.0f, 1 };
          }

          lgBrush.Blend = blend;

          // Drawing happens through a Bitmap wrapper over imgMask, so imgMask must still be alive
          // when MaskMultiply reads it below.
          using ( Bitmap bmp = ImageManager.Instance.BitmapFromImageLock( imgMask ) )
          using ( Graphics gph = Graphics.FromImage( bmp ) )
          {
            gph.FillRectangle( lgBrush, 0, 0, imageSrc.Width, imageSrc.Height );
          }
        }

        // The gradient is painted black-to-white, so every colour channel holds the mask. Channel
        // 0 is read with no scale or offset.
        MaskMultiply( imageSrc, imgMask.Scan0, imgMask.Stride, 0, 1.0, 0 );
      }
    }
  }

  public class WipeMask : MaskDefinition
  {
    private double falloff;
    private double angle;
    private double progress = 0.5;

    private double strength = 1.0;
    [NumberAttribute(0, 1, 0.5, 0, 100), DisplayAttribute("_Progress",0)]
    public double Progress
    {
      get { return progress; }
      set { progress = value; }
    }


    [DisplayAttribute("_Falloff",1), NumberAttribute(0, 0.25, 0, 0, 100)]
    public double Falloff
    {
      get { return falloff; }
      set { falloff = value; }
    }


    [NumberAttribute(0, 360, 0, 0, 1), DisplayAttribute("_Angle",2)]
    public double Angle
    {
      get { return angle; }
      set { angle = value; }
    }


    [NumberAttribute(0, 1, 1, 0, 100), DisplayAttribute("_Strength",3)]
    public double Strength
    {
      get { return strength; }
      set { strength = value; }
    }


    public WipeMask()
    {
      InplaceProcessCore += new InplaceProcessCallback( this.WipeMask_ProcessCore );
    }

    /// <summary>
    /// This is the same signed point-to-line distance as in BarMask, used to find the gradient's
    /// end point.
    /// </summary>
    private double ShortestDistance( PointD pt0, PointD pt1, PointD pt )
    {
      PointD vecNormal = pt1 - pt0;
      double result = ( ( pt0.Y - pt1.Y ) * pt.X + ( pt1.X - pt0.X ) * pt.Y + ( pt0.X * pt1.Y - pt1.X * pt0.Y ) ) / vecNormal.Magnitude;

      return result;
    }

    private void WipeMask_ProcessCore( ImageLock imageSrc, double pixelaspect )
    {
      using ( ImageLock imgMask = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, PixelFormat.PArgb32bpp, Color.FromArgb( 0, 0, 0, 0 ) ) )
      {
        float eps = 0.001f;

        float falloffRB = System.Math.Max( (float)falloff, eps );

        Matrix2D transform = new Matrix2D();
        transform.Rotate( (float)angle );

        PointD vecDir = PointD.FromPointF( transform.TransformVector( new PointF( 0.0f, -1.0f ) ) );

        PointD p0;
        PointD p1;

        // Here padding is only the falloff width, because a wipe has a single edge rather than a
        // bar with two edges.
        if ( angle < 90.0 )
        {
          p0 = PointD.FromXY( 0.0 - falloffRB, 0.0 - falloffRB );
          p1 = PointD.FromXY( 1.0 + falloffRB, 1.0 + falloffRB );
        }
        else if ( angle < 180.0 )
        {
          p0 = PointD.FromXY( 1.0 + falloffRB, 0.0 - falloffRB );
          p1 = PointD.FromXY( 0.0 - falloffRB, 1.0 + falloffRB );
        }
        else if ( angle < 270.0 )
        {
          p0 = PointD.FromXY( 1.0 + falloffRB, 1.0 + falloffRB );
          p1 = PointD.FromXY( 0.0 - falloffRB, 0.0 - falloffRB );
        }
        else
        {
          p0 = PointD.FromXY( 0.0 - falloffRB, 1.0 + falloffRB );
          p1 = PointD.FromXY( 1.0 + falloffRB, 0.0 - falloffRB );
        }

        p0.Scale( imageSrc.Width, imageSrc.Height );
        p1.Scale( imageSrc.Width, imageSrc.Height );

        double dist = ShortestDistance( p0, ( p0 + vecDir ), p1 );
        PointD endPt = p0 + PointD.FromXY( -vecDir.Y, vecDir.X ) * dist;

        // Strength sets the grey level of the wiped side. Strength 1 gives 0 (black, fully
        // masked), and strength 0.5 gives (0.5·255 + 0.5) truncated to 128.
        int endVal = (int)( ( 1.0 - Strength ) * 255 + 0.5 );

        using ( LinearGradientBrush lgBrush = new LinearGradientBrush( p0.PointFloat, endPt.PointFloat, Color.White, Color.FromArgb( 255, endVal, endVal, endVal ) ) )
        {
          Blend blend = new Blend();

          float val = 1.0f + 2.0f * falloffRB;
          float padR = falloffRB / val;
          // Example with falloff 0.1 and progress 0.5: val is 1.2, padR is about 0.083, and the
          // edge starts at padRB, about 0.458.
          float padRB = (float)( progress * ( 1.0f - padR ) );

          if ( padRB > 0.0f )
          {
            // Positions before padRB stay white, meaning the image is kept. The soft edge then
            // ramps over padR toward the Strength grey. At progress 1, the last two positions both
            // equal 1.
            blend.Factors = new float[] { 0.0f, 0.0f, 1.0f, 1.0f };
            blend.Positions = new float[] { 0.0f, padRB, padRB + padR, 1 };
          }
          else
          {
            // At progress zero or below, the whole frame takes the end colour, so the entire image
            // is attenuated by Strength.
            blend.Factors = new float[] { 1.0f, 1.0f };
            blend.Positions = new float[] { 0.0f, 1 };
          }

          lgBrush.Blend = blend;

          using ( Bitmap bmp = ImageManager.Instance.BitmapFromImageLock( imgMask ) )
          using ( Graphics gph = Graphics.FromImage( bmp ) )
          {
            gph.FillRectangle( lgBrush, 0, 0, imageSrc.Width, imageSrc.Height );
          }
        }

        MaskMultiply( imageSrc, imgMask.Scan0, imgMask.Stride, 0, 1.0, 0 );
      }
    }
  }

  public class SimpleMask : StandardFilter
  {
    public enum MaskMode
    {
      [DisplayAttribute("_Disabled")]
      Disabled = 0,

      [DisplayAttribute("_Effect")]
      Effect,

      [DisplayAttribute("_Source")]
      Source,

      [DisplayAttribute("_Show_mask_only")]
      MaskOnly,
    }

    /// <summary>
    /// The mask is replaced each time Type is set, so any Mask assigned earlier is discarded.
    /// </summary>
    MaskDefinition mask;
    MaskDefinition.Type type = MaskDefinition.Type.Wipe;
    MaskMode mode;

    public SimpleMask()
      : this( MaskDefinition.Type.Wipe, MaskMode.Disabled ) { }
    public SimpleMask( MaskDefinition.Type type, MaskMode mode )
    {
      ProcessCore += new ProcessCallback( this.SimpleMask_ProcessCore );

      // Assigning through the property rather than the field is what builds the initial mask.
      // Without it, mask would stay null and processing would dereference it.
      this.Type = type; // Initializes internal objects.
      this.Mode = mode;
      FloatProcessingCapable = true;
    }

    /// <summary>
    /// Chains to the parameterless constructor, so the result is a wipe in Disabled mode with
    /// Enabled set as given.
    /// </summary>
    public SimpleMask( bool enabled )
      : this()
    {
      Enabled = enabled;
    }

    [DisplayAttribute("_Mask_mode",0)]
    public MaskMode Mode
    {
      get { return mode; }
      set { mode = value; }
    }

    /// <summary>
    /// Each assignment builds a fresh mask with default settings through Create, even if the value
    /// is unchanged.
    /// </summary>
    [PeerModifierAttribute]
    [DisplayAttribute("_Mask_type",1)]
    public MaskDefinition.Type Type
    {
      get { return type; }
      set
      {
        try
        {
          mask = MaskDefinition.Create( value );
        }
        catch ( System.Exception e )
        {
          throw e;
        }
        type = value;
      }
    }

    [DisplayAttribute("",2,Tags="topleading")]
    public MaskDefinition Mask
    {
      get { return mask; }
      set { mask = value; }
    }

    public override string ToString()
    {
      return ResManager.GetDisplayString( typeof( FillLight ), "_Simple_Mask" );
    }

    /// <summary>
    /// Every mode other than MaskOnly takes the same path here and runs the mask directly on the
    /// source image.
    /// </summary>
    private ImageLock SimpleMask_ProcessCore( ImageLock imageSrc, double pixelAspect )
    {
      if ( mode == MaskMode.MaskOnly )
      {
        // Running the mask over an opaque white image of the same size and format yields an image
        // of the mask itself.
        ImageLock maskImage = ImageManager.Instance.GetFilledImageLock( imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat, Color.FromArgb( 255, 255, 255, 255 ) );

        maskImage = mask.Process( maskImage, pixelAspect );

        // A read-only lock cannot be painted, so it is replaced by a writable clone and the
        // original is released.
        if ( imageSrc.LockType == ImageManager.LockType.ReadOnly )
        {
          ImageLock temp = ImageManager.Instance.Clone( imageSrc );
          imageSrc.Dispose();
          imageSrc = temp;
        }

        // The source is painted opaque black and the mask image is composited over it. Masked-out
        // areas therefore show black rather than transparency.
        Composite.Fill( imageSrc, Color.FromArgb( 255, 0, 0, 0 ) );
        Composite.Over( imageSrc, maskImage );
        maskImage.Dispose();
        return imageSrc;
      }
      else
      {
        // The mask's own Process handles this case, and the mask then runs its registered in-place
        // callback on the image.
        return mask.Process( imageSrc, pixelAspect );
      }
    }
  }
}
