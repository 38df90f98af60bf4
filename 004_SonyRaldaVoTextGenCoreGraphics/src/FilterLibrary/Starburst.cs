/*
 * Adds a star-shaped glow around the brightest parts of an image. Starburst_ProcessCore first
 * prepares a copy of the source: an optional soft edge mask, an optional 3x3 blur and a threshold
 * clear. It then draws a star kernel with GetStarburst and turns it into an FFTImage.
 * FFTImage.IterateThroughTiles calls Starburst_Core once per tile, and Starburst_Core queues
 * Starburst_AsyncCore on AsyncJobs. Every queued job writes into one shared result image and is
 * recorded in one list, and ProcessCore waits on all of them before screening that result onto the
 * base image with Strength.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Drawing;
using System.Linq;

using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics.FilterLibrary
{
    public class Starburst : StandardFilter
    {

        [System.Runtime.InteropServices.DllImport("CoreGraphics.Native.dll")]
        static extern bool Lut(
            IntPtr ptr,
            int cbScan,
            int width,
            int height,
            ARGBPACKED[] lut
        );
        /// <summary>
        /// Reads the source buffer and writes the blurred pixels into a separate destination
        /// buffer, which Starburst_ProcessCore allocates at the source's size and format.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CoreGraphics.Native.dll")]
        static extern bool Blur3x3(
            IntPtr ptrDst,
            int cbScanDst,
            IntPtr ptr,
            int cbScan,
            int cbPixel,
            int width,
            int height
        );
        /// <summary>
        /// Works in place on the given buffer; ProcessCore calls it only on its prepared source,
        /// with Threshold cast to float.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CoreGraphics.Native.dll")]
        private static extern bool ThresholdClear(
            IntPtr ptrDst,
            int cbScanDst,
            int cbPixel,
            int width,
            int height,
            float threshold
        );


        /// <summary>
        /// Threshold is used twice: it is passed to ThresholdClear on the source, and it is passed
        /// again, together with brilliance, when each tile is loaded into an FFTImage.
        /// </summary>
        private double threshold = 0.92;
        private double brilliance = 5.0;
        private double strength = 1.0;
        private double radius = 0.1;
        private double aspect = 1.0;
        private double centerburst = 0.5;
        /// <summary>
        /// A fraction of a full turn; GetStarburst multiplies it by 360, so the default 1/8 rotates
        /// the star by 45 degrees.
        /// </summary>
        private double orientation = 1.0 / 8.0;
        /// <summary>
        /// Stored as a double but rounded when the star is drawn, so 4.5 gives (int)(4.5 + 0.5) = 5
        /// points.
        /// </summary>
        private double points = 4;

        /// <summary>
        /// Any value above zero masks the source with a blurred, rounded rectangle before
        /// thresholding; zero skips the mask.
        /// </summary>
        private double softedges = 0.0;
        private bool reduceFlicker = false;
        /// <summary>
        /// When set, the star is screened onto a transparent canvas instead of a copy of the
        /// source, so the result holds only the glow.
        /// </summary>
        private bool effectOnly = false;
        /// <summary>
        /// Pastes the kernel image into the centre of the result; ProcessCore skips this for
        /// PArgbFloat results.
        /// </summary>
        private bool showKernel = false;

        public Starburst()
            : base()
        {
            // The filter declares float support; the kernel paste in ProcessCore is the one step
            // that checks for PArgbFloat and leaves itself out.
            this.FloatProcessingCapable = true;

            // Registers Starburst_ProcessCore as the processing callback; the constructor is the
            // only place it is attached.
            this.ProcessCore += new ProcessCallback(Starburst_ProcessCore);
        }

        [NumberAttribute(0.0, 1.0, 0.92, 0.0, 100.0)]
        [DisplayAttribute("_Threshold", 0)]
        public double Threshold
        {
            get { return threshold; }
            set { threshold = value; }
        }

        [NumberAttribute(1.0, 20.0, 5.0, 0.0, 100.0)]
        [DisplayAttribute("_Brilliance", 1)]
        public double Brilliance
        {
            get { return brilliance; }
            set { brilliance = value; }
        }

        [NumberAttribute(0.0, 1.0, 1.0, 0.0, 100.0)]
        [DisplayAttribute("_Strength", 2)]
        public double Strength
        {
            get { return strength; }
            set { strength = value; }
        }

        [NumberAttribute(0.02, 0.3, 0.1, 0.0, 100.0)]
        [DisplayAttribute("_Radius", 3)]
        public double Radius
        {
            get { return radius; }
            set { radius = value; }
        }

        [NumberAttribute(2.0, 6.0, 4.0, 2.0, 1.0)]
        [DisplayAttribute("_Points", 4)]
        public double Points
        {
            get { return points; }
            set { points = value; }
        }


        [NumberAttribute(0.0, 1.0, 0.5, 0.0, 100.0)]
        [DisplayAttribute("_Center_burst", 5)]
        public double CenterBurst
        {
            get { return centerburst; }
            set { centerburst = value; }
        }

        [NumberAttribute(0.5, 2.0, 1.0, 0.0, 1.0)]
        [DisplayAttribute("_Aspect", 6)]
        public double Aspect
        {
            get { return aspect; }
            set { aspect = value; }
        }

        [NumberAttribute(0.0, 1.0, (1.0 / 8.0), 0.0, 360.0)]
        [DisplayAttribute("_Orientation", 7)]
        public double Orientation
        {
            get { return orientation; }
            set { orientation = value; }
        }

        [NumberAttribute(0.0, 1.0, 0.0, 0.0, 100.0)]
        [DisplayAttribute("_Soften_edges", 8)]
        public double SoftEdges
        {
            get { return softedges; }
            set { softedges = value; }
        }

        [DisplayAttribute("_Reduce_flicker", 9)]
        public bool ReduceFlicker
        {
            get { return reduceFlicker; }
            set { reduceFlicker = value; }
        }

        [DisplayAttribute("_Effect_only", 10)]
        public bool EffectOnly
        {
            get { return effectOnly; }
            set { effectOnly = value; }
        }

        [DisplayAttribute("Show Kernel(Dbg)", 11, Tags="Debug")]
        public bool ShowKernel
        {
            get { return showKernel; }
            set { showKernel = value; }
        }

        public override string ToString()
        {
            return ResManager.GetDisplayString(typeof(Starburst), "_Starburst");
        }


        /// <summary>
        /// Draws the kernel: a half-opaque grey star centred in a transparent width x height image.
        /// When CenterBurst is above zero, two layers of white stars are added on top, each
        /// weighted by CenterBurst. From ProcessCore, radius is in pixels and width equals height,
        /// both being the tile size.
        /// </summary>
        private ImageLock GetStarburst(double radius, int width, int height, double pixelAspect)
        {
            ImageLock imgResult = ImageManager.Instance.GetFilledImageLock(width, height, PixelFormat.PArgb32bpp, Color.FromArgb(0, 0, 0, 0));

            // The inner radius is the inverse of the pixel radius; for example, a 50 pixel radius
            // gives 0.75 / 50 = 0.015.
            StarShape star = new StarShape();
            (star as StarShape).Points = (int)(points + 0.5);
            star.InnerRadius = 0.75/radius;
            star.BaseNode.Visible = true;
            star.BaseNode.Style = new NodeLibrary.ShapeNodeStyle(Color.FromArgb(128, 128, 128, 128), Color.Empty, 0); ;

            // Shared placement: move the origin to the image centre, undo the pixel aspect
            // horizontally, then rotate by Orientation x 360 degrees.
            Matrix2D mat = new Matrix2D();
            mat.Translate((float)(width / 2.0), (float)(height / 2.0));
            mat.Scale((float)(1.0 / pixelAspect), (float)(1.0f));
            mat.Rotate((float)(orientation) * 360);

            // Aspect shrinks one axis and leaves the other at 1. Aspect 0.5 gives ar_y 0.5 and
            // ar_x 1, while Aspect 2 gives ar_x 0.5 and ar_y 1. Because ar_y scales the first (x)
            // argument below, a 100 pixel radius with Aspect 0.5 spans 100 by 200.
            double ar_y = 1.0;
            double ar_x = 1.0;
            if (aspect < 1.0)
            {
                ar_y = ar_y / (1.0 / aspect);
            }
            else
            {
                ar_x = ar_x / aspect;
            }

            // Cloned before the size scale, so each sub-star gets the same centre, pixel aspect
            // and rotation but its own smaller scale.
            Matrix2D mat2 = mat.Clone();

            // The -0.5 offset follows the scale here and in each sub-star matrix, so the main star
            // and the sub-stars share one centre.
            mat.Scale((float)(radius * 2 * ar_y), (float)(radius * 2 * ar_x));
            mat.Translate(-0.5f, -0.5f);

            star.BaseNode.DrawTo(imgResult, mat);


            if (centerburst > 0.0)
            {
                // Each row holds the scale, variance, blend weight, random seed and point count
                // for one sub-star layer; the seeds are constants, so every call passes the same
                // ones.
                double[,] burstParams = new double[,] { { 0.2, 0.3, 0.25, 43341, 8 }, { 0.4, 0.75, 0.2, 12345, 27 } };
                for (int loop = 0; loop < 2; loop++)
                {
                    double scale = burstParams[loop, 0];
                    double dispersion = burstParams[loop, 1];
                    double alpha = burstParams[loop, 2];
                    int randseed = (int)Math.Round(burstParams[loop, 3]);
                    int points = (int)Math.Round(burstParams[loop, 4]);

                    // Each layer is drawn on its own transparent scratch image so it can be added
                    // to the kernel with a weight; the using block releases that image on each
                    // pass.
                    using (ImageLock img = ImageManager.Instance.GetFilledImageLock(imgResult.Width, imgResult.Height, imgResult.PixelFormat, Color.FromArgb(0, 0, 0, 0)))
                    {
                        Matrix2D subMat = mat2.Clone();
                        subMat.Scale((float)(radius * 2 * ar_y * scale), (float)(radius * 2 * ar_x * scale));
                        subMat.Translate(-0.5f, -0.5f);

                        StarShape subStar = new StarShape();
                        // The sub-star shrinks by scale while its inner radius grows by 2 / scale:
                        // layer 0 (scale 0.2) gets ten times the main star's value, and layer 1
                        // (scale 0.4) gets five times.
                        subStar.InnerRadius = star.InnerRadius / scale * 2.0;
                        (subStar as StarShape).Points = points;
                        (subStar as StarShape).Variance = dispersion;
                        (subStar as StarShape).RandSeed = randseed;
                        subStar.BaseNode.Visible = true;
                        subStar.BaseNode.Style = new NodeLibrary.ShapeNodeStyle(Color.FromArgb(255, 255, 255, 255), Color.Empty, 0);

                        subStar.BaseNode.DrawTo(img, subMat);

                        // Additive blend weighted by alpha x CenterBurst; for example, 0.25 x 0.5
                        // = 0.125 for the first layer at the default CenterBurst.
                        Composite.CompositeOp(imgResult, img, Composite.CompositeMode.Add, alpha * centerburst);
                    }
                }
            }

            return imgResult;
        }

        /// <summary>
        /// Matches Starburst_AsyncCore's signature so AsyncJobs can queue it with the tile
        /// arguments.
        /// </summary>
        private delegate void _Starburst_AsyncCore(ImageLock imageSrc,
                    int ix, int iy, int tilesize, int overlap,
                    ImageLock imageOut, FFTImage starburst);
        /// <summary>
        /// Runs on a worker thread. It loads the tilesize square at (ix, iy) into an FFTImage,
        /// applying threshold and brilliance during the load, multiplies it by the shared kernel
        /// and writes the result back without the overlap margin.
        /// </summary>
        private void Starburst_AsyncCore(ImageLock imageSrc,
                    int ix, int iy, int tilesize, int overlap,
                    ImageLock imageOut, FFTImage starburst)
        {


            // The kernel and the tile must be the same square size for Multiply; ProcessCore
            // builds both from one tileSize.
            if (starburst.Width != tilesize || starburst.Height != tilesize)
                throw new ArgumentException("tile size mismatch");

            using (FFTImage imgTile = new FFTImage())
            {
                imgTile.SetImage(imageSrc, ix, iy, tilesize, tilesize, false, threshold, brilliance, FFTImage.ImageType.MergedChannels, 0);

                imgTile.Multiply(starburst);

                // Half the overlap is dropped on each side: tilesize 256 with overlap 64 writes a
                // 192 x 192 block read from offset 32 within the tile.
                int offset = overlap / 2;
                imgTile.GetImage(imageOut, ix, iy, offset, offset, tilesize - overlap, tilesize - overlap, 0);
            }

        }

        /// <summary>
        /// Tile callback for FFTImage.IterateThroughTiles. It does no pixel work itself; it queues
        /// Starburst_AsyncCore for the tile and adds the job to args[0] so the caller can wait for
        /// it. The args order must match the call in ProcessCore: job list, result image, kernel.
        /// </summary>
        private void Starburst_Core(ImageLock imageSrc,
                    int ix, int iy, int tilesize, int overlap,
                    params object[] args)
        {
            ArrayList lstJobs = (ArrayList)args[0];

            ImageLock imageOut = (ImageLock)args[1];
            FFTImage starburst = (FFTImage)args[2];

            AsyncJobs workers = AsyncJobs.Instance;
            _Starburst_AsyncCore core = new _Starburst_AsyncCore(this.Starburst_AsyncCore);
            AsyncJobs.Job job = workers.CreateAndQueueJob(core, imageSrc,
                        ix, iy, tilesize, overlap, imageOut, starburst);

            lstJobs.Add(job);
        }

        /// <summary>
        /// Builds the output in imgBase and alters the source in place. At the end it disposes
        /// whatever imageSrc then refers to, which is the argument itself when neither the mask nor
        /// the blur replaced it. Callers therefore must not use the source lock after this returns,
        /// and they own the returned imgBase.
        /// </summary>
        private ImageLock Starburst_ProcessCore(ImageLock imageSrc, double pixelAspect)
        {
            ImageLock imgBase = null;


            // The base is what the star is screened onto: a transparent canvas for EffectOnly,
            // otherwise a copy taken before any masking, blur or thresholding touches the source.
            if (effectOnly)
            {
                imgBase = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
                Composite.Fill(imgBase, Color.FromArgb(0, 0, 0, 0));
            }
            else
            {
                imgBase = ImageManager.Instance.Clone(imageSrc);
            }


            if (softedges > 0.0)
            {
                RectangleMask shape = new RectangleMask();

                shape.Blur = 0.5 * softedges;
                shape.CornerRadius = 0.2 * softedges;
                // maxWH is the fractional size of the longer side, and the shorter side loses the
                // same number of pixels. With SoftEdges 1 on a 1920 x 1080 image, Blur is 0.5,
                // CornerRadius 0.2 and Width 0.9, which removes 192 pixels. Height is 1 - 1920 x
                // 0.1 / 1080 ≈ 0.822, which also removes 192 pixels.
                double maxWH = 1.0 - (0.1 * softedges);

                if (imageSrc.Width > imageSrc.Height)
                {
                    shape.Width = maxWH;
                    shape.Height = 1.0 - imageSrc.Width * (1.0 - maxWH) / (double)imageSrc.Height;
                }
                else
                {
                    shape.Height = maxWH;
                    shape.Width = 1.0 - imageSrc.Height * (1.0 - maxWH) / (double)imageSrc.Width;
                }

                imageSrc = shape.Process(imageSrc, pixelAspect);
            }


            // The blur writes into a new image; the previous source is then disposed and replaced
            // by it.
            if (reduceFlicker)
            {
                ImageLock blurred = ImageManager.Instance.GetImageLock(imageSrc.Width, imageSrc.Height, imageSrc.PixelFormat);
                Blur3x3(blurred.Scan0, blurred.Stride, imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel, imageSrc.Width, imageSrc.Height);
                imageSrc.Dispose();
                imageSrc = blurred;
            }

            // ThresholdClear alters the prepared source in place; a Threshold of 0 skips it.
            if (threshold > 0.0)
                ThresholdClear(imageSrc.Scan0, imageSrc.Stride, imageSrc.BytesPerPixel, imageSrc.Width, imageSrc.Height, (float)threshold);

            //
            // Create the Starburst
            //
            double maxdim = (double)Math.Max(imageSrc.Width * pixelAspect, imageSrc.Height);
            // Radius is a fraction of the larger dimension after pixel aspect; Radius 0.1 on a
            // 1920 x 1080 square-pixel image gives 192 pixels. The same value chooses the tile
            // size and is also passed to IterateThroughTiles.
            double radiusPixels = radius * maxdim;

            int tileSize = FFTImage.GetBestTileSize(radiusPixels, imageSrc.Width, imageSrc.Height);

            // We need to clear to transparent since the source image may have translucent 
            // edges which can bleed into the output during the composite step below
            using (ImageLock imgResult = ImageManager.Instance.GetFilledImageLock(imgBase.Width, imgBase.Height, imgBase.PixelFormat,
                Color.FromArgb(0, 0,0, 0)))
            {
                using (ImageLock imgStar = this.GetStarburst(radiusPixels, tileSize, tileSize, pixelAspect))
                {
                    // The kernel is converted once and shared by every tile job; it stays alive
                    // until all jobs have been waited on below.
                    using (FFTImage starburst = new FFTImage(imgStar, 0, 0, tileSize, tileSize, true, FFTImage.ImageType.SingleChannel, 0))
                    {
                        ArrayList workers = new ArrayList();
                        FFTImage.IterateThroughTiles(imageSrc, radiusPixels, this.Starburst_Core, workers, imgResult, starburst);

                        // Every job is waited on before any exception is rethrown, so no worker is
                        // still using imgResult or the kernel when the using blocks dispose them;
                        // only the first error is thrown.
                        Exception firstError = null;
                        foreach (AsyncJobs.Job job in workers)
                        {
                            job.WaitForCompletion();
                            if (job.RuntimeException != null && firstError == null)
                                firstError = job.RuntimeException;
                        }
                        if (firstError != null)
                            throw firstError;
                    }

                    // Centres the kernel image on the result with a bilinear source-over draw, for
                    // inspection only.
                    if (showKernel && imgResult.PixelFormat != PixelFormat.PArgbFloat )
                    {
                        Matrix2D matPaste = new Matrix2D();
                        matPaste.Translate((imgBase.Width - imgStar.Width) / 2.0f, (imgBase.Height - imgStar.Height) / 2.0f);
                        Composite.Draw(imgResult, imgStar, new RectangleF(0, 0, (float)imgStar.Width, (float)imgStar.Height), matPaste, System.Drawing.Drawing2D.CompositingMode.SourceOver, System.Drawing.Drawing2D.InterpolationMode.Bilinear);
                    }
                }


                // Screen blend of the star layer onto the base, weighted by Strength.
                Composite.CompositeOp(imgBase, imgResult, Composite.CompositeMode.Screen, strength);
            }

            imageSrc.Dispose();


            return imgBase;
        }






    }
}
