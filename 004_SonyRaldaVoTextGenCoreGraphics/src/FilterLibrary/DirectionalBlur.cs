/*
 * Blurs an image along one direction given by an angle in degrees, reusing a Gaussian blur that
 * can only blur along the image axes. Angles within 0.1 degree of 0 or ±90 go straight to a
 * one-axis Gaussian blur. Any other angle shears the image into a larger temporary buffer so that
 * the blur direction lines up with a row or column, blurs there, and then shears back into the
 * original buffer with the opposite shear. For non-square pixels the angle and the blur length are
 * first mapped into unit-pixel space. Angles are kept in [-90, 90] because a blur along a line
 * looks the same in both directions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class DirectionalBlur : StandardFilter
    {
        /// <summary>
        /// Blur length in the filter's default units; it also sets how far the bounding box grows.
        /// </summary>
        double blur = 0.1;
        /// <summary>
        /// Passed on unchanged as the Gaussian blur's ChannelBlurScale, as offset is passed as its
        /// ChannelBlurOffset.
        /// </summary>
        double scale = 1.0;
        double angle;
        double offset;
        ColorChannel channel = ColorChannel.All;
        /// <summary>
        /// Optional evaluator handed to the Gaussian blur as vVerticalBlur or vHorizontalBlur when
        /// the angle is axis-aligned.
        /// </summary>
        Evaluator vblur;

        public DirectionalBlur()
        {
            // Work is done through the in-place hook, so the base filter drives the call and the
            // locked buffer is overwritten.
            InplaceProcessCore += DirectionalBlur_InplaceProcessCore;
            FloatProcessingCapable = true;
        }

        public DirectionalBlur(double blur, double angle, ColorChannel channel)
            : this()
        {
            this.blur = blur;
            // Normalizing here and in the Angle setter keeps the stored angle in [-90, 90].
            this.angle = BoundedAngle(angle);
            this.channel = channel;
        }

        public double Blur
        {
            get { return blur; }
            set { blur = value; }
        }

        public Evaluator vBlur
        {
            get { return vblur; }
            set { vblur = value; }
        }

        public double Angle
        {
            get { return angle; }
            set { angle = BoundedAngle(value); }
        }

        public ColorChannel Channel
        {
            get { return channel; }
            set { channel = value; }
        }

        public double ChannelBlurScale
        {
            get { return scale; }
            set { scale = value; }
        }

        public double ChannelBlurOffset
        {
            get { return offset; }
            set { offset = value; }
        }

        public override string ToString()
        {
            return "Directional Blur";
        }

        public override RectangleF ModifyBoundingRect(RectangleF rect, double pixelAspect)
        {
            if (Enabled && ExpandBoundingBox)
            {
                // Grows the rectangle as much as a Gaussian blur of the same amount in both
                // directions would, whatever the angle, so every direction fits.
                GaussianBlur gb = new GaussianBlur(blur, blur, ColorChannel.All);
                rect = gb.ModifyBoundingRect(rect, pixelAspect);
            }
            return rect;
        }

        public override bool HasEffect
        {
            // Reports an effect even when blur is 0.
            get { return true; }
        }

        // rotates angle to [-90,90] degree range
        static double BoundedAngle(double angle)
        {
            // The % operator keeps the sign of the dividend, so -30 stays -30 and is lifted to
            // 330, which is above 270 and becomes -30 again; 200 becomes 20, and exactly 270
            // becomes -90.
            angle %= 360;
            if (angle < 0)
                angle += 360;
            if (angle > 90)
            {
                // angle is in either (90,270) degree range or 
                // (270,360) just depending on which side the value is on
                if (angle > 90 && angle < 270)
                    angle -= 180;
                else
                    angle -= 360;
            }
            return angle;
        }

        // Shear: http://www.leptonica.com/rotation.html#SHEAR - 1

        static double AngleBetweenVectors(PointF pt0, PointF pt1)
        {
            PointD v0 = PointD.FromPointF(pt0);
            PointD v1 = PointD.FromPointF(pt1);
            // Atan2 of the 2D cross product over the dot product gives the signed angle from pt0
            // to pt1 in radians, in the range -π to π, with the sign taken from the cross product.
            double angle = Math.Atan2(v0.X * v1.Y - v0.Y * v1.X, v0.X * v1.X + v0.Y * v1.Y);
            return angle;
        }

        #region Native Interop

        /// <summary>
        /// Native shear from one pixel buffer into another of possibly different size; the quadrant
        /// and shear factor come from the switch below, and the same quadrant with the shear
        /// negated reverses the shear.
        /// </summary>
        [DllImport("CoreGraphics.Native.dll", EntryPoint = "Shear")]
        static extern bool ShearNative(
            IntPtr ptr,
            int cbScan,
            int width,
            int height,
            IntPtr ptrOut,
            int cbScanOut,
            int widthOut,
            int heightOut,
            int cbPixel,
            int quadrant,
            double shear);


        #endregion

        void DirectionalBlur_InplaceProcessCore(ImageLock imageLock, double pixelAspect)
        {
            // do aspect compensation here
            double effectangle = Macro.bound(angle, -90, 90);

            // Uses a 0.1 degree tolerance: 0 means a purely vertical blur and ±90 a purely
            // horizontal one, and both are handled without shearing.
            bool zero0 = Macro.IsWithinEpsilon(effectangle, 0, 0.1);
            bool zero90 = Macro.IsWithinEpsilon(effectangle, -90, 0.1) || Macro.IsWithinEpsilon(effectangle, 90, 0.1);

            // Starts with zero blur on both axes so that only the axis set below gets blurred.
            GaussianBlur gb = new GaussianBlur(0, 0, channel);
            gb.ChannelBlurScale = ChannelBlurScale;
            gb.ChannelBlurOffset = ChannelBlurOffset;

            if (zero0 || zero90)
            {
                if (zero0)
                {
                    gb.VerticalBlur = blur;
                    gb.vVerticalBlur = vblur;
                }
                else
                {
                    gb.HorizontalBlur = blur;
                    gb.vHorizontalBlur = vblur;
                }
                // Blurs the locked buffer directly; no temporary image or shear is needed.
                gb.Process(imageLock, pixelAspect);
                return;
            }

            double trueBlur = blur;

            // For non-square pixels the up vector (0,-1) is scaled by the aspect and rotated by
            // the angle. The signed angle it then makes with the up vector becomes the working
            // angle, and its length rescales the blur so it covers the same distance in stretched
            // pixels.
            if (!Macro.IsWithinEpsilon(pixelAspect, 1.0, 0.001))
            {
                // find true angle transformed into unit texel space
                PointF ptUnit = new PointF(0, -1);
                Matrix2D mtx = new Matrix2D();
                if (pixelAspect >= 1.0)
                    mtx.Scale((float)(1.0 / pixelAspect), 1);
                else
                    mtx.Scale(1, (float)pixelAspect);
                mtx.Rotate((float)effectangle);
                PointF ptUnitRot = mtx.TransformPoint(ptUnit);
                double rotAngleRadian = AngleBetweenVectors(ptUnit, ptUnitRot);
                double rotAngleDegree = rotAngleRadian * 180 / Math.PI;
                effectangle = BoundedAngle(rotAngleDegree);

                // get scale that keeps pixel ratio consistent
                trueBlur *= Math.Sqrt(ptUnitRot.X * ptUnitRot.X + ptUnitRot.Y * ptUnitRot.Y);
            }

            // Integer division picks the 45-degree band: -60 gives 30/45 = 0, -30 gives 1, 30
            // gives 2 and 60 gives 3; the bound keeps 90 (180/45 = 4) in band 3.
            int quad = Macro.bound((int)(effectangle + 90.0) / 45, 0, 3);

            // estimate new scan size
            int width = imageLock.Width;
            int height = imageLock.Height;
            double shear = 0;
            switch (quad)
            {
                // Steep angles (bands 0 and 3) grow the height by the tangent of the angle from
                // horizontal times the width, and the blur then runs horizontally. For example,
                // -60 gives tan 30° ≈ 0.577, so a 100-pixel-wide image gains 58 rows.
                case 0:
                    {
                        double argPositive = (effectangle + 90) * Math.PI / 180.0;
                        double extra = Math.Tan(argPositive) * width;
                        shear = extra / width;
                        height = (int)Math.Ceiling(height + extra);
                        gb.HorizontalBlur = trueBlur;
                    }
                    break;
                case 3:
                    {
                        double argPositive = (90.0 - effectangle) * Math.PI / 180.0;
                        double extra = (Math.Tan(argPositive) * width);
                        shear = extra / width;
                        height = (int)Math.Ceiling(height + extra);
                        gb.HorizontalBlur = trueBlur;
                    }
                    break;
                // Shallow angles (bands 1 and 2) grow the width by tan(|angle|) times the height,
                // and the blur then runs vertically; -30 gives a shear of about 0.577.
                case 1:
                    {
                        double argNegative = (-effectangle) * Math.PI / 180.0;
                        double extra = (Math.Tan(argNegative) * height);
                        shear = extra / height;
                        width = (int)Math.Ceiling(width + extra);
                        gb.VerticalBlur = trueBlur;
                    }
                    break;
                case 2:
                    {
                        double argPositive = (effectangle) * Math.PI / 180.0;
                        double extra = (Math.Tan(argPositive) * height);
                        shear = extra / height;
                        width = (int)Math.Ceiling(width + extra);
                        gb.VerticalBlur = trueBlur;
                    }
                    break;
            }
            // Temporary buffer of the sheared size, in the source's pixel format; it is disposed
            // at the end of this method.
            ImageLock imageTemp = ImageManager.Instance.GetImageLock(width, height,
                imageLock.PixelFormat);

            ShearNative(imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height,
                imageTemp.Scan0, imageTemp.Stride, imageTemp.Width, imageTemp.Height,
                imageTemp.BytesPerPixel, quad, shear);

            #region Gaussian Blur

            // Blurs in pixel units at aspect 1.0 because the aspect is already folded into the
            // angle and trueBlur; the relative blur length becomes pixels by multiplying by the
            // source width.
            if (trueBlur > 0)
            {
                gb.DefaultUnitType = FilterUnit.Pixel;
                gb.HorizontalBlur = ((double)imageLock.Width) * gb.HorizontalBlur;
                gb.VerticalBlur = ((double)imageLock.Width) * gb.VerticalBlur;
                gb.Process(imageTemp, 1.0);
            }

            #endregion


            // remove transform (since its inplace, must be the right size first)
            ShearNative(imageTemp.Scan0, imageTemp.Stride, imageTemp.Width, imageTemp.Height,
                imageLock.Scan0, imageLock.Stride, imageLock.Width, imageLock.Height,
                imageTemp.BytesPerPixel, quad, -shear);

            imageTemp.Dispose();
        }
    }
}
