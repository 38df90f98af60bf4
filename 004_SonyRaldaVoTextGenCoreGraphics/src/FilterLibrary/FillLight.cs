/*
 * Brightens the darker mid-tones of an image by adding a tinted mask built from its own luminance.
 * The image is desaturated, and each grey level is mapped through a curve that is 0 at black, has
 * a point of 0.3 near the quarter level and returns to 0 at 0.85. That curve is coloured by hue
 * and tint into a 256-entry lookup table. The mask is then blurred by the softness, converted back
 * to floating point if the input was float, and added to a copy of the input at strength times
 * 0.5. With MaskOnly set, the mask itself is returned instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Sony.RaldaVo.TextGen.CorePrimitives;
using Sony.RaldaVo.TextGen.CoreGraphics.ParamLibrary;
using Sony.RaldaVo.TextGen.CoreGraphics.NodeLibrary;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class FillLight : StandardFilter
    {
        /// <summary>
        /// Halves the requested strength, so Strength 1 adds the mask at 0.5.
        /// </summary>
        double strength = .5;
        double maxstrength = .5;
        double bias;
        /// <summary>
        /// Bias moves the curve's middle point by up to ±0.08 around the midpoint of 0.25.
        /// </summary>
        double biasRange = .08;
        double midpoint = .25;
        double softness;

        double hue;
        /// <summary>
        /// Scales the tint, so Correction 1 colorizes at 0.1.
        /// </summary>
        double correctionRange = .1;
        double correction;
        bool maskonly;

        public FillLight()
        {
            ProcessCore += FillLight_ProcessCore;
            FloatProcessingCapable = true;
        }

        #region Native Interop

        [DllImport("CoreGraphics.Native.dll", EntryPoint = "ChannelMap")]
        static extern bool ChannelMapNative(IntPtr ptr, int cbScan, int channel,
         int width, int height, ARGBPACKED[] lut);

        #endregion

        #region Public Members

        [Display("_Strength", 0  )]
        [Number(0.0f, 1.0f, .5f, 0, 100)]
        public double Strength
        {
            get { return strength; }
            set { strength = value; }
        }

        [Display("_Bias", 1 )]
        [Number(-1.0f, 1.0f, 0, 0, 100, NumberAttribute.NumericCategory.NegativeToPositive)]
        public double Bias
        {
            get { return bias; }
            set { bias = value; }
        }

        [Number(0, .2, 0, 0, 500)]
        [Display( "_Softness", 2 )]
        public double Softness
        {
            get { return softness; }
            set { softness = value; }
        }

        [Number(0, 1, 0, 0, 100)]
        [Display("_Tint", 2)]
        public double Correction
        {
            get { return correction; }
            set { correction = value; }
        }

        [Number(0, 1, 0, 0, 360, NumberAttribute.NumericCategory.DegreeMeasurement)]
        [Display("_Hue", 0 )]
        public double Hue
        {
            get { return hue; }
            set { hue = value; }
        }

        [Display("Mask only(Dbg)", 2, Tags = "Debug")]
        public bool MaskOnly
        {
            get { return maskonly; }
            set { maskonly = value; }
        }
        #endregion

        public override string ToString()
        {
            return Sony.RaldaVo.TextGen.CorePrimitives.ResManager.GetDisplayString(typeof(FillLight), "_Fill_Light");
        }

        private ImageLock FillLight_ProcessCore(ImageLock imageSrc, double pixelAspect)
        {
            ImageLock imageDst = imageSrc;

            // With zero or negative strength the source is returned untouched.
            if (strength > 0)
            {
                // The copy keeps the original pixels and format for the final blend, while a float
                // working image is converted to 32-bit for the 256-level table mapping.
                ImageLock imageDstBackup = ImageManager.Instance.Clone(imageSrc);
                if (imageSrc.PixelFormat == PixelFormat.PArgbFloat)
                    imageSrc = ImageManager.Instance.Convert(imageSrc, PixelFormat.PArgb32bpp);

                // Isolate the HV channels using saturation-desaturation
                Desaturate desaturate = new Desaturate();
                ImageLock imageOut1 = desaturate.Process(imageSrc, pixelAspect);

                // Adjust the midrange

                // HV channel mapping
                Curve curve = new Curve();
                curve.AddValue(0, new BezierValue(0, 0, 0));
                // evenly distribute the bias values depending on which side they lie.
                // since it maps -1 to 1, normalize back to 0-1
                curve.AddValue((midpoint + bias * biasRange), new BezierValue(.3, 0, 0));
                curve.AddValue(0.85, new BezierValue(0, 0, 0));

                ColorMatrixClass cm = new ColorMatrixClass();
                cm.Colorize((float)hue, (float)(correctionRange * correction));

                // best quality will be 256 (8 bit histogram)
                Gradient grad = new Gradient();
                int iColorCount = 128;
                // Samples the curve at 128 evenly spaced levels, i / 127, colorizes each grey
                // value, and lets the gradient interpolate between them when it builds the
                // 256-entry table.
                for (int i = 0; i < iColorCount; i++)
                {
                    double fDraw = (double)i / (double)(iColorCount - 1);
                    double fOut = curve.Evaluate(fDraw);
                    XmlColorFloat cFloat = XmlColorFloat.FromArgb(1.0f, (float)fOut, (float)fOut, (float)fOut);

                    cFloat = cm.TransformColor(cFloat);

                    grad.AddGradientPoint(fDraw, cFloat);
                }

                ARGBPACKED[] srcPixels = grad.GetLUT(0x100);
                // Maps the desaturated image through the table, passing channel index 0.
                ChannelMapNative(imageOut1.Scan0, imageOut1.Stride, 0,
                     imageOut1.Width, imageOut1.Height, srcPixels);

                // Soften the mask
                GaussianBlur gaussianBlur = new GaussianBlur(softness, softness, ColorChannel.All);
                imageOut1 = gaussianBlur.Process(imageOut1, pixelAspect);

                if (imageDstBackup.PixelFormat == PixelFormat.PArgbFloat)
                    imageOut1 = ImageManager.Instance.Convert(imageOut1, PixelFormat.PArgbFloat);

                // Mask the selected region onto the imageA
                // Additive blend is equivalent to screen blending but will
                // be clamped to 1.0
                if (MaskOnly)
                {
                    imageDst = imageOut1;
                    imageDstBackup.Dispose();
                }
                else
                {
                    // Adds the mask at strength × maxstrength, for example 0.5 × 0.5 = 0.25; the
                    // result is the new copy, not the input lock.
                    Composite.CompositeOp(imageDstBackup, imageOut1, Composite.CompositeMode.Add, strength * maxstrength);
                    imageOut1.Dispose();
                    imageDst = imageDstBackup;
                }
            }
            return imageDst;
        }
    }
}
